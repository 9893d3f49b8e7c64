namespace Manager.ViewModels
{
    /// <summary>
    /// Data context of the MeasurementOptions window.
    /// </summary>
    public class MeasurementOptionsViewModel : ViewModelBase
    {
    }
}
