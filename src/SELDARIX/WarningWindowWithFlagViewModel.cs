namespace SELDARIX
{
    /// <summary>
    /// ViewModel для окна предупреждения.
    /// Отвечает за состояние и команды,
    /// результат устанавливается в свойство DialogResult, за которым следит View.
    /// </summary>
    public class WarningWindowWithFlagViewModel : ViewModelBase
    {
        private bool _doNotShowAgain;

        public WarningWindowWithFlagViewModel(string title, string message, bool flagVisible, bool initialFlagState = false)
        {
            WindowTitle = title;
            Message = message;
            FlagVisible = flagVisible;
            _doNotShowAgain = initialFlagState;

            // OK returns the checkbox state, so confirming with the box unchecked yields false,
            // the same as Cancel.
            OkCommand = new RelayCommand(() =>
            {
                DialogResult = DoNotShowAgain;
            });

            CancelCommand = new RelayCommand(() =>
            {
                // Cancel never sets "do not show again", whatever the checkbox state.
                DialogResult = false;
            });
        }

        // Доменные свойства, никакого файлового ввода-вывода
        public string WindowTitle { get; }
        public string Message { get; }
        /// <summary>
        /// When this is false the checkbox is hidden, but the initial state is still returned on
        /// OK.
        /// </summary>
        public bool FlagVisible { get; }
        
        public bool DoNotShowAgain
        {
            get => _doNotShowAgain;
            set => SetProperty(ref _doNotShowAgain, value);
        }

        // Используется View для закрытия диалога с bool результатом (true = больше не показывать)
        public bool DialogResult { get; private set; }

        // Команды
        public RelayCommand OkCommand { get; }
        public RelayCommand CancelCommand { get; }
    }
}
