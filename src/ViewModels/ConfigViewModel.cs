using Manager.Models;

namespace Manager.ViewModels
{
    /// <summary>
    /// The Config tab; it shares the main window's probe.
    /// </summary>
    public class ConfigViewModel : ViewModelBase
    {
        private MainProbe _probe;

        public ConfigViewModel(MainProbe a_probe)
        {
            _probe = a_probe;
        }
    }
}
