/*
 * Checks WowLocator: finding game versions and accounts under a WoW root, including a WTF folder
 * right under the root, finding saved-variables files by their FBLDB marker, and resolving the
 * My-Social file and the best account.
 */
using Xunit;

namespace FblSyncTool.Tests;

public class WowLocatorTests
{
    [Fact]
    public void DetectVersionsAndAccounts_IncludingARootInstall()
    {
        var root = TestEnv.NewDir();
        Directory.CreateDirectory(Path.Combine(root, "_retail_", "WTF", "Account", "ACC1"));
        // A SavedVariables folder beside the accounts must not be counted as an account.
        Directory.CreateDirectory(Path.Combine(root, "_retail_", "WTF", "Account", "SavedVariables"));
        Directory.CreateDirectory(Path.Combine(root, "_classic_era_"));
        // Data and a WTF folder directly under the root make the root itself a version, "Diese
        // Installation", with DirName "".
        Directory.CreateDirectory(Path.Combine(root, "Data"));
        Directory.CreateDirectory(Path.Combine(root, "WTF", "Account", "ROOTACC"));

        var versions = WowLocator.DetectVersions(root);
        // Versions come out in label order, and _classic_era_ is listed even though it has no WTF
        // folder.
        Assert.Equal(new[] { "Classic Era", "Diese Installation", "Retail" }, versions.Select(v => v.Label));
        Assert.Equal("", versions[1].DirName);
        Assert.Equal(new[] { "ACC1" }, WowLocator.DetectAccounts(versions[2]));
        Assert.Equal(new[] { "ROOTACC" }, WowLocator.DetectAccounts(versions[1]));
    }

    [Fact]
    public void SavedVariablesFiles_AreFoundOnlyWithTheMarker()
    {
        var root = TestEnv.NewDir();
        var version = new WowVersionInfo("_retail_", Path.Combine(root, "_retail_"), "Retail");
        var sv = Path.Combine(version.FullPath, "WTF", "Account", "ACC", "SavedVariables");
        // The file with the usual name but without the FBLDB global is expected to be skipped.
        TestEnv.Write(Path.Combine(sv, WowLocator.SvFileName), "SomethingElse = {}\n");
        var panel = TestEnv.Write(Path.Combine(sv, "SentiUI_Panel.lua"), "FBLDB = {}\n");
        var custom = TestEnv.Write(Path.Combine(sv, "Custom.lua"), "x = 1\nFBLDB={}\n");
        TestEnv.Write(Path.Combine(sv, "NotFBLDB.lua"), "MYFBLDB = {}\n");

        // FBLDB counts when it starts a line, even after other lines; "MYFBLDB" does not count;
        // the panel file is expected before Custom.lua.
        Assert.Equal(new[] { panel, custom }, WowLocator.ResolveSvFiles(version, "ACC"));
        // The single-file lookup returns the first file of that list.
        Assert.Equal(panel, WowLocator.ResolveSvFile(version, "ACC"));
    }

    [Fact]
    public void MySocialPath_FallsBackToTheAddonFolderName()
    {
        var root = TestEnv.NewDir();
        var version = new WowVersionInfo("_retail_", root, "Retail");
        var sv = Path.Combine(root, "WTF", "Account", "ACC", "SavedVariables");
        Directory.CreateDirectory(sv);
        // With no data file and no addon folder, there is nothing to resolve.
        Assert.Null(WowLocator.ResolveMsFile(version, "ACC"));

        Directory.CreateDirectory(Path.Combine(root, "Interface", "AddOns", "MySocial"));
        // An installed MySocial addon folder gives a path named after it, even though the file
        // does not exist yet.
        Assert.Equal(Path.Combine(sv, "MySocial.lua"), WowLocator.ResolveMsFile(version, "ACC"));

        var found = TestEnv.Write(Path.Combine(sv, "My-Social.lua"), "MyGuildDB = {}\n");
        // An existing My-Social.lua wins over the name taken from the addon folder.
        Assert.Equal(found, WowLocator.ResolveMsFile(version, "ACC"));

        // With the addon installed, the account holding the data file is the best one.
        Directory.CreateDirectory(Path.Combine(root, "WTF", "Account", "AAA", "SavedVariables"));
        // AAA sorts first but holds no data file, so ACC is chosen.
        Assert.Equal("ACC", WowLocator.BestAccount(version));
    }
}
