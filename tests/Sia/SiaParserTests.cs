/*
 * Tests SIAParser's framing, CRC checks and ACK/NAK replies, and SiaMessageParser's event fields.
 * Frame writes the CRC as four ASCII hex digits, while BinaryFrame puts two raw CRC bytes after
 * the line feed. ParseSIA's result feeds AckSIA, and NackSIA takes the format GetCrcFormat reads
 * from the received text.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using AjaxSecurity;
using Xunit;

namespace Tests.Sia
{
    public class SiaParserTests
    {
        // The DC-09 example message (SIA-DCS data, receiver and line prefixes, account 12345A):
        // <LF>CE110032"SIA-DCS"9876R579BDFL789ABC#12345A[#12345A|NFA129]<CR>
        private const string Example = "\"SIA-DCS\"9876R579BDFL789ABC#12345A[#12345A|NFA129]";

        /// <summary>
        /// The length is hex: "0032" is 0x32 = 50, the character count of Example, and it follows
        /// the CRC with no separator.
        /// </summary>
        private static byte[] Frame(string crcAndLength, string content) => Encoding.ASCII.GetBytes("\n" + crcAndLength + content + "\r");

        private static byte[] BinaryFrame(byte crcHigh, byte crcLow, string lengthAndContent) =>
            new byte[] { 0x0A, crcHigh, crcLow }.Concat(Encoding.ASCII.GetBytes(lengthAndContent + "\r")).ToArray();

        // Framing and CRC

        [Fact]
        public void ExampleFrameChecksOutAndIsAckedInHex()
        {
            byte[] ack = SIAParser.AckSIA(SIAParser.ParseSIA(Frame("CE110032", Example)));

            // CRC and length of "ACK"9876R579BDFL789ABC#12345A[] worked out apart from the parser.
            Assert.Equal("\n1B990020\"ACK\"9876R579BDFL789ABC#12345A[]\r", Encoding.ASCII.GetString(ack));
        }

        [Fact]
        public void BinaryCrcFrameIsAckedWithBinaryCrc()
        {
            SIAData sia = SIAParser.ParseSIA(BinaryFrame(0xCE, 0x11, "0032" + Example));

            byte[] ack = SIAParser.AckSIA(sia);

            // The raw bytes 0x1B, 0x99 are the same CRC the hex test expects as "1B99", while the
            // length stays four ASCII hex digits.
            Assert.Equal(new byte[] { 0x0A, 0x1B, 0x99 }, ack.Take(3));
            Assert.Equal("0020\"ACK\"9876R579BDFL789ABC#12345A[]\r", Encoding.ASCII.GetString(ack, 3, ack.Length - 3));
        }

        [Fact]
        public void WrongCrcOrLengthGetsNoAck()
        {
            SIAData badCrc = SIAParser.ParseSIA(Frame("CE120032", Example));
            // 0x33 is 51, one more than Example's 50 characters, so only the length is wrong here.
            SIAData badLength = SIAParser.ParseSIA(Frame("CE110033", Example));

            Assert.Null(SIAParser.AckSIA(badCrc));
            Assert.Null(SIAParser.AckSIA(badLength));
        }

        [Fact]
        public void GarbledBytesAreNoFrameAndGetAHexNak()
        {
            string garbled = "\nhello, receiver\r";

            Assert.Null(SIAParser.ParseSIA(Encoding.ASCII.GetBytes(garbled)));
            string nak = Encoding.ASCII.GetString(SIAParser.NackSIA(SIAParser.GetCrcFormat(garbled)));
            Assert.Matches("^\n[0-9A-F]{4}0025\"NAK\"0000R0L0A0\\[\\]_", nak);
            // Index 27 skips the line feed, the four CRC digits, "0025" and the 18 characters
            // "NAK"0000R0L0A0[]_, and the 19-character timestamp brings the content to 0x25 = 37.
            DateTime.ParseExact(nak.Substring(27, 19), "HH:mm:ss,MM-dd-yyyy", CultureInfo.InvariantCulture);
        }

        [Fact]
        public void NakForABinaryCrcFrameHasABinaryCrc()
        {
            string received = Encoding.UTF8.GetString(BinaryFrame(0xCE, 0x12, "0032" + Example));

            byte[] nak = SIAParser.NackSIA(SIAParser.GetCrcFormat(received));

            // Reading from index 3 checks that the CRC takes two raw bytes after the line feed,
            // not four hex digits.
            Assert.Equal("0025\"NAK\"", Encoding.ASCII.GetString(nak, 3, 9));
        }

        // Events

        [Theory]
        [InlineData("\"SIA-DCS\"0005L0#000123[#000123|Nri2/BA05]", "BA", "2", "05")]
        [InlineData("\"SIA-DCS\"0006L0#000123[#000123|NCL01]", "CL", "", "01")]
        public void EventCodeGroupAndDevice(string codePart, string code, string group, string device)
        {
            // In "Nri2/BA05" the group follows "ri" up to the slash, and without it, as in
            // "NCL01", the group is empty.
            SiaEvent ev = SiaMessageParser.ParseEvent(codePart);

            Assert.Equal((code, group, device), (ev.Code, ev.Group, ev.DeviceId));
        }

        [Fact]
        public void NoEventInEmptyData()
        {
            Assert.Null(SiaMessageParser.ParseEvent("\"NULL\"0000R0L0#000[]"));
        }
    }
}
