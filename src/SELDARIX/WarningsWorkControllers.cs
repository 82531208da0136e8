using System;
using System.Threading.Tasks;

namespace SELDARIX
{
    /// <summary>
    /// Базовый класс для обработки всех предупреждений
    /// Раньше предупреждения были - независимыми окнами, спозиционированными внутри MainWindow
    /// В Avalonia сейчас все - в одном общем окне
    /// Ниже - реализация резозданной логики реализации этих предупреждений
    /// 
    /// Включает в себя: флаги состояния +  работа с окном.
    /// Ожидает Func делегат - показа окна предупреждения.
    /// </summary>
    public abstract class WarningDialogControllerBase
    {
        /// <summary>
        /// Arguments are title, text, flag visibility and initial flag state; the result true means
        /// "do not show again".
        /// </summary>
        protected readonly Func<string?, string?, bool, bool, Task<bool?>> _showDialogAsync;
        public bool ShowOnce { get; protected set; }
        public bool DoNotShowAgain { get; protected set; }
        public bool IsWindowWasShown { get; protected set; }

        protected WarningDialogControllerBase(Func<string?, string?, bool, bool, Task<bool?>> showDialogAsync)
        {
            // Fails fast, so later calls never have to check the delegate for null.
            _showDialogAsync = showDialogAsync ?? throw new ArgumentNullException(nameof(showDialogAsync));
            ShowOnce = false;
            DoNotShowAgain = false;
            IsWindowWasShown = false;
        }

        // публичный метод для сброса состояния "показано" (если нужно)
        public void ResetShownFlag() => IsWindowWasShown = false;

        /// <summary>
        /// showDialogAsync - Внешний метод-делегат, который выполняет операцию 
        /// </summary>
        protected async Task ShowWindowWithFlagsCheckAsync(bool trueWarning_falseInfo, string text, bool flagVisible, bool initialFlagState)
        {
            if (CheckFlags())
                return;

            // CheckFlags is evaluated before the await and the flags are set after it, so two
            // overlapping calls can both show the dialog.
            var result = await _showDialogAsync(trueWarning_falseInfo ? "Предупреждение" : "Информация", text, flagVisible, initialFlagState);

            // Set only after the dialog has closed, so a dialog that throws does not count as
            // shown.
            IsWindowWasShown = true;
            // если пользователь попросил "больше не показывать" — устанавливаем флаг
            if (result == true) DoNotShowAgain = true;
        }

        private bool CheckFlags()
        {
            // если окно должно показаться один раз и уже показывалось — выход
            if (ShowOnce && IsWindowWasShown) return true;

            // если пользователь отключил показ — выход
            if (DoNotShowAgain) return true;

            return false;
        }
    }

    /// <summary>
    /// Предупреждение про нулевые значения амплитуды.
    /// Условия show
    /// - если заканчивается работа с шаблоном (для точек с нулевой амплитудой, можно показать это предупреждение - в случае неправильного оформления) - else
    /// - нажали на кнопку задания "шума" - else
    /// - словили ошибку на операциях, которые не возможны с этой точкой без задания значения шума.
    /// </summary>
    public class ZeroAmplWarningController : WarningDialogControllerBase
    {
        private const string defText = "Для нулевых значений амплитуды вибропараметра, в ячейку\n"
                                       + "\"Предельное отклонение, %\" вводится значение предельной\n"
                                       + "абсолютной погрешности, т.е. предельного уровня шума для\n"
                                       + "амплитуды = 0, в единицах измерения выходного значения (мА, В, пКл).\n"
                                       + "Значение в ячейке \"Нелинейность АХ, %\" при этом игнорируется.";

        private readonly string _textForTemplate;
        private readonly string _textDefault;

        public ZeroAmplWarningController(Func<string?, string?, bool, bool, Task<bool?>> showDialogAsync)
            : base(showDialogAsync)
        {
            // Both texts share one shown flag, so after a template warning the default text is not
            // shown either, until ResetShownFlag is called.
            ShowOnce = true;

            // This is defText with a leading sentence about the template.
            _textForTemplate = "В шаблоне обнаружены точки с нулевым значением амплитуды.\n\n"
                              + "Для нулевых значений амплитуды вибропараметра, в ячейку\n"
                              + "\"Предельное отклонение, %\" вводится значение предельной\n"
                              + "абсолютной погрешности, т.е. предельного уровня шума для\n"
                              + "амплитуды = 0, в единицах измерения выходного значения (мА, В, пКл).\n"
                              + "Значение в ячейке \"Нелинейность АХ, %\" при этом игнорируется.";

            _textDefault = defText;
        }

        public async Task ShowAsync(bool isNeedShowForTemplateOpen)
        {
            if (isNeedShowForTemplateOpen)
                await ShowWindowWithFlagsCheckAsync(false, _textForTemplate, true, false);
            else
                await ShowWindowWithFlagsCheckAsync(false, _textDefault, true, false);
        }
    }

    /// <summary>
    /// Предупреждение про базовую частоту
    /// 
    /// Флаги
    /// - isWindowWasShown - не показывалось
    /// </summary>
    public class BasePointWarningController : WarningDialogControllerBase
    {
        private const string defText = "Коэффициент преобразования на базовой частоте\n" +
                                        "должен использоваться только для датчиков, у которых\n" +
                                        "не задан нормированный коэффициент преобразования.\n\n" +
                                        "Если для датчика задан нормированный коэффициент -\n" +
                                        "используйте заданный коэффициент преобразования.";

        public BasePointWarningController(Func<string?, string?, bool, bool, Task<bool?>> showDialogAsync)
            : base(showDialogAsync)
        {
            // Shown once per instance unless ResetShownFlag is called.
            ShowOnce = true;
        }

        public async Task ShowAsync()
        {
            await ShowWindowWithFlagsCheckAsync(false, defText, true, false);
        }
    }
}
