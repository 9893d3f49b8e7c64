using Manager.Properties;
using Manager.Resources.ProductConfig;
using OxyPlot;
using System.Windows;
using System.Windows.Controls;
using Manager.Resources.Languages;
using Modbus;
using Manager.Logging;
using IO;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for Config.xaml
    /// </summary>
    public partial class Config: UserControl
    {
        public Config()
        {
            // Builds the tabbed settings controls from Config.xaml; the constructor does nothing
            // else.
            InitializeComponent();
        }
    }
}
