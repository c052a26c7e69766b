using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace AjaxSecurity
{
    /// <summary>
    /// How a DC-09 frame carries its CRC: 4 uppercase ASCII hex characters, or 2 binary bytes (high byte first).
    /// </summary>
    public enum SiaCrcFormat
    {
        Hex,
        Binary
    }

    /// <summary>
    /// SIA DC-09 framing: LF, CRC, length 0LLL, "ID" token, sequence, [Rrcvr], Lpref, #acct, [data],
    /// optional _HH:mm:ss,MM-dd-yyyy timestamp, CR. CRC and length cover the part from the opening quote
    /// of the ID token to the end before CR.
    /// </summary>
    public static class SIAParser
    {
        private const string TimestampFormat = "HH:mm:ss,MM-dd-yyyy";

        // Read over the ASCII text of the bytes, so a binary CRC stays two characters ('?' when above 0x7F).
        private static readonly Regex Frame = new Regex(
            "^\n(?<crc>[0-9A-F]{4}|..)(?<len>0[0-9A-F]{3})(?<data>\"[^\"]+\"(?<seq>[0-9]{4})(?<rcv>R[0-9A-F]{1,6})?(?<line>L[0-9A-F]{1,6})#(?<acct>[0-9A-F]{3,16})\\[.*)\r$",
            RegexOptions.Singleline);

        // Received text (UTF-8) of a frame with a binary CRC: one or two characters between LF and 0LLL.
        private static readonly Regex BinaryCrc = new Regex("^\n.{1,2}0[0-9A-F]{3}\"", RegexOptions.Singleline);

        /// <summary>
        /// The frame in the bytes, marked valid when its length and CRC check out; null when the bytes are no frame.
        /// </summary>
        public static SIAData ParseSIA(byte[] bytes)
        {
            Match m = Frame.Match(Encoding.ASCII.GetString(bytes));
            if (!m.Success)
                return null;

            int start = m.Groups["data"].Index;
            byte[] data = new byte[bytes.Length - 1 - start];
            Array.Copy(bytes, start, data, 0, data.Length);

            string crcText = m.Groups["crc"].Value;
            SiaCrcFormat format = crcText.Length == 4 ? SiaCrcFormat.Hex : SiaCrcFormat.Binary;
            int sentCrc = format == SiaCrcFormat.Hex ? Convert.ToInt32(crcText, 16) : bytes[1] << 8 | bytes[2];

            return new SIAData
            {
                Data = data,
                CrcFormat = format,
                IsValid = Convert.ToInt32(m.Groups["len"].Value, 16) == data.Length && sentCrc == Crc16(data),
                Sequence = m.Groups["seq"].Value,
                Receiver = m.Groups["rcv"].Value,
                Line = m.Groups["line"].Value,
                Account = m.Groups["acct"].Value
            };
        }

        /// <summary>
        /// The ACK for a valid frame (same sequence, receiver, line and account, empty data) in its CRC format;
        /// null when the frame failed its checks.
        /// </summary>
        public static byte[] AckSIA(SIAData sia)
        {
            if (!sia.IsValid)
                return null;

            return BuildFrame("\"ACK\"" + sia.Sequence + sia.Receiver + sia.Line + "#" + sia.Account + "[]", sia.CrcFormat);
        }

        /// <summary>
        /// A NAK with the receiver's time (GMT), in the CRC format given.
        /// </summary>
        public static byte[] NackSIA(SiaCrcFormat format)
        {
            return BuildFrame("\"NAK\"0000R0L0A0[]_" + DateTime.UtcNow.ToString(TimestampFormat, CultureInfo.InvariantCulture), format);
        }

        /// <summary>
        /// The CRC format of received text: binary when one or two characters stand between LF and the length,
        /// hex otherwise (also for text that is no frame).
        /// </summary>
        public static SiaCrcFormat GetCrcFormat(string text)
        {
            return BinaryCrc.IsMatch(text) ? SiaCrcFormat.Binary : SiaCrcFormat.Hex;
        }

        private static byte[] BuildFrame(string content, SiaCrcFormat format)
        {
            byte[] data = Encoding.ASCII.GetBytes(content);
            ushort crc = Crc16(data);
            byte[] crcBytes = format == SiaCrcFormat.Hex
                ? Encoding.ASCII.GetBytes(crc.ToString("X4"))
                : new[] { (byte)(crc >> 8), (byte)crc };
            byte[] length = Encoding.ASCII.GetBytes("0" + data.Length.ToString("X3"));

            byte[] frame = new byte[1 + crcBytes.Length + length.Length + data.Length + 1];
            frame[0] = (byte)'\n';
            crcBytes.CopyTo(frame, 1);
            length.CopyTo(frame, 1 + crcBytes.Length);
            data.CopyTo(frame, 1 + crcBytes.Length + length.Length);
            frame[frame.Length - 1] = (byte)'\r';
            return frame;
        }

        /// <summary>
        /// CRC-16 as DC-09 defines it: polynomial 0x8005 reflected (0xA001), start 0.
        /// </summary>
        private static ushort Crc16(byte[] data)
        {
            ushort crc = 0;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}
