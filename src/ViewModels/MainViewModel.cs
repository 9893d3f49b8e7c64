/*
 * Builds the main window's view model around one shared MainProbe, which the comms toolbar and all
 * four tab view models receive so they work on the same probe. Two commands open the settings and
 * errors windows; both are always enabled. A one-second DispatcherTimer keeps the Time property
 * current. The errors window can also be raised through the "ShowErrorsWindow" Mediator message.
 * In that case an already open window is shown again; otherwise the window is recreated if needed
 * and then created.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Manager.Models;
using Manager.Operations;
using CommunityToolkit.Mvvm.Input;
namespace Manager.ViewModels
{
    public class MainViewModel :  ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Single instance passed to the toolbar and every tab, so state set in one view is seen by
        /// the others.
        /// </summary>
        private MainProbe _probe = new MainProbe();
        private string _time;
        public DispatcherTimer _timer;
        private int _interval_timer = 0;
        private WindowSettings windowSettings = new WindowSettings();
        private WindowError windowErrors = new WindowError();
        /// <summary>
        /// Assigned from the window objects on first use and called only through the interface.
        /// </summary>
        private IWindowService windowServiceSettings;
        private IWindowService windowServiceErrors;
        #endregion
        #region Properties

        public ObservableCollection<object> Tabs { get; set; }
        public object CommsToolbar { get; set; }
        public string Time
        {
            get { return _time; }
            set
            {
                // Skipping equal values avoids a change notification on a tick that produced the
                // same string.
                if (_time == value) return;
                _time = value;
                NotifyPropertyChanged("Time");
            }
        }

        public ErrorViewModel ErrorVM { get; set; }

        public ICommand Button_OpenSettings { get; set; }
        public ICommand Button_OpenErrors { get; set; }
        #endregion

        public MainViewModel()
        {
            CommsToolbar = new CommsViewModel(_probe);

            Tabs = new ObservableCollection<object>();
            Tabs.Add(new HomeViewModel(_probe));
            Tabs.Add(new ConfigViewModel(_probe));
            Tabs.Add(new MeasurementsViewModel(_probe));
            Tabs.Add(new DiagnosticsViewModel(_probe));

            Button_OpenSettings = new RelayCommand(OpenSettingsWindow, ButtonIsEnabled);
            Button_OpenErrors = new RelayCommand(OpenErrorsWindow, ButtonIsEnabled);

            // Render priority and the UI dispatcher let the tick handler set Time, a bound
            // property, without marshalling.
            _timer = new DispatcherTimer(DispatcherPriority.Render);
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += TimerElapsed;           
            _timer.Start();

            // ErrorVM is attached once here, so later reattaches happen only after the view was
            // destroyed.
            ErrorVM = new ErrorViewModel();
            windowErrors.AttachViewModel(ErrorVM);
            Mediator.Subscribe("ShowErrorsWindow", ShowErrorsWindow);
        }
        private bool ButtonIsEnabled()
        {        
            return true;
        }
        private void OpenSettingsWindow()
        {
            if (windowServiceSettings == null)
                windowServiceSettings = windowSettings;

            windowServiceSettings.CreateWindow();
        }

        private void OpenErrorsWindow()
        {
            if (windowServiceErrors == null)
                windowServiceErrors = windowErrors;

            if (windowErrors.ViewDestroyed) //Recreation of window if needed
            {
                windowErrors.AttachViewModel(ErrorVM);          
            }
            windowServiceErrors.CreateWindow();
        }
        private void ShowErrorsWindow(object a_dict)
        {
            if (windowServiceErrors == null)
                windowServiceErrors = windowErrors;

            // An open window is shown again instead of creating a second one.
            if (windowErrors.WindowOpen)
            {
                windowServiceErrors.ShowWindow();
            }
            else
            {
                if (windowErrors.ViewDestroyed) //Recreation of window if needed
                {
                    windowErrors.AttachViewModel(ErrorVM);
                }
                windowServiceErrors.CreateWindow();
            }
        }
        public void TimerElapsed(object sender, EventArgs args)
        {
            // A CultureInfo is built from the installed UI culture's name on each tick, so the
            // time uses the machine's display format.
            Time = DateTime.Now.ToString(new System.Globalization.CultureInfo(System.Globalization.CultureInfo.InstalledUICulture.Name));            
        }
    }
}
