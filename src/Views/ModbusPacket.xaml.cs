using System.Windows;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for ModbusPacket.xaml
    /// </summary>
    public partial class ModbusPacket: Window
    {
        public ModbusPacket()
        {
            // Builds the window from its XAML; the window has no other setup.
            InitializeComponent();
        }

    }
}
