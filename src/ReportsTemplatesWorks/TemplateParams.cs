/*
 * Holds the editable state of a template or report settings form as bindable properties. Each
 * combo box is stored as an index into a static item array, with -1 meaning nothing is chosen.
 * SetParametersFrom loads a Settings object through the public setters, so every notification
 * fires. ValidateParameters throws an Exception whose message is a Validation.ErrorCode name.
 * GetParameters builds a new Settings from these properties and the shared report settings, either
 * for a template or for a report.
 */
using System;
using TorvaDor;

namespace ReportsTemplatesWorks
{
    /// <summary>
    /// Every setter stores the value before it notifies, so handlers always read the new value.
    /// </summary>
    public class TemplateParams : System.ComponentModel.INotifyPropertyChanged
    {
        #region Поля / Свойства дизайнерской поверхности формы
        #region Название Образца СИ:
        private string _TextBoxLabel;
        public string TextBoxLabel
        {   // Свойство-делегат
            get { return _TextBoxLabel; }
            set
            {
                _TextBoxLabel = value;
                OnPropertyChanged(nameof(TextBoxLabel));
            }
        }
        #endregion

        #region Параметры задания вибрации (Параметры контроля, Детектор):
        /// <summary>
        /// The array is shared with Settings, so its items and their order come from there.
        /// GetParameters casts the index to Settings.ParameterValues, so each position must match
        /// that enum.
        /// </summary>
        public static readonly string[] ComboBoxParameterItems = Settings.ParameterItems;
        private int _ComboBoxParameterIndex;
        public int ComboBoxParameterIndex
        {   // Свойство-делегат
            get { return _ComboBoxParameterIndex; }
            set
            {
                _ComboBoxParameterIndex = value;
                OnPropertyChanged(nameof(ComboBoxParameterIndex));
            }
        }

        /// <summary>
        /// GetParameters casts the position in this list to Settings.DetectorValues.
        /// </summary>
        public static readonly string[] ComboBoxDetectorItems = new string[] { "СКЗ", "Размах", "Амплитуда" };
        private int _ComboBoxDetectorIndex;
        public int ComboBoxDetectorIndex
        {   // Свойство-делегат
            get { return _ComboBoxDetectorIndex; }
            set
            {
                _ComboBoxDetectorIndex = value;
                OnPropertyChanged(nameof(ComboBoxDetectorIndex));
            }
        }
        #endregion

        #region Параметры измерительного канала (Канал, Детектор, ICP):
        /// <summary>
        /// Item order must line up with Settings.InterfaceValues, because the index is compared
        /// with (int)InterfaceValues.ICP and is also cast to that enum.
        /// </summary>
        public static readonly string[] ComboBoxInterfaceItems = new string[] { "ICP", "4-20 мА", "Напряжение", "Заряд" };
        private int _ComboBoxInterfaceIndex;
        public int ComboBoxInterfaceIndex
        {   // Свойство-делегат
            get { return _ComboBoxInterfaceIndex; }
            set
            {
                _ComboBoxInterfaceIndex = value;
                OnPropertyChanged(nameof(ComboBoxInterfaceIndex));
                // IsICPChannelSelected is computed from this field, so it is notified here, and
                // InterfaceOrCoefficientChanged is raised after it.
                OnPropertyChanged(nameof(IsICPChannelSelected));
                OnInterfaceOrCoefficientChanged();
            }
        }

        /// <summary>
        /// Recomputed on each read; an index of -1 (nothing chosen) gives false.
        /// </summary>
        public bool IsICPChannelSelected => _ComboBoxInterfaceIndex == (int)Settings.InterfaceValues.ICP;

        /// <summary>
        /// This list has a fourth item that the vibration detector list lacks, and its index is
        /// cast to Settings.ChannelDetectorValues.
        /// </summary>
        public static readonly string[] ComboBoxChannelDetectorItems = new string[] { "СКЗ", "Размах", "Амплитуда", "Постоянное значение" };
        private int _ComboBoxChannelDetectorIndex;
        public int ComboBoxChannelDetectorIndex
        {   // Свойство-делегат / проксирующее свойство
            get { return _ComboBoxChannelDetectorIndex; }
            set
            {
                _ComboBoxChannelDetectorIndex = value;
                OnPropertyChanged(nameof(ComboBoxChannelDetectorIndex));
            }
        }

