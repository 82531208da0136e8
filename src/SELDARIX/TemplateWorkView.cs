/*
 * Bindable view model that mirrors a TemplateWork run for a form: button texts and enabled flags,
 * the selected tab, the selected grid rows and the measured columns. The constructor subscribes to
 * TemplateWork's lifecycle events, and each handler maps a state onto the button properties
 * through SetButtonsState. PointChanged also moves the tab and the row selection and refreshes the
 * measured cells in TemplateControlsLink. Most public events are pass-through accessors, so
 * subscribing here subscribes directly on TemplateWork. Every setter raises PropertyChanged, even
 * when the value is unchanged.
 */
using System.ComponentModel;
using ReportsTemplatesWorks;
using static System.Math;
using System.Globalization;

namespace SELDARIX;

public class TemplateWorkView : INotifyPropertyChanged
{
    /// <summary>
    /// Index of the first ACH tab. The ACH group uses offset to offset+2 and the AFCH group uses
    /// offset+3 to offset+5.
    /// </summary>
    private readonly int TabControl_SelectedIndexOffset;

    private string _StartStopButton_Text;
    public string StartStopButton_Text
    {
        get => _StartStopButton_Text;
        set
        {
            _StartStopButton_Text = value;
            OnPropertyChanged("StartStopButton_Text");
        }
    }

    private bool _StartStopButton_Enabled;
    public bool StartStopButton_Enabled
    {
        get => _StartStopButton_Enabled;
        set
        {
            _StartStopButton_Enabled = value;
            OnPropertyChanged("StartStopButton_Enabled");
        }
    }

    private string _PauseResumeButton_Text;
    public string PauseResumeButton_Text
    {
        get => _PauseResumeButton_Text;
        set
        {
            _PauseResumeButton_Text = value;
            OnPropertyChanged("PauseResumeButton_Text");
        }
    }

    private bool _PauseResumeButton_Enabled;
    public bool PauseResumeButton_Enabled
    {
        get => _PauseResumeButton_Enabled;
        set
        {
            _PauseResumeButton_Enabled = value;
            OnPropertyChanged("PauseResumeButton_Enabled");
        }
    }

    private bool _PauseResumeButton_Visible;
    public bool PauseResumeButton_Visible
    {
        get => _PauseResumeButton_Visible;
        set
        {
            _PauseResumeButton_Visible = value;
            OnPropertyChanged("PauseResumeButton_Visible");
        }
    }

    private int _TabControl_SelectedIndex;
    /// <summary>
    /// Drives GetCurrentTab, so setting it also decides which grid index GetCurrentSelectedPoint
    /// and the Resume call read.
    /// </summary>
    public int TabControl_SelectedIndex
    {
        get => _TabControl_SelectedIndex;
        set
        {
            _TabControl_SelectedIndex = value;
            OnPropertyChanged("TabControl_SelectedIndex");
        }
    }

    private bool _Label4maMeasure_Visible;
    public bool Label4maMeasure_Visible
    {
        get => _Label4maMeasure_Visible;
        set
        {
            _Label4maMeasure_Visible = value;
            OnPropertyChanged("Label4maMeasure_Visible");
        }
    }

    private int _DataGridViewAmpl_SelectedIndex;
    /// <summary>
    /// The value -1 is written when no row should be selected.
    /// </summary>
    public int DataGridViewAmpl_SelectedIndex
    {
        get => _DataGridViewAmpl_SelectedIndex;
        set
        {
            _DataGridViewAmpl_SelectedIndex = value;
            OnPropertyChanged("DataGridViewAmpl_SelectedIndex");
        }
    }

    private int _DataGridViewGFC_SelectedIndex;
    public int DataGridViewGFC_SelectedIndex
    {
        get => _DataGridViewGFC_SelectedIndex;
        set
        {
            _DataGridViewGFC_SelectedIndex = value;
            OnPropertyChanged("DataGridViewGFC_SelectedIndex");
        }
    }

    private TemplateWork TemplateWork;

    /// <summary>
    /// Sets the first visible state. Until this runs, the texts are null, the flags false and the
    /// tab index 0, not the offset.
    /// </summary>
    public void InitForBindingFields()
    {
        PauseResumeButton_Visible = false;
        SetButtonsState(TemplateWork.State.Stopped);
        Label4maMeasure_Visible = false;
        TabControl_SelectedIndex = TabControl_SelectedIndexOffset;
    }

