using System.Windows;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for Error.xaml
    /// </summary>
    public partial class Error: Window
    {
        public Error()
        {
            // Builds the window from its XAML; the window has no other setup.
            InitializeComponent();
        }

    }
}
