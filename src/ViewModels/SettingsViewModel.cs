namespace Manager.ViewModels
{
    /// <summary>
    /// Data context of the Settings window.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
    }
}