    /// <summary>
    /// Handlers added here are stored on TemplateWork itself, so the sender they receive is
    /// whatever TemplateWork passes.
    /// </summary>
    public event EventHandler TemplateChanged
    {
        add => TemplateWork.TemplateChanged += value;
        remove => TemplateWork.TemplateChanged -= value;
    }

    public event EventHandler NeedDoAgainEvent
    {
        add => TemplateWork.NeedDoAgainEvent += value;
        remove => TemplateWork.NeedDoAgainEvent -= value;
    }

    public event EventHandler ShowSettingsEvent
    {
        add => TemplateWork.ShowSettingsEvent += value;
        remove => TemplateWork.ShowSettingsEvent -= value;
    }

    public event Func<object, EventArgs, Task> NeedDoAgainEventAsync
    {
        add => TemplateWork.NeedDoAgainEventAsync += value;
        remove => TemplateWork.NeedDoAgainEventAsync -= value;
    }

    public event Func<object, EventArgs, Task> NeedGenerateReportAsync
    {
        add => TemplateWork.NeedGenerateReportAsync += value;
        remove => TemplateWork.NeedGenerateReportAsync -= value;
    }

    public event Func<object, EventArgs, Task> ShowSettingsEventAsync
    {
        add => TemplateWork.ShowSettingsEventAsync += value;
        remove => TemplateWork.ShowSettingsEventAsync -= value;
    }

    public event Action<bool> ShowProgressEvent
    {
        add => TemplateWork.ShowProgressEvent += value;
        remove => TemplateWork.ShowProgressEvent -= value;
    }

    public event EventHandler NeedChangeUiEnableVisible
    {
        add => TemplateWork.NeedChangeUiEnableVisible += value;
        remove => TemplateWork.NeedChangeUiEnableVisible -= value;
    }

    public event EventHandler WorkPassed
    {
        add => TemplateWork.WorkPassed += value;
        remove => TemplateWork.WorkPassed -= value;
    }

    public event Func<object, EventArgs, Task> WorkPassedAsync
    {
        add => TemplateWork.WorkPassedAsync += value;
        remove => TemplateWork.WorkPassedAsync -= value;
    }

    public FormMainTemplateControls TemplateControlsLink { get; set; }
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Current measured at zero amplitude, read live from TemplateWork. UpdateMeasuredColumns uses
    /// it as the mA0 offset.
    /// </summary>
    public double TMP_VAR_FOR_420_CURRENT_AT_ZERO_AMPL => TemplateWork.TMP_VAR_FOR_420_CURRENT_AT_ZERO_AMPL;

    public TemplateWorkView(TemplateWork templateWorkLink,
                            int tabControl_SelectedIndexOffset = 0,
                            string? labelsFileStoragePath = null)
    {
        TabControl_SelectedIndexOffset = tabControl_SelectedIndexOffset;

        TemplateWork = templateWorkLink;

        // These subscriptions last as long as both objects do; they are made once per view.
        TemplateWork.Resumed += TemplateWork_OnResumed;

        TemplateWork.Started += TemplateWork_OnStarted;

        TemplateWork.Paused += TemplateWork_OnPaused;

        TemplateWork.Stopped += TemplateWork_OnStopped;

        TemplateWork.PointChanged += TemplateWork_OnPointChanged;
        TemplateWork.AchPassed += TemplateWork_AchPassed;

        TemplateWork.NeedChangeUiEnableVisible += TemplateWork_NeedChangeUiEnableVisible;
    }

    private void TemplateWork_OnResumed(object? sender, EventArgs e)
    {
        // Clears the selection in both grids before showing the resumed state.
        ChangeSelection(TemplateWork.Tab.ACH, -1);
        ChangeSelection(TemplateWork.Tab.AFCH, -1);
        SetButtonsState(TemplateWork.State.Resumed);
    }

    private int _amplMeasuredCount;
    private int _gfcMeasuredCount;

    private void TemplateWork_OnStarted(object? sender, EventArgs e)
    {
        // Resetting the counters makes the progressive highlighting start over for each new run.
        _amplMeasuredCount = 0;
        _gfcMeasuredCount = 0;
        SetButtonsState(TemplateWork.State.Started);
    }

