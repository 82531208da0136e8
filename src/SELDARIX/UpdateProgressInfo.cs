/*
 * Immutable snapshot of progress state: a message, whether it is visible, and either an
 * indeterminate state or a percentage.
 */
namespace SELDARIX
{
    public sealed class UpdateProgressInfo
    {
        /// <summary>
        /// By default progress is indeterminate with Percent 0.
        /// </summary>
        public UpdateProgressInfo(string message, bool isVisible, bool isIndeterminate = true, int percent = 0)
        {
            Message = message;
            IsVisible = isVisible;
            IsIndeterminate = isIndeterminate;
            Percent = percent;
        }

        public string Message { get; }
        public bool IsVisible { get; }
        public bool IsIndeterminate { get; }
        public int Percent { get; }
    }
}
