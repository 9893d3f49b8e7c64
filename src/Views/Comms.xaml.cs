/*
 * Code-behind for the Comms user control; its constructor only loads the XAML layout, adding no
 * logic.
 */
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using Manager.Resources.Languages;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for Comms.xaml
    /// </summary>
    public partial class Comms: UserControl
    {
        public Comms()
        {
            InitializeComponent();
        }
    }
}
