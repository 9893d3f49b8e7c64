/*
 * Drives the encoder through request and reply exchanges with a probe at address 1: each test
 * builds a request dictionary, checks the frames in TxBuff, then feeds replies through RxBuff and
 * checks the register map or ActiveError. Replies are sealed with the encoder's own CRC routine,
 * so only the fixed-byte read test checks that routine on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Manager.Models;
using Manager.Operations;
using Xunit;

namespace Manager.Tests
{
    public class ModbusPacketEncoderTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test starts with unread registers and a
        /// fresh encoder.
        /// </summary>
        private readonly MainProbe _probe = new MainProbe() { ModbusAddr = 1 };
        private readonly ModbusPacketEncoder _encoder = new ModbusPacketEncoder();

        private static Dictionary<string, object> Request(MainProbe.ModbusControlChars a_ctrl, params (string, object)[] a_entries)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object> { { "ControlChar", a_ctrl } };
            foreach ((string key, object value) in a_entries)
                dictionary[key] = value;
            return dictionary;
        }

        private static byte[] Sealed(params byte[] a_frame)
        {
            return a_frame.Concat(ModbusPacketEncoder.Crc(a_frame, a_frame.Length)).ToArray();
        }

        /// <summary>
        /// Puts a reply in the probe's receive buffer and parses it as the answer to a_request.
        /// </summary>
        private bool Reply(Dictionary<string, object> a_request, byte[] a_reply)
        {
            // The given length bounds the parse, so older bytes left in RxBuff are ignored.
            a_reply.CopyTo(_probe.RxBuff, 0);
            return _encoder.ParseModbusMessage(_probe, a_request, a_reply.Length);
        }

        /// <summary>
        /// Address 1, code, byte count, data and CRC; the count is cast to a byte.
        /// </summary>
        private static byte[] Read(byte a_ctrl, byte[] a_data)
        {
            return Sealed(new byte[] { 1, a_ctrl, (byte)a_data.Length }.Concat(a_data).ToArray());
        }

        /// <summary>
        /// Zero padding is what the parser trims off; text longer than a_bytes throws.
        /// </summary>
        private static byte[] Text(string a_text, int a_bytes)
        {
            byte[] bytes = new byte[a_bytes];
            Encoding.ASCII.GetBytes(a_text).CopyTo(bytes, 0);
            return bytes;
        }

        [Fact]
        public void ConnectReadsDeviceNameFirmwareVersionAndSerialNumber()
        {
            // Offset 40034 and 22 registers cover Device_Name (16) and Firmware_Version (6)
            // exactly; the start goes out as 40034 - 40001 = 33, 0x0021.
            Dictionary<string, object> identity = Request(MainProbe.ModbusControlChars.READ_HOLDING_REGISTERS, ("Offset", 40034), ("Len", 22));
            Assert.Equal(1, _encoder.BuildModbusMessage(_probe, identity));
            Assert.Equal(Sealed(0x01, 0x33, 0x00, 0x21, 0x00, 0x16), _probe.TxBuff[0]);

            // 44 data bytes make a 49-byte reply, count + 5; Firmware_Version starts at byte 3 +
            // 16 * 2 = 35, and only zeros are trimmed, so trailing spaces stay.
            Assert.True(Reply(identity, Read(0x33, Text("Flow probe  ", 32).Concat(Text("2.1.0", 12)).ToArray())));
            Assert.Equal("Flow probe  ", _probe.ModbusMemory.GetModbusRegisterValue("Device_Name"));
            Assert.Equal("2.1.0", _probe.ModbusMemory.GetModbusRegisterValue("Firmware_Version"));
            Assert.Null(_probe.ModbusMemory.GetModbusRegisterValue("Serial_Number"));

            Dictionary<string, object> serial = Request(MainProbe.ModbusControlChars.READ_HOLDING_REGISTERS, ("Offset", 41352), ("Len", 6));
            _encoder.BuildModbusMessage(_probe, serial);
            // Serial_Number is the first two of six registers read: 00 01 E2 40, read big-endian
            // as a four-byte unsigned value, is 0x0001E240 = 123456.
            Assert.True(Reply(serial, Read(0x33, new byte[] { 0x00, 0x01, 0xE2, 0x40, 0, 0, 0, 0, 0, 0, 0, 0 })));
            Assert.Equal("123456", _probe.ModbusMemory.GetModbusRegisterValue("Serial_Number"));
        }

        [Fact]
        public void ReadRequestCarriesTheModbusCrcLowByteFirst()
        {
            _encoder.BuildModbusMessage(_probe, Request(MainProbe.ModbusControlChars.READ_HOLDING_REGISTER, ("Offset", 40001), ("Len", 10)));

            // Address 0 and length 0x000A, then the CRC 0xCDC5 sent as C5, CD.
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }, _probe.TxBuff[0]);
        }

        [Theory]
        [InlineData(new byte[] { 0x02, 0x03, 0x04, 0x00, 0x00, 0x00, 0x07 }, true)]    // another address
        [InlineData(new byte[] { 0x01, 0x04, 0x04, 0x00, 0x00, 0x00, 0x07 }, true)]    // another function code
        [InlineData(new byte[] { 0x01, 0x03, 0x02, 0x00, 0x07 }, true)]                // not the length read
        [InlineData(new byte[] { 0x01, 0x03, 0x04, 0x00, 0x00, 0x00, 0x07, 0x00, 0x00 }, false)] // a wrong CRC
        public void ReadReplyIsRefusedWhenItDoesNotAnswerTheRequest(byte[] a_reply, bool a_seal)
        {
            // Serial_Number's two registers need byte count 4 and 9 bytes in all; each bad case
            // fails the address, code, count or CRC check, and a good reply still succeeds after a
            // refusal.
            ModbusRegister serial = _probe.ModbusMemory.GetModbusRegisterInfo("Serial_Number");
            Dictionary<string, object> request = Request(MainProbe.ModbusControlChars.READ_HOLDING_REGISTER, ("Register", serial));
            _encoder.BuildModbusMessage(_probe, request);

            Assert.False(Reply(request, a_seal ? Sealed(a_reply) : a_reply));
            Assert.Equal(MainProbe.ErrorCodes.INVALID_RESPONSE, _probe.ActiveError);
            Assert.True(Reply(request, Sealed(0x01, 0x03, 0x04, 0x00, 0x00, 0x00, 0x07)));
            Assert.Equal("7", serial.Value);
        }

        [Fact]
        public void TextThatIsNotAsciiCannotBeParsed()
        {
            Dictionary<string, object> request = Request(MainProbe.ModbusControlChars.READ_HOLDING_REGISTERS, ("Offset", 40034), ("Len", 22));
            _encoder.BuildModbusMessage(_probe, request);
            // Byte 2 lies in Device_Name's 32 bytes; one byte above 0x7F refuses the reply and
            // leaves Value null.
            byte[] data = Text("Probe", 44);
            data[2] = 0xFF;

            Assert.False(Reply(request, Read(0x33, data)));
            Assert.Equal(MainProbe.ErrorCodes.CANNOT_PARSE_DATATYPE_STRING, _probe.ActiveError);
            Assert.Null(_probe.ModbusMemory.GetModbusRegisterValue("Device_Name"));
        }

        [Fact]
        public void WritesSendTheRegisterAndAcceptOnlyTheirEcho()
        {
            // 41400 is sent as 1399, 0x0577, with the first two payload bytes; the reply echoes
            // the request, so the request frame itself is accepted.
            ModbusRegister reboot = _probe.ModbusMemory.GetModbusRegisterInfo("Reboot_Product");
            reboot.Payload = new byte[] { 0x00, 0x01 };
            Dictionary<string, object> single = Request(MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER, ("Register", reboot));
            Assert.Equal(1, _encoder.BuildModbusMessage(_probe, single));
            Assert.Equal(Sealed(0x01, 0x06, 0x05, 0x77, 0x00, 0x01), _probe.TxBuff[0]);
            Assert.True(Reply(single, _probe.TxBuff[0]));

            // 16 registers send start 0x0021, count 0x0010 and byte count 0x20; the reply must
            // repeat the request's first six bytes, so count 0x0F is refused.
            ModbusRegister name = _probe.ModbusMemory.GetModbusRegisterInfo("Device_Name");
            name.Payload = Text("Renamed", 32);
            Dictionary<string, object> multiple = Request(MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTERS, ("Register", name));
            Assert.Equal(1, _encoder.BuildModbusMessage(_probe, multiple));
            Assert.Equal(Sealed(new byte[] { 0x01, 0x10, 0x00, 0x21, 0x00, 0x10, 0x20 }.Concat(Text("Renamed", 32)).ToArray()), _probe.TxBuff[0]);
            Assert.True(Reply(multiple, Sealed(0x01, 0x10, 0x00, 0x21, 0x00, 0x10)));
            Assert.False(Reply(multiple, Sealed(0x01, 0x10, 0x00, 0x21, 0x00, 0x0F)));
        }

        [Fact]
        public void FirmwareIsSplitIntoNumberedPacketsThatTheDeviceAcknowledgesInTurn()
        {
            // 5000 bytes make packet 0 of 4096 bytes and packet 1 of 904 (0x0388); the largest
            // frame is 4 + 2 + 4096 + 2 = 4104 bytes.
            byte[] image = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
            ModbusRegister firmware = new ModbusRegister() { Name = "Firmware", Payload = image };
            Dictionary<string, object> request = Request(MainProbe.ModbusControlChars.WRITE_FIRMWARE, ("Register", firmware));

            Assert.Equal(2, _encoder.BuildModbusMessage(_probe, request));
            Assert.Equal(Sealed(new byte[] { 0x01, 0x69, 0x00, 0x00, 0x10, 0x00 }.Concat(image.SubArray(0, 4096)).ToArray()), _probe.TxBuff[0]);
            Assert.Equal(Sealed(new byte[] { 0x01, 0x69, 0x00, 0x01, 0x03, 0x88 }.Concat(image.SubArray(4096, 904)).ToArray()), _probe.TxBuff[1]);
            Assert.All(_probe.TxBuff, frame => Assert.True(frame.Length <= 4200));

            // A nonzero status is refused without moving on; a taken packet advances the awaited
            // number, so packet 0 repeated is then refused.
            Assert.False(Reply(request, Sealed(0x01, 0x69, 0x00, 0x00, 0x01)));   // not taken
            Assert.True(Reply(request, Sealed(0x01, 0x69, 0x00, 0x00, 0x00)));
            Assert.False(Reply(request, Sealed(0x01, 0x69, 0x00, 0x00, 0x00)));  // packet 0 again
            Assert.True(Reply(request, Sealed(0x01, 0x69, 0x00, 0x01, 0x00)));
        }

        [Fact]
        public void ReadWithoutOffsetOrRegisterBuildsNothing()
        {
            // TxBuff is cleared even though no frame is built without Offset, Len or Register.
            _probe.TxBuff.Add(new byte[] { 0x01 });

            Assert.Equal(0, _encoder.BuildModbusMessage(_probe, Request(MainProbe.ModbusControlChars.READ_HOLDING_REGISTERS)));
            Assert.Empty(_probe.TxBuff);
        }
    }
}
