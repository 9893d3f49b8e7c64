namespace Manager.ViewModels
{
    /// <summary>
    /// Data context of the ModbusPacket window.
    /// </summary>
    public class ModbusPacketViewModel : ViewModelBase
    {
    }
}
