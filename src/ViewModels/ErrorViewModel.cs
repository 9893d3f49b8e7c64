/*
 * Keeps a table of errors for display: a bold heading row followed by one row per error that
 * arrives on the mediator's "LogError" channel. LogError checks the published dictionary for the
 * Source, Object and Error keys. It appends a padded row on the UI dispatcher, sets Visibility to
 * "Visible", and asks for the errors window when PopUp is "True". Clearing puts back the heading
 * alone and hides the buttons; saving writes every row as tab-separated text.
 */
using Manager.Models;
using Manager.Operations;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Manager.ViewModels
{
    public class ErrorViewModel : ViewModelBase
    {
        // Private properties
        private string _visibility = "Hidden";
        /// <summary>
        /// The constructor and ClearErrorLog both leave the heading row as the first entry.
        /// </summary>
        private ObservableCollection<ErrorLog> _error_logs;

        // Public properties
        public string Visibility
        {
            get { return _visibility; }
            set { _visibility = value; NotifyPropertyChanged("Visibility"); }
        }
        public ObservableCollection<ErrorLog> ErrorLogs
        {
            get { return _error_logs; }
            set { _error_logs = value; NotifyPropertyChanged("ErrorLogs"); }
        }

        // Button interfaces
        public ICommand Button_ClearErrorLog { get; set; }
        public ICommand Button_SaveErrorLog { get; set; }

        // Constructors
        public ErrorViewModel()
        {
            // Define ObservableCollection
            ErrorLogs = new ObservableCollection<ErrorLog>();

            // Heading
            ErrorLogs.Add(new ErrorLog() { Colour = "#f47b2b", FontWeight = "Bold", Source = "Source", Object = "Cause", Error = "Error"});

            // Define subscriptions
            Mediator.Subscribe("LogError", LogError);

            // Buttons
            Button_ClearErrorLog = new RelayCommand(ClearErrorLog, ButtonIsEnabled);
            // Both commands stay enabled, since ButtonIsEnabled always returns true.
            Button_SaveErrorLog = new RelayCommand(SaveErrorLog, ButtonIsEnabled);
        }

        // Methods
        private bool ButtonIsEnabled() { return true; }
        /// <summary>
        /// The heading is added back so the table and any saved file still begin with the column
        /// titles.
        /// </summary>
        private void ClearErrorLog()
        {
            // Clear error log
            ErrorLogs.Clear();
            
            // Add heading
            ErrorLogs.Add(new ErrorLog() { Colour = "#f47b2b", FontWeight = "Bold", Source = "Source", Object = "Cause", Error = "Error" });

            // Hide clear and save error log buttons
            Visibility = "Hidden";
        }
        /// <summary>
        /// Writes every row, heading first, one line each with its cells separated by tabs.
        /// Cancelling the dialog writes nothing.
        /// </summary>
        private void SaveErrorLog()
        {
            SaveFileDialog dialog = new SaveFileDialog() { FileName = "ErrorLog.txt", Filter = "Text files (*.txt)|*.txt" };
            if (dialog.ShowDialog() != true)
                return;

            // A file that is locked or may not be written is logged instead of ending the program.
            try
            {
                // Padding added in LogError is kept, so a logged row "A", "B", "C" is written as
                // "A" plus five spaces, a tab, "B" plus five spaces, a tab, then "C" plus five
                // spaces.
                File.WriteAllLines(dialog.FileName, ErrorLogs.Select(log => log.Source + "\t" + log.Object + "\t" + log.Error));
            }
            catch (Exception ex)
            {
                // The failure goes back through LogError and shows up as a new row in this same
                // table.
                Mediator.Publish("LogError", new Dictionary<string, string>() { { "Source", "ErrorLog" }, { "Object", "File" }, { "Error", ex.Message } });
            }
        }
        private void LogError(Object a_dictionary)
        {
            // The cast throws if a subscriber publishes anything other than a string dictionary.
            Dictionary<string, string> dictionary = (Dictionary<string, string>)a_dictionary;

            // Check for parameters
            if (!(dictionary.ContainsKey("Source") && dictionary.ContainsKey("Object")) || !(dictionary.ContainsKey("Error")))
            {
                // A dictionary without all three keys adds no row and only writes a trace line.
                Trace.WriteLine("Missing keys. Escape");
                return;
            }

            // Append error to log
            Application.Current.Dispatcher.Invoke(new Action(() => {
                // Invoke runs on the application's UI thread and waits, so the collection changes
                // there even when the error is published from another thread.
                ErrorLogs.Add(new ErrorLog() { Colour = "Black", FontWeight = "Normal", Source = dictionary["Source"] + "     ", Object = dictionary["Object"] + "     ", Error = dictionary["Error"] + "     "});
                Visibility = "Visible";
            }));

            // Show error log
            if (dictionary.ContainsKey("PopUp"))
            {
                // The comparison is exact, so "true" or "TRUE" does not open the window.
                if (dictionary["PopUp"] == "True")
                {
                    Mediator.Publish("ShowErrorsWindow", null);
                }
            }
        }
    }
}
