using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Manager.Models;

namespace Manager.Operations
{
    /// <summary>
    /// Builds Modbus RTU requests into the probe's transmit buffer and reads the replies in its
    /// receive buffer into its register map. Register 4xxxx is sent as address xxxx - 1.
    /// </summary>
    public class ModbusPacketEncoder
    {
        /// <summary>
        /// Firmware bytes in one packet; with its 6 header bytes and the CRC a frame fits the
        /// serial port's 4200-byte write buffer.
        /// </summary>
        private const int FirmwarePacketSize = 4096;

        /// <summary>
        /// The firmware packet whose reply is awaited. A packet is sent again until the device
        /// takes it, so this only moves on after a good reply.
        /// </summary>
        private int _firmware_packet = 0;

        /// <summary>
        /// Fills probe.TxBuff with one frame per packet and returns how many; 0 when the dictionary
        /// does not hold what the request needs.
        /// </summary>
        public int BuildModbusMessage(MainProbe a_probe, Dictionary<string, object> a_dictionary)
        {
            MainProbe.ModbusControlChars ctrl = (MainProbe.ModbusControlChars)a_dictionary["ControlChar"];
            ModbusRegister register = a_dictionary.ContainsKey("Register") ? (ModbusRegister)a_dictionary["Register"] : null;
            byte[] payload = (byte[])register?.Payload;

            a_probe.TxBuff.Clear();
            _firmware_packet = 0;

            switch (ctrl)
            {
                case MainProbe.ModbusControlChars.READ_HOLDING_REGISTER:
                case MainProbe.ModbusControlChars.READ_HOLDING_REGISTERS:
                    if (GetReadRange(a_dictionary, out int offset, out int len))
                        AddFrame(a_probe, ctrl, Word(offset - 40001), Word(len));
                    break;
                case MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER:
                    if (payload != null && payload.Length >= 2)
                        AddFrame(a_probe, ctrl, Word(register.Address - 40001), payload.SubArray(0, 2));
                    break;
                case MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTERS:
                    if (payload != null)
                        AddFrame(a_probe, ctrl, Word(register.Address - 40001), Word(register.Len), new byte[] { (byte)payload.Length }, payload);
                    break;
                case MainProbe.ModbusControlChars.WRITE_FIRMWARE:
                    for (int i = 0; payload != null && i * FirmwarePacketSize < payload.Length; i++)
                    {
                        byte[] data = payload.SubArray(i * FirmwarePacketSize, Math.Min(FirmwarePacketSize, payload.Length - i * FirmwarePacketSize));
                        AddFrame(a_probe, ctrl, Word(i), Word(data.Length), data);
                    }
                    break;
            }
            return a_probe.TxBuff.Count;
        }

