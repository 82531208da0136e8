/*
 * Drives a trial remote-control window on top of the shared remote-control view model, adding
 * three behaviours: random frequency changes on a timer, a countdown that switches the vibrator
 * off, and automatic reconnection after poll errors. The constructor wires both timers and
 * subscribes to this object's own PropertyChanged. Connection changes start or stop the frequency
 * timer, and IsVibrOn changes start or reset the countdown, so almost all state changes flow
 * through OnPropertyChangedForTimer. In-flight flags stop overlapping async work when timer ticks,
 * commands or poll errors arrive while an earlier call is still awaiting.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using Avalonia.Threading;

namespace SELDARIX
{
    public class TrialWindowViewModel : RemoteControlWindowViewModel
    {
        private readonly Random _random = new();
        private readonly DispatcherTimer _freqRandomTimer;
        /// <summary>
        /// Set while a random frequency is being sent, so a timer tick and the manual command
        /// cannot send two values at once.
        /// </summary>
        private bool _freqRandomInFlight;

        private decimal? _freqFrom = 60m;
        private decimal? _freqTo = 200m;
        private decimal? _freqPeriod = 10m;
        private string _currentFrequencyText = "-";
        private bool _isAutoReconnect;
        /// <summary>
        /// Guards OnPollErrorAsync so that errors reported during a reconnect attempt do not start
        /// a second attempt.
        /// </summary>
        private bool _autoReconnectInFlight;
        private bool _isFeedbackEnabled = true;
        private bool _isTimerEnabled;
        private TimeSpan? _timerDuration = TimeSpan.FromHours(1);
        private readonly DispatcherTimer _countdownTimer;
        private bool _isCountingDown;
        /// <summary>
        /// Duration the user entered before the countdown began, restored when the countdown ends
        /// or is cancelled.
        /// </summary>
        private TimeSpan? _originalTimerDuration;

        public TrialWindowViewModel(SeldaRix_Works seldaRix, IMessageDialogService? messageDialogService = null)
            : base(seldaRix, messageDialogService)
        {
            _freqRandomTimer = new DispatcherTimer();
            // The interval is left unset here; RestartFreqRandomTimer sets it from FrequencyPeriod
            // once connected.
            _freqRandomTimer.Tick += async (_, _) => await ApplyRandomFrequencyAsync();

            _countdownTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _countdownTimer.Tick += CountdownTimer_Tick;

            // CanExecute is re-evaluated only when OnPropertyChangedForTimer sees
            // IsSignalControlsEnabled or IsFreqRangeValid change.
            ApplyRandomNowCommand = new RelayCommand(
                execute: async () => await ApplyRandomFrequencyAsync(),
                canExecute: () => IsSignalControlsEnabled && IsFreqRangeValid);

            PropertyChanged += OnPropertyChangedForTimer;
        }

        public bool IsTimerEnabled
        {
            get => _isTimerEnabled;
            set
            {
                if (SetProperty(ref _isTimerEnabled, value))
                {
                    OnPropertyChanged(nameof(IsTimerInputEnabled));
                }
            }
        }

        public TimeSpan? TimerDuration
        {
            get => _timerDuration;
            set => SetProperty(ref _timerDuration, value);
        }

        public bool IsCountingDown
        {
            get => _isCountingDown;
            private set
            {
                if (SetProperty(ref _isCountingDown, value))
                {
                    OnPropertyChanged(nameof(IsTimerInputEnabled));
                }
            }
        }

        /// <summary>
        /// Input is locked during a countdown because TimerDuration then holds the ticking
        /// remainder, not the user's value.
        /// </summary>
        public bool IsTimerInputEnabled => IsTimerEnabled && !IsCountingDown;

        protected override bool FeedbackEnabled => _isFeedbackEnabled;

        public bool IsFeedbackEnabled
        {
            get => _isFeedbackEnabled;
            set
            {
                if (SetProperty(ref _isFeedbackEnabled, value))
                {
                    ApplyFeedbackEnabled(value);
                }
            }
        }

        public RelayCommand ApplyRandomNowCommand { get; }

        public bool IsAutoReconnect
        {
            get => _isAutoReconnect;
            set => SetProperty(ref _isAutoReconnect, value);
        }

        public decimal? FrequencyFrom
        {
            get => _freqFrom;
            set
            {
                if (SetProperty(ref _freqFrom, value))
                {
                    OnPropertyChanged(nameof(IsFreqRangeValid));
                }
            }
        }

        public decimal? FrequencyTo
        {
            get => _freqTo;
            set
            {
                if (SetProperty(ref _freqTo, value))
                {
                    OnPropertyChanged(nameof(IsFreqRangeValid));
                }
            }
        }

        public decimal? FrequencyPeriod
        {
            get => _freqPeriod;
            set
            {
                if (SetProperty(ref _freqPeriod, value))
                {
                    OnPropertyChanged(nameof(IsFreqPeriodValid));
                    // The timer runs only while connected, so a new period takes effect at once
                    // rather than after the next reconnect.
                    if (IsConnected)
                    {
                        RestartFreqRandomTimer();
                    }
                }
            }
        }

        public string CurrentFrequencyText
        {
            get => _currentFrequencyText;
            private set => SetProperty(ref _currentFrequencyText, value);
        }

        public bool IsFreqRangeValid
        {
            get
            {
                if (_freqFrom is null || _freqTo is null)
                {
                    return false;
                }

                // The comparison is strict, so equal bounds such as 100 to 100 count as invalid
                // and no random value is drawn.
                return _freqFrom < _freqTo;
            }
        }

        public bool IsFreqPeriodValid
        {
            get
            {
                return _freqPeriod is not null && _freqPeriod > 0;
            }
        }

        /// <summary>
        /// Timers are stopped and the handler is removed before the base cleanup, so no tick or
        /// property reaction runs against a disposed object.
        /// </summary>
        public override void Dispose()
        {
            _freqRandomTimer.Stop();
            _countdownTimer.Stop();
            PropertyChanged -= OnPropertyChangedForTimer;
            base.Dispose();
        }

        protected override async Task OnPollErrorAsync(Exception ex)
        {
            // Without auto-reconnect the base class handles the error; with it on, the base
            // handler is bypassed entirely.
            if (!_isAutoReconnect)
            {
                await base.OnPollErrorAsync(ex);
                return;
            }

            if (_autoReconnectInFlight)
            {
                return;
            }

            _autoReconnectInFlight = true;
            try
            {
                // The vibrator is toggled only after a successful reconnect; a failed attempt just
                // clears the flag so that the next poll error can retry.
                if (await ConnectAndStartAsync())
                {
                    await ToggleVibratorAsync();
                }
            }
            finally
            {
                _autoReconnectInFlight = false;
            }
        }

        private void OnPropertyChangedForTimer(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName is nameof(IsSignalControlsEnabled) or nameof(IsFreqRangeValid))
            {
                ApplyRandomNowCommand.RaiseCanExecuteChanged();
            }

            if (e.PropertyName == nameof(IsConnected))
            {
                if (IsConnected)
                {
                    RestartFreqRandomTimer();
                }
                else
                {
                    _freqRandomTimer.Stop();
                    CurrentFrequencyText = "-";
                    StopAndResetCountdown();
                }
                // Returning here means a single event never triggers both the connection and the
                // vibrator branches.
                return;
            }

            if (e.PropertyName == nameof(IsVibrOn))
            {
                // The countdown starts only when the timer is enabled with a positive duration; a
                // null duration is treated as zero.
                if (IsVibrOn && IsTimerEnabled && (_timerDuration ?? TimeSpan.Zero) > TimeSpan.Zero)
                {
                    _originalTimerDuration = _timerDuration;
                    IsCountingDown = true;
                    _countdownTimer.Start();
                }
                else if (!IsVibrOn)
                {
                    StopAndResetCountdown();
                }
            }
        }

        /// <summary>
        /// Counts TimerDuration down one second per tick. With three seconds the ticks go to two,
        /// then one, and the third tick sees one second or less, resets the duration and toggles
        /// the vibrator.
        /// </summary>
        private void CountdownTimer_Tick(object? sender, System.EventArgs e)
        {
            var remaining = _timerDuration ?? TimeSpan.Zero;
            if (remaining <= TimeSpan.FromSeconds(1))
            {
                StopAndResetCountdown();
                // The toggle is not awaited because tick handlers are synchronous; the countdown
                // is already stopped, so no further tick repeats it.
                _ = ToggleVibratorAsync();
            }
            else
            {
                TimerDuration = remaining - TimeSpan.FromSeconds(1);
            }
        }

        private void StopAndResetCountdown()
        {
            _countdownTimer.Stop();
            // The original value is restored only if a countdown actually ran, so an edited
            // duration is never overwritten when nothing was counting.
            if (IsCountingDown)
            {
                TimerDuration = _originalTimerDuration;
            }
            IsCountingDown = false;
        }

        private static string FormatCountdown(TimeSpan ts)
        {
            if (ts.Days > 0)
            {
                return $"{ts.Days}д {ts.Hours:D2}:{ts.Minutes:D2}:{ts.Seconds:D2}";
            }

            return $"{(int)ts.TotalHours:D2}:{ts.Minutes:D2}:{ts.Seconds:D2}";
        }

        private void RestartFreqRandomTimer()
        {
            _freqRandomTimer.Stop();
            // A null or non-positive period leaves the timer stopped; 2.5, for example, gives a
            // tick every 2.5 seconds.
            if (_freqPeriod is null || _freqPeriod <= 0)
            {
                return;
            }

            _freqRandomTimer.Interval = TimeSpan.FromSeconds((double)_freqPeriod.Value);
            _freqRandomTimer.Start();
        }

        private async Task ApplyRandomFrequencyAsync()
        {
            if (!IsFreqRangeValid || _freqRandomInFlight)
            {
                return;
            }

            _freqRandomInFlight = true;
            try
            {
                // NextDouble is below 1, so the value falls in [from, to). With the defaults 60
                // and 200 and a draw of 0.25, the result is 60 + 0.25 × 140 = 95.
                var freq = (double)(_freqFrom!.Value + (decimal)_random.NextDouble() * (_freqTo!.Value - _freqFrom.Value));
                if (await TrySetFrequencyAsync(freq))
                {
                    // The displayed text changes only when the device accepted the value, shown
                    // with one decimal place in the user's culture.
                    CurrentFrequencyText = freq.ToString("F1", CultureInfo.CurrentCulture);
                }
            }
            finally
            {
                _freqRandomInFlight = false;
            }
        }

    }
}
