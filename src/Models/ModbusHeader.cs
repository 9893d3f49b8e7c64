namespace Manager.Models
{
    public class ModbusHeader 
    {
        private string _name;
        private int _address;
        private int _len;
        private byte[] _payload;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int Address
        {
            get { return _address; }
            set { _address = value; }
        }

        public int Len
        {
            get { return _len; }
            set { _len = value; }
        }

        public object Payload
        {
            get { return _payload; }
            // The dynamic cast moves the type check to run time, so only a byte array or null can
            // be stored.
            set { _payload = (dynamic)value; }
        }
    }
}
