using Manager.Models;

namespace Manager.ViewModels
{
    /// <summary>
    /// The Measurements tab; it shares the main window's probe.
    /// </summary>
    public class MeasurementsViewModel : ViewModelBase
    {
        private MainProbe _probe;

        public MeasurementsViewModel(MainProbe a_probe)
        {
            _probe = a_probe;
        }
    }
}
