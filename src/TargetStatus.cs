namespace FblSyncTool;

/// <summary>One row of the Status tab: a sync target and the outcome of its last write.</summary>
public sealed class TargetStatus : System.ComponentModel.INotifyPropertyChanged
{
    private string _status = "";
    public string Label { get; set; } = "";
    public string Path { get; set; } = "";
    /// <summary>
    /// Raises PropertyChanged, because the engine sets it on rows the Status tab already shows.
    /// </summary>
    public string Status { get => _status; set { _status = value; PropertyChanged?.Invoke(this, new(nameof(Status))); } }
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
}
