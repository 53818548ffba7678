/*
 * Holds the interface and log text for eleven languages and decides which language to show. Every
 * lookup goes through S. S reads the shared Lang field on each call, tries that language's table
 * in T, then the enUS table, and finally returns the key itself. F runs string.Format over the
 * result of S. DetectLanguage maps the operating system's UI culture to one of the language codes,
 * and Languages lists those same codes with their display names. All state is static, so assigning
 * Lang changes the language of every later S or F call in the process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace FblSyncTool;

/// <summary>
/// Static and without instance state, so the class acts as one process-wide lookup. Every value it
/// hands out is a plain string. A caller that stored a translated label keeps the old text after
/// Lang changes, until it calls S or F again.
/// </summary>
public static class Loc
{
    /// <summary>
    /// Code of the active language, read fresh on every S call. It starts as "enUS" and nothing
    /// here assigns DetectLanguage's result to it, so detection only takes effect once other code
    /// stores that result. The code is matched against T's keys with the default case-sensitive
    /// string comparer. An unknown or differently cased code such as "dede" finds no table, so
    /// every lookup falls through to English instead of failing. Reads and writes are not
    /// synchronized.
    /// </summary>
    public static string Lang = "enUS";

    /// <summary>
    /// Pairs each language code with the name shown for it in its own language and script, for
    /// example ("ruRU", "Русский"). Each Code here is also a key of T, so assigning any entry's
    /// Code to Lang selects a real table. Adding a language takes both an entry here and a table in
    /// T. Without the table, S quietly serves English for that code.
    /// </summary>
    public static readonly (string Code, string Name)[] Languages =
    {
        ("enUS", "English"),
        ("deDE", "Deutsch"),
        ("frFR", "Français"),
        ("itIT", "Italiano"),
        ("esES", "Español (EU)"),
        ("esMX", "Español (AL)"),
        ("ptBR", "Português (BR)"),
        ("ruRU", "Русский"),
        ("koKR", "한국어"),
        ("zhCN", "简体中文"),
        ("zhTW", "繁體中文"),
    };

    // Match a Blizzard client locale (deDE, frFR, itIT, esES, esMX, ptBR, ruRU, koKR, zhCN, zhTW) to our
    // languages; anything else falls back to English.
    public static string DetectLanguage()
    {
        // Uses the UI culture rather than CurrentCulture, so the choice follows the user's display
        // language, not their number or date formatting settings. The same object is reused below
        // for the region checks on its Name.
        var ci = CultureInfo.CurrentUICulture;
        // Only the two-letter ISO 639 language part drives the main switch; the full culture name
        // matters only for Spanish and Chinese. For the invariant culture this value is "iv",
        // which matches no arm and so yields "enUS", as does any language without its own arm.
        var two = ci.TwoLetterISOLanguageName;
        // Each result is one of the codes in Languages and a key of T. Spanish gives esMX when the
        // culture name contains MX, US or 419 (for example "es-MX", "es-US", "es-419"), and esES
        // otherwise (for example "es-ES", "es-AR"). Chinese gives zhTW for names containing TW, HK
        // or MO or ending in Hant ("zh-TW", "zh-HK", "zh-Hant"), and zhCN otherwise ("zh-CN",
        // "zh-SG", "zh-Hans"). Portuguese always gives ptBR, "pt-PT" included. The Contains checks
        // are ordinal and case-sensitive; only the Hant suffix test ignores case.
        return two switch
        {
            "de" => "deDE",
            "fr" => "frFR",
            "it" => "itIT",
            "es" => (ci.Name.Contains("MX", StringComparison.Ordinal) || ci.Name.Contains("US", StringComparison.Ordinal) || ci.Name.Contains("419", StringComparison.Ordinal)) ? "esMX" : "esES",
            "pt" => "ptBR",
            "ru" => "ruRU",
            "ko" => "koKR",
            "zh" => (ci.Name.Contains("TW", StringComparison.Ordinal) || ci.Name.Contains("HK", StringComparison.Ordinal) || ci.Name.Contains("MO", StringComparison.Ordinal) || ci.Name.EndsWith("Hant", StringComparison.OrdinalIgnoreCase)) ? "zhTW" : "zhCN",
            _ => "enUS",
        };
    }

    /// <summary>
    /// Resolves a message key to text for the active language through three tiers: the table for
    /// Lang, then the enUS table, then the key itself. A key the active table lacks comes back in
    /// English. A key found nowhere, such as S("btn_foo"), returns "btn_foo" unchanged, so a
    /// mistyped key shows up on screen rather than throwing. A null key throws
    /// ArgumentNullException from the dictionary lookup. The function never returns null.
    /// </summary>
    public static string S(string key)
    {
        // One test covers two cases: an unknown Lang, and a known Lang whose table lacks the key.
        // Both fall through to the English step. Because && short-circuits, d is only read after
        // the outer lookup succeeded.
        if (T.TryGetValue(Lang, out var d) && d.TryGetValue(key, out var v)) return v;
        // Indexes T["enUS"] directly instead of using TryGetValue, which relies on the enUS table
        // existing in T; the initializer below provides it. Renaming or removing that entry would
        // turn every miss in the first step into a KeyNotFoundException instead of a fallback.
        if (T["enUS"].TryGetValue(key, out var e)) return e;
        // Returning the key keeps the result non-null, so F always has a format string. Keys
        // contain no braces, so formatting them returns them unchanged.
        return key;
    }

    /// <summary>
    /// Fills the translated template with the given arguments by position. Example: with Lang =
    /// "deDE", F("e_server", 12, 3) takes "Server: {0} Einträge, {1} Tombstones." and returns
    /// "Server: 12 Einträge, 3 Tombstones.". string.Format formats the arguments with the current
    /// culture. It throws FormatException when a template references an index beyond the supplied
    /// arguments, so callers must pass at least as many arguments as the highest placeholder in any
    /// language's version of that key. Extra arguments are ignored. Templates without placeholders,
    /// such as e_written_reload, come back as they are.
    /// </summary>
    public static string F(string key, params object[] args) => string.Format(S(key), args);

    private static readonly Dictionary<string, Dictionary<string, string>> T = new()
    {
        ["enUS"] = new()
        {
            ["tab_status"] = "Status", ["tab_settings"] = "Settings", ["tab_log"] = "Log",
            ["srv_server"] = "Server:", ["srv_logged_in"] = "Logged in:", ["srv_last_sync"] = "Last sync:", ["srv_next_sync"] = "Next sync:", ["srv_result"] = "Result:",
            ["srv_targets"] = "Targets (WoW versions / accounts):",
            ["btn_sync_now"] = "Sync now", ["btn_hide"] = "Hide to tray",
            ["col_version_account"] = "Version / Account", ["col_status"] = "Status",
            ["set_server"] = "Server", ["set_token"] = "API token", ["tip_token"] = "Paste your personal API token from the dashboard",
            ["btn_apply"] = "Apply", ["btn_logout"] = "Log out",
            ["set_sync"] = "Sync", ["set_interval"] = "Interval:",
            ["chk_autostart"] = "Start with Windows", ["chk_minimized"] = "Start minimized to tray (no window)",
            ["set_language"] = "Language:",
            ["set_wowfolder"] = "WoW folder", ["tip_wowroot"] = "e.g. D:/WoW/World of Warcraft",
            ["btn_rescan"] = "Rescan", ["set_targets_hint"] = "Detected versions and accounts (checked = will be synced):",
            ["col_active"] = "On", ["col_version"] = "Version", ["col_account"] = "Account", ["col_file"] = "File",
            ["hint_no_versions"] = "No WoW versions found. Check the path — e.g. D:/WoW/World of Warcraft (folder containing _retail_, _anniversary_ etc.).",
            ["hint_versions"] = "{0} version(s) detected. File lives at <Version>\\WTF\\Account\\<Account>\\SavedVariables\\ForeverBlackListed.lua / TalnerelUI_Panel.lua",
            ["btn_clear"] = "Clear", ["file_none"] = "no account", ["file_exists"] = "present", ["file_new"] = "will be created",
            ["login_not"] = "Not logged in.", ["login_as"] = "Logged in as {0}.", ["admin_suffix"] = " (Admin)",
            ["token_empty"] = "No token entered.", ["token_check"] = "Checking token…", ["token_invalid"] = "Invalid token: {0}",
            ["dlg_browse"] = "Choose WoW folder (e.g. D:/WoW/World of Warcraft)",
            ["tray_open"] = "Open", ["tray_sync"] = "Sync now", ["tray_exit"] = "Exit",
            // log messages
            ["e_sync_start"] = "Sync started — fetching server list…",
            ["e_server"] = "Server: {0} entries, {1} tombstones.",
            ["e_upload"] = "Server upload ok: +{0} new, {1} updated. Total: {2} entries.",
            ["e_ms"] = "My-Social synced: {0} ads, {1} board posts, {2} crafters, {3} profiles, {4} raids, {5} members.",
            ["e_ms_skip"] = "My-Social sync skipped: server has no /api/ms endpoint yet.",
            ["e_ms_err"] = "My-Social sync failed: {0}",
            ["e_written"] = "{0}: {1} written",
            ["e_written_reload"] = " (WoW running — active in game after /reload).",
            ["e_write_err"] = "{0}: error — {1} (retry every minute)",
            ["e_no_targets"] = "No targets configured — server upload only.",
            ["e_not_logged"] = "Not logged in — please enter your API token in the settings.",
            ["e_token_inv"] = "Token invalid — please enter it again.",
            ["e_sync_err"] = "Sync error: {0}", ["e_sync_retry"] = "Sync error: {0} - retrying in {1} min",
            ["e_pending_ok"] = "{0}: written — {1} entries.",
            ["e_pending_fail"] = "{0}: write retry failed — {1}",
            ["e_client_save"] = "{0}: client save detected — {1} entries ready, /reload loads them.",
            ["e_live_fail"] = "{0}: live update failed — {1}",
            ["st_ok"] = "OK — {0} entries ({1})", ["st_suffix_running"] = " — WoW running, active after /reload",
            ["st_skip"] = "skipped", ["sum_ok"] = "OK at {0} — {1} entries", ["sum_syncing"] = "Syncing… ", ["st_err"] = "Error: {0}", ["sum_never"] = "never",
        },
        ["deDE"] = new()
        {
            ["tab_status"] = "Status", ["tab_settings"] = "Einstellungen", ["tab_log"] = "Log",
            ["srv_server"] = "Server:", ["srv_logged_in"] = "Angemeldet:", ["srv_last_sync"] = "Letzter Sync:", ["srv_next_sync"] = "Nächster Sync:", ["srv_result"] = "Ergebnis:",
            ["srv_targets"] = "Ziele (WoW-Versionen / Accounts):",
            ["btn_sync_now"] = "Jetzt synchronisieren", ["btn_hide"] = "Im Tray ausblenden",
            ["col_version_account"] = "Version / Account", ["col_status"] = "Status",
            ["set_server"] = "Server", ["set_token"] = "API-Token", ["tip_token"] = "Persönlichen API-Token vom Dashboard einfügen",
            ["btn_apply"] = "Übernehmen", ["btn_logout"] = "Abmelden",
            ["set_sync"] = "Sync", ["set_interval"] = "Intervall:",
            ["chk_autostart"] = "Mit Windows starten", ["chk_minimized"] = "Beim Autostart nur ins Tray (ohne Fenster)",
            ["set_language"] = "Sprache:",
            ["set_wowfolder"] = "WoW-Ordner", ["tip_wowroot"] = "z.B. D:/WoW/World of Warcraft",
            ["btn_rescan"] = "Erneut scannen", ["set_targets_hint"] = "Erkannte Versionen und Accounts (Häkchen = wird synchronisiert):",
            ["col_active"] = "Aktiv", ["col_version"] = "Version", ["col_account"] = "Account", ["col_file"] = "Datei",
            ["hint_no_versions"] = "Keine WoW-Versionen gefunden. Pfad prüfen — z.B. D:/WoW/World of Warcraft (Ordner, der _retail_, _anniversary_ usw. enthält).",
            ["hint_versions"] = "{0} Version(en) erkannt. Datei liegt unter <Version>\\WTF\\Account\\<Account>\\SavedVariables\\ForeverBlackListed.lua / TalnerelUI_Panel.lua",
            ["btn_clear"] = "Leeren", ["file_none"] = "kein Account", ["file_exists"] = "vorhanden", ["file_new"] = "wird neu angelegt",
            ["login_not"] = "Nicht angemeldet.", ["login_as"] = "Angemeldet als {0}.", ["admin_suffix"] = " (Admin)",
            ["token_empty"] = "Kein Token eingetragen.", ["token_check"] = "Prüfe Token…", ["token_invalid"] = "Token ungültig: {0}",
            ["dlg_browse"] = "WoW-Ordner wählen (z.B. D:/WoW/World of Warcraft)",
            ["tray_open"] = "Öffnen", ["tray_sync"] = "Jetzt synchronisieren", ["tray_exit"] = "Beenden",
            ["e_sync_start"] = "Sync gestartet — lade Serverliste…",
            ["e_server"] = "Server: {0} Einträge, {1} Tombstones.",
            ["e_upload"] = "Server-Upload ok: +{0} neu, {1} aktualisiert. Gesamt: {2} Einträge.",
            ["e_ms"] = "My-Social synchronisiert: {0} Anzeigen, {1} Brett-Posts, {2} Handwerker, {3} Profile, {4} Raids, {5} Mitglieder.",
            ["e_ms_skip"] = "My-Social-Sync übersprungen: Server hat noch kein /api/ms.",
            ["e_ms_err"] = "My-Social-Sync fehlgeschlagen: {0}",
            ["e_written"] = "{0}: {1} geschrieben",
            ["e_written_reload"] = " (WoW läuft — ingame wirksam nach /reload).",
            ["e_write_err"] = "{0}: Fehler — {1} (Retry jede Minute)",
            ["e_no_targets"] = "Keine Ziele konfiguriert — nur Server-Upload gemacht.",
            ["e_not_logged"] = "Nicht eingeloggt — bitte API-Token in den Einstellungen eintragen.",
            ["e_token_inv"] = "Token ungültig — bitte neu eintragen.",
            ["e_sync_err"] = "Sync-Fehler: {0}", ["e_sync_retry"] = "Sync-Fehler: {0} - neuer Versuch in {1} min",
            ["e_pending_ok"] = "{0}: nachgeschrieben — {1} Einträge.",
            ["e_pending_fail"] = "{0}: Nachschreiben fehlgeschlagen — {1}",
            ["e_client_save"] = "{0}: Client-Speicherung erkannt — {1} Einträge bereit, /reload lädt sie.",
            ["e_live_fail"] = "{0}: Live-Update fehlgeschlagen — {1}",
            ["st_ok"] = "OK — {0} Einträge ({1})", ["st_suffix_running"] = " — WoW läuft, wirksam nach /reload",
            ["st_skip"] = "übersprungen", ["sum_ok"] = "OK um {0} — {1} Einträge", ["sum_syncing"] = "Sync läuft… ", ["st_err"] = "Fehler: {0}", ["sum_never"] = "noch nie",
        },
        ["frFR"] = new()
        {
            ["tab_status"] = "Statut", ["tab_settings"] = "Paramètres", ["tab_log"] = "Journal",
            ["srv_server"] = "Serveur :", ["srv_logged_in"] = "Connecté :", ["srv_last_sync"] = "Dernière synchro :", ["srv_next_sync"] = "Prochaine synchro :", ["srv_result"] = "Résultat :",
            ["srv_targets"] = "Cibles (versions / comptes WoW) :",
            ["btn_sync_now"] = "Synchroniser", ["btn_hide"] = "Réduire dans la zone de notification",
            ["col_version_account"] = "Version / Compte", ["col_status"] = "Statut",
            ["set_server"] = "Serveur", ["set_token"] = "Jeton API", ["tip_token"] = "Collez votre jeton API personnel du tableau de bord",
            ["btn_apply"] = "Appliquer", ["btn_logout"] = "Se déconnecter",
            ["set_sync"] = "Synchro", ["set_interval"] = "Intervalle :",
            ["chk_autostart"] = "Démarrer avec Windows", ["chk_minimized"] = "Démarrer réduit dans la zone de notification (sans fenêtre)",
            ["set_language"] = "Langue :",
            ["set_wowfolder"] = "Dossier WoW", ["tip_wowroot"] = "p. ex. D:/WoW/World of Warcraft",
            ["btn_rescan"] = "Analyser à nouveau", ["set_targets_hint"] = "Versions et comptes détectés (coché = synchronisé) :",
            ["col_active"] = "Act.", ["col_version"] = "Version", ["col_account"] = "Compte", ["col_file"] = "Fichier",
            ["hint_no_versions"] = "Aucune version de WoW trouvée. Vérifiez le chemin — p. ex. D:/WoW/World of Warcraft (dossier contenant _retail_, _anniversary_, etc.).",
            ["hint_versions"] = "{0} version(s) détectée(s). Fichier : <Version>\\WTF\\Account\\<Compte>\\SavedVariables\\ForeverBlackListed.lua / TalnerelUI_Panel.lua",
            ["btn_clear"] = "Effacer", ["file_none"] = "aucun compte", ["file_exists"] = "présent", ["file_new"] = "sera créé",
            ["login_not"] = "Non connecté.", ["login_as"] = "Connecté en tant que {0}.", ["admin_suffix"] = " (Admin)",
            ["token_empty"] = "Aucun jeton saisi.", ["token_check"] = "Vérification du jeton…", ["token_invalid"] = "Jeton invalide : {0}",
            ["dlg_browse"] = "Choisir le dossier WoW (p. ex. D:/WoW/World of Warcraft)",
            ["tray_open"] = "Ouvrir", ["tray_sync"] = "Synchroniser", ["tray_exit"] = "Quitter",
            ["e_sync_start"] = "Synchro lancée — récupération de la liste serveur…",
            ["e_server"] = "Serveur : {0} entrées, {1} tombstones.",
            ["e_upload"] = "Envoi au serveur ok : +{0} nouvelles, {1} mises à jour. Total : {2} entrées.",
            ["e_ms"] = "My-Social synchronisé\u00A0:\u00A0{0} annonces, {1} messages du forum, {2} artisans, {3} profils, {4} raids, {5} membres.",
            ["e_ms_skip"] = "Synchronisation My-Social ignorée\u00A0: le serveur n'a pas encore de point de terminaison /api/ms.",
            ["e_ms_err"] = "Échec de la synchronisation My-Social\u00A0: {0}",
            ["e_written"] = "{0} : {1} écrit",
            ["e_written_reload"] = " (WoW actif — actif en jeu après /reload).",
            ["e_write_err"] = "{0} : erreur — {1} (nouvel essai chaque minute)",
            ["e_no_targets"] = "Aucune cible configurée — envoi au serveur seulement.",
            ["e_not_logged"] = "Non connecté — ajoutez votre jeton API dans les paramètres.",
            ["e_token_inv"] = "Jeton invalide — veuillez le ressaisir.",
            ["e_sync_err"] = "Erreur de synchro : {0}",
            ["e_pending_ok"] = "{0} : écrit — {1} entrées.",
            ["e_pending_fail"] = "{0} : écriture différée échouée — {1}",
            ["e_client_save"] = "{0} : sauvegarde client détectée — {1} entrées prêtes, /reload les charge.",
            ["e_live_fail"] = "{0} : mise à jour en direct échouée — {1}",
            ["st_ok"] = "OK — {0} entrées ({1})", ["st_suffix_running"] = " — WoW actif, actif après /reload",
            ["st_skip"] = "ignoré", ["sum_ok"] = "OK à {0} — {1} entrées", ["sum_syncing"] = "Synchro en cours… ", ["st_err"] = "Erreur : {0}", ["sum_never"] = "jamais",
        },
        ["itIT"] = new()
        {
            ["tab_status"] = "Stato", ["tab_settings"] = "Impostazioni", ["tab_log"] = "Registro",
            ["srv_server"] = "Server:", ["srv_logged_in"] = "Connesso:", ["srv_last_sync"] = "Ultima sinc.:", ["srv_next_sync"] = "Prossima sinc.:", ["srv_result"] = "Risultato:",
            ["srv_targets"] = "Destinazioni (versioni / account WoW):",
            ["btn_sync_now"] = "Sincronizza ora", ["btn_hide"] = "Nascondi nella tray",
            ["col_version_account"] = "Versione / Account", ["col_status"] = "Stato",
            ["set_server"] = "Server", ["set_token"] = "Token API", ["tip_token"] = "Incolla il tuo token API personale dalla dashboard",
            ["btn_apply"] = "Applica", ["btn_logout"] = "Esci",
            ["set_sync"] = "Sincronizzazione", ["set_interval"] = "Intervallo:",
            ["chk_autostart"] = "Avvia con Windows", ["chk_minimized"] = "Avvia ridotto nella tray (senza finestra)",
            ["set_language"] = "Lingua:",
            ["set_wowfolder"] = "Cartella WoW", ["tip_wowroot"] = "es. D:/WoW/World of Warcraft",
            ["btn_rescan"] = "Nuova scansione", ["set_targets_hint"] = "Versioni e account rilevati (spuntato = sincronizzato):",
            ["col_active"] = "Att.", ["col_version"] = "Versione", ["col_account"] = "Account", ["col_file"] = "File",
            ["hint_no_versions"] = "Nessuna versione di WoW trovata. Controlla il percorso — es. D:/WoW/World of Warcraft (cartella con _retail_, _anniversary_ ecc.).",
            ["hint_versions"] = "{0} versione/i rilevata/e. File in <Versione>\\WTF\\Account\\<Account>\\SavedVariables\\ForeverBlackListed.lua / TalnerelUI_Panel.lua",
            ["btn_clear"] = "Svuota", ["file_none"] = "nessun account", ["file_exists"] = "presente", ["file_new"] = "verrà creato",
            ["login_not"] = "Non connesso.", ["login_as"] = "Connesso come {0}.", ["admin_suffix"] = " (Admin)",
            ["token_empty"] = "Nessun token inserito.", ["token_check"] = "Verifica del token…", ["token_invalid"] = "Token non valido: {0}",
            ["dlg_browse"] = "Scegli la cartella WoW (es. D:/WoW/World of Warcraft)",
            ["tray_open"] = "Apri", ["tray_sync"] = "Sincronizza ora", ["tray_exit"] = "Esci",
            ["e_sync_start"] = "Sincronizzazione avviata — scarico la lista dal server…",
            ["e_server"] = "Server: {0} voci, {1} tombstone.",
            ["e_upload"] = "Upload al server ok: +{0} nuove, {1} aggiornate. Totale: {2} voci.",
            ["e_ms"] = "My-Social sincronizzati: {0} annunci, {1} post nella bacheca, {2} creatori, {3} profili, {4} incursioni, {5} membri.",
            ["e_ms_skip"] = "Sincronizzazione My-Social saltata: il server non ha ancora un endpoint /api/ms.",
            ["e_ms_err"] = "Sincronizzazione My-Social non riuscita: {0}",
            ["e_written"] = "{0}: {1} scritto",
            ["e_written_reload"] = " (WoW attivo — attivo in gioco dopo /reload).",
            ["e_write_err"] = "{0}: errore — {1} (riprova ogni minuto)",
            ["e_no_targets"] = "Nessuna destinazione configurata — solo upload al server.",
            ["e_not_logged"] = "Non connesso — inserisci il token API nelle impostazioni.",
            ["e_token_inv"] = "Token non valido — reinseriscilo.",
            ["e_sync_err"] = "Errore di sincronizzazione: {0}",
            ["e_pending_ok"] = "{0}: scritto — {1} voci.",
            ["e_pending_fail"] = "{0}: scrittura differita fallita — {1}",
            ["e_client_save"] = "{0}: salvataggio client rilevato — {1} voci pronte, /reload le carica.",
            ["e_live_fail"] = "{0}: aggiornamento live fallito — {1}",
            ["st_ok"] = "OK — {0} voci ({1})", ["st_suffix_running"] = " — WoW attivo, attivo dopo /reload",
            ["st_skip"] = "saltato", ["sum_ok"] = "OK alle {0} — {1} voci", ["sum_syncing"] = "Sincronizzazione… ", ["st_err"] = "Errore: {0}", ["sum_never"] = "mai",
        },
        ["esES"] = new()
        {
            ["tab_status"] = "Estado", ["tab_settings"] = "Configuración", ["tab_log"] = "Registro",
            ["srv_server"] = "Servidor:", ["srv_logged_in"] = "Sesión:", ["srv_last_sync"] = "Última sinc.:", ["srv_next_sync"] = "Próxima sinc.:", ["srv_result"] = "Resultado:",
            ["srv_targets"] = "Destinos (versiones / cuentas de WoW):",
            ["btn_sync_now"] = "Sincronizar ahora", ["btn_hide"] = "Ocultar en la bandeja",
            ["col_version_account"] = "Versión / Cuenta", ["col_status"] = "Estado",
            ["set_server"] = "Servidor", ["set_token"] = "Token de API", ["tip_token"] = "Pega tu token de API personal del panel",
            ["btn_apply"] = "Aplicar", ["btn_logout"] = "Cerrar sesión",
            ["set_sync"] = "Sincronización", ["set_interval"] = "Intervalo:",
            ["chk_autostart"] = "Iniciar con Windows", ["chk_minimized"] = "Iniciar minimizado en la bandeja (sin ventana)",
            ["set_language"] = "Idioma:",
            ["set_wowfolder"] = "Carpeta de WoW", ["tip_wowroot"] = "p. ej. D:/WoW/World of Warcraft",
            ["btn_rescan"] = "Volver a analizar", ["set_targets_hint"] = "Versiones y cuentas detectadas (marcado = se sincroniza):",
            ["col_active"] = "Act.", ["col_version"] = "Versión", ["col_account"] = "Cuenta", ["col_file"] = "Archivo",
            ["hint_no_versions"] = "No se encontraron versiones de WoW. Revisa la ruta — p. ej. D:/WoW/World of Warcraft (carpeta que contiene _retail_, _anniversary_, etc.).",
            ["hint_versions"] = "{0} versión(es) detectada(s). Archivo en <Versión>\\WTF\\Account\\<Cuenta>\\SavedVariables\\ForeverBlackListed.lua / TalnerelUI_Panel.lua",
            ["btn_clear"] = "Vaciar", ["file_none"] = "sin cuenta", ["file_exists"] = "presente", ["file_new"] = "se creará",
            ["login_not"] = "Sesión no iniciada.", ["login_as"] = "Sesión iniciada como {0}.", ["admin_suffix"] = " (Admin)",
            ["token_empty"] = "Sin token.", ["token_check"] = "Comprobando token…", ["token_invalid"] = "Token no válido: {0}",
            ["dlg_browse"] = "Elige la carpeta de WoW (p. ej. D:/WoW/World of Warcraft)",
            ["tray_open"] = "Abrir", ["tray_sync"] = "Sincronizar ahora", ["tray_exit"] = "Salir",
            ["e_sync_start"] = "Sincronización iniciada — cargando lista del servidor…",
            ["e_server"] = "Servidor: {0} entradas, {1} lápidas.",
            ["e_upload"] = "Subida al servidor ok: +{0} nuevas, {1} actualizadas. Total: {2} entradas.",
            ["e_ms"] = "My-Social sincronizado: {0} anuncios, {1} publicaciones en foros, {2} artesanos, {3} perfiles, {4} incursiones, {5} miembros.",
            ["e_ms_skip"] = "Se omitió la sincronización de My-Social: el servidor aún no tiene un punto final /api/ms.",
            ["e_ms_err"] = "Error en la sincronización de My-Social: {0}",
            ["e_written"] = "{0}: {1} escrito",
            ["e_written_reload"] = " (WoW activo — activo en el juego tras /reload).",
            ["e_write_err"] = "{0}: error — {1} (reintento cada minuto)",
            ["e_no_targets"] = "Sin destinos configurados — solo subida al servidor.",
            ["e_not_logged"] = "Sesión no iniciada — añade tu token de API en la configuración.",
            ["e_token_inv"] = "Token no válido — vuelve a introducirlo.",
            ["e_sync_err"] = "Error de sincronización: {0}",
            ["e_pending_ok"] = "{0}: escrito — {1} entradas.",
            ["e_pending_fail"] = "{0}: reintento de escritura fallido — {1}",
            ["e_client_save"] = "{0}: guardado del cliente detectado — {1} entradas listas, /reload las carga.",
            ["e_live_fail"] = "{0}: actualización en vivo fallida — {1}",
            ["st_ok"] = "OK — {0} entradas ({1})", ["st_suffix_running"] = " — WoW activo, activo tras /reload",
            ["st_skip"] = "omitido", ["sum_ok"] = "OK a las {0} — {1} entradas", ["sum_syncing"] = "Sincronizando… ", ["st_err"] = "Error: {0}", ["st_err"] = "Error: {0}", ["sum_never"] = "nunca",
        },
        ["esMX"] = new()
        {
            ["tab_status"] = "Estado", ["tab_settings"] = "Configuración", ["tab_log"] = "Registro",
            ["srv_server"] = "Servidor:", ["srv_logged_in"] = "Sesión:", ["srv_last_sync"] = "Última sinc.:", ["srv_next_sync"] = "Próxima sinc.:", ["srv_result"] = "Resultado:",
            ["srv_targets"] = "Destinos (versiones / cuentas de WoW):",
            ["btn_sync_now"] = "Sincronizar ahora", ["btn_hide"] = "Ocultar en la bandeja",
            ["col_version_account"] = "Versión / Cuenta", ["col_status"] = "Estado",
            ["set_server"] = "Servidor", ["set_token"] = "Token de API", ["tip_token"] = "Pega tu token de API personal del panel",
            ["btn_apply"] = "Aplicar", ["btn_logout"] = "Cerrar sesión",
            ["set_sync"] = "Sincronización", ["set_interval"] = "Intervalo:",
            ["chk_autostart"] = "Iniciar con Windows", ["chk_minimized"] = "Iniciar minimizado en la bandeja (sin ventana)",
            ["set_language"] = "Idioma:",
            ["set_wowfolder"] = "Carpeta de WoW", ["tip_wowroot"] = "p. ej. D:/WoW/World of Warcraft",
            ["btn_rescan"] = "Volver a analizar", ["set_targets_hint"] = "Versiones y cuentas detectadas (marcado = se sincroniza):",
            ["col_active"] = "Act.", ["col_version"] = "Versión", ["col_account"] = "Cuenta", ["col_file"] = "Archivo",
            ["hint_no_versions"] = "No se encontraron versiones de WoW. Revisa la ruta — p. ej. D:/WoW/World of Warcraft (carpeta que contiene _retail_, _anniversary_, etc.).",
            ["hint_versions"] = "{0} versión(es) detectada(s). Archivo en <Versión>\\WTF\\Account\\<Cuenta>\\SavedVariables\\ForeverBlackListed.lua / TalnerelUI_Panel.lua",
            ["btn_clear"] = "Vaciar", ["file_none"] = "sin cuenta", ["file_exists"] = "presente", ["file_new"] = "se creará",
            ["login_not"] = "Sesión no iniciada.", ["login_as"] = "Sesión iniciada como {0}.", ["admin_suffix"] = " (Admin)",
            ["token_empty"] = "Sin token.", ["token_check"] = "Comprobando token…", ["token_invalid"] = "Token no válido: {0}",
            ["dlg_browse"] = "Elige la carpeta de WoW (p. ej. D:/WoW/World of Warcraft)",
            ["tray_open"] = "Abrir", ["tray_sync"] = "Sincronizar ahora", ["tray_exit"] = "Salir",
            ["e_sync_start"] = "Sincronización iniciada — cargando lista del servidor…",
            ["e_server"] = "Servidor: {0} registros, {1} lápidas.",
            ["e_upload"] = "Subida al servidor ok: +{0} nuevos, {1} actualizados. Total: {2} registros.",
            ["e_ms"] = "My-Social sincronizado: {0} anuncios, {1} publicaciones en foros, {2} artesanos, {3} perfiles, {4} incursiones, {5} miembros.",
            ["e_ms_skip"] = "Se omitió la sincronización de My-Social: el servidor aún no tiene un punto final /api/ms.",
            ["e_ms_err"] = "Error en la sincronización de My-Social: {0}",
            ["e_written"] = "{0}: {1} escrito",
            ["e_written_reload"] = " (WoW activo — activo en el juego tras /reload).",
            ["e_write_err"] = "{0}: error — {1} (reintento cada minuto)",
            ["e_no_targets"] = "Sin destinos configurados — solo subida al servidor.",
            ["e_not_logged"] = "Sesión no iniciada — añade tu token de API en la configuración.",
            ["e_token_inv"] = "Token no válido — vuelve a introducirlo.",
            ["e_sync_err"] = "Error de sincronización: {0}",
            ["e_pending_ok"] = "{0}: escrito — {1} registros.",
            ["e_pending_fail"] = "{0}: reintento de escritura fallido — {1}",
            ["e_client_save"] = "{0}: guardado del cliente detectado — {1} registros listos, /reload los carga.",
            ["e_live_fail"] = "{0}: actualización en vivo fallida — {1}",
            ["st_ok"] = "OK — {0} registros ({1})", ["st_suffix_running"] = " — WoW activo, activo tras /reload",
            ["st_skip"] = "omitido", ["sum_ok"] = "OK a las {0} — {1} registros", ["sum_syncing"] = "Sincronizando… ", ["sum_never"] = "nunca",
        },
        ["ptBR"] = new()
        {
            ["tab_status"] = "Estado", ["tab_settings"] = "Configurações", ["tab_log"] = "Registro",
            ["srv_server"] = "Servidor:", ["srv_logged_in"] = "Conectado:", ["srv_last_sync"] = "Última sinc.:", ["srv_next_sync"] = "Próxima sinc.:", ["srv_result"] = "Resultado:",
            ["srv_targets"] = "Alvos (versões / contas do WoW):",
            ["btn_sync_now"] = "Sincronizar agora", ["btn_hide"] = "Ocultar na bandeja",
            ["col_version_account"] = "Versão / Conta", ["col_status"] = "Estado",
            ["set_server"] = "Servidor", ["set_token"] = "Token de API", ["tip_token"] = "Cole seu token de API pessoal do painel",
            ["btn_apply"] = "Aplicar", ["btn_logout"] = "Sair",
            ["set_sync"] = "Sincronização", ["set_interval"] = "Intervalo:",
            ["chk_autostart"] = "Iniciar com o Windows", ["chk_minimized"] = "Iniciar minimizado na bandeja (sem janela)",
            ["set_language"] = "Idioma:",
            ["set_wowfolder"] = "Pasta do WoW", ["tip_wowroot"] = "ex.: D:/WoW/World of Warcraft",
            ["btn_rescan"] = "Verificar novamente", ["set_targets_hint"] = "Versões e contas detectadas (marcado = será sincronizado):",
            ["col_active"] = "Ativ.", ["col_version"] = "Versão", ["col_account"] = "Conta", ["col_file"] = "Arquivo",
            ["hint_no_versions"] = "Nenhuma versão do WoW encontrada. Verifique o caminho — ex.: D:/WoW/World of Warcraft (pasta que contém _retail_, _anniversary_ etc.).",
            ["hint_versions"] = "{0} versão(ões) detectada(s). Arquivo em <Versão>\\WTF\\Account\\<Conta>\\SavedVariables\\ForeverBlackListed.lua / TalnerelUI_Panel.lua",
            ["btn_clear"] = "Limpar", ["file_none"] = "sem conta", ["file_exists"] = "presente", ["file_new"] = "será criado",
            ["login_not"] = "Não conectado.", ["login_as"] = "Conectado como {0}.", ["admin_suffix"] = " (Admin)",
            ["token_empty"] = "Nenhum token inserido.", ["token_check"] = "Verificando token…", ["token_invalid"] = "Token inválido: {0}",
            ["dlg_browse"] = "Escolha a pasta do WoW (ex.: D:/WoW/World of Warcraft)",
            ["tray_open"] = "Abrir", ["tray_sync"] = "Sincronizar agora", ["tray_exit"] = "Sair",
            ["e_sync_start"] = "Sincronização iniciada — baixando lista do servidor…",
            ["e_server"] = "Servidor: {0} entradas, {1} tombstones.",
            ["e_upload"] = "Upload ao servidor ok: +{0} novas, {1} atualizadas. Total: {2} entradas.",
            ["e_ms"] = "My-Social sincronizado: {0} anúncios, {1} postagens no fórum, {2} criadores, {3} perfis, {4} ataques, {5} membros.",
            ["e_ms_skip"] = "Sincronização My-Social ignorada: o servidor ainda não tem endpoint /api/ms.",
            ["e_ms_err"] = "Falha na sincronização do My-Social: {0}",
            ["e_written"] = "{0}: {1} gravado",
            ["e_written_reload"] = " (WoW ativo — ativo no jogo após /reload).",
            ["e_write_err"] = "{0}: erro — {1} (nova tentativa a cada minuto)",
            ["e_no_targets"] = "Nenhum alvo configurado — apenas upload ao servidor.",
            ["e_not_logged"] = "Não conectado — insira seu token de API nas configurações.",
            ["e_token_inv"] = "Token inválido — insira novamente.",
            ["e_sync_err"] = "Erro de sincronização: {0}",
            ["e_pending_ok"] = "{0}: gravado — {1} entradas.",
            ["e_pending_fail"] = "{0}: nova gravação falhou — {1}",
            ["e_client_save"] = "{0}: salvamento do cliente detectado — {1} entradas prontas, /reload as carrega.",
            ["e_live_fail"] = "{0}: atualização ao vivo falhou — {1}",
            ["st_ok"] = "OK — {0} entradas ({1})", ["st_suffix_running"] = " — WoW ativo, ativo após /reload",
            ["st_skip"] = "ignorado", ["sum_ok"] = "OK às {0} — {1} entradas", ["sum_syncing"] = "Sincronizando… ", ["sum_never"] = "nunca",
        },
        ["ruRU"] = new()
        {
            ["tab_status"] = "Статус", ["tab_settings"] = "Настройки", ["tab_log"] = "Журнал",
            ["srv_server"] = "Сервер:", ["srv_logged_in"] = "Вход:", ["srv_last_sync"] = "Последняя синхр.:", ["srv_next_sync"] = "Следующая синхр.:", ["srv_result"] = "Результат:",
            ["srv_targets"] = "Цели (версии / учётные записи WoW):",
            ["btn_sync_now"] = "Синхронизировать", ["btn_hide"] = "Скрыть в трей",
            ["col_version_account"] = "Версия / Учётная запись", ["col_status"] = "Статус",
            ["set_server"] = "Сервер", ["set_token"] = "API-токен", ["tip_token"] = "Вставьте личный API-токен с панели управления",
            ["btn_apply"] = "Применить", ["btn_logout"] = "Выйти",
            ["set_sync"] = "Синхронизация", ["set_interval"] = "Интервал:",
            ["chk_autostart"] = "Запускать с Windows", ["chk_minimized"] = "При автозапуске только в трей (без окна)",
            ["set_language"] = "Язык:",
            ["set_wowfolder"] = "Папка WoW", ["tip_wowroot"] = "напр. D:/WoW/World of Warcraft",
            ["btn_rescan"] = "Сканировать заново", ["set_targets_hint"] = "Найденные версии и учётные записи (галочка = синхронизируется):",
            ["col_active"] = "Вкл.", ["col_version"] = "Версия", ["col_account"] = "Учётная запись", ["col_file"] = "Файл",
            ["hint_no_versions"] = "Версии WoW не найдены. Проверьте путь — напр. D:/WoW/World of Warcraft (папка с _retail_, _anniversary_ и т.д.).",
            ["hint_versions"] = "Найдено версий: {0}. Файл: <Версия>\\WTF\\Account\\<Учётная запись>\\SavedVariables\\ForeverBlackListed.lua / TalnerelUI_Panel.lua",
            ["btn_clear"] = "Очистить", ["file_none"] = "нет учётной записи", ["file_exists"] = "есть", ["file_new"] = "будет создан",
            ["login_not"] = "Вход не выполнен.", ["login_as"] = "Вошли как {0}.", ["admin_suffix"] = " (Админ)",
            ["token_empty"] = "Токен не введён.", ["token_check"] = "Проверка токена…", ["token_invalid"] = "Неверный токен: {0}",
            ["dlg_browse"] = "Выберите папку WoW (напр. D:/WoW/World of Warcraft)",
            ["tray_open"] = "Открыть", ["tray_sync"] = "Синхронизировать", ["tray_exit"] = "Выход",
            ["e_sync_start"] = "Синхронизация началась — загрузка списка с сервера…",
            ["e_server"] = "Сервер: записей {0}, tombstones {1}.",
            ["e_upload"] = "Загрузка на сервер ok: +{0} новых, {1} обновлено. Всего: {2} записей.",
            ["e_ms"] = "Синхронизировано с My-Social: объявления {0}, сообщения на доске {1}, авторы {2}, профили {3}, рейды {4}, участники {5}.",
            ["e_ms_skip"] = "Синхронизация My-Social пропущена: на сервере еще нет конечной точки /api/ms.",
            ["e_ms_err"] = "Не удалось синхронизировать My-Social: {0}",
            ["e_written"] = "{0}: записано {1}",
            ["e_written_reload"] = " (WoW запущен — в игре после /reload).",
            ["e_write_err"] = "{0}: ошибка — {1} (повтор каждую минуту)",
            ["e_no_targets"] = "Цели не настроены — только загрузка на сервер.",
            ["e_not_logged"] = "Вход не выполнен — укажите API-токен в настройках.",
            ["e_token_inv"] = "Токен недействителен — введите заново.",
            ["e_sync_err"] = "Ошибка синхронизации: {0}",
            ["e_pending_ok"] = "{0}: записано — {1} записей.",
            ["e_pending_fail"] = "{0}: повторная запись не удалась — {1}",
            ["e_client_save"] = "{0}: обнаружена запись клиента — {1} записей готово, /reload загрузит их.",
            ["e_live_fail"] = "{0}: live-обновление не удалось — {1}",
            ["st_ok"] = "OK — {0} записей ({1})", ["st_suffix_running"] = " — WoW запущен, активно после /reload",
            ["st_skip"] = "пропущено", ["sum_ok"] = "OK в {0} — {1} записей", ["sum_syncing"] = "Синхронизация… ", ["st_err"] = "Ошибка: {0}", ["sum_never"] = "никогда",
        },
        ["koKR"] = new()
        {
            ["tab_status"] = "상태", ["tab_settings"] = "설정", ["tab_log"] = "로그",
            ["srv_server"] = "서버:", ["srv_logged_in"] = "로그인:", ["srv_last_sync"] = "마지막 동기화:", ["srv_next_sync"] = "다음 동기화:", ["srv_result"] = "결과:",
            ["srv_targets"] = "대상 (WoW 버전 / 계정):",
            ["btn_sync_now"] = "지금 동기화", ["btn_hide"] = "트레이로 숨기기",
            ["col_version_account"] = "버전 / 계정", ["col_status"] = "상태",
            ["set_server"] = "서버", ["set_token"] = "API 토큰", ["tip_token"] = "대시보드의 개인 API 토큰을 붙여넣으세요",
            ["btn_apply"] = "적용", ["btn_logout"] = "로그아웃",
            ["set_sync"] = "동기화", ["set_interval"] = "간격:",
            ["chk_autostart"] = "Windows 시작 시 실행", ["chk_minimized"] = "자동 시작 시 트레이로만 (창 없음)",
            ["set_language"] = "언어:",
            ["set_wowfolder"] = "WoW 폴더", ["tip_wowroot"] = "예: D:/WoW/World of Warcraft",
            ["btn_rescan"] = "다시 검색", ["set_targets_hint"] = "감지된 버전과 계정 (체크 = 동기화됨):",
            ["col_active"] = "사용", ["col_version"] = "버전", ["col_account"] = "계정", ["col_file"] = "파일",
            ["hint_no_versions"] = "WoW 버전을 찾지 못했습니다. 경로를 확인하세요 — 예: D:/WoW/World of Warcraft (_retail_, _anniversary_ 등이 있는 폴더).",
            ["hint_versions"] = "버전 {0}개 감지. 파일 위치: <버전>\\WTF\\Account\\<계정>\\SavedVariables\\ForeverBlackListed.lua / TalnerelUI_Panel.lua",
            ["btn_clear"] = "지우기", ["file_none"] = "계정 없음", ["file_exists"] = "있음", ["file_new"] = "새로 생성됨",
            ["login_not"] = "로그인되지 않음.", ["login_as"] = "{0}(으)로 로그인됨.", ["admin_suffix"] = " (관리자)",
            ["token_empty"] = "토큰이 입력되지 않음.", ["token_check"] = "토큰 확인 중…", ["token_invalid"] = "잘못된 토큰: {0}",
            ["dlg_browse"] = "WoW 폴더 선택 (예: D:/WoW/World of Warcraft)",
            ["tray_open"] = "열기", ["tray_sync"] = "지금 동기화", ["tray_exit"] = "종료",
            ["e_sync_start"] = "동기화 시작 — 서버 목록 불러오는 중…",
            ["e_server"] = "서버: 항목 {0}개, 툼스톤 {1}개.",
            ["e_upload"] = "서버 업로드 완료: 신규 +{0}, 갱신 {1}. 전체: {2}개 항목.",
            ["e_ms"] = "My-Social 동기화: {0} 광고, {1} 보드 게시물, {2} 공예가, {3} 프로필, {4} 습격, {5} 멤버.",
            ["e_ms_skip"] = "My-Social 동기화 건너뛰기: 서버에 아직 /api/ms 엔드포인트가 없습니다.",
            ["e_ms_err"] = "마이소셜 동기화 실패: {0}",
            ["e_written"] = "{0}: {1} 기록됨",
            ["e_written_reload"] = " (WoW 실행 중 — /reload 후 게임에 적용).",
            ["e_write_err"] = "{0}: 오류 — {1} (1분마다 재시도)",
            ["e_no_targets"] = "구성된 대상 없음 — 서버 업로드만 수행.",
            ["e_not_logged"] = "로그인되지 않음 — 설정에 API 토큰을 입력하세요.",
            ["e_token_inv"] = "토큰이 유효하지 않음 — 다시 입력하세요.",
            ["e_sync_err"] = "동기화 오류: {0}",
            ["e_pending_ok"] = "{0}: 기록됨 — 항목 {1}개.",
            ["e_pending_fail"] = "{0}: 재기록 실패 — {1}",
            ["e_client_save"] = "{0}: 클라이언트 저장 감지 — {1}개 항목 준비됨, /reload로 로드됩니다.",
            ["e_live_fail"] = "{0}: 실시간 업데이트 실패 — {1}",
            ["st_ok"] = "OK — 항목 {0}개 ({1})", ["st_suffix_running"] = " — WoW 실행 중, /reload 후 적용",
            ["st_skip"] = "건너뜀", ["sum_ok"] = "OK {0} — 항목 {1}개", ["sum_syncing"] = "동기화 중… ", ["st_err"] = "오류: {0}", ["sum_never"] = "없음",
        },
        ["zhCN"] = new()
        {
            ["tab_status"] = "状态", ["tab_settings"] = "设置", ["tab_log"] = "日志",
            ["srv_server"] = "服务器：", ["srv_logged_in"] = "登录：", ["srv_last_sync"] = "上次同步：", ["srv_next_sync"] = "下次同步：", ["srv_result"] = "结果：",
            ["srv_targets"] = "目标（魔兽世界版本/帐户）：",
            ["btn_sync_now"] = "立即同步", ["btn_hide"] = "隐藏到托盘",
            ["col_version_account"] = "版本/帐号", ["col_status"] = "状态",
            ["set_server"] = "服务器", ["set_token"] = "API令牌", ["tip_token"] = "从仪表板粘贴您的个人 API 令牌",
            ["btn_apply"] = "申请", ["btn_logout"] = "退出",
            ["set_sync"] = "同步", ["set_interval"] = "间隔：",
            ["chk_autostart"] = "从 Windows 开始", ["chk_minimized"] = "开始最小化到托盘（无窗口）",
            ["set_language"] = "语言：",
            ["set_wowfolder"] = "魔兽世界文件夹", ["tip_wowroot"] = "例如D:/WoW/魔兽世界",
            ["btn_rescan"] = "重新扫描", ["set_targets_hint"] = "检测到的版本和帐户（选中=将同步）：",
            ["col_active"] = "开", ["col_version"] = "版本", ["col_account"] = "账户", ["col_file"] = "文件",
            ["hint_no_versions"] = "未找到魔兽世界版本。检查路径 - 例如D:/WoW/魔兽世界（包含_retail_、_anniversary_等文件夹）。",
            ["hint_versions"] = "检测到 {0} 个版本。文件位于 <Version>\\WTF\\Account\\<Account>\\SavedVariables\\ForeverBlackListed.lua / TalnerelUI_Panel.lua",
            ["btn_clear"] = "清除", ["file_none"] = "没有帐户", ["file_exists"] = "现在", ["file_new"] = "将被创建",
            ["login_not"] = "未登录。", ["login_as"] = "以 {0} 身份登录。", ["admin_suffix"] = "（管理员）",
            ["token_empty"] = "没有输入令牌。", ["token_check"] = "正在检查令牌...", ["token_invalid"] = "无效令牌：{0}",
            ["dlg_browse"] = "选择 WoW 文件夹（例如 D:/WoW/World of Warcraft）",
            ["tray_open"] = "打开", ["tray_sync"] = "立即同步", ["tray_exit"] = "退出",
            ["e_sync_start"] = "同步开始 — 正在获取服务器列表...",
            ["e_server"] = "服务器：{0} 个条目，{1} 个逻辑删除。",
            ["e_upload"] = "服务器上传正常：+{0} 新，{1} 已更新。总计：{2} 条。",
            ["e_ms"] = "My-Social 已同步：{0} 个广告、{1} 个论坛帖子、{2} 个工匠、{3} 个个人资料、{4} 个突袭、{5} 个成员。",
            ["e_ms_skip"] = "我的社交同步已跳过：服务器尚无 /api/ms 端点。",
            ["e_ms_err"] = "我的社交同步失败：{0}",
            ["e_written"] = "{0}：已写入{1}",
            ["e_written_reload"] = "（魔兽世界运行 - /重新加载后在游戏中活跃）。",
            ["e_write_err"] = "{0}：错误 — {1}（每分钟重试）",
            ["e_no_targets"] = "未配置目标 — 仅服务器上传。",
            ["e_not_logged"] = "未登录 - 请在设置中输入您的 API 令牌。",
            ["e_token_inv"] = "令牌无效 - 请重新输入。",
            ["e_sync_err"] = "同步错误：{0}",
            ["e_pending_ok"] = "{0}：已写 — {1} 条。",
            ["e_pending_fail"] = "{0}：写入重试失败 — {1}",
            ["e_client_save"] = "{0}：检测到客户端保存 — {1} 个条目已准备好，/reload 加载它们。",
            ["e_live_fail"] = "{0}：实时更新失败 — {1}",
            ["st_ok"] = "好的 — {0} 条 ({1})", ["st_suffix_running"] = "— WoW 正在运行，/reload 后处于活动状态",
            ["st_skip"] = "跳过", ["sum_ok"] = "确定，位于 {0} — {1} 条", ["sum_syncing"] = "正在同步...", ["st_err"] = "错误：{0}", ["sum_never"] = "从不",
        },
        ["zhTW"] = new()
        {
            ["tab_status"] = "狀態", ["tab_settings"] = "設定", ["tab_log"] = "紀錄",
            ["srv_server"] = "伺服器：", ["srv_logged_in"] = "登入：", ["srv_last_sync"] = "上次同步：", ["srv_next_sync"] = "下次同步：", ["srv_result"] = "結果：",
            ["srv_targets"] = "目標（魔獸世界版本/帳號）：",
            ["btn_sync_now"] = "立即同步", ["btn_hide"] = "隱藏到托盤",
            ["col_version_account"] = "版本/帳號", ["col_status"] = "狀態",
            ["set_server"] = "伺服器", ["set_token"] = "API令牌", ["tip_token"] = "從儀表板貼上您的個人 API 令牌",
            ["btn_apply"] = "申請", ["btn_logout"] = "退出",
            ["set_sync"] = "同步", ["set_interval"] = "間隔：",
            ["chk_autostart"] = "從 Windows 開始", ["chk_minimized"] = "開始最小化到托盤（無視窗）",
            ["set_language"] = "語言：",
            ["set_wowfolder"] = "魔獸世界資料夾", ["tip_wowroot"] = "例如D:/WoW/魔獸世界",
            ["btn_rescan"] = "重新掃描", ["set_targets_hint"] = "偵測到的版本和帳戶（選取=將同步）：",
            ["col_active"] = "開", ["col_version"] = "版本", ["col_account"] = "帳戶", ["col_file"] = "文件",
            ["hint_no_versions"] = "未找到魔獸世界版本。檢查路徑 - 例如D:/WoW/魔獸世界（包含_retail_、_anniversary_等資料夾）。",
            ["hint_versions"] = "偵測到 {0} 個版本。文件位於 <Version>\\WTF\\Account\\<Account>\\SavedVariables\\ForeverBlackListed.lua / TalnerelUI_Panel.lua",
            ["btn_clear"] = "清除", ["file_none"] = "沒有帳戶", ["file_exists"] = "現在", ["file_new"] = "將被創建",
            ["login_not"] = "未登入。", ["login_as"] = "以 {0} 身分登入。", ["admin_suffix"] = "（管理員）",
            ["token_empty"] = "沒有輸入令牌。", ["token_check"] = "正在檢查令牌...", ["token_invalid"] = "無效令牌：{0}",
            ["dlg_browse"] = "選擇 WoW 資料夾（例如 D:/WoW/World of Warcraft）",
            ["tray_open"] = "打開", ["tray_sync"] = "立即同步", ["tray_exit"] = "退出",
            ["e_sync_start"] = "同步開始 — 正在取得伺服器清單...",
            ["e_server"] = "伺服器：{0} 個項目，{1} 個邏輯刪除。",
            ["e_upload"] = "伺服器上傳正常：+{0} 新，{1} 已更新。總計：{2} 條。",
            ["e_ms"] = "My-Social 已同步：{0} 個廣告、{1} 個論壇貼文、{2} 個工匠、{3} 個個人資料、{4} 個突襲、{5} 個成員。",
            ["e_ms_skip"] = "我的社交同步已跳過：伺服器尚無 /api/ms 端點。",
            ["e_ms_err"] = "我的社交同步失敗：{0}",
            ["e_written"] = "{0}：已寫入{1}",
            ["e_written_reload"] = "（魔獸世界運行 - /重新加載後在遊戲中活躍）。",
            ["e_write_err"] = "{0}：錯誤 — {1}（每分鐘重試）",
            ["e_no_targets"] = "未配置目標 — 僅伺服器上傳。",
            ["e_not_logged"] = "未登入 - 請在設定中輸入您的 API 令牌。",
            ["e_token_inv"] = "令牌無效 - 請重新輸入。",
            ["e_sync_err"] = "同步錯誤：{0}",
            ["e_pending_ok"] = "{0}：已寫 — {1} 條。",
            ["e_pending_fail"] = "{0}：寫入重試失敗 — {1}",
            ["e_client_save"] = "{0}：偵測到用戶端儲存 — {1} 個項目已準備好，/reload 載入它們。",
            ["e_live_fail"] = "{0}：即時更新失敗 — {1}",
            ["st_ok"] = "好的 — {0} 條 ({1})", ["st_suffix_running"] = "— WoW 正在運行，/reload 後處於活動狀態",
            ["st_skip"] = "跳過", ["sum_ok"] = "確定，位於 {0} — {1} 條", ["sum_syncing"] = "正在同步...", ["st_err"] = "錯誤：{0}", ["sum_never"] = "從不",
        },
    };
}