    private void TemplateWork_OnPaused(object? sender, EventArgs e)
    {
        SetButtonsState(TemplateWork.State.Paused);
    }

    private void TemplateWork_OnStopped(object? sender, EventArgs e)
    {
        // allowEnable: false still sets the Start text and disables Pause, but it leaves
        // StartStopButton_Enabled as it was.
        SetButtonsState(TemplateWork.State.Stopped, allowEnable: false);
    }

    private void TemplateWork_OnPointChanged(object? sender, EventArgs e)
    {
        // Any other EventArgs type would make this cast throw InvalidCastException.
        var eNew = (TemplateWork_PointChangedEventArgs)e;
        var tab = eNew.Tab;
        var report = eNew.Report;

        // The tab is assigned only when it differs, which avoids a redundant PropertyChanged.
        if (GetCurrentTab() != tab)
            SetCurrentTab(tab);

        // The row count comes from the report list for the tab. Any tab other than ACH, Unknown
        // included, uses the GFC list.
        var maxIndex = eNew.Tab == TemplateWork.Tab.ACH ? eNew.Report.ReportAmplX.Count : eNew.Report.ReportGFCX.Count;

        // A point outside 0 to maxIndex−1 clears the selection, for example the value equal to
        // Count after the last point.
        if (eNew.Point > -1 && eNew.Point < maxIndex)
            ChangeSelection(tab, eNew.Point);
        else
            ChangeSelection(tab, -1);

        UpdateMeasuredColumns(eNew.Report, tab, eNew.Point);

        // Works on the point that has just finished. Point 0 gives -1 and skips this block, and
        // only the AFCH tab is handled.
        var needCalcPointIndex = eNew.Point - 1;
        if (needCalcPointIndex > -1 && eNew.Tab == TemplateWork.Tab.AFCH)
        {
            if (needCalcPointIndex == eNew.Report.BaseXIndex)
            {
                // Если предыдущая прошедшая точка была базовой, пересчитываем все точки
                for (var index = 0; index < maxIndex; index++)
                {
                    DoCalcsForChannelPoint(report, tab, index);
                }
            }
            else
            {
                DoCalcsForChannelPoint(report, tab, needCalcPointIndex);
            }
        }

        Program.DoEvents();
    }


    private void TemplateWork_AchPassed(object? sender, EventArgs e)
    {
    }

    private void TemplateWork_NeedChangeUiEnableVisible(object? sender, EventArgs e)
    {
        // A null field means leave that part unchanged. Only the two fields below are acted on
        // here.
        TemplateWork_NeedChangeUiEnableVisibleEventArgs eNew = (TemplateWork_NeedChangeUiEnableVisibleEventArgs)e;

        if (eNew.Label4maZeroPtVisible != null)
        {
            Label4maMeasure_Visible = eNew.Label4maZeroPtVisible.Value;

            if (eNew.Label4maZeroPtVisible.Value)
            {
                // Showing the 4 mA label also brings the ACH tab forward.
                SetCurrentTab(TemplateWork.Tab.ACH);
            }
        }

        if (eNew.ControlButtonsEnabled != null)
        {
            // Enabling does not just set true: it restores the flags that fit
            // TemplateWork.CurrentState. Disabling clears both flags unconditionally.
            if (eNew.ControlButtonsEnabled.Value)
                EnableButtons();
            else
                DisableButtons();
        }
    }

    private void DoCalcsForChannelPoint(Report report, TemplateWork.Tab tab, int passedPointIndex)
    {
    }

