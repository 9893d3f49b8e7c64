/*
 * Holds the settings, state and buffers for one probe on a serial Modbus link. These cover its
 * address, port settings, status, last error and access level, plus outgoing frames and a receive
 * buffer. All of them are plain public members with no locking, so callers coordinate reads and
 * writes themselves.
 */
using System.Collections.Generic;
using System.IO.Ports;

namespace Manager.Models
{
    public class MainProbe
    {
        private int _modbus_addr;
        public int ModbusAddr
        {
            get { return _modbus_addr; }
            set { _modbus_addr = value; }
        }

        public string ComPort;
        public int BaudRate;
        public Parity Parity;
        public StopBits StopBits;
        public int DataBits;

        private State _status = State.DISCONNECTED;
        public State Status
        {
            get { return _status; }
            set { _status = value; }
        }

        private bool _msg_rxd = false;
        public bool MsgRxd
        {
            get { return _msg_rxd; }
            set { _msg_rxd = value; }
        }

        public ErrorCodes ActiveError = ErrorCodes.NONE;

        public enum ModbusControlChars
        {
            /// <summary>
            /// The values are Modbus function codes. 0x03, 0x06 and 0x10 are the standard codes for
            /// read holding registers, write single register and write multiple registers.
            /// </summary>
            READ_HOLDING_REGISTER = 0x03,
            READ_HOLDING_REGISTERS = 0x33,
            WRITE_HOLDING_REGISTER = 0x06,
            WRITE_HOLDING_REGISTERS = 0x10,
            WRITE_FIRMWARE = 0x69
        };
        public enum State
        {
            DISCONNECTED = 0,
            CONNECTED = 1,
            COMMUNICATING = 2,
            UPDATING = 3
        };

        public enum ErrorCodes
        {
            NONE,
            MODBUS_ADDR_NOT_SET,
            NO_RESPONSE,
            INVALID_RESPONSE,
            INVALID_FUNCTION_CODE,
            ILLEGAL_DATA_FLAG,
            INSUFFICIENT_PERMISSIONS,
            CANNOT_PARSE_DATATYPE_STRING,
            CANNOT_PARSE_DATATYPE_INT,
            CANNOT_PARSE_DATATYPE_MML,
            CANNOT_PARSE_DATATYPE_MNEMONIC,
            CANNOT_PARSE_DATATYPE_FLOAT
        };

        public ModbusMemory ModbusMemory = new ModbusMemory();
        public bool ReplyReceived = false;
        public bool Timeout = false;

        public AccessLevels Access = AccessLevels.USER;

        /// <summary>
        /// Each list entry is one outgoing byte array.
        /// </summary>
        public List<byte[]> TxBuff = new List<byte[]>();
        /// <summary>
        /// A fixed 10 * 1024 byte receive area, with BytesRxd starting at zero beside it.
        /// </summary>
        public byte[] RxBuff = new byte[10 * 1024];
        public int BytesRxd = 0;

        public MainProbe()
        {
            ModbusMemory memory = new ModbusMemory();
        }

        public void Reset()
        {
            ModbusMemory memory = new ModbusMemory();
        }
    }
}
