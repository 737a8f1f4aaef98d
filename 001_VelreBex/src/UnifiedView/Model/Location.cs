/*
 * Geographic point held as double latitude and longitude.
 */
using Newtonsoft.Json;

namespace VelreBex.UnifiedView.Model
{
    public class Location
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