        /// <summary>
        /// The ICP current only matters for the ICP interface. SetParametersFrom sets it to -1 for
        /// any other interface, ValidateParameters requires it only for ICP, and GetParameters
        /// writes CurrentICPValues.Unknown otherwise.
        /// </summary>
        public static readonly string[] ComboBoxCurrentICPItems = new string[] { "Заданный на вибростенде", "3 мА", "6 мА", "9 мА" };
        private int _ComboBoxCurrentICPIndex;
        public int ComboBoxCurrentICPIndex
        {   // Свойство-делегат
            get { return _ComboBoxCurrentICPIndex; }
            set
            {
                _ComboBoxCurrentICPIndex = value;
                OnPropertyChanged(nameof(ComboBoxCurrentICPIndex));
            }
        }
        #endregion

        #region Коэффициент преобразования вибрации: NumericUpDown и RadioButton

        /// <summary>
        /// Nullable. GetNumericUpDownCoefficient_AsDouble reads null as 0.1, while
        /// ValidateParameters rejects null in entered-coefficient mode.
        /// </summary>
        private decimal? _NumericUpDownCoefficient;
        public decimal? NumericUpDownCoefficient
        {   // Свойство-делегат
            get { return _NumericUpDownCoefficient; }
            set { _NumericUpDownCoefficient = value; 
                
                OnPropertyChanged(nameof(NumericUpDownCoefficient));
                // Raises InterfaceOrCoefficientChanged after PropertyChanged, in the same way as
                // the interface setter.
                OnInterfaceOrCoefficientChanged();
            }
        }

        /// <summary>
        /// Forms a radio pair with UseBasePointCoefficientRadioButton, but neither setter clears
        /// the other. When both are false, ValidateParameters reports CoeffTypeNotSet; when both
        /// are true, the entered branch is checked first.
        /// </summary>
        private bool _UseEnteredCoefficientRadioButton;
        public bool UseEnteredCoefficientRadioButton
        {
            get { return _UseEnteredCoefficientRadioButton; }
            set
            {
                _UseEnteredCoefficientRadioButton = value;
                OnPropertyChanged(nameof(UseEnteredCoefficientRadioButton));
            }
        }

        private bool _UseBasePointCoefficientRadioButton;
        public bool UseBasePointCoefficientRadioButton
        {
            get { return _UseBasePointCoefficientRadioButton; }
            set
            {
                // Choosing base-point mode clears the range-switch check box through its setter,
                // so that property's PropertyChanged fires too; setting false leaves the check box
                // as it is.
                if (value == true)
                    MeasRangeSwitchCheckBox = false;

                _UseBasePointCoefficientRadioButton = value;
                OnPropertyChanged(nameof(UseBasePointCoefficientRadioButton));
                // IsCoefficientInputEnabled is derived from this field, so it has to be notified
                // here.
                OnPropertyChanged(nameof(IsCoefficientInputEnabled));
            }
        }

        /// <summary>
        /// True whenever base-point mode is off, so the input is enabled in entered mode and also
        /// when neither mode is chosen.
        /// </summary>
        public bool IsCoefficientInputEnabled => !_UseBasePointCoefficientRadioButton;
        #endregion

        #region Базовая частота: NumericUpDown
        /// <summary>
        /// ValidateParameters range-checks NumericUpDownBaseX against the frequency limits in
        /// Validation.
        /// </summary>
        private decimal? _NumericUpDownBaseX;
        public decimal? NumericUpDownBaseX
        {   // Свойство-делегат
            get { return _NumericUpDownBaseX; }
            set
            {
                _NumericUpDownBaseX = value;
                OnPropertyChanged(nameof(NumericUpDownBaseX));
            }
        }

        private decimal? _NumericUpDownBaseY;
        public decimal? NumericUpDownBaseY
        {   // Свойство-делегат
            get { return _NumericUpDownBaseY; }
            set
            {
                _NumericUpDownBaseY = value;
                OnPropertyChanged(nameof(NumericUpDownBaseY));
            }
        }

