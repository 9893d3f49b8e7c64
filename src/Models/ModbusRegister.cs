namespace Manager.Models
{
    /// <summary>
    /// One named block of holding registers: its 4xxxx address, its length in registers, its raw
    /// bytes and their value decoded as its data type.
    /// </summary>
    public class ModbusRegister
    {
        public enum DataTypes
        {
            STRING,
            INT
        };

        private string _name;
        private int _address;
        private int _len;
        private byte[] _payload;
        private DataTypes _data_type;
        private string _value;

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
            // Only a byte array or null can be stored.
            set { _payload = (byte[])value; }
        }

        /// <summary>
        /// INT is an unsigned integer of one, two or four registers.
        /// </summary>
        public DataTypes DataType
        {
            get { return _data_type; }
            set { _data_type = value; }
        }

        /// <summary>
        /// The decoded value as text; null until the register was read.
        /// </summary>
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