    /// <summary>
    /// Stopped shows Start with Pause disabled. Resumed shows Stop with Pause disabled. Started
    /// shows Stop with Pause enabled. Paused shows Stop and a Resume caption with it enabled.
    /// allowEnable only blocks setting flags to true, and a state not listed leaves every property
    /// untouched.
    /// </summary>
    private void SetButtonsState(TemplateWork.State state, bool allowEnable = true)
    {
        switch (state)
        {
            case TemplateWork.State.Stopped:
                StartStopButton_Text = "Старт";
                if (allowEnable)
                    StartStopButton_Enabled = true;

                PauseResumeButton_Text = "Пауза";
                PauseResumeButton_Enabled = false;
                break;

            case TemplateWork.State.Resumed:
                StartStopButton_Text = "Стоп";
                if (allowEnable)
                    StartStopButton_Enabled = true;

                PauseResumeButton_Text = "Пауза";
                PauseResumeButton_Enabled = false;
                break;

            case TemplateWork.State.Started:
                StartStopButton_Text = "Стоп";
                if (allowEnable)
                    StartStopButton_Enabled = true;

                PauseResumeButton_Text = "Пауза";
                if (allowEnable)
                    PauseResumeButton_Enabled = true;
                break;

            case TemplateWork.State.Paused:
                StartStopButton_Text = "Стоп";
                if (allowEnable)
                    StartStopButton_Enabled = true;

                PauseResumeButton_Text = "Продолжить";
                if (allowEnable)
                    PauseResumeButton_Enabled = true;
                break;
        }

        Program.DoEvents();
    }

    private void SetCurrentTab(TemplateWork.Tab tab)
    {
        // For example, with offset 2, ACH selects index 2 and any other tab selects 5.
        TabControl_SelectedIndex = TabControl_SelectedIndexOffset + (tab == TemplateWork.Tab.ACH ? 0 : 3);
    }

    public TemplateWork.Tab GetCurrentTab()
    {
        // For example, with offset 2, indices 2–4 map to ACH, 5–7 to AFCH and anything else to
        // Unknown.
        if (TabControl_SelectedIndex >= TabControl_SelectedIndexOffset
            && TabControl_SelectedIndex < TabControl_SelectedIndexOffset + 3)
            return TemplateWork.Tab.ACH;
        if (TabControl_SelectedIndex >= TabControl_SelectedIndexOffset + 3
            && TabControl_SelectedIndex < TabControl_SelectedIndexOffset + 6)
            return TemplateWork.Tab.AFCH;

        return TemplateWork.Tab.Unknown;
    }

    public int GetCurrentSelectedPoint()
    {
        if (GetCurrentTab() == TemplateWork.Tab.ACH)
            return DataGridViewAmpl_SelectedIndex;

        // The Unknown tab falls through to the GFC grid index as well.
        return DataGridViewGFC_SelectedIndex;
    }

    private void DisableButtons()
    {
        StartStopButton_Enabled = false;
        PauseResumeButton_Enabled = false;

        Program.DoEvents();
    }

    private void EnableButtons()
    {
        SetButtonsState(TemplateWork.CurrentState);
    }

    private void ChangeSelection(TemplateWork.Tab tabIndex, int pointIndex)
    {
        // Any tab other than ACH writes the GFC grid index.
        if (tabIndex == TemplateWork.Tab.ACH)
            DataGridViewAmpl_SelectedIndex = pointIndex;
        else
            DataGridViewGFC_SelectedIndex = pointIndex;
    }

