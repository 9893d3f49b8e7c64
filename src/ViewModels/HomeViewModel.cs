using Manager.Models;

namespace Manager.ViewModels
{
    /// <summary>
    /// The Home tab; it shares the main window's probe.
    /// </summary>
    public class HomeViewModel : ViewModelBase
    {
        private MainProbe _probe;

        public HomeViewModel(MainProbe a_probe)
        {
            _probe = a_probe;
        }
    }
}
