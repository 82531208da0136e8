/*
 * Bundles the template parameters with six row collections, amplitude and GFC for each of X, Y and
 * Z, and converts between them and a Template. GetTemplateFromControls reads the parameters and
 * every grid into a new Template. SetControlsFromTemplate loads one back in a fixed order:
 * parameters first, then grid rows, then the amplitude value ranges. The constructor subscribes to
 * the parameters' change event, so any change of coefficient or interface recomputes the ranges of
 * the three amplitude grids.
 */
using System;
using System.Linq;

namespace ReportsTemplatesWorks
{
    /// <summary>
    /// an agregator of all important STATIC controls on form
    /// all six dataGrids (3 amplitude by coefficient tolerance and 3 GFC with additively tolerance) to pass between forms
    /// </summary>
    public class FormMainTemplateControls
    {
        /// <summary>
        /// Hold the same instances as the X, Y and Z properties, in that order, so ValidateTables
        /// can loop by index. They are filled once in the constructor, so a collection assigned to
        /// a property later is not seen here.
        /// </summary>
        private readonly ObservableCollection_DataGridItemAmpl[] TablesDataGridViewAmpl;
        private readonly ObservableCollection_DataGridItemGFC[] TablesDataGridViewGFC;
        public TemplateParams Params { get; set; }
        public ObservableCollection_DataGridItemAmpl DataGridViewAmplX { get; set; }
        public ObservableCollection_DataGridItemAmpl DataGridViewAmplY { get; set; }
        public ObservableCollection_DataGridItemAmpl DataGridViewAmplZ { get; set; }
        public ObservableCollection_DataGridItemGFC DataGridViewGFCX { get; set; }
        public ObservableCollection_DataGridItemGFC DataGridViewGFCY { get; set; }
        public ObservableCollection_DataGridItemGFC DataGridViewGFCZ { get; set; }

        public FormMainTemplateControls()
        {
            Params = new TemplateParams();
            Params.InterfaceOrCoefficientChanged += Params_InterfaceOrCoefficientChanged;
            DataGridViewAmplX = new ObservableCollection_DataGridItemAmpl();
            DataGridViewAmplY = new ObservableCollection_DataGridItemAmpl();
            DataGridViewAmplZ = new ObservableCollection_DataGridItemAmpl();
            DataGridViewGFCX = new ObservableCollection_DataGridItemGFC();
            DataGridViewGFCY = new ObservableCollection_DataGridItemGFC();
            DataGridViewGFCZ = new ObservableCollection_DataGridItemGFC();
            TablesDataGridViewAmpl = [DataGridViewAmplX, DataGridViewAmplY, DataGridViewAmplZ];
            TablesDataGridViewGFC = [DataGridViewGFCX, DataGridViewGFCY, DataGridViewGFCZ];
        }

        public Template GetTemplateFromControls(TorvaDor.Globe.reportSettings reportSettings)
        {
            Template t = new();
            // Counts real rows plus phantom rows that already have typed input, across all six
            // grids, and passes the total on to GetParameters.
            int pointsCount = GetAllDataGridsPointsCount();
            t.Parameters = Params.GetParameters(reportSettings, TemplateParams.SettingsInterpretation.Template, pointsCount);
            // Each amplitude grid is stamped with its own base frequency from Params, shared by
            // every row of that axis. GFC rows carry their own frequency instead.
            t.ReportAmplX = DataGridViewAmplX.GetReportAmplFromGrid(Params.NumericUpDownBaseX);
            t.ReportAmplY = DataGridViewAmplY.GetReportAmplFromGrid(Params.NumericUpDownBaseY);
            t.ReportAmplZ = DataGridViewAmplZ.GetReportAmplFromGrid(Params.NumericUpDownBaseZ);
            t.ReportGFCX = DataGridViewGFCX.GetReportGFCFromGrid();
            t.ReportGFCY = DataGridViewGFCY.GetReportGFCFromGrid();
            t.ReportGFCZ = DataGridViewGFCZ.GetReportGFCFromGrid();
            return t;
        }

