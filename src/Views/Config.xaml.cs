/*
 * Code-behind for the Config user control; the constructor just builds its XAML-defined content,
 * with no further logic.
 */
using Manager.Properties;
using OxyPlot;
using System.Windows;
using System.Windows.Controls;
using Manager.Resources.Languages;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for Config.xaml
    /// </summary>
    public partial class Config: UserControl
    {
        public Config()
        {
            InitializeComponent();
        }
    }
}
