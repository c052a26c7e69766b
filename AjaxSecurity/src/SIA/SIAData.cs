namespace AjaxSecurity
{
    /// <summary>
    /// One received DC-09 frame. Data is the part its CRC and length cover: from the "ID" token to before CR.
    /// </summary>
    public class SIAData
    {
        public byte[] Data { get; set; }

        /// <summary>
        /// False when the frame's length or CRC does not match its Data; such a frame gets no ACK.
        /// </summary>
        public bool IsValid { get; set; }

        public SiaCrcFormat CrcFormat { get; set; }

        public string Sequence { get; set; }

        /// <summary>
        /// With their prefixes ("R1", "L0"); Receiver is empty when the frame has none.
        /// </summary>
        public string Receiver { get; set; }

        public string Line { get; set; }

        public string Account { get; set; }
    }
}
