/*
 * Pairs a list of kiosk map locations with the map image.
 */
using System.Collections.Generic;

namespace Garvifen.Common.BusinessObjects.Map
{
    public class KioskMap
    {
        public List<MapLocation> Locations { get; set; }
        public Multimedia Image { get; set; }
    }
}