        private decimal? _NumericUpDownBaseZ;
        public decimal? NumericUpDownBaseZ
        {   // Свойство-делегат
            get { return _NumericUpDownBaseZ; }
            set
            {
                _NumericUpDownBaseZ = value;
                OnPropertyChanged(nameof(NumericUpDownBaseZ));
            }
        }
        #endregion

        #region Переключение диапазона измерений: CheckBox и NumericUpDown (# диапазон 1/10 В перед + после)
        private bool _MeasRangeSwitchCheckBox;
        public bool MeasRangeSwitchCheckBox // CheckBox
        {   // Свойство-делегат
            get { return _MeasRangeSwitchCheckBox; }
            set
            {
                _MeasRangeSwitchCheckBox = value;
                OnPropertyChanged(nameof(MeasRangeSwitchCheckBox));
            }
        }

        /// <summary>
        /// These are plain auto-properties, so setting them raises no PropertyChanged.
        /// SetParametersFrom resets all four to 0.
        /// </summary>
        public decimal NumericUpDownRangeDown { get; set; } // NumericUpDown
        public decimal NumericUpDownRangeUp { get; set; } // NumericUpDown

        public decimal NumericUpDownElectroDown { get; set; } // NumericUpDown
        public decimal NumericUpDownElectroUp { get; set; } // NumericUpDown
        #endregion
        #endregion

        #region Содержимое этого файла: Auto-Hookup, функции установки/получения параметров, валидации и другое
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event carries no arguments; handlers read the current interface index and
        /// coefficient from this object.
        /// </summary>
        public event Action InterfaceOrCoefficientChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // When there are no subscribers, the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private void OnInterfaceOrCoefficientChanged()
        {
            InterfaceOrCoefficientChanged?.Invoke();
        }

        /// <summary>
        /// Chooses the data source in GetParameters: Template takes the name and coefficient from
        /// the form, and Report takes them from the passed report settings.
        /// </summary>
        public enum SettingsInterpretation { Template, Report }


        /// <summary>
        /// All combo indexes start at -1 and both coefficient modes start false, so validation
        /// fails until they are chosen. The base frequency default of 0.1 is below
        /// Validation.MinFreqValue (2), so it fails with WrongBaseFreq until it is changed.
        /// </summary>
        public TemplateParams()
        {
            this._TextBoxLabel = "";
            this._ComboBoxParameterIndex = -1;
            this._ComboBoxDetectorIndex = -1;
            this._ComboBoxInterfaceIndex = -1;
            this._ComboBoxChannelDetectorIndex = -1;
            this._ComboBoxCurrentICPIndex = -1;

            this._NumericUpDownCoefficient = 0.1M;
            this._UseEnteredCoefficientRadioButton = false;
            this._UseBasePointCoefficientRadioButton = false;
            this._MeasRangeSwitchCheckBox = false;

            this._NumericUpDownBaseX = 0.1M;
            this._NumericUpDownBaseY = 0.1M;
            this._NumericUpDownBaseZ = 0.1M;
        }