        public void SetControlsFromTemplate(Template template)
        {
            // The handler is detached while the new parameters are applied, so a coefficient or
            // interface change does not refresh ranges on rows left over from the previous
            // template. The finally block re-attaches it even if SetParametersFrom throws.
            Params.InterfaceOrCoefficientChanged -= Params_InterfaceOrCoefficientChanged;
            try
            {
                Params.SetParametersFrom(template.Parameters);
            }
            finally
            {
                Params.InterfaceOrCoefficientChanged += Params_InterfaceOrCoefficientChanged;
            }
            // Coefficient and interface are read after the new parameters are applied, so the
            // ranges refreshed below use the loaded template's settings.
            Get_Coefficient_IsInterface420(out double coefficient, out bool isInterface420);
            // SetGridFromReportAmpl returns the first measure's frequency, or the default when the
            // list is empty, and that value becomes the axis base frequency.
            Params.NumericUpDownBaseX = DataGridViewAmplX.SetGridFromReportAmpl(template.ReportAmplX);
            Params.NumericUpDownBaseY = DataGridViewAmplY.SetGridFromReportAmpl(template.ReportAmplY);
            Params.NumericUpDownBaseZ = DataGridViewAmplZ.SetGridFromReportAmpl(template.ReportAmplZ);

            // The rows added above have no range yet, so ranges are computed here with the loaded
            // coefficient and interface. Only the amplitude collections compute ranges.
            DataGridViewAmplX.RefreshMeasInterval(coefficient, isInterface420);
            DataGridViewAmplY.RefreshMeasInterval(coefficient, isInterface420);
            DataGridViewAmplZ.RefreshMeasInterval(coefficient, isInterface420);
            DataGridViewGFCX.SetGridFromReportGFC(template.ReportGFCX);
            DataGridViewGFCY.SetGridFromReportGFC(template.ReportGFCY);
            DataGridViewGFCZ.SetGridFromReportGFC(template.ReportGFCZ);
        }

        public void Get_Coefficient_IsInterface420(out double coefficient, out bool isInterface420)
        {
            coefficient = Params.GetNumericUpDownCoefficient_AsDouble();
            // True only when the interface combo index equals the I420 enum value. Any other index
            // means the range computation adds no offset.
            isInterface420 = Params.ComboBoxInterfaceIndex == (int)Settings.InterfaceValues.I420;
        }

        public void ValidateParams()
        {
            Params.ValidateParameters();
            // Parameter errors are thrown first. Only if the parameters pass does an empty set of
            // grids, counted as in GetAllDataGridsPointsCount, fail with TablesEmpty.
            if (GetAllDataGridsPointsCount() == 0)
            {
                throw new Exception(Validation.ErrorCode.TablesEmpty.ToString());
            }
        }

        /// <summary>
        /// When a table throws, the ref arguments locate the failing cell. The flag is true for
        /// amplitude tables and false for GFC, table is 0, 1 or 2 for X, Y or Z, and row and col
        /// are left as that table's ValidateTable set them. The first failure stops the walk; on
        /// success table ends at 3.
        /// </summary>
        public void ValidateTables(ref bool? tableType_trueAmpl_falseGFC, ref int table, ref int row, ref int col)
        {
            tableType_trueAmpl_falseGFC = true;
            for (table = 0; table < TablesDataGridViewAmpl.Length; table++)
            {
                TablesDataGridViewAmpl[table].ValidateTable(ref row, ref col);
            }
            tableType_trueAmpl_falseGFC = false;
            for (table = 0; table < TablesDataGridViewGFC.Length; table++)
            {
                TablesDataGridViewGFC[table].ValidateTable(ref row, ref col);
            }
        }


        protected int GetAllDataGridsPointsCount()
        {
            // A row counts when it is not the phantom row, or when it is the phantom row but
            // already has user input. For example, two filled rows plus an untouched phantom row
            // in one grid give 2.
            return DataGridViewAmplX.Count(x => !x.IsPhantom || ObservableCollection_DataGridItemAmpl.HasUserInput(x)) +
                   DataGridViewGFCX.Count(x => !x.IsPhantom || ObservableCollection_DataGridItemGFC.HasUserInput(x)) +
                   DataGridViewAmplY.Count(x => !x.IsPhantom || ObservableCollection_DataGridItemAmpl.HasUserInput(x)) +
                   DataGridViewGFCY.Count(x => !x.IsPhantom || ObservableCollection_DataGridItemGFC.HasUserInput(x)) +
                   DataGridViewAmplZ.Count(x => !x.IsPhantom || ObservableCollection_DataGridItemAmpl.HasUserInput(x)) +
                   DataGridViewGFCZ.Count(x => !x.IsPhantom || ObservableCollection_DataGridItemGFC.HasUserInput(x));
        }

        private void Params_InterfaceOrCoefficientChanged()
        {
            // Only the amplitude grids depend on coefficient and interface, so only they are
            // refreshed.
            Get_Coefficient_IsInterface420(out double coefficient, out bool isInterface420);
            DataGridViewAmplX.RefreshMeasInterval(coefficient, isInterface420);
            DataGridViewAmplY.RefreshMeasInterval(coefficient, isInterface420);
            DataGridViewAmplZ.RefreshMeasInterval(coefficient, isInterface420);
        }
    }
}
