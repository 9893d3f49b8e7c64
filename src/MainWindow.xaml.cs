/*
 * Main window: at construction it sets the UI culture, titles itself with a localized caption and
 * the assembly version, then loads its XAML.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Manager.Properties;
using Manager.Resources.Languages;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace Manager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        public MainWindow()
        {

            // Runs before the caption lookup and InitializeComponent so both use this culture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(CultureInfo.InstalledUICulture.Name);
            var version = Assembly.GetExecutingAssembly().GetName().Version;

            if (version != null)
                Title = Manager.Resources.Languages.Language.Caption_MainWindow + $" {version.Major}.{version.Minor}.{version.Build}";

            InitializeComponent();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Ends the whole application even if other windows remain open.
            Application.Current.Shutdown();
        }
    }
}
