/*
 * Panic command body wrapping one Location: latitude, longitude, accuracy, speed and an unsigned
 * 32-bit timestamp, all serialized under these lowercase names.
 */
using Ajax.Library.DTO.Base;

namespace Ajax.Library.DTO.Hub
{
    public class PanicCommandRequestDTO : RequestDTO
    {
        public Location location { get; set; }
    }

    public class Location : RequestDTO
    {
        public double latitude { get; set; }
        public double longitude { get; set; }
        public float accuracy { get; set; }
        public float speed { get; set; }
        public uint timestamp { get; set; }
    }
}
