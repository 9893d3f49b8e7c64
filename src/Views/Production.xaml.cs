using System.Windows;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for Production.xaml
    /// </summary>
    public partial class Production: Window
    {
        public Production()
        {
            // Builds the window from its XAML; the window has no other setup.
            InitializeComponent();
        }

    }
}
