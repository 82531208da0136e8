/*
 * Backs the report-settings dialog by copying values from the shared Globe.ReportSettings object
 * into bindable properties in the constructor, then writing them back in SaveAsync. In
 * verification mode, the SELDARIX serial number and the date come from the stand's read parameters
 * instead. SaveAsync checks the coefficient, deletes or keeps the header image file, drops
 * additional fields without a name and, in full mode, records recent values and the protocol
 * number in their stores. Full mode also turns on the protocol-number soft warnings, which drive
 * the OK-button highlight and tooltip and are confirmed through ConfirmSoftWarningsAsync.
 * BrowseImageAsync copies a picked image to the fixed header path, and
 * RecalculateHeaderImagePlacement places that bitmap right-aligned on a header canvas measured in
 * hundredths of a millimetre.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;
using ReportGenerating;
using TorvaDor;

namespace SELDARIX
{
    // Soft-warning descriptor: when the predicate holds and the user tries to
    // confirm the settings dialog, the message is shown and confirmation is required.
    public record SoftWarning(
        Func<bool> IsActive,
        string TooltipText,
        string ConfirmTitle,
        Func<string> ConfirmMessage);

    /// <summary>
    /// Setters raise change notifications for the computed properties that depend on them, such as
    /// Verif, IsCoefficientEnabled and the header preview values, so the view refreshes them
    /// without any explicit call.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Used for error and info messages and for the yes/no questions of the soft warnings. A
        /// platform implementation is created when none is injected.
        /// </summary>
        private readonly IMessageDialogService _messageDialogService;
        private readonly IFileDialogService _fileDialogService;
        /// <summary>
        /// Called on each browse rather than resolved once at construction. A null result makes
        /// BrowseImageAsync return without showing a dialog.
        /// </summary>
        private readonly Func<IStorageProvider?> _storageProviderGetter;
        /// <summary>
        /// Gates the protocol number, the soft warnings, and the recent-value and protocol-history
        /// persistence. Outside full mode, ConfirmSoftWarningsAsync returns true at once and
        /// OkButtonTooltip is null.
        /// </summary>
        private readonly bool _isFullMode;
        /// <summary>
        /// When present, the constructor takes the SELDARIX serial number and the date from it
        /// instead of from the saved settings.
        /// </summary>
        private readonly StandReadenParams? _standReadenParams;
        private readonly IFileSystemService _fileSystemService;
        /// <summary>
        /// Fixed destination: BrowseImageAsync copies the chosen picture here, and SaveAsync
        /// deletes this file when the header image is switched off. When it is empty, browsing
        /// copies nothing and saving deletes nothing.
        /// </summary>
        private readonly string _headerImageFilePath;
        private readonly UpdateService? _updateService;
        private readonly RecentValuesStore? _recentValuesStore;
        private readonly ProtocolNumberHistoryStore? _protocolNumberHistoryStore;
        private string _humidity = "";
        private string _name = "";
        private string _pressure = "";
        private string _sensor = "";
        private string _serialNumber = "";
        private string _registryNumber = "";
        private string _verificationDocument = "";
        private string _serialSELDARIX = "";
        private string _temperature = "";
        /// <summary>
        /// This start value is always replaced in the constructor, by either branch of the
        /// verification-mode check.
        /// </summary>
        private DateTimeOffset? _date = DateTimeOffset.Now;
        private bool _nextPoverkaDateDayInDay = true;
        private bool _automaticUpdatesCheckEnabled;
        private bool _calibration = true;
        private bool _useBasePointCoeff;
        private string _coefficientText = "";
        private string _documentHeaderString = "";
        private bool _useHeaderImage;
        /// <summary>
        /// The bitmap is owned by this object. The HeaderImagePreview setter disposes the previous
        /// one when it is replaced, but the constructor assigns this field directly.
        /// </summary>
        private global::Avalonia.Media.Imaging.Bitmap? _headerImagePreview;
        private string _additionalFieldName = "";
        private string _additionalFieldvalue = "";
        private string _protocolNumber = "";
        private bool _isOkButtonHovered;

        // Soft warnings checked (and confirmed) when the OK button is pressed.
        private readonly List<SoftWarning> _softWarnings;

        /// <summary>
        /// Header width in columns. The preview text area spans all 32 columns without an image and
        /// 22 columns with one.
        /// </summary>
        private const int HeaderTotalColsCount = 32;
        private const int HeaderTextWithImageColsCount = 22;
        private const int HeaderImageColsCount = 10;
        private const float HeaderTextCharHeightPoints = 11f;

        public SettingsViewModel(
            Func<IStorageProvider?> storageProviderGetter,
            IMessageDialogService? messageDialogService = null,
            IFileDialogService? fileDialogService = null,
            bool isFullMode = false,
            StandReadenParams? standReadenParams = null,
            IFileSystemService? fileSystemService = null,
            string headerImageFilePath = "",
            UpdateService? updateService = null,
            RecentValuesStore? recentValuesStore = null,
            ProtocolNumberHistoryStore? protocolNumberHistoryStore = null)
        {
            _storageProviderGetter = storageProviderGetter;
            _messageDialogService = messageDialogService ?? new AvaloniaMessageDialogService();
            _fileDialogService = fileDialogService ?? new AvaloniaFileDialogService();
            _isFullMode = isFullMode;
            _standReadenParams = standReadenParams;
            _fileSystemService = fileSystemService ?? new SystemFileSystemService();
            _headerImageFilePath = headerImageFilePath;
            _updateService = updateService;
            _recentValuesStore = recentValuesStore;
            _protocolNumberHistoryStore = protocolNumberHistoryStore;

            // Load initial values from ReportSettings
            Humidity = Globe.ReportSettings.Humidity;
            Name = Globe.ReportSettings.Name;
            Pressure = Globe.ReportSettings.Pressure;
            Sensor = Globe.ReportSettings.Sensor;
            SerialNumber = Globe.ReportSettings.SerialNumber;
            RegistryNumber = Globe.ReportSettings.RegistryNumber;
            VerificationDocument = Globe.ReportSettings.VerificationDocument;
            Temperature = Globe.ReportSettings.Temperature;

            // In verification mode: serialSELDARIX and date from standReadenParams
            if (_standReadenParams != null)
            {
                // A serial of -1 means none was read from the stand, so the saved value is kept.
                // Otherwise the number is used as text, for example 1234 becomes "1234".
                SerialSELDARIX = _standReadenParams.SerialNumber == -1
                    ? Globe.ReportSettings.SerialSELDARIX
                    : _standReadenParams.SerialNumber.ToString();
                // Passing through ToDateTimeOffset drops the time of day and replaces an unset
                // (MinValue) date with today.
                Date = ToDateTimeOffset(_standReadenParams.PoverkaDate);
            }
            else
            {
                SerialSELDARIX = Globe.ReportSettings.SerialSELDARIX;
                // If the stored date cannot be converted, the catch falls back to the current
                // moment, so the date picker is never left empty.
                try
                {
                    Date = ToDateTimeOffset(Globe.ReportSettings.Date);
                }
                catch
                {
                    Date = DateTimeOffset.Now;
                }
            }

            NextPoverkaDateDayInDay = Globe.ReportSettings.NextPoverkaDateDayInDay;
            // Comparing with true makes the flag false unless it is explicitly set to true.
            AutomaticUpdatesCheckEnabled = Globe.ReportSettings.AutomaticUpdatesCheckEnabled == true;
            Calibration = Globe.ReportSettings.Calibration;
            UseBasePointCoeff = Globe.ReportSettings.UseBasePointCoeff;

            // The coefficient text is filled only when the base-point coefficient is off;
            // otherwise it stays empty, and SaveAsync does not read it in that case.
            if (!UseBasePointCoeff)
            {
                try
                {
                    // The invariant culture writes a '.' decimal separator, for example 1.5
                    // becomes "1.5". This matches the invariant-culture parse in SaveAsync, so an
                    // unchanged value round-trips.
                    CoefficientText = Globe.ReportSettings.Coefficient.ToString(CultureInfo.InvariantCulture);
                }
                catch
                {
                    // Any conversion failure shows a neutral coefficient of "1" instead.
                    CoefficientText = "1";
                }
            }

            DocumentHeaderString = Globe.ReportSettings.DocumentHeaderString;

            // Header image
            UseHeaderImage = !string.IsNullOrEmpty(Globe.ReportSettings.DocumentHeaderImageFilepath);
            // The flag can be true while the file is missing. Then no preview is loaded and
            // ShowHeaderImagePreview is false. The field is set directly, bypassing the setter's
            // dispose and notifications.
            if (UseHeaderImage && _fileSystemService.FileExists(Globe.ReportSettings.DocumentHeaderImageFilepath!))
            {
                _headerImagePreview = LoadBitmapPreview(Globe.ReportSettings.DocumentHeaderImageFilepath!);
            }

            // Needed because the preview field was assigned without its setter, which normally
            // triggers this recalculation. With no bitmap, all placement values are set to zero.
            RecalculateHeaderImagePlacement();

            // Additional fields initialization if null
            if (Globe.ReportSettings.AdditionalFields == null)
            {
                // Ensures a stored list exists, so the AdditionalFields property hands the view
                // the shared list instead of a fresh one on each read.
                Globe.ReportSettings.AdditionalFields = new List<SerializableKeyValuePair<string, string>>();
            }

            // Protocol number is a full-mode-only concern.
            if (_isFullMode && _protocolNumberHistoryStore != null)
            {
                // Prefills the number from the history store; it becomes empty when the store has
                // no last value.
                ProtocolNumber = _protocolNumberHistoryStore.LastValue ?? "";
            }

            // List order matters: OkButtonTooltip shows the first active warning, and
            // ConfirmSoftWarningsAsync asks in this order. The first warning fires on a blank
            // number; the second fires when the history store already contains the number, and
            // never when there is no store.
            _softWarnings = new List<SoftWarning>
            {
                new SoftWarning(
                    () => string.IsNullOrWhiteSpace(_protocolNumber),
                    "Номер протокола не указан",
                    "Номер протокола не указан",
                    () => "Номер протокола не указан. Продолжить без номера?"),
                new SoftWarning(
                    () => _protocolNumberHistoryStore?.Contains(_protocolNumber) ?? false,
                    "Номер занят",
                    "Номер протокола уже использовался",
                    () => "Вы действительно хотите использовать номер " + ToBoldUnicode(_protocolNumber.Trim()) + " повторно?"),
            };

            // The Boolean result of SaveAsync is discarded here; the view can rely on
            // DialogResult, which becomes true only after a complete save.
            SaveCommand = new RelayCommand(async () => await SaveAsync());
            // Cancel only marks the result as false; nothing is written back to the settings.
            CancelCommand = new RelayCommand(() => { DialogResult = false; });
            BrowseImageCommand = new RelayCommand(async () => await BrowseImageAsync());
            CheckUpdatesCommand = new RelayCommand(async () => await CheckUpdatesAsync());
        }

        // Properties
        public string Humidity { get => _humidity; set { _humidity = value; OnPropertyChanged(); } }
        public string Name { get => _name; set { _name = value; OnPropertyChanged(); } }
        public string Pressure { get => _pressure; set { _pressure = value; OnPropertyChanged(); } }
        public string Sensor { get => _sensor; set { _sensor = value; OnPropertyChanged(); } }
        public string SerialNumber { get => _serialNumber; set { _serialNumber = value; OnPropertyChanged(); } }
        public string RegistryNumber { get => _registryNumber; set { _registryNumber = value; OnPropertyChanged(); } }
        public string VerificationDocument { get => _verificationDocument; set { _verificationDocument = value; OnPropertyChanged(); } }
        public string SerialSELDARIX { get => _serialSELDARIX; set { _serialSELDARIX = value; OnPropertyChanged(); } }
        public string Temperature { get => _temperature; set { _temperature = value; OnPropertyChanged(); } }
        public DateTimeOffset? Date { get => _date; set { _date = value; OnPropertyChanged(); } }
        public bool NextPoverkaDateDayInDay { get => _nextPoverkaDateDayInDay; set { _nextPoverkaDateDayInDay = value; OnPropertyChanged(); } }
        public bool AutomaticUpdatesCheckEnabled { get => _automaticUpdatesCheckEnabled; set { _automaticUpdatesCheckEnabled = value; OnPropertyChanged(); } }

        /// <summary>
        /// Calibration and Verif are always opposites, so the setter also announces Verif.
        /// </summary>
        public bool Calibration
        {
            get => _calibration;
            set
            {
                _calibration = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Verif));
            }
        }

        public bool Verif => !_calibration;

        /// <summary>
        /// The coefficient text box is enabled only when the base-point coefficient is off, so this
        /// setter also announces IsCoefficientEnabled.
        /// </summary>
        public bool UseBasePointCoeff
        {
            get => _useBasePointCoeff;
            set
            {
                _useBasePointCoeff = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsCoefficientEnabled));
            }
        }

        public string CoefficientText { get => _coefficientText; set { _coefficientText = value; OnPropertyChanged(); } }

        public bool IsCoefficientEnabled => !_useBasePointCoeff;

        public string DocumentHeaderString { get => _documentHeaderString; set { _documentHeaderString = value; OnPropertyChanged(); } }

        /// <summary>
        /// The dependent properties are announced only when SetProperty reports an actual change.
        /// Toggling the flag changes the preview visibility, the text area width (22 or 32 columns)
        /// and the text alignment.
        /// </summary>
        public bool UseHeaderImage
        {
            get => _useHeaderImage;
            set
            {
                if (SetProperty(ref _useHeaderImage, value))
                {
                    OnPropertyChanged(nameof(ShowHeaderImagePreview));
                    OnPropertyChanged(nameof(HeaderPreviewTextAreaWidth));
                    OnPropertyChanged(nameof(HeaderPreviewTextAlignment));
                }
            }
        }

        /// <summary>
        /// The reference check stops a bitmap from being disposed when the same instance is
        /// assigned again. The placement is recalculated before the notifications, so bound readers
        /// see the new position and size.
        /// </summary>
        public global::Avalonia.Media.Imaging.Bitmap? HeaderImagePreview
        {
            get => _headerImagePreview;
            set
            {
                if (!ReferenceEquals(_headerImagePreview, value))
                {
                    _headerImagePreview?.Dispose();
                    _headerImagePreview = value;
                    RecalculateHeaderImagePlacement();
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(ShowHeaderImagePreview));
                    OnPropertyChanged(nameof(HeaderPreviewImageLeft));
                    OnPropertyChanged(nameof(HeaderPreviewImageTop));
                    OnPropertyChanged(nameof(HeaderPreviewImageWidth));
                    OnPropertyChanged(nameof(HeaderPreviewImageHeight));
                }
            }
        }

        /// <summary>
        /// Both conditions are needed: the flag can be on while loading the file failed and left a
        /// null bitmap.
        /// </summary>
        public bool ShowHeaderImagePreview => _useHeaderImage && _headerImagePreview != null;

        // Header canvas dimensions
        public double HeaderPreviewCanvasWidth => 16000; // 32 * 500
        /// <summary>
        /// Equals the height bound used in RecalculateHeaderImagePlacement, so the image is limited
        /// to the canvas height.
        /// </summary>
        public double HeaderPreviewCanvasHeight => 1800;

        // Text area width: 32 cols when no image, 22 cols when image is present
        public double HeaderPreviewTextAreaWidth => (_useHeaderImage ? HeaderTextWithImageColsCount : HeaderTotalColsCount) * ProtocolSettings.StandardProtocolCellWidthMmMul100;

        // Text alignment: Left when image is present, Center otherwise
        public Avalonia.Media.TextAlignment HeaderPreviewTextAlignment =>
            _useHeaderImage ? Avalonia.Media.TextAlignment.Left : Avalonia.Media.TextAlignment.Center;

        // Font size for the 11-point header text
        public double HeaderPreviewFontSize => 388.0555555555555;

        // Image placement on the canvas (set by RecalculateHeaderImagePlacement)
        private double _headerPreviewImageLeft;
        private double _headerPreviewImageTop;
        private double _headerPreviewImageWidth;
        private double _headerPreviewImageHeight;

        /// <summary>
        /// These values change only through RecalculateHeaderImagePlacement and are announced by
        /// the HeaderImagePreview setter. They are all zero while there is no bitmap.
        /// </summary>
        public double HeaderPreviewImageLeft => _headerPreviewImageLeft;
        public double HeaderPreviewImageTop => _headerPreviewImageTop;
        public double HeaderPreviewImageWidth => _headerPreviewImageWidth;
        public double HeaderPreviewImageHeight => _headerPreviewImageHeight;

        public string AdditionalFieldName { get => _additionalFieldName; set { _additionalFieldName = value; OnPropertyChanged(); } }
        public string AdditionalFieldvalue { get => _additionalFieldvalue; set { _additionalFieldvalue = value; OnPropertyChanged(); } }

        public bool IsFullMode => _isFullMode;
        /// <summary>
        /// Each list is fetched from the store on every read under a fixed key, which must match
        /// the keys SaveAsync passes to AddValue. Without a store, each list is empty.
        /// </summary>
        public IReadOnlyList<string> SensorRecentValues => _recentValuesStore?.GetValues("Sensor") ?? Array.Empty<string>();
        public IReadOnlyList<string> SerialNumberRecentValues => _recentValuesStore?.GetValues("SerialNumber") ?? Array.Empty<string>();
        public IReadOnlyList<string> RegistryNumberRecentValues => _recentValuesStore?.GetValues("RegistryNumber") ?? Array.Empty<string>();
        public IReadOnlyList<string> VerificationDocumentRecentValues => _recentValuesStore?.GetValues("VerificationDocument") ?? Array.Empty<string>();

        /// <summary>Номер протокола (сохраняется только в полном режиме).</summary>
        public string ProtocolNumber { get => _protocolNumber; set { if (SetProperty(ref _protocolNumber, value)) { OnPropertyChanged(nameof(IsSoftWarningHighlighted)); OnPropertyChanged(nameof(OkButtonTooltip)); } } }

        /// <summary>True while the OK button is hovered.</summary>
        public bool IsOkButtonHovered { get => _isOkButtonHovered; set { if (SetProperty(ref _isOkButtonHovered, value)) OnPropertyChanged(nameof(IsSoftWarningHighlighted)); } }

        /// <summary>True when the OK button hover-tooltip and the unfilled-field highlight are active: hover + a soft warning is present.</summary>
        public bool IsSoftWarningHighlighted => _isFullMode && _isOkButtonHovered && _softWarnings.Exists(w => w.IsActive());

        /// <summary>Текст всплывающей подсказки кнопки ОК по активному предупреждению (или null).</summary>
        public string? OkButtonTooltip => _isFullMode ? _softWarnings.Find(w => w.IsActive())?.TooltipText : null;

        /// <summary>Выясняет предупреждения и, если их нет или пользователь все подтвердил, возвращает true.
        /// Множество проверок и множество вопросов расширяемо через список soft-warnings.</summary>
        public async Task<bool> ConfirmSoftWarningsAsync()
        {
            // Outside full mode no warning is checked, and saving may proceed at once.
            if (!_isFullMode) return true;
            // Every active warning asks for its own confirmation; answering "No" aborts and keeps the dialog open.
            foreach (var warning in _softWarnings.FindAll(w => w.IsActive()))
            {
                // ConfirmMessage is a function, so the text is built now from the current number;
                // for example, "ab12" appears with its letters and digits in bold Unicode
                // characters.
                bool okToContinue = await _messageDialogService.AskConfirmationAsync(warning.ConfirmTitle, warning.ConfirmMessage());
                if (!okToContinue)
                {
                    // The first "No" stops the loop, so later warnings are not asked and the
                    // caller should keep the dialog open.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Normally returns the stored list that the constructor guarantees exists; the empty
        /// fallback applies only if the stored list is later set to null.
        /// </summary>
        public List<SerializableKeyValuePair<string, string>> AdditionalFields => Globe.ReportSettings.AdditionalFields ?? new List<SerializableKeyValuePair<string, string>>();

        /// <summary>
        /// Null until Save succeeds (true) or Cancel runs (false).
        /// </summary>
        public bool? DialogResult { get; set; }

        public RelayCommand SaveCommand { get; }
        public RelayCommand CancelCommand { get; }
        public RelayCommand BrowseImageCommand { get; }
        public RelayCommand CheckUpdatesCommand { get; }

        /// <summary>
        /// Values are copied into Globe.ReportSettings one after another. A bad coefficient returns
        /// false after the earlier fields have already been written, so a false result can leave
        /// the settings partly updated. Any other exception shows its message and also returns
        /// false.
        /// </summary>
        public async Task<bool> SaveAsync()
        {
            try
            {
                Globe.ReportSettings.Humidity = Humidity;
                Globe.ReportSettings.Name = Name;
                Globe.ReportSettings.Pressure = Pressure;
                Globe.ReportSettings.Sensor = Sensor;
                Globe.ReportSettings.SerialNumber = SerialNumber;
                Globe.ReportSettings.RegistryNumber = RegistryNumber;
                Globe.ReportSettings.VerificationDocument = VerificationDocument;
                Globe.ReportSettings.SerialSELDARIX = SerialSELDARIX;
                Globe.ReportSettings.Temperature = Temperature;
                // A cleared date picker is stored as the current moment.
                Globe.ReportSettings.Date = Date?.DateTime ?? DateTime.Now;
                if (_isFullMode)
                {
                    // The protocol number is written to the settings only in full mode; otherwise
                    // the stored value is left untouched.
                    Globe.ReportSettings.ProtocolNumber = ProtocolNumber;
                }
                Globe.ReportSettings.NextPoverkaDateDayInDay = NextPoverkaDateDayInDay;
                Globe.ReportSettings.AutomaticUpdatesCheckEnabled = AutomaticUpdatesCheckEnabled;
                Globe.ReportSettings.Calibration = Calibration;

                // When the base-point coefficient is used, the stored Coefficient keeps its
                // previous value.
                if (UseBasePointCoeff)
                {
                    Globe.ReportSettings.UseBasePointCoeff = true;
                }
                else
                {
                    Globe.ReportSettings.UseBasePointCoeff = false;
                    try
                    {
                        // Float style with the invariant culture accepts "2.5" and "1e-3" but
                        // rejects "2,5" and an empty string, which lead to the error message and a
                        // false result.
                        Globe.ReportSettings.Coefficient = double.Parse(CoefficientText, NumberStyles.Float, CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        await _messageDialogService.ShowErrorAsync("Ошибка", "Неправильно задан коэффициент преобразования");
                        return false;
                    }
                }

                Globe.ReportSettings.DocumentHeaderString = DocumentHeaderString;

                // Header image - if UseHeaderImage is false, delete the image file
                if (!UseHeaderImage)
                {
                    // Turning the image off removes the copied file from disk as well as clearing
                    // the stored path.
                    if (!string.IsNullOrEmpty(_headerImageFilePath) && _fileSystemService.FileExists(_headerImageFilePath))
                    {
                        _fileSystemService.DeleteFile(_headerImageFilePath);
                    }
                    Globe.ReportSettings.DocumentHeaderImageFilepath = null;
                }
                else
                {
                    // With the image on but no fixed path configured, the previously stored path
                    // is left as it was.
                    if (!string.IsNullOrEmpty(_headerImageFilePath))
                    {
                        Globe.ReportSettings.DocumentHeaderImageFilepath = _headerImageFilePath;
                    }
                }

                // Additional fields: remove empty ones and save
                var filteredFields = new List<SerializableKeyValuePair<string, string>>();
                // Fields whose name is empty or whitespace are dropped, whatever their value; all
                // other fields are kept in their original order.
                foreach (var field in AdditionalFields)
                {
                    if (!string.IsNullOrWhiteSpace(field.Key))
                    {
                        filteredFields.Add(field);
                    }
                }
                Globe.ReportSettings.AdditionalFields = filteredFields;

                // MRU lists: persist free-input field values
                if (_isFullMode && _recentValuesStore != null)
                {
                    // These keys are the same ones the RecentValues properties read, so saved
                    // entries appear in those lists.
                    _recentValuesStore.AddValue("Sensor", Sensor);
                    _recentValuesStore.AddValue("SerialNumber", SerialNumber);
                    _recentValuesStore.AddValue("RegistryNumber", RegistryNumber);
                    _recentValuesStore.AddValue("VerificationDocument", VerificationDocument);
                    _recentValuesStore.Save();
                }

                if (_isFullMode && _protocolNumberHistoryStore != null)
                {
                    // Records the number, including a blank one, in the history that the
                    // duplicate-number warning checks through Contains.
                    _protocolNumberHistoryStore.AddValue(ProtocolNumber);
                    _protocolNumberHistoryStore.Save();
                }

                DialogResult = true;
                return true;
            }
            catch (Exception ex)
            {
                await _messageDialogService.ShowErrorAsync("Ошибка", "Ошибка сохранения параметров:\n" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// MinValue is treated as "no date" and replaced with today. Only the calendar date is
        /// kept, at midnight with a zero offset; for example, 15:40 on some day becomes 00:00 of
        /// that day.
        /// </summary>
        private static DateTimeOffset ToDateTimeOffset(DateTime dt)
        {
            var safe = dt == DateTime.MinValue ? DateTime.Now : dt;
            return new DateTimeOffset(safe.Year, safe.Month, safe.Day, 0, 0, 0, TimeSpan.Zero);
        }

        // A-Z => Bold A-Z, a-z => Bold a-z, 0-9 => Bold 0-9; other characters are placed as is
        private static string ToBoldUnicode(string text)
        {
            // Letters and digits map into the Mathematical Bold block. For example, 'C' becomes
            // 0x1D400 + 2 = 0x1D402, and '7' becomes 0x1D7CE + 7 = 0x1D7D5. ConvertFromUtf32
            // returns a surrogate pair, so each mapped character adds two chars. Cyrillic and all
            // other characters are copied unchanged.
            var sb = new System.Text.StringBuilder(text.Length);
            foreach (char c in text)
            {
                int codePoint = c switch
                {
                    >= 'A' and <= 'Z' => 0x1D400 + (c - 'A'),
                    >= 'a' and <= 'z' => 0x1D41A + (c - 'a'),
                    >= '0' and <= '9' => 0x1D7CE + (c - '0'),
                    _ => -1
                };
                sb.Append(codePoint >= 0 ? char.ConvertFromUtf32(codePoint) : c.ToString());
            }
            return sb.ToString();
        }

        private async Task BrowseImageAsync()
        {
            // Without a storage provider no picker can be shown, so the command does nothing.
            var storageProvider = _storageProviderGetter();
            if (storageProvider == null) return;

            var filePaths = await _fileDialogService.ShowOpenFileDialogPathsAsync(
                storageProvider,
                "Выберите изображение заголовка",
                allowMultiple: false,
                fileTypeFilter: new[]
                {
                    new FilePickerFileType("Изображения")
                    {
                        Patterns = new[] { "*.png", "*.jpg", "*.jpeg", "*.bmp" }
                    }
                });

            // An empty result, such as a cancelled picker, leaves the image and settings
            // unchanged.
            if (filePaths.Length > 0)
            {
                try
                {
                    // When no fixed destination is configured, the chosen file is silently
                    // ignored.
                    if (!string.IsNullOrEmpty(_headerImageFilePath))
                    {
                        // The copy overwrites the previous header image, and the stored path is
                        // set at once, before SaveAsync runs.
                        _fileSystemService.CopyFile(filePaths[0], _headerImageFilePath, overwrite: true);
                        Globe.ReportSettings.DocumentHeaderImageFilepath = _headerImageFilePath;
                        UseHeaderImage = true;
                        // Going through the setter disposes the old preview and recalculates the
                        // placement; a file that cannot be decoded yields a null preview.
                        HeaderImagePreview = LoadBitmapPreview(_headerImageFilePath);
                    }
                }
                catch (Exception ex)
                {
                    // Copy errors are shown to the user and are not passed on to the command.
                    await _messageDialogService.ShowErrorAsync("Ошибка", "Не удалось скопировать изображение:\n" + ex.Message);
                }
            }
        }

        private global::Avalonia.Media.Imaging.Bitmap? LoadBitmapPreview(string filePath)
        {
            try
            {
                // The stream is disposed once the bitmap is built. Any failure, such as a missing
                // file or an undecodable image, returns null instead of throwing.
                using var stream = _fileSystemService.OpenRead(filePath);
                return new global::Avalonia.Media.Imaging.Bitmap(stream);
            }
            catch
            {
                return null;
            }
        }

        // Calculates the image rectangle's position and size within the header canvas.
        // Canvas: 16000 x 1800; the image is aligned to the right edge.
        private void RecalculateHeaderImagePlacement()
        {
            // With no bitmap, the rectangle collapses to zero, so nothing is drawn.
            if (_headerImagePreview == null)
            {
                _headerPreviewImageLeft = _headerPreviewImageTop = _headerPreviewImageWidth = _headerPreviewImageHeight = 0;
                return;
            }

            // Natural image size
            ReportGeneratorBase.GetImageNaturalSizeInMmMul100(_headerImagePreview, out int widthNaturalMm, out int heightNaturalMm);

            // The image is fitted inside a 5000 by 1800 box on a canvas 16000 wide. The width and
            // height come from ReportGeneratorBase.ComputeHeaderImageDisplaySize.
            const int widthBoundsMm = 5000;
            const int heightBoundsMm = 1800;
            const int canvasWidthMm = 16000;

            ReportGeneratorBase.ComputeHeaderImageDisplaySize(widthBoundsMm, heightBoundsMm, widthNaturalMm, heightNaturalMm, out int widthMm, out int heightMm);

            _headerPreviewImageWidth = widthMm;
            _headerPreviewImageHeight = heightMm;
            // Anchors the image to the right edge; for example, a width of 4000 gives a left
            // position of 12000.
            _headerPreviewImageLeft = canvasWidthMm - widthMm; // Right edge
            // The vertical position comes from the shared ReportGeneratorBase offset, not from the
            // image size.
            _headerPreviewImageTop = ReportGeneratorBase.HeaderImageVerticalOffsetMmMul100;
        }

        private async Task CheckUpdatesAsync()
        {
            // Without an update service, the user gets an info message instead of a silent no-op.
            if (_updateService == null)
            {
                await _messageDialogService.ShowInfoAsync("Проверка обновлений", "Сервис обновлений недоступен.");
                return;
            }

            // All checking and any prompts are left to the interactive mode of the update service.
            await _updateService.CheckForUpdates_InteractiveMode_Async();
        }
    }
}
