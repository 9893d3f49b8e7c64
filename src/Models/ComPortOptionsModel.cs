namespace Manager.Models
{
    /*
    Using a class for this allows us to eventually implement more baud rate options if we want.
    i.e. selecte box is bound to the _baud class property,
    then we simply have to implemen the other classes and add them to the combobox, similarly to com_port implementation.
    */
    public class ComPortOpt_BaudRate
    {
        private string _baud;
        public string Baud
        {
            get { return _baud; }
            set { _baud = value; }
        }
    }
    public class ComPortOpt_StopBits
    {
        private string _stop_bits;
        public string StopBits
        {
            get { return _stop_bits; }
            set { _stop_bits = value; }
        }
    }
    public class ComPortOpt_Parity
    {
        private string _parity;
        public string Parity
        {
            get { return _parity; }
            set { _parity = value; }
        }
    }
    /// <summary>
    /// A serial port entry for selection lists; Number holds the port name.
    /// </summary>
    public class ComPort
    {
        private int _id;
        private string _name;
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public string Number
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
