/*
 * Code-behind for a settings dialog whose window result is true only after soft warnings are
 * confirmed and the view model saves successfully, and false on Cancel. The OK button and the
 * Enter key both run the same confirm-then-save path. Pointer enter and exit over the OK panel
 * toggle a hover flag on the view model, and double-tapping an autocomplete field shows all of its
 * suggestions.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Layout;

namespace SELDARIX
{
    public partial class SettingsWindow : Window
    {
        private readonly string _headerImageFilePath;
        /// <summary>
        /// Chains to the main constructor with no view model, non-full mode, no stand parameters
        /// and an empty header path.
        /// </summary>
        public SettingsWindow()
            : this(null, false, null, "")
        {
        }
        public SettingsWindow(SettingsViewModel? viewModel = null, bool isFullMode = false, StandReadenParams? standReadenParams = null, string headerImageFilePath = "")
        {
            _headerImageFilePath = headerImageFilePath;
            // The view model is set before InitializeComponent so that bindings resolve against
            // it. StorageProvider is passed as a delegate, so it is read only when the view model
            // calls it.
            DataContext = viewModel ?? new SettingsViewModel(() => StorageProvider, null, null, isFullMode, standReadenParams, null, headerImageFilePath);
            InitializeComponent();
            
            // Инициализация событий для наведения мыши на кнопку OK
            OkButtonPanel.PointerEntered += (_, _) =>
            {
                if (DataContext is SettingsViewModel vm)
                {
                    vm.IsOkButtonHovered = true;
                }
            };
            OkButtonPanel.PointerExited += (_, _) =>
            {
                if (DataContext is SettingsViewModel vm)
                {
                    vm.IsOkButtonHovered = false;
                }
            };
        }

        /// <summary>
        /// Warnings are confirmed before saving, and a false result from either step keeps the
        /// window open. If DataContext is not a SettingsViewModel, nothing happens.
        /// </summary>
        private async Task ConfirmAndCloseAsync()
        {
            if (DataContext is SettingsViewModel vm)
            {
                // Проверяем, нужно ли подтверждение (есть ли soft-warnings)
                if (!await vm.ConfirmSoftWarningsAsync())
                {
                    // Пользователь нажал "Отмена", остаёмся в окне
                    return;
                }
                
                // Сохраняем и закрываем
                if (await vm.SaveAsync())
                {
                    Close(true);
                }
            }
        }

        private async void OkButton_Click(object? sender, RoutedEventArgs e) => await ConfirmAndCloseAsync();
        
        private async void SettingsWindow_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // The key is marked handled before the await, so Enter is not processed further by
                // other handlers.
                e.Handled = true;
                await ConfirmAndCloseAsync();
            }
        }

        private void CancelButton_Click(object? sender, RoutedEventArgs e) => Close(false);
        
        /// <summary>
        /// При двойном нажатии на текстовое поле AutoCompleteBox — автоматически открывает список рекомендаций.
        /// </summary>
        private void RecentField_DoubleTapped(object? sender, TappedEventArgs e)
        {
            if (sender is not AutoCompleteBox box)
                return;

            // Проверяем, есть ли ItemsSource и элементы в нём
            if (box.ItemsSource == null || !box.ItemsSource.Cast<object>().Any())
                return;
            
            // Временно отключаем фильтр, чтобы показать ВСЕ элементы
            var oldFilterMode = box.FilterMode;
            // Switching the filter to None and repopulating makes the dropdown list every item
            // regardless of the typed text. The previous filter mode is restored afterwards.
            box.FilterMode = AutoCompleteFilterMode.None;
            box.PopulateComplete();
            box.IsDropDownOpen = true;
            box.FilterMode = oldFilterMode;
        }
    }
}
