/*
 * Backs a dialog that picks a Report's base point and how its conversion coefficient is chosen.
 * The constructor copies the report's flag and, when that flag is off, its coefficient into
 * editable properties. OkCommand validates these, writes them into report.Parameters and calls
 * SetBasepointFromGfcxAtIndex, setting DialogResult to true on success. The report is edited in
 * place, so values written before a later failure stay on it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ReportsTemplatesWorks;

namespace SELDARIX
{
    /// <summary>
    /// View-model for selecting the base point and conversion coefficient of a <see cref="Report"/>.
    /// Exposes the report's measurements as <see cref="MeasureView"/> rows.
    /// </summary>
    public class BasePointSelectViewModel : ViewModelBase
    {
        private readonly IMessageDialogService _messageDialogService;
        private readonly Report _report;

        private bool _useBasePointCoeff;
        private string _coefficientText = "1";

        public BasePointSelectViewModel(Report report, IMessageDialogService? messageDialogService = null)
        {
            _report = report;
            _messageDialogService = messageDialogService ?? new AvaloniaMessageDialogService();

            UseBasePointCoeff = report.Parameters.UseBasePointCoeff;
            // With the flag on, the text keeps its initial "1" until the user unticks it.
            if (!UseBasePointCoeff)
            {
                try
                {
                    // ToString and the double.Parse in OkAsync both use the current culture, so
                    // the value round-trips; under a comma-decimal culture, 1.5 shows as "1,5" and
                    // parses back to 1.5.
                    CoefficientText = report.Parameters.Coefficient.ToString();
                }
                catch
                {
                    CoefficientText = "1";
                }
            }

            OkCommand = new RelayCommand(async () => await OkAsync());
            CancelCommand = new RelayCommand(() => DialogResult = false);
        }

        public bool UseBasePointCoeff
        {
            get => _useBasePointCoeff;
            set
            {
                _useBasePointCoeff = value;
                OnPropertyChanged(nameof(UseBasePointCoeff));
                OnPropertyChanged(nameof(IsCoefficientEnabled));
            }
        }

        public string CoefficientText
        {
            get => _coefficientText;
            set
            {
                _coefficientText = value;
                OnPropertyChanged(nameof(CoefficientText));
            }
        }

        /// <summary>
        /// Has no setter; the UseBasePointCoeff setter raises its change notification.
        /// </summary>
        public bool IsCoefficientEnabled => !UseBasePointCoeff;

        public IReadOnlyList<Measure> ReportGFCX => _report.ReportGFCX;

        /// <summary>
        /// ConvertAll builds a new list of new MeasureView wrappers on every read.
        /// </summary>
        public IReadOnlyList<MeasureView> ReportGFCXViews => _report.ReportGFCX.ConvertAll(m => new MeasureView(m));

        /// <summary>Result of the dialog: true when the base point was set, false on cancel or failure.</summary>
        public bool? DialogResult { get; private set; }

        public RelayCommand OkCommand { get; }
        public RelayCommand CancelCommand { get; }

        /// <summary>
        /// Takes the first row whose tolerance equals 1 as the base point, applies the
        /// coefficient settings and initialises the report's base point.
        /// </summary>
        private async Task OkAsync()
        {
            int baseIndex = -1;
            // The scan stops at the first match, so with several rows at tolerance 1 only the
            // earliest becomes the base point; the 0.001 window accepts 0.9995 but not 0.998.
            for (int i = 0; i < _report.ReportGFCX.Count; i++)
            {
                if (System.Math.Abs(_report.ReportGFCX[i].Tolerance - 1.0) < 0.001)
                {
                    baseIndex = i;
                    break;
                }
            }

            // With no such row, nothing is written to the report and DialogResult is left as it
            // was.
            if (baseIndex == -1)
            {
                await _messageDialogService.ShowErrorAsync("Ошибка", "Не указана базовая точка");
                return;
            }

            if (UseBasePointCoeff)
            {
                _report.Parameters.UseBasePointCoeff = true;
                _report.Parameters.Coefficient = Template.CoeffValueWhenBasePointUsing;
            }
            else
            {
                _report.Parameters.UseBasePointCoeff = false;
                try
                {
                    // Text such as "abc" or an empty string throws here, and the flag above has
                    // already been set to false on the report.
                    _report.Parameters.Coefficient = double.Parse(CoefficientText);
                }
                catch
                {
                    await _messageDialogService.ShowErrorAsync("Ошибка", "Неправильно задан коэффициент преобразования");
                    return;
                }
            }

            _report.SetBasepointFromGfcxAtIndex(baseIndex);
            // Only this failure sets DialogResult to false; the earlier returns leave it
            // unchanged.
            if (_report.BaseX is null)
            {
                await _messageDialogService.ShowErrorAsync("Ошибка", "Internal Error - Basepoint init failed");
                DialogResult = false;
                return;
            }

            DialogResult = true;
        }
    }
}