        /// <summary>
        /// Checks the reply in probe.RxBuff[0..a_length) against the request and stores what a read
        /// returned into the register map. On a refused reply it sets probe.ActiveError and returns
        /// false.
        /// </summary>
        public bool ParseModbusMessage(MainProbe a_probe, Dictionary<string, object> a_dictionary, int a_length)
        {
            byte[] rx = a_probe.RxBuff;
            MainProbe.ModbusControlChars ctrl = (MainProbe.ModbusControlChars)a_dictionary["ControlChar"];

            if (a_length < 4 || rx[0] != a_probe.ModbusAddr || rx[1] != (byte)ctrl ||
                !Crc(rx, a_length - 2).SequenceEqual(rx.SubArray(a_length - 2, 2)))
                return Refuse(a_probe, MainProbe.ErrorCodes.INVALID_RESPONSE);

            switch (ctrl)
            {
                case MainProbe.ModbusControlChars.READ_HOLDING_REGISTER:
                case MainProbe.ModbusControlChars.READ_HOLDING_REGISTERS:
                    GetReadRange(a_dictionary, out int offset, out int len);
                    if (rx[2] != len * 2 || a_length != rx[2] + 5)
                        return Refuse(a_probe, MainProbe.ErrorCodes.INVALID_RESPONSE);

                    foreach (ModbusRegister register in a_probe.ModbusMemory.Registers)
                    {
                        if (register.Address < offset || register.Address + register.Len > offset + len)
                            continue;

                        int start = 3 + (register.Address - offset) * 2;
                        register.Payload = rx.SubArray(start, register.Len * 2);
                        if (register.DataType == ModbusRegister.DataTypes.STRING)
                        {
                            byte[] text = (byte[])register.Payload;
                            if (text.Any(b => b > 0x7F))
                                return Refuse(a_probe, MainProbe.ErrorCodes.CANNOT_PARSE_DATATYPE_STRING);
                            register.Value = Encoding.ASCII.GetString(text).TrimEnd('\0');
                        }
                        else
                        {
                            // Big-endian on the wire: reversed for BitConverter.
                            byte[] number = rx.SubArray(start, register.Len * 2, true);
                            switch (number.Length)
                            {
                                case 2: register.Value = BitConverter.ToUInt16(number, 0).ToString(); break;
                                case 4: register.Value = BitConverter.ToUInt32(number, 0).ToString(); break;
                                case 8: register.Value = BitConverter.ToUInt64(number, 0).ToString(); break;
                                default: return Refuse(a_probe, MainProbe.ErrorCodes.CANNOT_PARSE_DATATYPE_INT);
                            }
                        }
                    }
                    return true;
                case MainProbe.ModbusControlChars.WRITE_FIRMWARE:
                    // Address, code, packet number, status (0 = taken), CRC.
                    if (a_length != 7 || rx[2] * 256 + rx[3] != _firmware_packet || rx[4] != 0)
                        return Refuse(a_probe, MainProbe.ErrorCodes.INVALID_RESPONSE);
                    _firmware_packet++;
                    return true;
                default:
                    // A write is answered with the address, code, register address and the value
                    // or register count of its request.
                    if (a_length != 8 || !rx.SubArray(0, 6).SequenceEqual(a_probe.TxBuff[0].SubArray(0, 6)))
                        return Refuse(a_probe, MainProbe.ErrorCodes.INVALID_RESPONSE);
                    return true;
            }
        }

        /// <summary>
        /// The registers read: Offset and Len where given, else those of Register.
        /// </summary>
        private static bool GetReadRange(Dictionary<string, object> a_dictionary, out int a_offset, out int a_len)
        {
            a_offset = 0;
            a_len = 0;
            if (a_dictionary.ContainsKey("Offset") && a_dictionary.ContainsKey("Len"))
            {
                a_offset = (int)a_dictionary["Offset"];
                a_len = (int)a_dictionary["Len"];
            }
            else if (a_dictionary.ContainsKey("Register"))
            {
                a_offset = ((ModbusRegister)a_dictionary["Register"]).Address;
                a_len = ((ModbusRegister)a_dictionary["Register"]).Len;
            }
            else
            {
                return false;
            }
            return true;
        }

        private static bool Refuse(MainProbe a_probe, MainProbe.ErrorCodes a_error)
        {
            a_probe.ActiveError = a_error;
            return false;
        }

        private static byte[] Word(int a_value)
        {
            return new byte[] { (byte)(a_value >> 8), (byte)a_value };
        }

        /// <summary>
        /// Adds address, function code, the parts and the CRC as one frame to probe.TxBuff.
        /// </summary>
        private static void AddFrame(MainProbe a_probe, MainProbe.ModbusControlChars a_ctrl, params byte[][] a_parts)
        {
            List<byte> frame = new List<byte> { (byte)a_probe.ModbusAddr, (byte)a_ctrl };
            foreach (byte[] part in a_parts)
                frame.AddRange(part);
            frame.AddRange(Crc(frame.ToArray(), frame.Count));
            a_probe.TxBuff.Add(frame.ToArray());
        }

        /// <summary>
        /// CRC-16/MODBUS of the first a_length bytes, low byte first.
        /// </summary>
        internal static byte[] Crc(byte[] a_frame, int a_length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < a_length; i++)
            {
                crc ^= a_frame[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return new byte[] { (byte)crc, (byte)(crc >> 8) };
        }
    }
}
