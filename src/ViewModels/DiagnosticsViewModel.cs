using Manager.Models;

namespace Manager.ViewModels
{
    /// <summary>
    /// The Diagnostics tab; it shares the main window's probe.
    /// </summary>
    public class DiagnosticsViewModel : ViewModelBase
    {
        private MainProbe _probe;

        public DiagnosticsViewModel(MainProbe a_probe)
        {
            _probe = a_probe;
        }
    }
}
