namespace Manager.Operations
{
    /// <summary>
    /// Opens a window, or brings it forward when it is already open.
    /// </summary>
    interface IWindowService
    {
        void CreateWindow();
        void ShowWindow();
    }
}
