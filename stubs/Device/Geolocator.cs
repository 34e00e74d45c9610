// Stand-in for Plugin.Geolocator (not served): the phone's GPS. The position is the one the phone
// host holds; with no fix the wait times out as on a phone.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }
}

namespace Plugin.Geolocator
{
    public class GeolocatorImplementation
    {
        /// <summary>Set by the phone host (`gps LAT LON`); null while the phone has no fix.</summary>
        public static Position Current;

        public async Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            // A fix always comes back later than the call, as on a phone.
            await Task.Yield();
            if (Current == null)
                throw new TaskCanceledException("No location fix");
            return Current;
        }
    }
}
