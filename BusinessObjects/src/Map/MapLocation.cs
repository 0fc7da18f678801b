/*
 * A map point with coordinates and text details, compared by value across all five of its members.
 */
using System;

namespace Garvifen.Common.BusinessObjects.Map
{
    public struct MapLocation : IEquatable<MapLocation>
    {
        public double Latitude;
        public double Longitude;
        public string TownName { get; set; }
        public string Address { get; set; }
        public string Note { get; set; }

        /// <summary>
        /// Chaining to this() zero-fills the struct first, which the language requires before a
        /// constructor may assign members backed by auto-properties; the text properties start as
        /// null.
        /// </summary>
        public MapLocation(double latitude, double longitude) : this()
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public bool Equals(MapLocation other)
        {
            // Coordinates must match exactly as doubles and strings must match ordinally, and two
            // nulls count as equal.
            return Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude) && string.Equals(TownName, other.TownName) && string.Equals(Address, other.Address) && string.Equals(Note, other.Note);
        }

        /// <summary>
        /// Defers to ValueType.Equals rather than to the typed overload.
        /// </summary>
        public override bool Equals(object obj) { return base.Equals(obj); }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 before each XOR spreads the bits; unchecked lets the products
                // wrap even in a checked build, and a null string adds 0.
                var hashCode = Latitude.GetHashCode();
                hashCode = (hashCode * 397) ^ Longitude.GetHashCode();
                hashCode = (hashCode * 397) ^ (TownName != null ? TownName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Address != null ? Address.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Note != null ? Note.GetHashCode() : 0);
                return hashCode;
            }
        }
        public static bool operator ==(MapLocation left, MapLocation right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(MapLocation left, MapLocation right)
        {
            return !left.Equals(right);
        }
    }
}