        /// <summary>
        /// Enum values are cast to combo indexes, which is the reverse of GetParameters. Because it
        /// goes through the setters, InterfaceOrCoefficientChanged fires once on the interface
        /// assignment and once on the coefficient assignment.
        /// </summary>
        public void SetParametersFrom(Settings settings)
        {
            TextBoxLabel = settings.Name;
            ComboBoxParameterIndex = (int)settings.Parameter; // на форме меняется
            ComboBoxDetectorIndex = (int)settings.Detector;   // на форме меняется

            ComboBoxInterfaceIndex = (int)settings.Interface; // на форме меняется
            // The ICP current is copied only for the ICP interface; any other interface resets it
            // to -1, which is what ValidateParameters and GetParameters expect.
            if (settings.Interface == Settings.InterfaceValues.ICP)
            { ComboBoxCurrentICPIndex = (int)settings.CurrentICP; }
            else { ComboBoxCurrentICPIndex = -1; }
            ComboBoxChannelDetectorIndex = (int)settings.ChannelDetector; // на форме меняется

            // The range-switch fields are not taken from settings; they always restart cleared.
            MeasRangeSwitchCheckBox = false; // на форме меняется
            NumericUpDownRangeDown = 0; // на форме меняется
            NumericUpDownRangeUp = 0; // на форме меняется
            NumericUpDownElectroDown = 0; // на форме меняется
            NumericUpDownElectroUp = 0; // на форме меняется

            // Exactly one radio ends up true, set in entered-then-base order. In base-point mode
            // the coefficient box is reset to 0.1 instead of being loaded from settings.
            if (settings.UseBasePointCoeff)
            {
                UseEnteredCoefficientRadioButton = false;
                UseBasePointCoefficientRadioButton = true;
                NumericUpDownCoefficient = 0.1M;
            }
            else
            {
                UseEnteredCoefficientRadioButton = true;
                UseBasePointCoefficientRadioButton = false;
                // Converted using the invariant culture.
                NumericUpDownCoefficient = Convert.ToDecimal(settings.Coefficient, System.Globalization.CultureInfo.InvariantCulture);
            }

        }

        /// <summary>
        /// Checks run in form order and stop at the first failure.
        /// Validation.ProcessErrorCode_InExMessage_And_GetExceptionMessage maps the ErrorCode name
        /// in the message to user text. The method returns nothing when all checks pass.
        /// </summary>
        public void ValidateParameters()
        {
            #region Название Образца СИ
            if (string.IsNullOrWhiteSpace(TextBoxLabel)) // без IsNullOrWhiteSpace строка из пробелов принимается за валидное «название шаблона»
                throw new Exception(Validation.ErrorCode.LabelEmpty.ToString());
            #endregion
            #region Параметры контроля
            if (ComboBoxParameterIndex == -1)
                throw new Exception(Validation.ErrorCode.ParameterNotSet.ToString());
            #endregion
            #region Параметры Детектора
            if (ComboBoxDetectorIndex == -1)
                throw new Exception(Validation.ErrorCode.DetectorNotSet.ToString());
            #endregion
            #region Параметры измерительного канала --- Канал
            if (ComboBoxInterfaceIndex == -1)
                throw new Exception(Validation.ErrorCode.InterfaceNotSet.ToString());
            #endregion
            #region Параметры измерительного канала --- Детектор
            if (ComboBoxChannelDetectorIndex == -1)
                throw new Exception(Validation.ErrorCode.ChannelDetectorNotSet.ToString());
            #endregion
            #region Параметры измерительного канала --- Ток ICP
            // The ICP current is required only when the chosen interface is ICP.
            if (ComboBoxInterfaceIndex == (int)Settings.InterfaceValues.ICP && ComboBoxCurrentICPIndex == -1) // interface == ICP
                throw new Exception(Validation.ErrorCode.CurrentICPNotSet.ToString());
            #endregion

            #region Коэффициент преобразования вибрации
            if (UseEnteredCoefficientRadioButton)
            {
                // Null fails, and so does anything below 1e-7: for example, 0 and negative values
                // throw, while 0.0000001 passes.
                if (NumericUpDownCoefficient == null || NumericUpDownCoefficient < 1.0E-7M)
                    throw new Exception(Validation.ErrorCode.CoefficientNotSet.ToString());
            }
            else if (UseBasePointCoefficientRadioButton)
            {
                // Nothing
            }
            else // !UseEnteredCoefficientRadioButton && !UseBasePointCoefficientRadioButton
            {
                throw new Exception(Validation.ErrorCode.CoeffTypeNotSet.ToString());
            }
            #endregion

            #region Базовая частота
            // Null is read as 0.1, which is below 2.0, so an empty field fails as well. The limits
            // are inclusive: for example, 2 and 79.6 pass, while 10000.5 throws.
            var x = Convert.ToDouble(NumericUpDownBaseX ?? 0.1M, System.Globalization.CultureInfo.InvariantCulture);
            if (x < Validation.MinFreqValue || x > Validation.MaxFreqValue)
                throw new Exception(Validation.ErrorCode.WrongBaseFreq.ToString());
            #endregion
        }

