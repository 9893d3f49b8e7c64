namespace Manager.ViewModels
{
    /// <summary>
    /// Data context of the Production window.
    /// </summary>
    public class ProductionViewModel : ViewModelBase
    {
    }
}
