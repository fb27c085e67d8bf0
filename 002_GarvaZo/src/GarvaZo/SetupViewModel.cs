/*
 * Holds installer progress for data binding: a percent value and a status text, each announced
 * through PropertyChanged when set. Work code reports through the ProgressBar and StatusProgress
 * reporters, which write the matching property.
 */
using System;
using System.ComponentModel;

namespace VideoOS.Installer.Setup
{
    public class SetupViewModel : INotifyPropertyChanged
    {
        #region Private Members

        private int _progressBarProgress;
        private string _statusProgressState;

        #endregion //Private Members

        public SetupViewModel()
        {
            // Progress<T> captures the synchronization context current at construction, so a view
            // model built on the UI thread gets its handlers run there even when reports come from
            // background work.
            ProgressBar = new Progress<int>(procent => ProgressBarProgress = procent);

            StatusProgress = new Progress<string>(status => StatusProgressState = status);
        }

        public IProgress<int> ProgressBar { get; }
        public IProgress<string> StatusProgress { get; }

        public int ProgressBarProgress
        {
            get { return _progressBarProgress; }
            set
            {
                // The change event fires on every set, even when the value is the same.
                _progressBarProgress = value;
                OnPropertyChanged("ProgressBarProgress");
            }
        }

        public string StatusProgressState
        {
            get { return _statusProgressState; }
            set
            {
                _statusProgressState = value;
                OnPropertyChanged("StatusProgressState");
            }
        }

        #region Raise Property Changed event

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion //Raise Property Changed event
    }
}
