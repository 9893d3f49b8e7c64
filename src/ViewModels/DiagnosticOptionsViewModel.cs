namespace Manager.ViewModels
{
    /// <summary>
    /// Data context of the DiagnosticOptions window.
    /// </summary>
    public class DiagnosticOptionsViewModel : ViewModelBase
    {
    }
}
