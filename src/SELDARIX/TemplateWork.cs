/*
 * Runs one measurement session on a vibration stand through SeldaRix_Works and fills a Report from
 * a Template. MainRoutine connects, reads the stand parameters and lets subscribers supply the
 * template through the settings events. It then walks the amplitude (ACH) points and afterwards
 * the frequency (AFCH) points, setting the stand, waiting each point's delay and storing fixed and
 * measured values. Start, Stop, Pause and Resume only set flags or launch MainRoutine; stop and
 * pause requests are handed to SeldaRix through IsNeedStopWork. When MainRoutine ends,
 * OnTemplateWorkRoutineExitedAsync uses IsNeedStopOnErrorOrInterrupt to choose between pausing and
 * disconnecting. Results leave the class only through events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorvaDor;
using ReportsTemplatesWorks;

namespace SELDARIX
{
#pragma warning disable CS8625, CS8629

    public class TemplateWork
    {
        public const bool IsPauseEnabled = false;
        /// <summary>
        /// When true, error messages passed in WorkPassed also carry the exception stack trace.
        /// </summary>
        public const bool IsNeedShowErrorStackTrace = false;

        /// <summary>
        /// Decides what a failed or interrupted run does. True disconnects and ends the session;
        /// false, set by Pause, keeps IsStarted so Resume can continue. MainRoutine sets it back to
        /// true on every entry past initialization.
        /// </summary>
        private bool IsNeedStopOnErrorOrInterrupt = true;
        /// <summary>
        /// IsStarted means a session with template and report exists, and it survives a pause.
        /// IsRunning means MainRoutine is executing. CurrentState combines the two.
        /// </summary>
        public bool IsStarted { get; private set; } = false;
        public bool IsRunning { get; private set; } = false;
        /// <summary>
        /// Current read at zero amplitude on 4–20 mA interfaces, passed on to report generation;
        /// -100500000 marks that no such reading was taken.
        /// </summary>
        public double TMP_VAR_FOR_420_CURRENT_AT_ZERO_AMPL { get; private set; } = -100500000;

        /// <summary>
        /// Stand driver: every hardware call and the stop flag go through it.
        /// </summary>
        private SeldaRix_Works SeldaRix;
        /// <summary>
        /// Serial numbers read at session start and on each entry. The starting values -3 and -2
        /// differ, so the comparison fails unless both came from the stand.
        /// </summary>
        private int FirstReadStandNumber;
        private int SecondReadStandNumber;
        private StandReadenParams StandReadenParams;
        private Template? MainTemplate = null;
        private Report? Report = null;
        /// <summary>
        /// Scale passed to SetAmpl and ReadFixedValue: 1 for parameter S, otherwise 100, and -1
        /// until a template is initialized.
        /// </summary>
        private int Mul = -1;
        /// <summary>
        /// Passed by ref to the SeldaRix turn-on helpers, which read and update it. It is reset
        /// whenever a tab starts with the vibration switched off.
        /// </summary>
        private bool IsVibrAlreadySwitchedOn = false;
        private string AppVersionAsString;
        private string? MeasureFilesStoragePath;
        /// <summary>
        /// Error texts held for the next WorkPassed arguments and cleared after the async handlers
        /// have run.
        /// </summary>
        private string? MeasureFileSaveErrorExMessage = null;
        private string? AlgorythmErrorExMessage = null;
        private FileWriter FileWriter = new FileWriter(null);
        /// <summary>
        /// Label lines with timestamps, written to LabelsFileStoragePath when a run ends without a
        /// pause.
        /// </summary>
        private List<string> TimestampsAndLabels = new List<string>();
        private string? LabelsFileStoragePath = null;

        public event EventHandler? TemplateChanged;
        public event EventHandler? Resumed;
        public event EventHandler? Started;
        public event EventHandler? Paused;
        public event EventHandler? Stopped;
        public event EventHandler? PointChanged;
        public event EventHandler? AchPassed;
        public event EventHandler? NeedChangeUiEnableVisible;
        public event EventHandler? WorkPassed;
        /// <summary>
        /// Async variants are awaited after their synchronous counterparts. With several
        /// subscribers, invoking a multicast Func returns only the last handler's Task, so only
        /// that one is awaited.
        /// </summary>
        public event Func<object?, EventArgs, Task>? WorkPassedAsync;
        public event EventHandler? NeedDoAgainEvent;
        public event Func<object?, EventArgs, Task>? NeedDoAgainEventAsync;
        public event Func<object?, EventArgs, Task>? NeedGenerateReportAsync;
        public event EventHandler? ShowSettingsEvent;
        public event Func<object?, EventArgs, Task>? ShowSettingsEventAsync;
        /// <summary>
        /// Subscriptions are forwarded to and stored on SeldaRix's own event, so this class never
        /// raises it.
        /// </summary>
        public event Action<bool>? ShowProgressEvent
        {
            add
            {
                SeldaRix.ShowProgressEvent += value;
            }
            remove
            {
                SeldaRix.ShowProgressEvent -= value;
            }
        }

        public enum State { Resumed, Started, Paused, Stopped }
        /// <summary>
        /// ACH and AFCH double as tab indices 0 and 1 in MainRoutine's loop; Unknown is rejected
        /// there.
        /// </summary>
        public enum Tab { ACH, AFCH, Unknown }

        /// <summary>
        /// Leaves the session unstarted. Measure-file and label-file saving are each skipped while
        /// their path is null.
        /// </summary>
        public TemplateWork(SeldaRix_Works seldaRix, string appVersionAsString, string? measureFilesStoragePath = null, string? labelsFileStoragePath = null)
        {
            SeldaRix = seldaRix;
            FirstReadStandNumber = -3;
            SecondReadStandNumber = -2;
            StandReadenParams = new StandReadenParams();
            MainTemplate = null;
            Report = null;
            Mul = -1;
            IsVibrAlreadySwitchedOn = false;
            AppVersionAsString = appVersionAsString;
            MeasureFilesStoragePath = measureFilesStoragePath;
            MeasureFileSaveErrorExMessage = null;
            AlgorythmErrorExMessage = null;
            TimestampsAndLabels = new List<string>();
            LabelsFileStoragePath = labelsFileStoragePath;
            TMP_VAR_FOR_420_CURRENT_AT_ZERO_AMPL = -100500000;
        }

        /// <summary>
        /// Started means started and running; Paused means started but not running. Resumed means
        /// running before initialization has finished, for example while the settings events are
        /// handled on a fresh start. Stopped means neither.
        /// </summary>
        public State CurrentState
        {
            get
            {
                if (IsStarted)
                {
                    return IsRunning ? State.Started : State.Paused;
                }
                else
                {
                    return IsRunning ? State.Resumed : State.Stopped;
                }
            }
        }

        /// <summary>
        /// MainRoutine is async void, so Start returns at its first await while the run continues
        /// on its own. A call while already running is ignored.
        /// </summary>
        public void Start()
        {
            if(!IsRunning)
            {
                OnNeedChangeUiEnableVisible(controlButtonsEnabled: false);
                MainRoutine();
            }
        }

        /// <summary>
        /// While running, this only requests a stop. Otherwise, whether paused or idle, it
        /// disconnects at once and reports an unsuccessful, non-paused finish.
        /// </summary>
        public async void Stop()
        {
            if(IsRunning)
            {
                OnNeedChangeUiEnableVisible(controlButtonsEnabled: false);
                StopMainRoutine(true);
            }
            else
            {
                DisconnectAndUninitialize();
                OnWorkPassed(false, false);
                await OnWorkPassedAsync(false, false);
            }
        }

        /// <summary>
        /// Only a running session can pause. The routine then ends with
        /// IsNeedStopOnErrorOrInterrupt false, which keeps IsStarted for Resume.
        /// </summary>
        public void Pause()
        {
            if (IsStarted && IsRunning)
            {
                OnNeedChangeUiEnableVisible(controlButtonsEnabled: false);
                StopMainRoutine(false);
            }
        }

        /// <summary>
        /// Continues a paused session from the given tab and point without re-initializing, because
        /// IsStarted is still true.
        /// </summary>
        public void Resume(Tab tab, int point)
        {
            if(IsStarted && !IsRunning)
            {
                OnNeedChangeUiEnableVisible(controlButtonsEnabled: false);
                MainRoutine(tab, point);
            }
        }

        private void OnTemplateWorkRoutineEntered()
        {
            IsRunning = true;
            OnResumed();
        }
        /// <summary>
        /// Final step of every MainRoutine run. A successful run either disconnects or, when a
        /// repeat follows, only clears IsStarted and keeps the connection. A failed or interrupted
        /// run disconnects unless a pause was requested, in which case it reports a pause.
        /// WorkPassed is raised on every path.
        /// </summary>
        private async Task OnTemplateWorkRoutineExitedAsync(bool isSuccessful, bool isNeedDisconnectOnSuccess = true)
        {
            bool isPaused = false;

            IsRunning = false;

            if (isSuccessful)
            {
                if (isNeedDisconnectOnSuccess)
                {
                    DisconnectAndUninitialize();
                }
                else
                {
                    Uninitialize();
                }
            }
            else
            {
                if (IsNeedStopOnErrorOrInterrupt)
                {
                    DisconnectAndUninitialize();
                }
                else
                {
                    OnPaused();
                    isPaused = true;
                }
            }

            OnWorkPassed(isSuccessful, isPaused);
            await OnWorkPassedAsync(isSuccessful, isPaused);
        }

        /// <summary>
        /// Only sets flags: the running routine sees IsNeedStopWork through SeldaRix, and the exit
        /// handler reads IsNeedStopOnErrorOrInterrupt afterwards.
        /// </summary>
        private void StopMainRoutine(bool trueStop_FalsePause)
        {
            IsNeedStopOnErrorOrInterrupt = trueStop_FalsePause;
            SeldaRix.IsNeedStopWork = true;
        }
        /// <summary>
        /// Clearing IsStarted first means the next Start re-initializes fully.
        /// </summary>
        private void DisconnectAndUninitialize()
        {
            Uninitialize();
            SeldaRix.Disconnect_NoExcept();
            OnStopped();
        }
        private void Uninitialize()
        {
            IsStarted = false;
        }

        /// <summary>
        /// Runs the whole session, or the rest of it on Resume. Any exception ends it through the
        /// catch, which still runs the exit handler so the UI is notified.
        /// </summary>
        private async void MainRoutine(Tab initialTab = Tab.ACH, int initialPoint = 0)
        {
            try
            {
                // IsRunning becomes true before validation, so an invalid tab or point also goes
                // through the exit handler, which resets it.
                OnTemplateWorkRoutineEntered();

                // проверка корректности tabIndex и pointIndex
                if ((initialTab != Tab.ACH && initialTab != Tab.AFCH) || initialPoint < 0)
                {
                    throw new Exception("TemplateWorkController: Incorrect tabIndex = " + initialTab.ToString() + " or pointIndex = " + initialPoint.ToString());
                }

                // начальная инициализация
                if (!IsStarted)
                {
                    FirstReadStandNumber = -3;
                    SecondReadStandNumber = -2;
                    MainTemplate = null;
                    Report = null;
                    IsNeedStopOnErrorOrInterrupt = true;

                    // подключение
                    SeldaRix.Connect();

                    // чтение базовой информации и проверка
                    StandReadenParams = SeldaRix.ReadNumberVersionDate();
                    FirstReadStandNumber = StandReadenParams.SerialNumber;

                    var showSettingsEvenArgs = new TemplateWork_ShowSettingsEventArgs(StandReadenParams);
                    OnShowSettings(showSettingsEvenArgs);
                    await OnShowSettingsAsync(showSettingsEvenArgs);
                    // Cancel is turned into the NeedStopWork message, which the catch treats as a
                    // plain stop without recording an error.
                    if (showSettingsEvenArgs.Cancel)
                    {
                        throw new Exception("NeedStopWork");
                    }

                    MainTemplate = showSettingsEvenArgs.MainTemplate;
                    // Throws if the settings handlers left MainTemplate null, which ends the run
                    // as an error.
                    InitializeTemplateAndReport();

                    IsStarted = true;
                }
                
                // Runs on a fresh start and on Resume. It clears any earlier pause request and
                // reads the stand again, so a run cannot continue on a stand with a different
                // serial number.
                IsNeedStopOnErrorOrInterrupt = true;
                OnStarted();

                // подключение
                SeldaRix.Connect();

                // чтение базовой информации и проверка
                StandReadenParams = SeldaRix.ReadNumberVersionDate();
                SecondReadStandNumber = StandReadenParams.SerialNumber;
                if (FirstReadStandNumber != SecondReadStandNumber)
                {
                    throw new Exception(@"Текущий номер вибростенда не соответствует начальному: " + FirstReadStandNumber.ToString() + " != " + SecondReadStandNumber.ToString() + ".");
                }

                // установка параметров из шаблона
                for (int tabIndex = (int)initialTab; tabIndex < 2; tabIndex++)
                {
                    IsVibrAlreadySwitchedOn = false;
                    SeldaRix.SwitchVibrOnOffStateIfItDiffers(false);
                    SeldaRix.UpdateSettings(MainTemplate!.Parameters);

                    if (tabIndex == 0)
                    {
                        await DoAmplJobAsync(initialPoint);
                    }
                    else // if (tabIndex == 1)
                    {
                        await DoFreqJobAsync(initialPoint);
                    }

                    // Only the first tab of this run starts at the requested point; the next one
                    // starts at 0.
                    initialPoint = 0;

                    if (tabIndex == 0)
                    {
                        OnAchPassed();
                    }
                    else
                    {
                        SeldaRix.SwitchVibrOnOffStateIfItDiffers(false);
                    }
                }

                // сохранение отчёта
                SaveReport(Report!);
                var needGenerateReportEventArgs = new TemplateWork_NeedGenerateReportEventArgs(Report!, TMP_VAR_FOR_420_CURRENT_AT_ZERO_AMPL);
                await OnNeedGenerateReportAsync(needGenerateReportEventArgs);

                var needDoAgainEventArgs = new TemplateWork_NeedDoAgainEventArgs(MainTemplate!.Parameters.Name);
                OnNeedDoAgain(needDoAgainEventArgs);
                await OnNeedDoAgainAsync(needDoAgainEventArgs);
                
                // On a repeat, the session ends successfully but stays connected, and IsStarted is
                // cleared. The recursive MainRoutine therefore goes through full initialization
                // again, including the settings events. It returns at its first await and this run
                // finishes.
                if (needDoAgainEventArgs.NeedDoAgain)
                {
                    await OnTemplateWorkRoutineExitedAsync(true, false);
                    CreateReportFromMainTemplate();
                    MainRoutine();
                }
                else
                {
                    await OnTemplateWorkRoutineExitedAsync(true, true);
                }
            }
            catch (Exception ex)
            {
                // Both branches exit as unsuccessful, with disconnect or pause decided by
                // IsNeedStopOnErrorOrInterrupt. Only a real error gets a message for WorkPassed.
                if (ex.Message == "NeedStopWork")
                {
                    await OnTemplateWorkRoutineExitedAsync(false, true);
                }
                else
                {
                    AlgorythmErrorExMessage = ex.Message + (IsNeedShowErrorStackTrace ? " (" + ex.StackTrace + " )" : "");
                    await OnTemplateWorkRoutineExitedAsync(false, true);
                }
            }
        }

        /// <summary>
        /// Must run before the jobs: stamps version data on the template, sorts the amplitude
        /// points, sets Mul and builds the Report.
        /// </summary>
        private void InitializeTemplateAndReport()
        {
            if (MainTemplate == null)
            {
                throw new Exception("Не задан шаблон для работы (MainTemplate == null)");
            }

            MainTemplate.IsReportGeneratorIsArm = true;
            MainTemplate.MeasureFileGeneratorVersion = AppVersionAsString;
            MainTemplate.MeasureFileStandVersion = StandReadenParams.FirmwareVersion;

            // сортирование контрольных точек АЧХ по возрастанию амплитуд
            if (MainTemplate.ReportAmplX.Count > 0)
            {
                MainTemplate.ReportAmplX.Sort((Measure m1, Measure m2) => { return m1.Amplitude.CompareTo(m2.Amplitude); });
            }

            OnTemplateChanged(MainTemplate);

            Mul = (MainTemplate!.Parameters.Parameter == Settings.ParameterValues.S) ? 1 : 100;

            CreateReportFromMainTemplate();
        }

        /// <summary>
        /// Also used before a repeat run. Clearing the labels keeps each run's label file to its
        /// own points.
        /// </summary>
        private void CreateReportFromMainTemplate()
        {
            Report = new Report(MainTemplate!);
            Report.InitializeBasePointMeasures();
            Report.Parameters.Name = Globe.ReportSettings.Sensor;
            TimestampsAndLabels.Clear();
        }

        /// <summary>
        /// Amplitude pass at the first point's frequency, starting from amplitude 0.
        /// </summary>
        private async Task DoAmplJobAsync(int initialPoint)
        {
            // Labels count from the point the job was asked to start at, also when the zero point
            // below moves the loop on to point 1.
            int labelsInitialPoint = initialPoint;
            if (MainTemplate!.ReportAmplX.Count > 0)
            {
                SeldaRix.SetFreq(MainTemplate.ReportAmplX[0].Frequency);
            }

            SeldaRix.SetAmpl(0, Mul);

            // 0 мА (только для I420 и только на самой первой точке АЧХ)
            if (initialPoint == 0)
            {
                if (MainTemplate.Parameters.Interface == Settings.InterfaceValues.I420)
                {
                    // The wait is the first point's Delay when that point has zero amplitude
                    // (below 0.01), otherwise 4 s; for example, Delay 2.5 gives 2500 ms. The
                    // averaged reading is always kept in TMP_VAR_FOR_420_CURRENT_AT_ZERO_AMPL. It
                    // is also stored as point 0 when that point is zero, and the loop then starts
                    // at 1.
                    bool isFirstPointZeroAmplitude = MainTemplate.ReportAmplX.Count > 0 ? MainTemplate.ReportAmplX[0].Amplitude < 0.01 : false;
                    int initialDelayMultipliedBy1000 = (int)((isFirstPointZeroAmplitude ? MainTemplate.ReportAmplX[0].Delay : 4) * 1000);

                    if (isFirstPointZeroAmplitude)
                    {
                        OnPointChanged(Report!, initialPoint, Tab.ACH, 0); // событие для обновления текущей точки в UI
                    }
                    else
                    {
                        OnNeedChangeUiEnableVisible(label4maZeroPtVisible: true); // событие для сообщения, что идёт ожидание перед измерением нуля 4-20 мА
                    }

                    await SeldaRix.WaitWithDoEvents_AndStopWorkCheckAsync(initialDelayMultipliedBy1000);

                    double currentValue = await SeldaRix.ReadMeasuredWithAveragingAsync();

                    TMP_VAR_FOR_420_CURRENT_AT_ZERO_AMPL = currentValue;

                    if (isFirstPointZeroAmplitude)
                    {
                        SaveMeasure(Report!.ReportAmplX[0], 0, currentValue);
                        initialPoint = 1;
                    }
                    else
                    {
                        OnNeedChangeUiEnableVisible(label4maZeroPtVisible: false); // событие для скрытия сообщения об ожидании перед измерением нуля 4-20 мА
                    }
                }
                else
                {
                    // Other interfaces reset the value to the marker for no zero reading. On a
                    // resume past point 0 neither branch runs, and the earlier value stays.
                    TMP_VAR_FOR_420_CURRENT_AT_ZERO_AMPL = -100500000;
                }
            }

            // остальные точки
            if (MainTemplate.ReportAmplX.Count > 0)
            {
                for (int i = initialPoint; i < MainTemplate.ReportAmplX.Count; i++)
                {
                    OnPointChanged(Report!, labelsInitialPoint, Tab.ACH, i);

                    // SetAmpl(Amplitude), TurnVibrOn() and Wait(Delay)
                    if (StandReadenParams.IsSupportsZeroAmpl)
                    {
                        SeldaRix.TurnVibrOn_If_ItOff_And_AmplNotZero(MainTemplate.ReportAmplX[i].Amplitude, ref IsVibrAlreadySwitchedOn);
                        SeldaRix.SetAmpl(MainTemplate.ReportAmplX[i].Amplitude, Mul);
                    }
                    else
                    {
                        SeldaRix.SetAmpl(MainTemplate.ReportAmplX[i].Amplitude, Mul);
                        SeldaRix.TurnVibrOn_If_ItOff_And_AmplNotZero(MainTemplate.ReportAmplX[i].Amplitude, ref IsVibrAlreadySwitchedOn);
                    }

                    // Delay is in seconds; for example, 1.5 becomes 1500 ms.
                    await SeldaRix.WaitWithDoEvents_AndStopWorkCheckAsync((int)(MainTemplate.ReportAmplX[i].Delay * 1000));

                    // Read measures
                    double fixedValue = SeldaRix.ReadFixedValue(Mul);
                    double currentValue = await SeldaRix.ReadMeasuredWithAveragingAsync();

                    // Save
                    SaveMeasure(Report!.ReportAmplX[i], fixedValue, currentValue);
                }

                // A final PointChanged with Count, one past the last index, marks the tab as
                // finished and lets the last point's label be recorded.
                OnPointChanged(Report!, labelsInitialPoint, Tab.ACH, MainTemplate.ReportAmplX.Count);
            }
        }

        /// <summary>
        /// Frequency pass. On stands that support zero amplitude, the vibration is started at
        /// amplitude 0 and the first frequency, with a 1 s settle before the points.
        /// </summary>
        private async Task DoFreqJobAsync(int initialPoint)
        {
            if (MainTemplate!.ReportGFCX.Count > 0)
            {
                if (StandReadenParams.IsSupportsZeroAmpl)
                {
                    // SetAmpl(0) and SetFreq(Frequency[0]), TurnVibrOn() and Wait(1000) before doing "for" cycle
                    SeldaRix.SetAmpl(0, Mul);
                    SeldaRix.SetFreq(MainTemplate.ReportGFCX[0].Frequency);
                    SeldaRix.TurnVibrOn_If_ItOff(ref IsVibrAlreadySwitchedOn);

                    await SeldaRix.WaitWithDoEvents_AndStopWorkCheckAsync(1000);
                }

                for (int i = initialPoint; i < MainTemplate.ReportGFCX.Count; i++)
                {
                    // initialPoint is not changed in this method, so it also serves as the label
                    // start point.
                    OnPointChanged(Report!, initialPoint, Tab.AFCH, i);

                    // SetFreq(Frequency) and SetAmpl(Amplitude), TurnVibrOn() and Wait(Delay)
                    SeldaRix.SetFreq(MainTemplate.ReportGFCX[i].Frequency);
                    SeldaRix.SetAmpl(MainTemplate.ReportGFCX[i].Amplitude, Mul);
                    SeldaRix.TurnVibrOn_If_ItOff(ref IsVibrAlreadySwitchedOn);

                    await SeldaRix.WaitWithDoEvents_AndStopWorkCheckAsync((int)(MainTemplate.ReportGFCX[i].Delay * 1000));

                    // Read measures
                    double fixedValue = SeldaRix.ReadFixedValue(Mul);
                    double currentValue = await SeldaRix.ReadMeasuredWithAveragingAsync();

                    // Save
                    SaveMeasure(Report!.ReportGFCX[i], fixedValue, currentValue);
                }

                OnPointChanged(Report!, initialPoint, Tab.AFCH, MainTemplate.ReportGFCX.Count);
            }
        }

        /// <summary>
        /// A fixed reading within 0.03 of the target is stored as the target itself. For example,
        /// target 1.0 read as 1.02 stores 1.0, but read as 1.05 stores 1.05. The zero-point call
        /// passes 0, so a target below 0.01 is stored as is.
        /// </summary>
        private void SaveMeasure(Measure measure, double fixedValue, double measuredValue)
        {
            if (Math.Abs(fixedValue - measure.Amplitude) > 0.03)
            {
                measure.Fixed = fixedValue;
            }
            else
            {
                measure.Fixed = measure.Amplitude;
            }

            measure.Measured = measuredValue;
        }

        /// <summary>
        /// Skipped when no storage path was given. A failure does not stop the run and is only
        /// reported through WorkPassed.
        /// </summary>
        private void SaveReport(Report report)
        {
            try
            {
                if (MeasureFilesStoragePath != null)
                {
                    report.SaveToFile(GetMeasureFileSavePath(MeasureFilesStoragePath, report.Parameters.Name, report.Parameters.SensorNumber));
                }
            }
            catch (Exception ex)
            {
                MeasureFileSaveErrorExMessage = ex.Message;
            }
        }

        /// <summary>
        /// Records a label for the point just finished, since currentPoint is the point about to
        /// start. For example, with initialPoint 0 on ACH, currentPoint 3 labels point 2 with its
        /// amplitude and the base frequency. Nothing is added at the start point itself, because no
        /// point has finished there yet.
        /// </summary>
        private void DebugMsAddLabel(Report report, int initialPoint, Tab currentTab, int currentPoint)
        {
            if (currentPoint == initialPoint)
            {
                return;
            }

            if (currentPoint < 0)
            {
                return;
            }

            var tab = currentTab;
            int point = currentPoint - 1;
            if (point == -1) // для текущей вкладки предыдущего значения нет, но они есть на предыдущей
            {
                if (tab == Tab.ACH)
                {
                    return;
                }

                tab = Tab.ACH;
                point = report.ReportGFCX.Count - 1;
            }

            // Each line has the form Label;"<frequency> Гц, <amplitude>";<timestamp to
            // milliseconds>;;.
            string amplA, freqHz;

            if (tab == Tab.ACH)
            {
                amplA = report.ReportAmplX[point].Amplitude.ToString();
                freqHz = report.BaseX.Frequency.ToString();
                TimestampsAndLabels.Add("Label;\"" + freqHz + " Гц, " + amplA + "\";" + string.Format("{0:dd.MM.yyyy HH:mm:ss.fff}", DateTime.Now) + ";;");
            }
            else
            {
                amplA = report.ReportGFCX[point].Amplitude.ToString();
                freqHz = report.ReportGFCX[point].Frequency.ToString();
                TimestampsAndLabels.Add("Label;\"" + freqHz + " Гц, " + amplA + "\";" + string.Format("{0:dd.MM.yyyy HH:mm:ss.fff}", DateTime.Now) + ";;");
            }
        }

        /// <summary>
        /// Write failures are ignored, so ending a run does not fail because of the label file.
        /// </summary>
        private void DebugMsSaveLabels()
        {
            if (LabelsFileStoragePath != null)
            {
                try
                {
                    FileWriter.CreateAndConnectToFile(LabelsFileStoragePath);
                    FileWriter.AddLinesToFile(TimestampsAndLabels.ToArray());
                    FileWriter.CloseFile();
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// The name is made of the report name, the sensor number, then hour, minute, second, day,
        /// month and year modulo 100, each as two digits, followed by .csv. For example, name R and
        /// sensor 5 at 09:07:03 gives "R 5 090703" followed by the date digits.
        /// </summary>
        private string GetMeasureFileSavePath(string measureFilesStoragePath, string name, string sensorNumber)
        {
            DateTime dt = DateTime.Now;
            string fileName = name + " " + sensorNumber + " " + dt.Hour.ToString("00") + dt.Minute.ToString("00") + dt.Second.ToString("00") + dt.Day.ToString("00") + dt.Month.ToString("00") + (dt.Year % 100).ToString("00") + ".csv";
            return SeldaRix.Combine(measureFilesStoragePath, fileName);
        }

        // Методы, которые срабатывают при наступлении каких-либо событий (публикуемые в них события доступны в подписке через соответствующие Events).

        private void OnTemplateChanged(Template template)
        {
            TemplateChanged?.Invoke(this, new TemplateWork_TemplateChangedEventArgs(template));
        }
        /// <summary>
        /// Entering the routine disables full template editing before subscribers are told.
        /// </summary>
        private void OnResumed()
        {
            OnNeedChangeUiEnableVisible(null, null, false);

            Resumed?.Invoke(this, null);
        }
        private void OnStarted()
        {
            Started?.Invoke(this, null);
        }
        private void OnPaused()
        {
            SeldaRix.SwitchVibrOnOffStateIfItDiffers(false); // for safety

            // Hides the 4–20 mA waiting label and enables the template controls only as far as a
            // pause allows.
            OnNeedChangeUiEnableVisible(false, null, null, true);

            Paused?.Invoke(this, null);
        }
        private void OnStopped()
        {
            Stopped?.Invoke(this, null);
        }
        /// <summary>
        /// Every point change also feeds the label list before the UI is told.
        /// </summary>
        private void OnPointChanged(Report report, int initialPoint, Tab tab, int currentPoint)
        {
            DebugMsAddLabel(report, initialPoint, tab, currentPoint);
            PointChanged?.Invoke(this, new TemplateWork_PointChangedEventArgs(report, tab, currentPoint));
        }
        private void OnAchPassed()
        {
            AchPassed?.Invoke(this, null);
        }
        private void OnNeedChangeUiEnableVisible(bool? label4maZeroPtVisible = null, bool? controlButtonsEnabled = null, bool? templateControlsEnabledFully = null, bool? templateControlsEnabledForPause = null)
        {
            NeedChangeUiEnableVisible?.Invoke(this, new TemplateWork_NeedChangeUiEnableVisibleEventArgs(label4maZeroPtVisible, controlButtonsEnabled, templateControlsEnabledFully, templateControlsEnabledForPause));
        }
        /// <summary>
        /// Labels are saved only when the run has really ended, so a paused run keeps collecting
        /// them until it finishes.
        /// </summary>
        private void OnWorkPassed(bool isSuccessful, bool isPaused)
        {
            if(isSuccessful)
            {
                OnNeedChangeUiEnableVisible(controlButtonsEnabled: false);
            }

            if (!isPaused)
            {
                DebugMsSaveLabels();
            }

            WorkPassed?.Invoke(this, new TemplateWork_PassedEventArgs(isSuccessful, Report, MeasureFileSaveErrorExMessage, AlgorythmErrorExMessage));
        }

        /// <summary>
        /// After the async handlers, re-enables the buttons and template controls, limited to
        /// pause-level editing while paused. The error messages are then cleared so the next run
        /// does not report them again.
        /// </summary>
        private async Task OnWorkPassedAsync(bool isSuccessful, bool isPaused)
        {
            if (WorkPassedAsync != null)
            {
                await WorkPassedAsync(this, new TemplateWork_PassedEventArgs(isSuccessful, Report, MeasureFileSaveErrorExMessage, AlgorythmErrorExMessage));
            }

            if (isPaused)
            {
                OnNeedChangeUiEnableVisible(label4maZeroPtVisible: false, controlButtonsEnabled: true, templateControlsEnabledFully: null, templateControlsEnabledForPause: true);
            }
            else // if(false == isPaused)
            {
                OnNeedChangeUiEnableVisible(label4maZeroPtVisible: false, controlButtonsEnabled: true, templateControlsEnabledFully: true, templateControlsEnabledForPause: null);
            }

            MeasureFileSaveErrorExMessage = null;
            AlgorythmErrorExMessage = null;
        }


        private void OnNeedDoAgain(TemplateWork_NeedDoAgainEventArgs eventArgs)
        {
            OnNeedChangeUiEnableVisible(controlButtonsEnabled: false);
            NeedDoAgainEvent?.Invoke(this, eventArgs);
        }
        private async Task OnNeedDoAgainAsync(TemplateWork_NeedDoAgainEventArgs eventArgs)
        {
            if (NeedDoAgainEventAsync != null)
            {
                await NeedDoAgainEventAsync(this, eventArgs);
            }
        }

        private async Task OnNeedGenerateReportAsync(TemplateWork_NeedGenerateReportEventArgs eventArgs)
        {
            if (NeedGenerateReportAsync != null)
            {
                await NeedGenerateReportAsync(this, eventArgs);
            }
        }

        private void OnShowSettings(TemplateWork_ShowSettingsEventArgs eventArgs)
        {
            OnNeedChangeUiEnableVisible(controlButtonsEnabled: false);
            ShowSettingsEvent?.Invoke(this, eventArgs);
        }

        private async Task OnShowSettingsAsync(TemplateWork_ShowSettingsEventArgs eventArgs)
        {
            if (ShowSettingsEventAsync != null)
            {
                await ShowSettingsEventAsync(this, eventArgs);
            }
        }
    }

#pragma warning restore CS8625, CS8629
}
