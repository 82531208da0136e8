/*
 * Drives one USB HID measuring and vibration device. Connect first searches over HID; if that
 * fails, it writes a "hid" request file onto the device's mass-storage drive and searches again,
 * collecting error texts for the exception message. Once connected, settings go in and out as bit
 * fields of one control register, and frequency, amplitude, measurements and on/off state go
 * through the device object. Each paced device call is preceded by Wait_IfNeed_WithDoEvents and
 * followed by Store_LastElapsedMilliseconds, which share the stopwatch and a pairing flag. Long
 * operations poll IsNeedStopWork and abort by throwing NeedStopWorkString.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.IO;
using System.Net.Http.Headers;
using System.Reflection.Metadata.Ecma335;
using System.Text;
using System.Threading.Tasks;
using static ReportsTemplatesWorks.Settings;
using System.Threading;

namespace SELDARIX
{
    /// <summary>
    /// Работа с устройством ZALLARO-VV в целом
    /// </summary>
    public class SeldaRix_Works
    {
        //определяет сколько раз нужно повторять ту или иную операцию при работе с ТИК-ВВ
        private const int SeldaRixBasicOperation_RepeatCount = 5;
        //сколько раз нужно опросить ТИК-ВВ на считывание измеренного напряжения
        private const int ReadMeasureAveragesCount = 12;
        //период в мс с которым необходимо опрашивать ТИК-ВВ на считывание измеренного напряжения
        private const int ReadMeasureDelayBetweenAveragesMs = 200;
        //задержка, которую нужно выполнить перед каждой операцией
        private const int DefaultBeforeInstruction_DelayMs = 200;
        //задержка между попытками поиска устройства в hid
        private const int HidFindDeviceIter_DelayMs = 400;

        //с каким периодом обрабатывать очередь событий
        private const int DoEvents_DelayMs = 20;
        //версия прошивки ZALLARO-VV, с которой появилась возможность записать номер стенда и дату поверки
        private const int StandFirmwareVer_supports_StandNum_PoverkaDate = 2016;
        //версия прошивки ZALLARO-VV, с которой будет поддерживаться плавный запуск/останов вибро стола
        private const int StandFirmwareVer_supports_ZeroAmpl = 2016;

        public const string BasicConnectErrorMessage = "Проверьте подключение прибора ZALLARO-VV";

        /// <summary>
        /// Supplies the device drive path during connection and the path joining used for the
        /// request file.
        /// </summary>
        private StorageWorks Storage;
        /// <summary>
        /// Cancellation request read by StopWorkCheck_ThrowIfStop; it stays set until that check
        /// throws, which clears it.
        /// </summary>
        public bool IsNeedStopWork { get; set; }

        /// <summary>
        /// Фабрика HID-устройств ZALLARO-VV
        /// </summary>
        private readonly ISeldaRixHidDeviceFactory HidDeviceFactory;
        /// <summary>
        /// Null until a HID search succeeds and again after Disconnect_NoExcept; every device
        /// operation below dereferences it, so Connect must have succeeded first.
        /// </summary>
        private ISeldaRixHidDevice ReferenceUsbDevice;
        /// <summary>
        /// Set only by the HID search and cleared by disconnect; when it is already true,
        /// Connect_Base re-probes the device instead of trusting it.
        /// </summary>
        private bool Connected;
        /// <summary>
        /// True only while Connect_Base runs its attempts, which is the only window in which
        /// CancelConnecting_IfInProgress has any effect.
        /// </summary>
        private bool ConnectingInProgress;

        public bool FeedbackEnabled
        {
            get
            {
                // With no device, the last value set here is returned; once a device exists, the
                // device's own flag is read instead.
                return ReferenceUsbDevice?.FeedbackEnabled ?? _feedbackEnabled;
            }
            set
            {
                _feedbackEnabled = value;

                if (ReferenceUsbDevice != null)
                {
                    ReferenceUsbDevice.FeedbackEnabled = value;
                }
            }
        }

        /// <summary>
        /// Value returned before any set and while no device is attached.
        /// </summary>
        private bool _feedbackEnabled = true;

        //хранилище точного времени в миллисекундах. Необходимо, чтобы точнее считать задержки при после-
        //довательных действиях в ZALLARO-VV
        private Stopwatch Sw;
        /// <summary>
        /// Stopwatch reading taken right after the last paced device call, whether it succeeded or
        /// failed; Wait_IfNeed_WithDoEvents measures its delay from here rather than from its own
        /// start.
        /// </summary>
        private long LastElapsedMilliseconds;
        /// <summary>
        /// Set by a paced wait and cleared by the store; a second paced wait while it is still set
        /// throws, which exposes a call path that skipped the store.
        /// </summary>
        private bool IsWaitCalledWithoutStore;

        //настройки стенда
        private Dictionary<DetectorValues, int> ControlRegister_DetectorValues = new Dictionary<DetectorValues, int>()
            { {DetectorValues.RMS, 1},  {DetectorValues.Amplitude, 2},  {DetectorValues.Range, 4} };
        /// <summary>
        /// Parameter selection occupies bits 3-5 as the single bits 8, 16 and 32.
        /// </summary>
        private Dictionary<ParameterValues, int> ControlRegister_ParameterValues = new Dictionary<ParameterValues, int>()
            { {ParameterValues.A, 8},  {ParameterValues.V, 16},  {ParameterValues.S, 32} };
        /// <summary>
        /// Interface selection occupies bits 6-9 as the single bits 64 to 512.
        /// </summary>
        private Dictionary<InterfaceValues, int> ControlRegister_InterfaceValues = new Dictionary<InterfaceValues, int>()
            { {InterfaceValues.I420, 64},  {InterfaceValues.ICP, 128},  {InterfaceValues.U, 256},  {InterfaceValues.Q, 512} };
        /// <summary>
        /// Unknown and SetOnSeldaRix both map to 0. So an empty current field cannot tell these two
        /// apart when read, and writing either one clears bits 11-13.
        /// </summary>
        private Dictionary<CurrentICPValues, int> ControlRegister_CurrentICPValues = new Dictionary<CurrentICPValues, int>()
            { {CurrentICPValues.Unknown, 0},  {CurrentICPValues.SetOnSeldaRix, 0},  {CurrentICPValues.I3, 2048},
              {CurrentICPValues.I6, 4096},  {CurrentICPValues.I9, 8192} };
        /// <summary>
        /// Channel detector selection occupies bits 25-28, one bit per value.
        /// </summary>
        private Dictionary<ChannelDetectorValues, int> ControlRegister_ChannelDetectorValues = new Dictionary<ChannelDetectorValues, int>()
            { {ChannelDetectorValues.ChRMS, 1<<25},  {ChannelDetectorValues.ChAmplitude, 1<<26},
              {ChannelDetectorValues.ChRange, 1<<27},  {ChannelDetectorValues.ChDC, 1<<28} };

        /// <summary>
        /// Each mask covers exactly the bits of its table: bits 0-2, 3-5, 6-9, 11-13 and 25-28. A
        /// field is decoded by masking and comparing for equality, and bit 10, bits 14-24 and bits
        /// above 28 are never changed by UpdateSettings.
        /// </summary>
        private const int ControlRegister_DetectorMask = 0b111;
        private const int ControlRegister_ParameterMask = 0b111000;
        private const int ControlRegister_InterfaceMask = 0b1111000000;
        private const int ControlRegister_CurrentICPMask = 0b11100000000000;
        private const int ControlRegister_ChannelDetectorMask = 0b11110000000000000000000000000;

        /// <summary>
        /// Raised with true when a connection attempt starts and with false when it ends, including
        /// when it ends by an exception.
        /// </summary>
        public event Action<bool> ShowProgressEvent;

        /// <summary>
        /// Почему бы не дать доступ к Storage.Combine() другим объектам?! 
        /// </summary>
        /// <param name="paths"></param>
        /// <returns></returns>
        public string Combine(params string[] paths)
        {
            // Pure pass-through to the storage object.
            return Storage.Combine(paths);
        }

        /// <summary>
        /// When no factory is passed, the default SeldaRixHidDeviceFactory is used. The stopwatch
        /// is started here because every wait below measures against it.
        /// </summary>
        public SeldaRix_Works(StorageWorks storage, ISeldaRixHidDeviceFactory hidDeviceFactory = null)
        {
            IsNeedStopWork = false;

            Storage = storage;

            HidDeviceFactory = hidDeviceFactory ?? new SeldaRixHidDeviceFactory();
            ReferenceUsbDevice = null;
            Connected = false;
            ConnectingInProgress = false;

            Sw = new Stopwatch();
            Sw.Start();

            // Starting the reference time here means the first paced device call waits until the
            // default delay has passed since construction.
            LastElapsedMilliseconds = Sw.ElapsedMilliseconds;

            IsWaitCalledWithoutStore = false;

            // Starts with every error text cleared, so GetConnectLastErrorString yields nothing
            // before a connection attempt.
            CleanErrors();
        }

        #region Методики работы с последовательными интерфейсами
        /// <summary>
        /// Connection error state: a null string means that step reported nothing, while an empty
        /// string still adds the generic line, without details, in GetConnectLastErrorString.
        /// </summary>
        private string MassStorage_GetDrivesFailed_ExMessage;
        public const string GetDrivesFailedMessage = "Не удалось выполнить DriveInfo.GetDrives()";

        private bool MassStorage_FindVolume_Error;
        public const string FindVolumeErrorMessage = "Не удалось подключиться к ZALLARO-VV в режиме USB Flash";

        private string UsbHid_SwitchFailed_ExMessage;
        public const string HidSwitchFailedMessage = "Не удалось перевести ZALLARO-VV из режима Flash в HID";

        private string UsbHid_FindDevice_LastErrorString;
        public const string HidFindDeviceErrorMessage = "Не удалось подключиться к ZALLARO-VV в режиме USB HID";

        /// <summary>
        /// Rebuilt after each failed round of Connect_Base; Connect appends it below the basic
        /// message.
        /// </summary>
        public string ConnectLastErrorString { get; private set; }

        private void CleanErrors()
        {
            // Runs at the start of every Connect_Base, so old texts from an earlier Connect call
            // do not leak into a new one.
            ConnectLastErrorString = null;
            MassStorage_GetDrivesFailed_ExMessage = null;
            MassStorage_FindVolume_Error = false;
            UsbHid_SwitchFailed_ExMessage = null;
            UsbHid_FindDevice_LastErrorString = null;
        }

        public void Connect()
        {
            if (!Connect_Base())
            {
                // With no stored details the message is just the basic text; otherwise the details
                // follow on a new line.
                throw new Exception(BasicConnectErrorMessage + (string.IsNullOrEmpty(ConnectLastErrorString) ? "" : "\n" + ConnectLastErrorString));
            }
        }

        /// <summary>
        /// Попытаться найти устройство, загрузить прошивки, если необходимо.
        /// </summary>
        /// <returns>Есть подключение или нет</returns>
        private bool Connect_Base()
        {
            // Flow: re-check an existing link; otherwise drop any old handle, try one immediate
            // HID search, then run up to five rounds of asking the drive to switch to HID and
            // searching again. Returns true as soon as a search attaches. The finally block hides
            // progress, ends the cancellation window and throws if a stop was requested, even on
            // success.
            string seldaRixDrivePath = null;
            bool isSwitchedToHid = false;

            CleanErrors();

            if (Connected)
            {
                // A device that no longer answers in HID mode is treated as gone, so the full
                // reconnect below runs.
                Connected = IsNowInHidMode_NoExcept();
            }

            if (!Connected)
            {
                try
                {
                    ConnectingInProgress = true;

                    OnShowProgressEvent(true);

                    // Releases any stale device object before searching, so a new one replaces it.
                    Disconnect_NoExcept();

                    // One try with no pause covers a device that is already in HID mode, without
                    // going through the slower drive path.
                    ConnectToSeldaRixHid(1, 0);

                    if (Connected)
                    {
                        return Connected;
                    }

                    for (int i = 0; i < SeldaRixBasicOperation_RepeatCount; ++i)
                    {
                        // Looked up again each round; a failed drive enumeration leaves its
                        // message in the out field.
                        seldaRixDrivePath = Storage.GetSeldaRixDrivePath_WithErrorMessage(out MassStorage_GetDrivesFailed_ExMessage);

                        if (SwitchSeldaRixToHidMode(seldaRixDrivePath))
                        {
                            isSwitchedToHid = true;
                        }

                        // Tries per round are 5 normally and 10 once any round has written the
                        // switch request, with a 400 ms stop-checked pause after each failed try:
                        // up to about 4 s per round. isSwitchedToHid is never reset, so all later
                        // rounds keep the longer search.
                        ConnectToSeldaRixHid(SeldaRixBasicOperation_RepeatCount + (isSwitchedToHid ? SeldaRixBasicOperation_RepeatCount : 0), HidFindDeviceIter_DelayMs);

                        if (Connected)
                        {
                            return Connected;
                        }

                        // Overwritten each round; flags and texts set in earlier rounds are not
                        // cleared in between, so the final text can combine several rounds.
                        ConnectLastErrorString = GetConnectLastErrorString();
                    }
                }
                finally
                {
                    OnShowProgressEvent(false);

                    ConnectingInProgress = false;

                    // A stop requested during the attempt surfaces here as an exception, after
                    // progress has been hidden.
                    StopWorkCheck_ThrowIfStop();
                }
            }

            return Connected;
        }

        public StandReadenParams ReadNumberVersionDate()
        {
            // Every field starts at its default from StandReadenParams, so anything not read keeps
            // that value.
            StandReadenParams readenParams = new StandReadenParams();

            try
            {
                WaitWithDoEvents(DefaultBeforeInstruction_DelayMs); //Чтобы избежать сбоя при чтении "прошивки"
                // The version is scaled by 1000 and truncated toward zero: a reported 2.5 gives
                // 2500.
                readenParams.FirmwareVersion = (int)(ReferenceUsbDevice.ReadVersion() * 1000);
                // These reads use the unconditional wait, which leaves the pacing flag alone,
                // while the store still refreshes the reference time for the next paced call.
                Store_LastElapsedMilliseconds();

                // Both thresholds hold the same value, so zero-amplitude support and the number
                // and date reads switch on together.
                if (readenParams.FirmwareVersion >= StandFirmwareVer_supports_ZeroAmpl)
                {
                    readenParams.IsSupportsZeroAmpl = true;
                }

                if (readenParams.FirmwareVersion >= StandFirmwareVer_supports_StandNum_PoverkaDate)
                {
                    WaitWithDoEvents(DefaultBeforeInstruction_DelayMs); //Чтобы избежать сбоя при чтении даты поверки
                    readenParams.PoverkaDate = ReferenceUsbDevice.ReadPoverkaDate();
                    Store_LastElapsedMilliseconds();

                    WaitWithDoEvents(DefaultBeforeInstruction_DelayMs); //Чтобы избежать сбоя при чтении серийного номера
                    readenParams.SerialNumber = ReferenceUsbDevice.ReadStandNumber();
                    Store_LastElapsedMilliseconds();

                    // Set only after both the date and the number arrive; any exception in this
                    // block is swallowed, which leaves this false and the later fields at their
                    // defaults.
                    readenParams.IsAllParamsReaden = true;
                }
            }
            catch { }
            finally
            {
                // A pending stop request still throws here even though read errors are swallowed.
                StopWorkCheck_ThrowIfStop();
            }

            return readenParams;
        }


        /// <summary>
        /// Прочитать условия измерения из контроллера
        /// </summary>
        /// <returns></returns>
        public ReportsTemplatesWorks.Settings ReadSettings()
        {
            // Each field is found by masking the register and comparing the result with every
            // table entry; apart from the ICP current, zero bits or several set bits match nothing
            // and leave the field Unknown. Example: register 4241 gives 4241 & 7 = 1 (RMS), & 56 =
            // 16 (V), & 960 = 128 (ICP) and & 14336 = 4096 (I6); the channel bits are 0, so
            // ChannelDetector stays Unknown.
            ReportsTemplatesWorks.Settings seldaRixSettings = new ReportsTemplatesWorks.Settings();

            Wait_IfNeed_WithDoEvents(DefaultBeforeInstruction_DelayMs);

            int ctrlReg;
            // The store runs even if the read throws, so the pacing flag is reset and the next
            // paced call does not fail its check.
            try { ctrlReg = ReferenceUsbDevice.ReadControlRegister(); }
            finally { Store_LastElapsedMilliseconds(); }

            seldaRixSettings.Detector = DetectorValues.Unknown;
            // If two entries share a masked value, the one enumerated last wins.
            foreach (KeyValuePair<DetectorValues, int> item in ControlRegister_DetectorValues)
            {
                if (item.Value == (ctrlReg & ControlRegister_DetectorMask))
                {
                    seldaRixSettings.Detector = item.Key;
                }
            }

            seldaRixSettings.Parameter = ParameterValues.Unknown;
            foreach (KeyValuePair<ParameterValues, int> item in ControlRegister_ParameterValues)
            {
                if (item.Value == (ctrlReg & ControlRegister_ParameterMask))
                {
                    seldaRixSettings.Parameter = item.Key;
                }
            }

            seldaRixSettings.Interface = InterfaceValues.Unknown;
            foreach (KeyValuePair<InterfaceValues, int> item in ControlRegister_InterfaceValues)
            {
                if (item.Value == (ctrlReg & ControlRegister_InterfaceMask))
                {
                    seldaRixSettings.Interface = item.Key;
                }
            }

            seldaRixSettings.CurrentICP = CurrentICPValues.Unknown;

            // The ICP current field is only read for the ICP interface. For every other interface
            // it stays Unknown, whatever the bits hold.
            if (seldaRixSettings.Interface == InterfaceValues.ICP)
            {
                foreach (KeyValuePair<CurrentICPValues, int> item in ControlRegister_CurrentICPValues)
                {
                    if (item.Value == (ctrlReg & ControlRegister_CurrentICPMask))
                    {
                        seldaRixSettings.CurrentICP = item.Key;
                    }
                }
            }

            seldaRixSettings.ChannelDetector = ChannelDetectorValues.Unknown;
            foreach (KeyValuePair<ChannelDetectorValues, int> item in ControlRegister_ChannelDetectorValues)
            {
                if (item.Value == (ctrlReg & ControlRegister_ChannelDetectorMask))
                {
                    seldaRixSettings.ChannelDetector = item.Key;
                }
            }

            return seldaRixSettings;
        }
        #endregion

        /// <summary>
        /// Read-modify-write: each field's bits are cleared and replaced, and bits outside the five
        /// masks are kept as read. Unknown values are missing from the tables, so they throw before
        /// anything is written and the device is left unchanged. Example: register 4241 with
        /// Detector Amplitude gives (4241 &amp; ~7) | 2 = 4242.
        /// </summary>
        public void UpdateSettings(ReportsTemplatesWorks.Settings settings)
        {
            Wait_IfNeed_WithDoEvents(DefaultBeforeInstruction_DelayMs);

            int ctrlReg;
            try { ctrlReg = ReferenceUsbDevice.ReadControlRegister(); }
            finally { Store_LastElapsedMilliseconds(); }

            if (ControlRegister_DetectorValues.ContainsKey(settings.Detector))
            {
                // Clearing first matters: OR alone would keep the old detector bit and produce a
                // two-bit value that ReadSettings decodes as Unknown.
                ctrlReg = (ctrlReg & ~ControlRegister_DetectorMask) | ControlRegister_DetectorValues[settings.Detector];
            }
            else
            {
                throw new Exception("Unknown Detector in SeldaRix_Works.UpdateSettings: " + settings.Detector.ToString());
            }

            if (ControlRegister_ParameterValues.ContainsKey(settings.Parameter))
            {
                ctrlReg = (ctrlReg & ~ControlRegister_ParameterMask) | ControlRegister_ParameterValues[settings.Parameter];
            }
            else
            {
                throw new Exception("Unknown Parameter in SeldaRix_Works.UpdateSettings: " + settings.Parameter.ToString());
            }

            if (ControlRegister_InterfaceValues.ContainsKey(settings.Interface))
            {
                ctrlReg = (ctrlReg & ~ControlRegister_InterfaceMask) | ControlRegister_InterfaceValues[settings.Interface];
            }
            else
            {
                throw new Exception("Unknown Interface in SeldaRix_Works.UpdateSettings: " + settings.Interface.ToString());
            }

            // The current field is only changed for ICP. For other interfaces the bits already on
            // the device stay as they are.
            if (settings.Interface == InterfaceValues.ICP)
            {
                if (ControlRegister_CurrentICPValues.ContainsKey(settings.CurrentICP))
                {
                    ctrlReg = (ctrlReg & ~ControlRegister_CurrentICPMask) | ControlRegister_CurrentICPValues[settings.CurrentICP];
                }
                else
                {
                    throw new Exception("Unknown CurrentICP in SeldaRix_Works.UpdateSettings: " + settings.CurrentICP.ToString());
                }
            }

            if (ControlRegister_ChannelDetectorValues.ContainsKey(settings.ChannelDetector))
            {
                ctrlReg = (ctrlReg & ~ControlRegister_ChannelDetectorMask) | ControlRegister_ChannelDetectorValues[settings.ChannelDetector];
            }
            else
            {
                throw new Exception("Unknown ChannelDetector in SeldaRix_Works.UpdateSettings: " + settings.ChannelDetector.ToString());
            }

            // A second paced wait keeps the default spacing between the register read and the
            // write.
            Wait_IfNeed_WithDoEvents(DefaultBeforeInstruction_DelayMs);
            try { ReferenceUsbDevice.SetControlRegister(ctrlReg); }
            finally { Store_LastElapsedMilliseconds(); }
        }


        /// <summary>
        /// Включить вибростол только в том случае, если амплитуда больше 0 и он не включен
        /// </summary>
        /// <param name="ampl"></param>
        /// <param name="isVibrAlreadySwitchedOn"></param>
        public void TurnVibrOn_If_ItOff_And_AmplNotZero(double ampl, ref bool isVibrAlreadySwitchedOn)
        {
            // Amplitudes below 0.01 count as zero and leave the table off; the caller's flag
            // becomes true after the attempt, so later calls skip it.
            if ((ampl >= 0.01) && (!isVibrAlreadySwitchedOn))
            {
                SwitchVibrOnOffStateIfItDiffers(true);
                isVibrAlreadySwitchedOn = true;
            }
        }

        /// <summary>
        /// Включить вибростол только в том случае, если он не включен
        /// </summary>
        /// <param name="isVibrAlreadySwitchedOn"></param>
        public void TurnVibrOn_If_ItOff(ref bool isVibrAlreadySwitchedOn)
        {
            // Lets a caller's loop switch on once by keeping the state in the caller's own flag.
            if (!isVibrAlreadySwitchedOn)
            {
                SwitchVibrOnOffStateIfItDiffers(true);
                isVibrAlreadySwitchedOn = true;
            }
        }

        #region Методики работы с преобразователем (вибротолом)
        /// <summary>
        /// Установить частоту
        /// </summary>
        /// <param name="freq"></param>
        public void SetFreq(double freq)
        {
            // Paced pattern used by every device call here: wait from the last stored time, make
            // the call, then store in finally so a failing call still records its time and resets
            // the pacing flag.
            Wait_IfNeed_WithDoEvents(DefaultBeforeInstruction_DelayMs);
            try { ReferenceUsbDevice.SetFreq(freq); }
            finally { Store_LastElapsedMilliseconds(); }
        }


        /// <summary>
        /// Установить амплитуду перемещения, умноженной на mul_value
        /// </summary>
        /// <param name="ampl"></param>
        public void SetAmpl(double ampl, int mul_value)
        {
            Wait_IfNeed_WithDoEvents(DefaultBeforeInstruction_DelayMs);
            try { ReferenceUsbDevice.SetAmpl(ampl, mul_value); }
            finally { Store_LastElapsedMilliseconds(); }
        }


        /// <summary>
        /// Прочитать установленные значение амплитуды перемещения, умноженное на mul_value
        /// </summary>
        public double ReadFixedValue(int mul_value)
        {
            Wait_IfNeed_WithDoEvents(DefaultBeforeInstruction_DelayMs);
            double res;
            try { res = ReferenceUsbDevice.ReadFixed(mul_value); }
            finally { Store_LastElapsedMilliseconds(); }

            return res;
        }


        /// <summary>
        /// Прочитать установленные значения амплитуды напряжения и перемещения,
        /// закодированные в одном int
        /// </summary>
        public int ReadCompositeFixedValue()
        {
            Wait_IfNeed_WithDoEvents(DefaultBeforeInstruction_DelayMs);
            int res;
            try { res = ReferenceUsbDevice.ReadCompositeFixedValue(); }
            finally { Store_LastElapsedMilliseconds(); }

            return res;
        }

        /// <summary>
        /// Прочитать частоту напряжения
        /// </summary>
        /// <returns></returns>
        public double ReadFreq()
        {
            Wait_IfNeed_WithDoEvents(DefaultBeforeInstruction_DelayMs);
            double res;
            try { res = ReferenceUsbDevice.ReadFreq(); }
            finally { Store_LastElapsedMilliseconds(); }

            return res;
        }

        /// <summary>
        /// Прочитать измеренное напряжение вибростола
        /// </summary>
        /// <returns></returns>
        public double ReadMeasured()
        {
            Wait_IfNeed_WithDoEvents(DefaultBeforeInstruction_DelayMs);
            double res;
            try { res = ReferenceUsbDevice.ReadMeasure(); }
            finally { Store_LastElapsedMilliseconds(); }

            return res;
        }
        #endregion

        /// <summary>
        /// Прочитка измеренного значения несколько раз, вычисление среднего
        /// </summary>
        /// <returns></returns>
        public double ReadMeasuredWithAveraging()
        {
            int successfulReadenValuesCount = 0;
            double averageSumm = 0;

            // The delay is the larger of the default and the averaging period, 200 ms with the
            // current constants, so twelve reads take at least about 2.4 s.
            int delaySize = DefaultBeforeInstruction_DelayMs;
            if (delaySize < ReadMeasureDelayBetweenAveragesMs)
            {
                delaySize = ReadMeasureDelayBetweenAveragesMs;
            }

            for (int i = 0; i < ReadMeasureAveragesCount; ++i)
            {
                // Checked before each read, so a stop request ends averaging within one period.
                StopWorkCheck_ThrowIfStop();

                try
                {
                    Wait_IfNeed_WithDoEvents(delaySize);
                    averageSumm += ReferenceUsbDevice.ReadMeasure();
                    Store_LastElapsedMilliseconds();

                    // Only successful reads are counted; a failed one still stores its time in the
                    // catch so pacing continues.
                    ++successfulReadenValuesCount;
                }
                catch { Store_LastElapsedMilliseconds(); }
            }

            // All twelve reads must succeed; a failure is not retried and makes the call throw
            // after the loop. Example: readings summing to 6.0 give 0.5.
            if (successfulReadenValuesCount == ReadMeasureAveragesCount)
            {
                return averageSumm / successfulReadenValuesCount;
            }
            else
            {
                throw new Exception("Не удалось прочитать измеренное значение");
            }
        }

        /// <summary>
        /// Same averaging as the blocking version, but it awaits Task.Delay instead of sleeping
        /// with event pumping.
        /// </summary>
        public async Task<double> ReadMeasuredWithAveragingAsync()
        {
            int successfulReadenValuesCount = 0;
            double averageSumm = 0;

            int delayBetweenAveragesMs = DefaultBeforeInstruction_DelayMs;
            if (delayBetweenAveragesMs < ReadMeasureDelayBetweenAveragesMs)
            {
                delayBetweenAveragesMs = ReadMeasureDelayBetweenAveragesMs;
            }

            for (int i = 0; i < ReadMeasureAveragesCount; ++i)
            {
                StopWorkCheck_ThrowIfStop();

                try
                {
                    await Wait_IfNeed_WithDoEventsAsync(delayBetweenAveragesMs);
                    averageSumm += ReferenceUsbDevice.ReadMeasure();
                    Store_LastElapsedMilliseconds();

                    ++successfulReadenValuesCount;
                }
                catch { Store_LastElapsedMilliseconds(); }
            }

            if (successfulReadenValuesCount == ReadMeasureAveragesCount)
            {
                return averageSumm / successfulReadenValuesCount;
            }
            else
            {
                throw new Exception("Не удалось прочитать измеренное значение");
            }
        }

        #region Различные команды управления контроллером ZALLARO-VV
        /// <summary>
        /// Проверить, находится ли ZALLARO-VV в режиме USB HID.
        /// Функция НЕ выбросит исключение, если ZALLARO-VV не находится в режиме USB HID.
        /// </summary>
        /// <returns></returns>
        private bool IsNowInHidMode_NoExcept()
        {
            // Uses the unconditional wait; callers reach this only with a device object present,
            // because Connected is true or Disconnect checked for null.
            WaitWithDoEvents(DefaultBeforeInstruction_DelayMs);
            bool res = ReferenceUsbDevice.IsDeviceConnectedInHidMode_NoExcept();
            Store_LastElapsedMilliseconds();

            return res;
        }

        /// <summary>
        /// Перевести вибро стол в заданное состояние (вкл/выкл), если текущее состояние от него отличается.
        /// Возвращает true, если вибро стол оказался в заданном состоянии.
        /// </summary>
        /// <returns></returns>
        public bool SwitchVibrOnOffStateIfItDiffers(bool trueOn_falseOff)
        {
            // The state is read back rather than tracked, because the device only offers a toggle.
            bool isVibrOn = IsVibrReallyOn();

            if (trueOn_falseOff == isVibrOn)
            {
                return true;
            }

            // Up to five toggles, each verified by a fresh read, so at most six reads and five
            // toggles before giving up with false.
            for (int i = 0; i < SeldaRixBasicOperation_RepeatCount; ++i)
            {
                ToggleVibrOnOff();

                isVibrOn = IsVibrReallyOn();
                if (trueOn_falseOff == isVibrOn)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Прочитать состояние вибро стола.
        /// </summary>
        /// <returns></returns>
        private bool IsVibrReallyOn()
        {
            Wait_IfNeed_WithDoEvents(DefaultBeforeInstruction_DelayMs);
            bool res;
            try { res = ReferenceUsbDevice.IsVibrReallyOn(); }
            finally { Store_LastElapsedMilliseconds(); }

            return res;
        }

        /// <summary>
        /// Переключить состояние вибростола
        /// </summary>
        public void ToggleVibrOnOff()
        {
            Wait_IfNeed_WithDoEvents(DefaultBeforeInstruction_DelayMs);
            try { ReferenceUsbDevice.ToggleVibrStartStop(); }
            finally { Store_LastElapsedMilliseconds(); }
        }

        /// <summary>
        /// Same paced pattern; the bool is passed to the device as is.
        /// </summary>
        public void PressKey(bool trueUp_falseDown)
        {
            Wait_IfNeed_WithDoEvents(DefaultBeforeInstruction_DelayMs);
            try { ReferenceUsbDevice.PressKey(trueUp_falseDown); }
            finally { Store_LastElapsedMilliseconds(); }
        }

        public void Disconnect_NoExcept()
        {
            // Up to five turn-off requests, stopping early once the device no longer answers in
            // HID mode; if it still answers after five, it is closed anyway.
            for (int i = 0; i < SeldaRixBasicOperation_RepeatCount; ++i)
            {
                if (ReferenceUsbDevice == null)
                {
                    break;
                }

                WaitWithDoEvents(DefaultBeforeInstruction_DelayMs);
                ReferenceUsbDevice.TurnOff_NoExcept();
                Store_LastElapsedMilliseconds();

                if (!IsNowInHidMode_NoExcept())
                {
                    break;
                }
            }

            if (ReferenceUsbDevice != null)
            {
                // Closed and dropped whatever happened above, so a later connect starts from a new
                // device object.
                ReferenceUsbDevice.Close();
                ReferenceUsbDevice = null;
            }

            // Cleared even when there was no device.
            Connected = false;
            
			#pragma warning disable CA1416
            GC.Collect();
			#pragma warning restore CA1416
        }
        #endregion

        #region Вспомогательные функции для работы с программой в целом
        /// <summary>
        /// Подождать ms миллисекунд с обработкой очереди событий
        /// </summary>
        /// <param name="ms"></param>
        private void WaitWithDoEvents(int ms)
        {
            // Sleeps in 20 ms slices and pumps the event queue between them, stopping early once
            // the stopwatch passes the end. The slice count is ms / 20 with the remainder dropped:
            // 200 gives 10 slices, 30 gives one, and anything under 20 returns at once.
            long endTime = Sw.ElapsedMilliseconds + ms;
            int iterCount = ms / DoEvents_DelayMs;
            for (int i = 0; i < iterCount; ++i)
            {
                if (Sw.ElapsedMilliseconds >= endTime)
                {
                    return;
                }

                System.Threading.Thread.Sleep(DoEvents_DelayMs);
                Program.DoEvents();
            }
        }

        /// <summary>
        /// Same slicing as WaitWithDoEvents, with a stop check after each slice; 0 ms returns at
        /// once without checking.
        /// </summary>
        public void WaitWithDoEvents_AndStopWorkCheck(int ms)
        {
            long endTime = Sw.ElapsedMilliseconds + ms;
            int iterCount = ms / DoEvents_DelayMs;
            for (int i = 0; i < iterCount; ++i)
            {
                if (Sw.ElapsedMilliseconds >= endTime)
                {
                    return;
                }

                System.Threading.Thread.Sleep(DoEvents_DelayMs);
                Program.DoEvents();
                
                StopWorkCheck_ThrowIfStop();
            }
        }

        /// <summary>
        /// Waits the exact remainder in steps of at most 20 ms, without event pumping, checking for
        /// a stop after each step; zero or negative ms returns at once.
        /// </summary>
        public async Task WaitWithDoEvents_AndStopWorkCheckAsync(int ms)
        {
            long endTime = Sw.ElapsedMilliseconds + ms;

            while (Sw.ElapsedMilliseconds < endTime)
            {
                await Task.Delay((int)Math.Min(endTime - Sw.ElapsedMilliseconds, DoEvents_DelayMs));

                StopWorkCheck_ThrowIfStop();
            }
        }

        /// <summary>
        /// Waits only for what remains of ms since the last stored device call. If the last call
        /// ended at 1000 ms and it is now 1150, the 20 ms slices run until the clock passes 1200,
        /// about 60 ms; if ms has already passed, the first check returns.
        /// </summary>
        private void Wait_IfNeed_WithDoEvents(int ms)
        {
            if (IsWaitCalledWithoutStore)
            {
                // Two paced waits with no store between them mean a device call path skipped its
                // store.
                throw new Exception("SeldaRix_Works.Wait_IfNeed_WithDoEvents: Wait Called Without Store");
            }

            // Set before waiting, so it also holds on the early-return path.
            IsWaitCalledWithoutStore = true;

            long endTime = LastElapsedMilliseconds + ms;
            int iterCount = ms / DoEvents_DelayMs;
            for (int i = 0; i < iterCount; ++i)
            {
                if (Sw.ElapsedMilliseconds >= endTime)
                {
                    return;
                }

                System.Threading.Thread.Sleep(DoEvents_DelayMs);
                Program.DoEvents();
            }
        }

        /// <summary>
        /// Async counterpart: a single Task.Delay for the remaining time, so 50 ms remaining gives
        /// one 50 ms delay; the flag rules are the same.
        /// </summary>
        private async Task Wait_IfNeed_WithDoEventsAsync(int ms)
        {
            if (IsWaitCalledWithoutStore)
            {
                throw new Exception("SeldaRix_Works.Wait_IfNeed_WithDoEventsAsync: Wait Called Without Store");
            }

            IsWaitCalledWithoutStore = true;

            long endTime = LastElapsedMilliseconds + ms;

            long needDelayMs = endTime - Sw.ElapsedMilliseconds;

            if (needDelayMs > 0)
            {
                await Task.Delay((int)needDelayMs);
            }
        }

        /// <summary>
        /// Записать время, прошедшее с глобального начала отсчёта.
        /// Это время записывается, только если непосредственно перед этим вызывалась функция Wait_IfNeed_WithDoEvents.
        /// Т.о. предотвращается возможность случайно выполнить 2 или более подряд функции Wait_IfNeed_WithDoEvents.
        /// </summary>
        private void Store_LastElapsedMilliseconds()
        {
            // Must follow every paced wait, including when the device call throws, which is why
            // callers put it in finally or catch.
            IsWaitCalledWithoutStore = false;
            LastElapsedMilliseconds = Sw.ElapsedMilliseconds;
        }

        /// <summary>
        /// Проверить флаг IsNeedStopWork, чтобы решить, не пора ли прекратить работу. Если прекращаем,
        /// то бросить исключение
        /// </summary>
        public void StopWorkCheck_ThrowIfStop()
        {
            if (IsNeedStopWork)
            {
                // Cleared before throwing, so one request aborts one operation.
                IsNeedStopWork = false;
                throw new Exception(NeedStopWorkString);
            }
        }
        /// <summary>
        /// Callers can recognise a requested stop by this exception message.
        /// </summary>
        public const string NeedStopWorkString = "NeedStopWork";
        /// <summary>
        /// Вызывается, если ConnectingInProgress, т.е. идёт процесс подключения прибора ZALLARO-VV. 
        /// </summary>
        public void CancelConnecting_IfInProgress()
        {
            // Outside a connection attempt the request is ignored, so it cannot abort a later,
            // unrelated operation.
            if (ConnectingInProgress)
            {
                IsNeedStopWork = true;
            }
        }

        /// <summary>
        /// Оповестить пользователей о начале/окончании процесса обращения к прибору ZALLARO-VV через USB
        /// </summary>
        /// <param name="startProgressShowing"></param>
        private void OnShowProgressEvent(bool startProgressShowing)
        {
            if (ShowProgressEvent != null) ShowProgressEvent(startProgressShowing);
        }
        #endregion

        #region Методики подключения к ZALLARO-VV
        /// <summary>
        /// Переключить устройство ZALLARO-VV в режим Hid через механизм прошивок
        /// </summary>
        /// <param name="seldaRixDrivePath"></param>
        /// <returns></returns>
        bool SwitchSeldaRixToHidMode(string seldaRixDrivePath)
        {
            try
            {
                // A null path means no device drive was found, which is recorded as the volume
                // error.
                if (seldaRixDrivePath != null)
                {
                    // Overwrites the file with the single line "hid" in code page 1251; true means
                    // only that the write finished, not that the device switched.
                    StreamWriter FlashFileWriter = new StreamWriter(Storage.Combine(seldaRixDrivePath, "terminal.log"), false, Encoding.GetEncoding(1251));
                    FlashFileWriter.WriteLine("hid");
                    FlashFileWriter.Close();

                    return true;
                }
                else
                {
                    MassStorage_FindVolume_Error = true;
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any path or write error is kept for the connection error text.
                UsbHid_SwitchFailed_ExMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Поиск прибора ZALLARO-VV в режиме HID
        /// </summary>
        /// <param name="triesCount"></param>
        /// <param name="sleepMs"></param>
        void ConnectToSeldaRixHid(int triesCount, int sleepMs)
        {
            // Holds the last non-null search error across tries, so a later try without text does
            // not erase it.
            string UsbHid_FindDevice_LastErrorString_tmp = null;

            ISeldaRixHidDevice targetUsbDevice;

            try
            {
                // The two fixed numbers are handed to the factory to select the device; a factory
                // failure ends the search with its message.
                targetUsbDevice = HidDeviceFactory.Create(1155, 0x5719);
            }
            catch (Exception e)
            {
                UsbHid_FindDevice_LastErrorString = e.Message;
                Connected = false;
                ReferenceUsbDevice = null;
                return;
            }

            for (int i = 0; i < triesCount; ++i)
            {
                // Each try reuses the same device object, which becomes the connected device once
                // it reports attached.
                targetUsbDevice.findTargetDevice();
                if (targetUsbDevice.isDeviceAttached)
                {
                    Connected = true;
                    ReferenceUsbDevice = targetUsbDevice;
                    return;
                }
                else
                {
                    if (targetUsbDevice.LastErrorString != null)
                    {
                        UsbHid_FindDevice_LastErrorString_tmp = targetUsbDevice.LastErrorString;
                    }

                    // Pauses after every failed try, including the last; the stop check inside can
                    // end the search, and with it Connect_Base, by an exception.
                    WaitWithDoEvents_AndStopWorkCheck(sleepMs);
                }
            }

            if (UsbHid_FindDevice_LastErrorString_tmp != null)
            {
                UsbHid_FindDevice_LastErrorString = UsbHid_FindDevice_LastErrorString_tmp;
            }
            else
            {
                // Empty rather than null, so the generic HID line still appears in the error text,
                // without details.
                UsbHid_FindDevice_LastErrorString = "";
            }

            Connected = false;
            ReferenceUsbDevice = null;
        }

        /// <summary>
        /// Each recorded problem becomes its own line with a leading newline: null fields are
        /// skipped, empty ones give the generic message alone, and others append ": " and the
        /// detail. Example: if only the HID search failed with no detail, the result is "\n"
        /// followed by HidFindDeviceErrorMessage.
        /// </summary>
        string GetConnectLastErrorString()
        {
            string res = "";
            
            if (MassStorage_GetDrivesFailed_ExMessage != null)
            {
                res += "\n" + GetDrivesFailedMessage + (string.IsNullOrEmpty(MassStorage_GetDrivesFailed_ExMessage) ? "" : ": " + MassStorage_GetDrivesFailed_ExMessage);
            }

            if (MassStorage_FindVolume_Error)
            {
                res += "\n" + FindVolumeErrorMessage;
            }

            if (UsbHid_SwitchFailed_ExMessage != null)
            {
                res += "\n" + HidSwitchFailedMessage + (string.IsNullOrEmpty(UsbHid_SwitchFailed_ExMessage) ? "" : ": " + UsbHid_SwitchFailed_ExMessage);
            }

            if (UsbHid_FindDevice_LastErrorString != null)
            {
                res += "\n" + HidFindDeviceErrorMessage + (string.IsNullOrEmpty(UsbHid_FindDevice_LastErrorString) ? "" : ": " + UsbHid_FindDevice_LastErrorString);
            }

            return res;
        }
        #endregion
    }
}
