/*
 * Holds the state of a progress indicator and raises PropertyChanged after each assignment so that
 * bindings refresh; the helper methods only set the properties.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SELDARIX;

public class ProgressViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Starts hidden and indeterminate at 0 percent, with a default message.
    /// </summary>
    private string _message = "Выполняется работа...";
    private bool _isVisible;
    private bool _isIndeterminate = true;
    private int _percent;

    public string Message
    {
        get => _message;
        // Raises a notification even when the new value equals the old one.
        set { _message = value; OnPropertyChanged(nameof(Message)); }
    }

    public bool IsVisible
    {
        get => _isVisible;
        set { _isVisible = value; OnPropertyChanged(nameof(IsVisible)); }
    }

    public bool IsIndeterminate
    {
        get => _isIndeterminate;
        set { _isIndeterminate = value; OnPropertyChanged(nameof(IsIndeterminate)); }
    }

    public int Percent
    {
        get => _percent;
        set { _percent = value; OnPropertyChanged(nameof(Percent)); }
    }

    public void Show() => IsVisible = true;
    public void Hide() => IsVisible = false;

    public void SetMessage(string message) => Message = message;

    /// <summary>
    /// Sets both values in this order, which raises two separate notifications.
    /// </summary>
    public void SetProgress(bool isIndeterminate, int percent)
    {
        IsIndeterminate = isIndeterminate;
        Percent = percent;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
