/*
 * Defines the numeric limits and error codes used when checking template forms and tables, and
 * turns an error code carried in an exception message back into Russian text for the user.
 * Validators throw with ErrorCode.ToString() as the message.
 * ProcessErrorCode_InExMessage_And_GetExceptionMessage matches that exact text, and
 * GetTableColumnName supplies the header of a table column by index.
 */
namespace ReportsTemplatesWorks
{
    public static class Validation
    {
        public const double MinAmplNonZero = 0.01;
        public const double MinDelayValue = 1.0;
        /// <summary>
        /// For the base frequency both limits are inclusive: 2 and 10000 pass, while 1.99 fails.
        /// </summary>
        public const double MinFreqValue = 2.0;
        public const double MaxFreqValue = 10000.0;
        public const decimal DefaultFreqValue = 79.6M;

        /// <summary>
        /// Only the member names matter here: they travel as exception message text and are matched
        /// back through nameof.
        /// </summary>
        public enum ErrorCode
        {
            LabelEmpty,
            ParameterNotSet,
            DetectorNotSet,
            InterfaceNotSet,
            ChannelDetectorNotSet,
            CurrentICPNotSet,
            CoefficientNotSet,
            CoeffTypeNotSet,
            WrongBaseFreq,
            TablesEmpty,
            EmptyValue,
            LessZero,
            WrongDelay,
            WrongFreq,
            ParseError,
            PlusLessMinus,
            BasePointNotSet,
            BasePointTooMany
        }

        /// <summary>
        /// Switches on the whole message text. The six cell-level codes (EmptyValue, LessZero,
        /// WrongDelay, WrongFreq, ParseError, PlusLessMinus) get the cell hint prepended when
        /// printCheckCellMessage is true, and form-level codes ignore the flag. Any other message,
        /// such as a system exception's text, comes back unchanged.
        /// </summary>
        public static string ProcessErrorCode_InExMessage_And_GetExceptionMessage(string exMessage, bool printCheckCellMessage)
        {
            string checkCellMessage = printCheckCellMessage ? "Проверьте значение в выделенной ячейке таблицы:\n" : "";
            switch (exMessage)
            {
                case nameof(ErrorCode.LabelEmpty):
                    return "Не задано название шаблона";
                case nameof(ErrorCode.ParameterNotSet):
                    return "Не задано поле «Режим» в Параметрах задания вибрации";
                case nameof(ErrorCode.DetectorNotSet):
                    return "Не задано поле «Детектор» в Параметрах задания вибрации";
                case nameof(ErrorCode.InterfaceNotSet):
                    return "Не задано поле «Канал» в Параметрах измерительного канала";
                case nameof(ErrorCode.ChannelDetectorNotSet):
                    return "Не задано поле «Детектор» в Параметрах измерительного канала";
                case nameof(ErrorCode.CurrentICPNotSet):
                    return "Не задано поле «Ток ICP» в Параметрах измерительного канала";
                case nameof(ErrorCode.CoefficientNotSet):
                    return "Не задан Коэффициент преобразования";
                case nameof(ErrorCode.CoeffTypeNotSet):
                    return "Не выбран тип коэффициента преобразования (заданный или на базовой частоте)";
                case nameof(ErrorCode.WrongBaseFreq):
                    // The limits are formatted as doubles with the current culture, so 2.0 prints
                    // as 2 and 10000.0 prints as 10000.
                    return "Базовая частота должна быть в диапазоне от " + MinFreqValue.ToString() + " до " + MaxFreqValue.ToString() + " Гц";
                case nameof(ErrorCode.TablesEmpty):
                    return "Не добавлено ни одной строки в таблицах Амплитуда и АЧХ";
                case nameof(ErrorCode.EmptyValue):
                    return checkCellMessage + "Значение не должно быть пустым";
                case nameof(ErrorCode.LessZero):
                    return checkCellMessage + "Значение должно быть больше или равно 0";
                case nameof(ErrorCode.WrongDelay):
                    return checkCellMessage + "Задержка должна быть больше или равна " + MinDelayValue.ToString() + " с";
                case nameof(ErrorCode.WrongFreq):
                    return checkCellMessage + "Частота должна быть в диапазоне от " + MinFreqValue.ToString() + " до " + MaxFreqValue.ToString() + " Гц";
                case nameof(ErrorCode.ParseError):
                    return checkCellMessage + "Значение должно быть числом";
                case nameof(ErrorCode.PlusLessMinus):
                    return checkCellMessage + "Нижний предел должен быть меньше верхнего предела";
                case nameof(ErrorCode.BasePointNotSet):
                    return "Не выбрана базовая точка для АЧХ";
                case nameof(ErrorCode.BasePointTooMany):
                    return "Выбрано больше одной базовой точки для АЧХ";
                default:
                    return exMessage;
            }
        }

        /// <summary>
        /// The amplitude table has six columns and the other table has seven. An index outside the
        /// chosen array returns an empty string instead of throwing: for example, (false, 5) gives
        /// the base-point column, while (true, 6) gives "".
        /// </summary>
        public static string GetTableColumnName(bool isAmplitudeTable, int columnIndex)
        {
            string[] columnNames = isAmplitudeTable
                ? new string[] { "Вибропараметр", "Нелинейность АХ, %", "Предельное отклонение, %", "Задержка", "Диапазон значений", "Значение" }
                : new string[] { "Частота", "Вибропараметр", "Нижний предел, %", "Верхний предел, %", "Задержка", "Базовая точка", "Значение" };

            if (columnIndex < 0 || columnIndex >= columnNames.Length)
                return "";

            return columnNames[columnIndex];
        }
    }
}
