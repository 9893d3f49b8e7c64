using System.Windows;
using Manager.ViewModels;

namespace Manager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // MainWindow's constructor sets the UI culture, so the view model and its resource
            // strings are created after it.
            new MainWindow() { DataContext = new MainViewModel() }.Show();
        }
    }
}
