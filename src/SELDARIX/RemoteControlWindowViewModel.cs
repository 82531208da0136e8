/*
 * Drives a remote-control dialog for a device reached through `_seldaRix`: a connect button, a
 * vibrator toggle, frequency and amplitude entry, five settings selections and two live readouts.
 * Device calls made here run under one semaphore. User actions wait for it, while the 500 ms poll
 * and the keepalive skip a round if it is held. Connecting reads the device settings into the
 * selections, sends frequency and amplitude, starts polling and, half a second later, pushes the
 * full settings back. Later selection changes resend the whole settings snapshot, field edits are
 * not sent by their setters, and a failed poll drops the connection.
 */
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Settings = ReportsTemplatesWorks.Settings;

namespace SELDARIX
{
    /// <summary>
    /// Must be disposed when the window closes, because Dispose stops the poll timer, cancels a
    /// pending connect and closes the device link.
    /// </summary>
    public class RemoteControlWindowViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// One-slot gate around the device calls made here. Commands wait for it; polling and
        /// keepalive try it with a zero timeout and skip the round if it is held. Every holder
        /// releases it through ReleaseGateSafe in a finally block.
        /// </summary>
        private readonly SemaphoreSlim _deviceGate = new(1, 1);
        /// <summary>
        /// Ticks on the UI dispatcher every 500 ms. It is started only after a successful connect
        /// and stopped on a failed connect, a failed poll or Dispose.
        /// </summary>
        private readonly DispatcherTimer _pollTimer;
        private readonly SeldaRix_Works _seldaRix;
        private readonly IMessageDialogService _messageDialogService;

        /// <summary>
        /// Set for the whole of one ApplyDeviceSettingsAsync run, including the wait for the gate,
        /// so a second apply requested meanwhile returns at once instead of queuing.
        /// </summary>
        private bool _isApplyingSettings;
        private bool _isBusy;
        private bool _isConnected;
        /// <summary>
        /// True only while LoadDeviceSettings copies device values into the selections. It stops
        /// the selection setters from sending those values straight back and stops the field
        /// setters from reporting an edit.
        /// </summary>
        private bool _isHydrating;
        /// <summary>
        /// Written both by ToggleVibratorAsync and by every successful poll, so the poll reading
        /// wins over a local toggle.
        /// </summary>
        private bool _isVibrOn;
        /// <summary>
        /// The field default is used for the first frequency sent on connect; the same 79.6 fallback
        /// in LoadDeviceSettings only applies if the user has cleared the field.
        /// </summary>
        private decimal? _frequency = 79.60m;
        /// <summary>
        /// Matches the 5 fallback LoadDeviceSettings uses when the field is empty.
        /// </summary>
        private decimal? _amplitude = 5m;
        private string _statusText = "Окно готово к подключению.";
        private string _fixedValueText = "-";
        private string _measuredValueText = "-";
        private string _selectedInterfaceItem = Settings.InterfaceItems[1];
        private string _selectedChannelDetectorItem = Settings.ChannelDetectorItems[0];
        private string _selectedDetectorItem = Settings.DetectorItems[0];
        private string _selectedParameterItem = Settings.ParameterItems[0];
        private string _selectedCurrentIcpItem = Settings.CurrentICPItems[0];

        /// <summary>
        /// The dialog service defaults to the Avalonia one when none is given. The timer is created
        /// here but stays stopped until ConnectAndStartAsync succeeds.
        /// </summary>
        public RemoteControlWindowViewModel(
            SeldaRix_Works seldaRix,
            IMessageDialogService? messageDialogService = null)
        {
            _seldaRix = seldaRix;
            _messageDialogService = messageDialogService ?? new AvaloniaMessageDialogService();

            _pollTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(500)
            };
            _pollTimer.Tick += PollTimer_Tick;

