using UIOverhaul.Reference;
using UnityEngine;
using Xunit;

namespace UIOverhaul.Tests
{
    public class SatelliteMapServiceTests : EngineTest
    {
        [Fact]
        public void AnOutOfRangeCoordinateGoesToTheAddressLookup()
        {
            // A longitude of 200 is no coordinate; the lookup cannot leave this machine.
            string error = null;
            SatelliteMapService.GeoResult? found = null;
            SatelliteMapService.Instance.Geocode("10, 200", r => found = r, e => error = e);
            Assert.Null(error);
            Assert.True(RunUntil(() => error != null));
            Assert.StartsWith("Network error", error);
            Assert.Null(found);
        }

        [Fact]
        public void MetresPerPixelFollowsZoomAndLatitude()
        {
            // 156543.03392 / 2^20 / 2 at the equator; two zoom steps out quadruple it, cos 60° halves it.
            Assert.Equal(0.074646, SatelliteMapService.MetresPerPixel(0, 20), 6);
            Assert.Equal(0.149291, SatelliteMapService.MetresPerPixel(60, 18), 6);
        }
    }
}
