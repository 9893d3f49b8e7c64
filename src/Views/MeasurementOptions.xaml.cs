using System.Windows;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for MeasurementOptions.xaml
    /// </summary>
    public partial class MeasurementOptions: Window
    {
        public MeasurementOptions()
        {
            // Builds the window from its XAML; the window has no other setup.
            InitializeComponent();
        }

    }
}