            CloseCommand = new RelayCommand(() => DialogResult = false);
            PrimaryCommand = new RelayCommand(async () => await ExecutePrimaryActionAsync());
            ApplyFrequencyCommand = new RelayCommand(async () => await ApplyFrequencyAsync());
            ApplyAmplitudeCommand = new RelayCommand(async () => await ApplyAmplitudeAsync());
        }

        public RelayCommand CloseCommand { get; }
        public RelayCommand PrimaryCommand { get; }
        public RelayCommand ApplyFrequencyCommand { get; }
        public RelayCommand ApplyAmplitudeCommand { get; }

        /// <summary>
        /// Besides its own change, raises the three enable flags computed from it, so bound
        /// controls lock and unlock together.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (SetProperty(ref _isBusy, value))
                {
                    OnPropertyChanged(nameof(IsSignalControlsEnabled));
                    OnPropertyChanged(nameof(IsSettingsControlsEnabled));
                    OnPropertyChanged(nameof(IsCurrentIcpEnabled));
                }
            }
        }

        /// <summary>
        /// Also raises PrimaryButtonText, because the same button connects while disconnected and
        /// toggles the vibrator once connected.
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            private set
            {
                if (SetProperty(ref _isConnected, value))
                {
                    OnPropertyChanged(nameof(IsSignalControlsEnabled));
                    OnPropertyChanged(nameof(IsSettingsControlsEnabled));
                    OnPropertyChanged(nameof(IsCurrentIcpEnabled));
                    OnPropertyChanged(nameof(PrimaryButtonText));
                }
            }
        }

        /// <summary>
        /// Settings and ICP controls depend on this flag, so changing the settings is locked while
        /// the vibrator runs.
        /// </summary>
        public bool IsVibrOn
        {
            get => _isVibrOn;
            private set
            {
                if (SetProperty(ref _isVibrOn, value))
                {
                    OnPropertyChanged(nameof(IsSettingsControlsEnabled));
                    OnPropertyChanged(nameof(IsCurrentIcpEnabled));
                    OnPropertyChanged(nameof(VibrStateText));
                }
            }
        }

        /// <summary>
        /// Example: connected, not busy, vibrator on gives signal controls enabled and settings
        /// controls disabled; any busy operation disables both.
        /// </summary>
        public bool IsSignalControlsEnabled => IsConnected && !IsBusy;
        public bool IsSettingsControlsEnabled => IsConnected && !IsBusy && !IsVibrOn;
        public string PrimaryButtonText => IsConnected ? "Вибратор" : "Подключение";

        public string VibrStateText => IsVibrOn ? "Вибратор включен" : "Вибратор выключен";

        /// <summary>
        /// The setter only stores the value and updates the status text; nothing reaches the device
        /// until ApplyFrequencyCommand runs. A cleared field (null) makes IsFrequencyValid false
        /// and leaves the status unchanged.
        /// </summary>
        public decimal? Frequency
        {
            get => _frequency;
            set
            {
                if (SetProperty(ref _frequency, value))
                {
                    OnPropertyChanged(nameof(IsFrequencyValid));
                    if (value.HasValue && !_isHydrating && IsConnected)
                        StatusText = "Частота изменена.";
                }
            }
        }

        /// <summary>
        /// Like Frequency, edits stay local until ApplyAmplitudeCommand runs, though
        /// ApplyDeviceSettingsAsync also resends the current amplitude with each settings push.
        /// </summary>
        public decimal? Amplitude
        {
            get => _amplitude;
            set
            {
                if (SetProperty(ref _amplitude, value))
                {
                    OnPropertyChanged(nameof(IsAmplitudeValid));
                    if (value.HasValue && !_isHydrating && IsConnected)
                        StatusText = "Амплитуда изменена.";
                }
            }
        }

        public bool IsFrequencyValid => Frequency.HasValue;
        public bool IsAmplitudeValid => Amplitude.HasValue;

        public string StatusText
        {
            get => _statusText;
            private set => SetProperty(ref _statusText, value);
        }

        public string FixedValueText
        {
            get => _fixedValueText;
            private set => SetProperty(ref _fixedValueText, value);
        }

        public string MeasuredValueText
        {
            get => _measuredValueText;
            private set => SetProperty(ref _measuredValueText, value);
        }

        /// <summary>
        /// Raises the caption notifications because the measured-value unit and the ICP enable flag
        /// depend on the interface, then asks for the settings to be pushed.
        /// </summary>
        public string SelectedInterfaceItem
        {
            get => _selectedInterfaceItem;
            set
            {
                if (SetProperty(ref _selectedInterfaceItem, value))
                {
                    NotifyCaptionChanges();
                    RequestDeviceSettingsApply();
                }
            }
        }

        /// <summary>
        /// This setter and the next two only request a push; RequestDeviceSettingsApply refreshes
        /// the captions itself as well.
        /// </summary>
        public string SelectedChannelDetectorItem
        {
            get => _selectedChannelDetectorItem;
            set
            {
                if (SetProperty(ref _selectedChannelDetectorItem, value))
                    RequestDeviceSettingsApply();
            }
        }

        public string SelectedDetectorItem
        {
            get => _selectedDetectorItem;
            set
            {
                if (SetProperty(ref _selectedDetectorItem, value))
                    RequestDeviceSettingsApply();
            }
        }

        public string SelectedParameterItem
        {
            get => _selectedParameterItem;
            set
            {
                if (SetProperty(ref _selectedParameterItem, value))
                {
                    NotifyCaptionChanges();
                    RequestDeviceSettingsApply();
                }
            }
        }

        public string SelectedCurrentIcpItem
        {
            get => _selectedCurrentIcpItem;
            set
            {
                if (SetProperty(ref _selectedCurrentIcpItem, value))
                    RequestDeviceSettingsApply();
            }
        }

        /// <summary>
        /// The ICP selection is editable only for interface item 0, which ToInterfaceItem maps from
        /// ICP, and only when settings controls are enabled.
        /// </summary>
        public bool IsCurrentIcpEnabled =>
            IsSettingsControlsEnabled &&
            SelectedInterfaceItem == Settings.InterfaceItems[0];

        /// <summary>
        /// The unit in this caption and in FixedValueCaption follows the parameter item index 0, 1
        /// or 2; any other text falls back to a caption without a unit.
        /// </summary>
        public string ParameterCaption => SelectedParameterItem switch
        {
            var item when item == Settings.ParameterItems[0] => "Установленная амплитуда, м/с²",
            var item when item == Settings.ParameterItems[1] => "Установленная амплитуда, мм/с",
            var item when item == Settings.ParameterItems[2] => "Установленная амплитуда, мкм",
            _ => "Установленная амплитуда"
        };

        public string FixedValueCaption => SelectedParameterItem switch
        {
            var item when item == Settings.ParameterItems[0] => "Амплитуда, м/с²",
            var item when item == Settings.ParameterItems[1] => "Амплитуда, мм/с",
            var item when item == Settings.ParameterItems[2] => "Амплитуда, мкм",
            _ => "Амплитуда"
        };

        /// <summary>
        /// Unit follows the interface index; items 0 and 2 share the same caption, and unmatched
        /// text gets the caption without a unit.
        /// </summary>
        public string MeasuredValueCaption => SelectedInterfaceItem switch
        {
            var item when item == Settings.InterfaceItems[1] => "Измеренное значение, мА",
            var item when item == Settings.InterfaceItems[0] => "Измеренное значение, В",
            var item when item == Settings.InterfaceItems[2] => "Измеренное значение, В",
            var item when item == Settings.InterfaceItems[3] => "Измеренное значение, пКл",
            _ => "Измеренное значение"
        };

        public IReadOnlyList<string> InterfaceItems => Settings.InterfaceItems;
        public IReadOnlyList<string> ChannelDetectorItems => Settings.ChannelDetectorItems;
        public IReadOnlyList<string> DetectorItems => Settings.DetectorItems;
        public IReadOnlyList<string> ParameterItems => Settings.ParameterItems;
        public IReadOnlyList<string> CurrentIcpItems => Settings.CurrentICPItems;

        public bool? DialogResult { get; private set; }

        /// <summary>
        /// Pushed to the device on every connect. ApplyFeedbackEnabled writes a value straight to
        /// `_seldaRix` outside the gate and does not change this property, so the next connect
        /// reapplies whatever this property returns.
        /// </summary>
        protected virtual bool FeedbackEnabled => true;

        protected void ApplyFeedbackEnabled(bool value)
        {
            _seldaRix.FeedbackEnabled = value;
        }

        /// <summary>
        /// Returns true at once when already connected; otherwise it takes the same connect path as
        /// the primary button and returns whether it succeeded.
        /// </summary>
        public async Task<bool> InitializeAsync()
        {
            if (IsConnected)
                return true;

            return await ConnectAndStartAsync();
        }

        /// <summary>
        /// Dispose may dispose the semaphore while an operation still holds it, so the release in
        /// each finally block swallows ObjectDisposedException.
        /// </summary>
        private void ReleaseGateSafe()
        {
            try
            {
                _deviceGate.Release();
            }
            catch (ObjectDisposedException)
            {
                // Gate disposed during shutdown — нечего освобождать.
            }
        }

        /// <summary>
        /// Keeps the link exercised with two reads for derived classes. It gives up when the gate
        /// is held, and read errors are ignored without changing the connection state, unlike
        /// RefreshReadoutsAsync.
        /// </summary>
        protected async Task TryKeepaliveAsync()
        {
            if (!IsConnected)
                return;

            if (!await _deviceGate.WaitAsync(0))
                return;

            try
            {
                _seldaRix.ReadCompositeFixedValue();
                _seldaRix.ReadFreq();
            }
            catch
            {
            }
            finally
            {
                ReleaseGateSafe();
            }
        }

        /// <summary>
        /// Follows PrimaryButtonText: connect while disconnected, toggle the vibrator once
        /// connected.
        /// </summary>
        private async Task ExecutePrimaryActionAsync()
        {
            if (!IsConnected)
            {
                await ConnectAndStartAsync();
                return;
            }

            await ToggleVibratorAsync();
        }

        /// <summary>
        /// IsBusy is raised before the gate wait so the controls lock at once. Inside the gate the
        /// order is connect, feedback flag, load and send settings, start polling, then mark
        /// connected. On any failure everything is unwound and the readouts reset to a dash.
        /// Returns true only on success.
        /// </summary>
        protected async Task<bool> ConnectAndStartAsync()
        {
            IsBusy = true;
            StatusText = "Подключение к прибору...";

            await _deviceGate.WaitAsync();
            var success = false;
            try
            {
                _seldaRix.Connect();
                _seldaRix.FeedbackEnabled = FeedbackEnabled;
                LoadDeviceSettings();
                // The timer starts before IsConnected is set, but a tick that arrives while the
                // gate is held or IsBusy is true simply skips itself.
                _pollTimer.Start();

                IsConnected = true;
                // Assumed off on connect; the first poll replaces this with the device reading.
                IsVibrOn = false;
                StatusText = "Устройство подключено.";
                success = true;
            }
            catch (Exception ex)
            {
                StopPolling();
                _seldaRix.Disconnect_NoExcept();
                IsConnected = false;
                IsVibrOn = false;
                FixedValueText = "-";
                MeasuredValueText = "-";
                StatusText = "Нет связи с прибором.";

                // An exception whose message is exactly "NeedStopWork" only updates the status;
                // any other shows an error dialog, while the gate is still held.
                if (ex.Message != "NeedStopWork")
                {
                    await _messageDialogService.ShowErrorAsync("Ошибка", ex.Message);
                }
            }
            finally
            {
                ReleaseGateSafe();
                IsBusy = false;
            }

            // Started after the gate is released so the delayed push can take it. Not awaited, so
            // the connect result is returned without waiting for the push.
            if (success)
                _ = ApplyControlRegisterWithDelayAsync();

            return success;
        }

        /// <summary>
        /// Waits 500 ms after a connect, then pushes the full settings snapshot and amplitude.
        /// Polls may run during the delay, and the push is dropped if another apply is already
        /// running.
        /// </summary>
        private async Task ApplyControlRegisterWithDelayAsync()
        {
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            await ApplyDeviceSettingsAsync();
        }

        /// <summary>
        /// Runs inside the gate held by ConnectAndStartAsync and so must not take it again. Enum
        /// values without a match become item 0 of each list. The hydration flag, not yet connected
        /// state and IsBusy each stop the selection setters from pushing during the load.
        /// </summary>
        private void LoadDeviceSettings()
        {
            var settings = _seldaRix.ReadSettings();

            _isHydrating = true;
            try
            {
                SelectedInterfaceItem = ToInterfaceItem(settings.Interface);
                SelectedChannelDetectorItem = ToChannelDetectorItem(settings.ChannelDetector);
                SelectedDetectorItem = ToDetectorItem(settings.Detector);
                SelectedParameterItem = ToParameterItem(settings.Parameter);
                SelectedCurrentIcpItem = ToCurrentIcpItem(settings.CurrentICP);
                NotifyCaptionChanges();
            }
            finally
            {
                _isHydrating = false;
            }

            _seldaRix.SetFreq((double)(Frequency ?? ReportsTemplatesWorks.Validation.DefaultFreqValue));
            // Must follow the selection updates, because the multiplier comes from the parameter
            // just loaded from the device.
            _seldaRix.SetAmpl((double)(Amplitude ?? 5m), GetAmplitudeMultiplier());
        }

        /// <summary>
        /// The local flag is flipped only after the device call returns without error; on failure
        /// the state is unchanged and an error dialog is shown.
        /// </summary>
        protected async Task ToggleVibratorAsync()
        {
            if (!IsConnected)
                return;

            IsBusy = true;
            await _deviceGate.WaitAsync();
            try
            {
                _seldaRix.ToggleVibrOnOff();
                IsVibrOn = !IsVibrOn;
                StatusText = IsVibrOn ? "Вибратор включен." : "Вибратор выключен.";
            }
            catch (Exception ex)
            {
                await HandleDeviceErrorAsync(ex);
            }
            finally
            {
                ReleaseGateSafe();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Does nothing when disconnected or when the field is cleared. Otherwise it sends the
        /// value under the gate, with controls locked by IsBusy.
        /// </summary>
        private async Task ApplyFrequencyAsync()
        {
            if (!IsConnected || !Frequency.HasValue)
                return;

            IsBusy = true;
            await _deviceGate.WaitAsync();
            try
            {
                _seldaRix.SetFreq((double)Frequency.Value);
                StatusText = "Частота отправлена на прибор.";
            }
            catch (Exception ex)
            {
                await HandleDeviceErrorAsync(ex);
            }
            finally
            {
                ReleaseGateSafe();
                IsBusy = false;
            }
        }

        /// <summary>
        /// The multiplier comes from the current parameter, e.g. amplitude 5 with parameter item 0
        /// sends SetAmpl(5, 100), with item 2 SetAmpl(5, 1).
        /// </summary>
        private async Task ApplyAmplitudeAsync()
        {
            if (!IsConnected || !Amplitude.HasValue)
                return;

            IsBusy = true;
            await _deviceGate.WaitAsync();
            try
            {
                _seldaRix.SetAmpl((double)Amplitude.Value, GetAmplitudeMultiplier());
                StatusText = "Амплитуда отправлена на прибор.";
            }
            catch (Exception ex)
            {
                await HandleDeviceErrorAsync(ex);
            }
            finally
            {
                ReleaseGateSafe();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Captions are always refreshed. The push is skipped during hydration, when disconnected,
        /// while busy or during another apply, and the changed selection then stays local until a
        /// later push sends the whole snapshot.
        /// </summary>
        private void RequestDeviceSettingsApply()
        {
            NotifyCaptionChanges();

            if (_isHydrating || !IsConnected || IsBusy || _isApplyingSettings)
                return;

            _ = ApplyDeviceSettingsAsync();
        }

        /// <summary>
        /// Sends all five selections at once, then resends the amplitude because a parameter change
        /// alters the multiplier. Example: switching the parameter to item 2 turns amplitude 5 from
        /// SetAmpl(5, 100) into SetAmpl(5, 1).
        /// </summary>
        private async Task ApplyDeviceSettingsAsync()
        {
            if (_isApplyingSettings)
                return;

            _isApplyingSettings = true;
            IsBusy = true;
            await _deviceGate.WaitAsync();
            try
            {
                var settingsSnapshot = BuildSettingsSnapshot();
                _seldaRix.UpdateSettings(settingsSnapshot);
                if (Amplitude.HasValue)
                {
                    _seldaRix.SetAmpl((double)Amplitude.Value, GetAmplitudeMultiplier());
                }
                StatusText = "Настройки обновлены.";
            }
            catch (Exception ex)
            {
                await HandleDeviceErrorAsync(ex);
            }
            finally
            {
                ReleaseGateSafe();
                IsBusy = false;
                _isApplyingSettings = false;
            }
        }

        /// <summary>
        /// For derived classes. It waits for the gate but does not set IsBusy, so controls stay
        /// enabled. It returns false when disconnected or after a failed call, once the error
        /// dialog has closed.
        /// </summary>
        protected async Task<bool> TrySetFrequencyAsync(double frequency)
        {
            if (!IsConnected)
                return false;

            await _deviceGate.WaitAsync();
            try
            {
                _seldaRix.SetFreq(frequency);
                StatusText = "Частота установлена.";
                return true;
            }
            catch (Exception ex)
            {
                await HandleDeviceErrorAsync(ex);
                return false;
            }
            finally
            {
                ReleaseGateSafe();
            }
        }

        /// <summary>
        /// Only reports the error: the connection, flags and polling are left as they are. Callers
        /// await it while still holding the gate, so polls skip their rounds until the dialog
        /// closes.
        /// </summary>
        protected async Task HandleDeviceErrorAsync(Exception ex)
        {
            StatusText = "Ошибка при работе с ZALLARO-VV.";
            await _messageDialogService.ShowErrorAsync("Ошибка", $"Ошибка при работе с ZALLARO-VV:\n{ex.Message}");
        }

        /// <summary>
        /// One poll round: skipped while disconnected or busy. It reads the composite value and the
        /// measured value, and on any error it tears the connection down the same way a failed
        /// connect does.
        /// </summary>
        private async Task RefreshReadoutsAsync()
        {
            if (!IsConnected || IsBusy)
                return;

            // При занятом гейте (идёт запись или диалог) итерация пропускается.
            if (!await _deviceGate.WaitAsync(0))
                return;

            Exception? pollError = null;
            try
            {
                int combinedValue = _seldaRix.ReadCompositeFixedValue();
                // A negative composite value means the vibrator is off; zero or more means on.
                IsVibrOn = combinedValue >= 0;

                // Clamped only for display, e.g. -1 shows as 0.00.
                if (combinedValue < 0)
                    combinedValue = 0;

                // Divides by the same multiplier used when sending, e.g. 1234 with multiplier 100
                // shows 12.34 and with multiplier 1 shows 1234.00, using the current culture's
                // decimal separator.
                FixedValueText = ((double)combinedValue / GetAmplitudeMultiplier()).ToString("0.00", CultureInfo.CurrentCulture);
                MeasuredValueText = _seldaRix.ReadMeasured().ToString("0.0000", CultureInfo.CurrentCulture);
            }
            catch (Exception ex)
            {
                // A stopped timer means Dispose closed the link under this poll (the window was
                // closed): no lost connection to report or reconnect.
                pollError = _pollTimer.IsEnabled ? ex : null;
                StopPolling();
                IsConnected = false;
                IsVibrOn = false;
                FixedValueText = "-";
                MeasuredValueText = "-";
                StatusText = "Связь с прибором потеряна.";
                _seldaRix.Disconnect_NoExcept();
            }
            finally
            {
                ReleaseGateSafe();
            }

            // The dialog is shown only after the gate is released, so an open dialog does not hold
            // the gate; the timer is already stopped, so no further polls follow.
            if (pollError is not null)
                await OnPollErrorAsync(pollError);
        }

        /// <summary>
        /// Derived classes can override this to change how a lost connection during polling is
        /// reported.
        /// </summary>
        protected virtual async Task OnPollErrorAsync(Exception ex)
        {
            await _messageDialogService.ShowErrorAsync("Ошибка", $"Ошибка при работе с ZALLARO-VV:\n{ex.Message}");
        }

        /// <summary>
        /// The task is discarded; RefreshReadoutsAsync catches device errors itself.
        /// </summary>
        private void PollTimer_Tick(object? sender, EventArgs e)
        {
            _ = RefreshReadoutsAsync();
        }

        private void StopPolling()
        {
            _pollTimer.Stop();
        }

        /// <summary>
        /// Stops the timer first, then cancels a pending connect and closes the link, and disposes
        /// the gate last. It does not wait for an operation holding the gate; that operation's
        /// release is tolerated by ReleaseGateSafe.
        /// </summary>
        public virtual void Dispose()
        {
            _pollTimer.Stop();
            _seldaRix.CancelConnecting_IfInProgress();
            _seldaRix.Disconnect_NoExcept();
            _deviceGate.Dispose();
        }

        /// <summary>
        /// Includes IsCurrentIcpEnabled because it depends on the interface selection, not only on
        /// the busy, connected and vibrator flags.
        /// </summary>
        private void NotifyCaptionChanges()
        {
            OnPropertyChanged(nameof(ParameterCaption));
            OnPropertyChanged(nameof(FixedValueCaption));
            OnPropertyChanged(nameof(MeasuredValueCaption));
            OnPropertyChanged(nameof(IsCurrentIcpEnabled));
        }

        /// <summary>
        /// Parameter item 2 uses 1 and every other selection 100. The same value scales the
        /// amplitude sent and divides the composite value read back, so both stay in step.
        /// </summary>
        private int GetAmplitudeMultiplier()
        {
            return SelectedParameterItem == Settings.ParameterItems[2]
                ? 1
                : 100;
        }

        /// <summary>
        /// Selection text that matches no list item becomes the Unknown value of its enum.
        /// </summary>
        private Settings BuildSettingsSnapshot()
        {
            return new Settings
            {
                Interface = ParseInterfaceItem(SelectedInterfaceItem),
                ChannelDetector = ParseChannelDetectorItem(SelectedChannelDetectorItem),
                Detector = ParseDetectorItem(SelectedDetectorItem),
                Parameter = ParseParameterItem(SelectedParameterItem),
                CurrentICP = ParseCurrentIcpItem(SelectedCurrentIcpItem)
            };
        }

        /// <summary>
        /// This and the next four mappers turn device enum values into list items. Values without a
        /// case fall back to item 0, so an unexpected interface shows as item 0 even though the
        /// field default is item 1.
        /// </summary>
        private static string ToInterfaceItem(Settings.InterfaceValues value) => value switch
        {
            Settings.InterfaceValues.ICP => Settings.InterfaceItems[0],
            Settings.InterfaceValues.I420 => Settings.InterfaceItems[1],
            Settings.InterfaceValues.U => Settings.InterfaceItems[2],
            Settings.InterfaceValues.Q => Settings.InterfaceItems[3],
            _ => Settings.InterfaceItems[0]
        };

        private static string ToChannelDetectorItem(Settings.ChannelDetectorValues value) => value switch
        {
            Settings.ChannelDetectorValues.ChRMS => Settings.ChannelDetectorItems[0],
            Settings.ChannelDetectorValues.ChRange => Settings.ChannelDetectorItems[1],
            Settings.ChannelDetectorValues.ChAmplitude => Settings.ChannelDetectorItems[2],
            Settings.ChannelDetectorValues.ChDC => Settings.ChannelDetectorItems[3],
            _ => Settings.ChannelDetectorItems[0]
        };

        private static string ToDetectorItem(Settings.DetectorValues value) => value switch
        {
            Settings.DetectorValues.RMS => Settings.DetectorItems[0],
            Settings.DetectorValues.Range => Settings.DetectorItems[1],
            Settings.DetectorValues.Amplitude => Settings.DetectorItems[2],
            _ => Settings.DetectorItems[0]
        };

        private static string ToParameterItem(Settings.ParameterValues value) => value switch
        {
            Settings.ParameterValues.A => Settings.ParameterItems[0],
            Settings.ParameterValues.V => Settings.ParameterItems[1],
            Settings.ParameterValues.S => Settings.ParameterItems[2],
            _ => Settings.ParameterItems[0]
        };

        private static string ToCurrentIcpItem(Settings.CurrentICPValues value) => value switch
        {
            Settings.CurrentICPValues.SetOnSeldaRix => Settings.CurrentICPItems[0],
            Settings.CurrentICPValues.I3 => Settings.CurrentICPItems[1],
            Settings.CurrentICPValues.I6 => Settings.CurrentICPItems[2],
            Settings.CurrentICPValues.I9 => Settings.CurrentICPItems[3],
            _ => Settings.CurrentICPItems[0]
        };

        /// <summary>
        /// Inverse of the To* mappers for the listed values; text not in a list maps to Unknown
        /// rather than to item 0.
        /// </summary>
        private static Settings.InterfaceValues ParseInterfaceItem(string value) => value switch
        {
            var item when item == Settings.InterfaceItems[0] => Settings.InterfaceValues.ICP,
            var item when item == Settings.InterfaceItems[1] => Settings.InterfaceValues.I420,
            var item when item == Settings.InterfaceItems[2] => Settings.InterfaceValues.U,
            var item when item == Settings.InterfaceItems[3] => Settings.InterfaceValues.Q,
            _ => Settings.InterfaceValues.Unknown
        };

        private static Settings.ChannelDetectorValues ParseChannelDetectorItem(string value) => value switch
        {
            var item when item == Settings.ChannelDetectorItems[0] => Settings.ChannelDetectorValues.ChRMS,
            var item when item == Settings.ChannelDetectorItems[1] => Settings.ChannelDetectorValues.ChRange,
            var item when item == Settings.ChannelDetectorItems[2] => Settings.ChannelDetectorValues.ChAmplitude,
            var item when item == Settings.ChannelDetectorItems[3] => Settings.ChannelDetectorValues.ChDC,
            _ => Settings.ChannelDetectorValues.Unknown
        };

        private static Settings.DetectorValues ParseDetectorItem(string value) => value switch
        {
            var item when item == Settings.DetectorItems[0] => Settings.DetectorValues.RMS,
            var item when item == Settings.DetectorItems[1] => Settings.DetectorValues.Range,
            var item when item == Settings.DetectorItems[2] => Settings.DetectorValues.Amplitude,
            _ => Settings.DetectorValues.Unknown
        };

        private static Settings.ParameterValues ParseParameterItem(string value) => value switch
        {
            var item when item == Settings.ParameterItems[0] => Settings.ParameterValues.A,
            var item when item == Settings.ParameterItems[1] => Settings.ParameterValues.V,
            var item when item == Settings.ParameterItems[2] => Settings.ParameterValues.S,
            _ => Settings.ParameterValues.Unknown
        };

        private static Settings.CurrentICPValues ParseCurrentIcpItem(string value) => value switch
        {
            var item when item == Settings.CurrentICPItems[0] => Settings.CurrentICPValues.SetOnSeldaRix,
            var item when item == Settings.CurrentICPItems[1] => Settings.CurrentICPValues.I3,
            var item when item == Settings.CurrentICPItems[2] => Settings.CurrentICPValues.I6,
            var item when item == Settings.CurrentICPItems[3] => Settings.CurrentICPValues.I9,
            _ => Settings.CurrentICPValues.Unknown
        };
    }
}