        /// <summary>
        /// Combo indexes are cast straight to enums, so a -1 index becomes enum value -1; the
        /// method therefore expects ValidateParameters to have passed first. The stand, sensor
        /// number and document fields always come from reportSettings, whichever mode is chosen.
        /// </summary>
        public Settings GetParameters(Globe.reportSettings reportSettings, SettingsInterpretation getParametersFor, int allDataGridsPointsCount)
        {
            Settings newSettings = new Settings();
            #region Название Образца СИ
            // Template mode uses the form label, turning null into an empty string; Report mode
            // uses the Sensor field of reportSettings.
            if (getParametersFor == SettingsInterpretation.Template)
                newSettings.Name = (TextBoxLabel == null ? "" : TextBoxLabel);
            else /* .Report */
                newSettings.Name = reportSettings.Sensor;
            #endregion
            #region Параметры контроля
            newSettings.Parameter = (Settings.ParameterValues)ComboBoxParameterIndex;
            #endregion
            #region Параметры Детектора
            newSettings.Detector = (Settings.DetectorValues)ComboBoxDetectorIndex;
            #endregion
            #region Параметры измерительного канала --- Канал
            newSettings.Interface = (Settings.InterfaceValues)ComboBoxInterfaceIndex;
            // For non-ICP interfaces the current is written as Unknown instead of being cast from
            // the -1 index.
            if (newSettings.Interface == Settings.InterfaceValues.ICP)
            {
                newSettings.CurrentICP = (Settings.CurrentICPValues)ComboBoxCurrentICPIndex;
            }
            else
            {
                newSettings.CurrentICP = Settings.CurrentICPValues.Unknown;
            }
            #endregion
            #region Параметры измерительного канала --- Детектор
            newSettings.ChannelDetector = (Settings.ChannelDetectorValues)ComboBoxChannelDetectorIndex;
            #endregion

            // Stored as text, so 12 becomes "12".
            newSettings.PointsCount = allDataGridsPointsCount.ToString();

            if (getParametersFor == SettingsInterpretation.Template)
            {
                #region Коэффициент преобразования
                // In base-point mode the coefficient is the fixed
                // Template.CoeffValueWhenBasePointUsing, not the value in the box.
                if (UseBasePointCoefficientRadioButton)
                {
                    newSettings.UseBasePointCoeff = true;
                    newSettings.Coefficient = Template.CoeffValueWhenBasePointUsing;
                }
                else
                {
                    newSettings.UseBasePointCoeff = false;
                    newSettings.Coefficient = GetNumericUpDownCoefficient_AsDouble();
                }
                #endregion
            }
            else /* .Report */
            {
                #region Коэффициент преобразования
                // Report mode ignores the form's radio buttons and coefficient box and follows
                // reportSettings instead.
                if (reportSettings.UseBasePointCoeff)
                {
                    newSettings.UseBasePointCoeff = true;
                    newSettings.Coefficient = Template.CoeffValueWhenBasePointUsing;
                }
                else
                {
                    newSettings.UseBasePointCoeff = false;
                    newSettings.Coefficient = reportSettings.Coefficient;
                }
                #endregion
            }

            newSettings.Tolerance = 0;
            // Stamped with the local time at the moment of the call.
            newSettings.Date = DateTime.Now;

            newSettings.StandNumber = reportSettings.SerialSELDARIX;
            newSettings.StandDate = reportSettings.Date;

            newSettings.SensorNumber = reportSettings.SerialNumber;

            // Null document fields are stored as empty strings; the other copied strings are
            // stored as they are.
            newSettings.VerificationDocument = (reportSettings.VerificationDocument ?? "");
            newSettings.RegistryNumber = (reportSettings.RegistryNumber ?? "");

            return newSettings;
        }

        /// <summary>
        /// Null becomes 0.1, and the decimal is converted to double with the invariant culture; for
        /// example, 0.25M gives 0.25.
        /// </summary>
        public double GetNumericUpDownCoefficient_AsDouble()
        {
            return Convert.ToDouble(NumericUpDownCoefficient ?? 0.1M, System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
