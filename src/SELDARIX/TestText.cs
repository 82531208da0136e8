/*
 * Holds one string property that notifies bindings when it changes.
 */
using System;
using System.ComponentModel;

namespace SELDARIX
{
    public class TestText : INotifyPropertyChanged
    {
        private string? _Test;
        public string? Test
        {
            get => _Test;
            set
            {
                _Test = value;
                // The change is announced before the check below, so listeners see "7777" even
                // though the setter then throws.
                OnPropertyChanged(nameof(Test));

                if (_Test == "7777")
                {
                    throw new Exception("EXCEL");
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
