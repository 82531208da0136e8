/*
 * Turns the placeholder (phantom) row of the amplitude and GFC tables into a real row, filling its
 * empty fields with defaults or with values from the row before it, and then passes the table to
 * the matching AddPhantom method. It also handles the start and pause buttons for template work
 * and shuts down the HID library when the window closes. Promotion finds the first phantom row and
 * does nothing if there is none.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using HidApi;
using System;
using System.Globalization;
using System.Linq;
using System.Timers;

namespace SELDARIX
{
    public partial class MainWindow : Avalonia.Controls.Window
    {
        /// <summary>
        /// Amplitude table variant: the promoted row gets a default Delay if it is the only row, or
        /// copies any empty NonLine, Tolerance and Delay from the previous real row.
        /// </summary>
        private void PromotePhantomAmpl(ReportsTemplatesWorks.ObservableCollection_DataGridItemAmpl table)
        {
            var phantomItem = table.FirstOrDefault(x => x.IsPhantom);

            if (phantomItem is null)
            {
                return;
            }
            else
            {
                phantomItem.IsPhantom = false;
            }

            // The promoted row is no longer a phantom, so it is included here, and Count == 1
            // means it is the only real row.
            var internalList = table.Where(x => !x.IsPhantom).ToList();

            if(internalList.Count == 1)
            {
                if(string.IsNullOrEmpty(phantomItem.Delay))
                {
                    // Gives "5"; the comma replacement only changes fractional values, for example
                    // 5.5 would become "5,5".
                    phantomItem.Delay = 5d.ToString(CultureInfo.InvariantCulture).Replace('.', ',');
                }
            }
            else if(internalList.Count > 1)
            {
                // internalList[^2] is the previous row only when the promoted row is the last real
                // row in the table. With three real rows, index ^2 picks the second one.
                ReportsTemplatesWorks.DataGridItemAmpl previous = internalList[^2];
                if (string.IsNullOrEmpty(phantomItem.NonLine))
                {
                    phantomItem.NonLine = previous.NonLine;
                }

                if (string.IsNullOrEmpty(phantomItem.Tolerance))
                {
                    phantomItem.Tolerance = previous.Tolerance;
                }

                if (string.IsNullOrEmpty(phantomItem.Delay))
                {
                    phantomItem.Delay = previous.Delay;
                }
            }

            // Runs after the defaults are filled, so the next placeholder is added only once this
            // row holds its values.
            AddPhantomAmpl(table);
        }

        /// <summary>
        /// GFC variant: a first row defaults to -10 and 10 for the non-linearity bounds and 5 for
        /// Delay, while later rows copy any empty Amplitude, MinusNonLine, PlusNonLine and Delay
        /// from the previous real row.
        /// </summary>
        private void PromotePhantomGFC(ReportsTemplatesWorks.ObservableCollection_DataGridItemGFC table)
        {
            var phantomItem = table.FirstOrDefault(x => x.IsPhantom);

            if (phantomItem is null)
            {
                return;
            }
            else
            {
                phantomItem.IsPhantom = false;
            }

            var internalList = table.Where(x => !x.IsPhantom).ToList();

            if (internalList.Count == 1)
            {
                if(string.IsNullOrEmpty(phantomItem.MinusNonLine))
                {
                    phantomItem.MinusNonLine = "-10";
                }
                if (string.IsNullOrEmpty(phantomItem.PlusNonLine))
                {
                    phantomItem.PlusNonLine = "10";
                }
                if (string.IsNullOrEmpty(phantomItem.Delay))
                {
                    phantomItem.Delay = 5d.ToString(CultureInfo.InvariantCulture).Replace('.', ',');
                }
            }
            else if (internalList.Count > 1)
            {
                ReportsTemplatesWorks.DataGridItemGFC previous = internalList[^2];

                if(string.IsNullOrEmpty(phantomItem.Amplitude))
                {
                    phantomItem.Amplitude = previous.Amplitude;
                }
                if(string.IsNullOrEmpty(phantomItem.MinusNonLine))
                {
                    phantomItem.MinusNonLine = previous.MinusNonLine;
                }
                if(string.IsNullOrEmpty(phantomItem.PlusNonLine))
                {
                    phantomItem.PlusNonLine = previous.PlusNonLine;
                }
                if(string.IsNullOrEmpty(phantomItem.Delay))
                {
                    phantomItem.Delay = previous.Delay;
                }
            }

            AddPhantomGFC(table);
        }

        private async void ButtonStart_Click(object sender, RoutedEventArgs e)
        {
            await StartOrStopTemplateWorkAsync();            
        }

        private async void ButtonPause_Click(object sender, RoutedEventArgs e)
        {
            // The button does nothing until work is started. While running it pauses; while paused
            // it resumes only when a point is selected, since a negative index means no selection.
            if (TemplateWorkControllerLink.IsStarted)
            {
                if (TemplateWorkControllerLink.IsRunning)
                {
                    TemplateWorkControllerLink.Pause();
                }
                else
                {
                    TemplateWorkViewLink.GetCurrentTab();

                    if (TemplateWorkViewLink.GetCurrentSelectedPoint() > -1)
                    {
                        TemplateWorkControllerLink.Resume();
                    }
                    else
                    {
                        await this.MessageDialogService.ShowInfoAsync("Информация", "Выбрите точку с которой необходимо продолжить работу по шаблону");
                    }
                }
            }
        }

        private void MainWindow_Closing(object sender, WindowClosingEventArgs e)
        {
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Hid.Exit releases the HidApi library after the window has closed.
            Hid.Exit();
        }
    }
}
