// Stand-in for the Xamarin.Forms.Maps package: the map and its pins as data, with no map drawn.
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// The kind of map shown.
    /// </summary>
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid,
    }

    /// <summary>
    /// A point on the earth in degrees.
    /// </summary>
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    /// <summary>
    /// A region of the map: its centre and its extent in degrees.
    /// </summary>
    public class MapSpan
    {
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            this.Center = center;
            this.LatitudeDegrees = latitudeDegrees;
            this.LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }
    }

    /// <summary>
    /// A marked place on the map.
    /// </summary>
    public class Pin
    {
        public Position Position { get; set; }

        public string Label { get; set; }

        public string Address { get; set; }
    }

    /// <summary>
    /// A map view holding its pins, its kind and the region it shows.
    /// </summary>
    public class Map : View
    {
        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public MapType MapType { get; set; }

        /// <summary>
        /// The region last moved to.
        /// </summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            this.VisibleRegion = mapSpan;
        }
    }
}
