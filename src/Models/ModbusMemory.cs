using System.Collections.Generic;

namespace Manager.Models
{
    /// <summary>
    /// The product's register map. Each register is one object for the life of the map, so callers
    /// may compare registers by reference.
    /// </summary>
    public class ModbusMemory
    {
        private List<ModbusRegister> _registers = new List<ModbusRegister>
        {
            new ModbusRegister() { Name = "Device_Name", Address = 40034, Len = 16, DataType = ModbusRegister.DataTypes.STRING },
            new ModbusRegister() { Name = "Firmware_Version", Address = 40050, Len = 6, DataType = ModbusRegister.DataTypes.STRING },
            new ModbusRegister() { Name = "Product_Type", Address = 40714, Len = 8, DataType = ModbusRegister.DataTypes.STRING },
            new ModbusRegister() { Name = "Serial_Number", Address = 41352, Len = 2, DataType = ModbusRegister.DataTypes.INT },
            // Written to restart the product; the device does not answer it.
            new ModbusRegister() { Name = "Reboot_Product", Address = 41400, Len = 1, DataType = ModbusRegister.DataTypes.INT }
        };

        public List<ModbusRegister> Registers
        {
            get { return _registers; }
        }

        /// <summary>
        /// Null for a name that the map does not hold.
        /// </summary>
        public ModbusRegister GetModbusRegisterInfo(string a_name)
        {
            return _registers.Find(r => r.Name == a_name);
        }

        /// <summary>
        /// The decoded value as text; null before the register was read.
        /// </summary>
        public string GetModbusRegisterValue(string a_name)
        {
            return GetModbusRegisterInfo(a_name)?.Value;
        }
    }
}