    /// <summary>
    /// Обновляет колонки "Измерено" в DataGrid из Report только для уже пройденных точек.
    /// Прогрессивно: строки выделяются при прохождении точек.
    /// </summary>
    private void UpdateMeasuredColumns(Report report, TemplateWork.Tab tab, int currentPoint)
    {
        // Without a grid link or a report, the method returns and updates nothing.
        if (TemplateControlsLink == null || report == null)
            return;

        if (tab == TemplateWork.Tab.ACH)
        {
            // The count only grows within a run, and the point is clamped to 0..Count. For
            // example, point 3 with 10 rows gives a count of 3, so rows 0–2 are updated. A later
            // point 1 keeps the count at 3.
            _amplMeasuredCount = Max(_amplMeasuredCount, Min(Max(currentPoint, 0), report.ReportAmplX.Count));
        }
        else if (tab == TemplateWork.Tab.AFCH)
        {
            _gfcMeasuredCount = Max(_gfcMeasuredCount, Min(Max(currentPoint, 0), report.ReportGFCX.Count));
        }

        bool is420 = report.Parameters.Interface == Settings.InterfaceValues.I420;
        // On the 4–20 mA interface, mA0 is the live zero-amplitude current and mA4 is a fixed 4.0
        // offset. On other interfaces both are 0.
        double mA0 = is420 ? TMP_VAR_FOR_420_CURRENT_AT_ZERO_AMPL : 0;
        double mA4 = is420 ? 4.0 : 0;
        // For example, a base measured value of 12, mA0 of 4 and fixed value of 2 give (12−4)/2 =
        // 4. The result is NaN when there is no base point or its fixed value is 0.009 or less.
        double basePointCoeff = report.BaseX is not null && report.BaseX.Fixed > 0.009
            ? (report.BaseX.Measured - mA0) / report.BaseX.Fixed
            : double.NaN;
        double coeff = report.Parameters.UseBasePointCoeff
            ? basePointCoeff
            : report.Parameters.Coefficient;

        var amplDataGridItems = TemplateControlsLink.DataGridViewAmplX;
        // The update count is bounded by the counter, the report list and the grid, so neither
        // list is indexed past its end.
        int amplUpdateCount = Min(Min(_amplMeasuredCount, report.ReportAmplX.Count), amplDataGridItems.Count);
        for (var i = 0; i < amplUpdateCount; i++)
        {
            Measure m = report.ReportAmplX[i];
            amplDataGridItems[i].MeasuredValue = FormatMeasuredValue(m.Measured);
            amplDataGridItems[i].IsMeasuredOutOfRange = IsAmplMeasureOutOfRange(m, coeff, mA4);
        }

        var gfcDataGridItems = TemplateControlsLink.DataGridViewGFCX;
        int gfcUpdateCount = Min(Min(_gfcMeasuredCount, report.ReportGFCX.Count), gfcDataGridItems.Count);
        for (var i = 0; i < gfcUpdateCount; i++)
        {
            Measure m = report.ReportGFCX[i];
            gfcDataGridItems[i].MeasuredValue = FormatMeasuredValue(m.Measured);
            // The GFC check always uses basePointCoeff, whatever UseBasePointCoeff says.
            gfcDataGridItems[i].IsMeasuredOutOfRange = IsGfcMeasureOutOfRange(m, basePointCoeff, mA0);
        }
    }

    private static string FormatMeasuredValue(double measured)
    {
        // Rounds to four places and uses a comma separator; for example, 1.23456 becomes "1,2346".
        return Math.Round(measured, 4, MidpointRounding.AwayFromZero).ToString("0.0000", CultureInfo.InvariantCulture).Replace('.', ',');
    }

    private static bool IsAmplMeasureOutOfRange(Measure m, double coeff, double mA4)
    {
        // A NaN or infinite coefficient means the row is never flagged.
        if (double.IsNaN(coeff) || double.IsInfinity(coeff))
            return false;
        // Below 0.01 amplitude, Tolerance is used as an absolute limit around mA4.
        if (m.Amplitude < 0.01)
            return Math.Abs(m.Measured - mA4) > m.Tolerance;
        // For example, Fixed 2, coeff 4 and mA4 4 give an expected value of 12. Amplitude 2 with
        // Tolerance 5 allows 2·4·5/100 = 0.4, so a measured 12.5 is flagged.
        return Math.Abs(m.Fixed * coeff + mA4 - m.Measured) > m.Amplitude * coeff * m.Tolerance / 100;
    }

    private static bool IsGfcMeasureOutOfRange(Measure m, double basePointCoeff, double mA0)
    {
        if (double.IsNaN(basePointCoeff) || double.IsInfinity(basePointCoeff) || m.Fixed <= 0)
            return false;

        // The coefficient at this point is rounded to six places, and a negative value is clamped
        // to 0.
        double Fiz = Round((m.Measured - mA0) / m.Fixed, 6);
        if (Fiz < 0)
            Fiz = 0;

        double Kb = Round(basePointCoeff, 6);
        // For example, Fiz 4.2 with Kb 4 gives (0.2·100)/4 = 5%. A Kb of 0 yields NaN or infinity,
        // which the next check catches.
        double dinPercent = Round((Fiz - Kb) * 100 / Kb, 6);

        if (double.IsNaN(dinPercent) || double.IsInfinity(dinPercent))
            return false;

        // Both bounds are inclusive; for example, limits of -3 and 3 accept 3% and flag 5%.
        return dinPercent < m.MinusNonLine || dinPercent > m.PlusNonLine;
    }

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
