using System.Windows;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for DiagnosticOptions.xaml
    /// </summary>
    public partial class DiagnosticOptions: Window
    {
        public DiagnosticOptions()
        {
            // Builds the window from its XAML; the window has no other setup.
            InitializeComponent();
        }

    }
}
