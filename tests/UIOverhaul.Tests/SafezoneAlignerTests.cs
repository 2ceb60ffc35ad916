using System.Collections.Generic;
using System.Linq;
using UIOverhaul.Safezone;
using UnityEngine;
using Xunit;

namespace UIOverhaul.Tests
{
    public class SafezoneAlignerTests : EngineTest
    {
        // A DWG model of 30 x 20 m (in mm) and a rectangle polygon around it.
        private static readonly Vector2 DwgMin = Vector2.zero, DwgMax = new Vector2(30000f, 20000f);

        private static List<Vector2> Rect(float x0, float y0, float x1, float y1) =>
            new List<Vector2> { new Vector2(x0, y0), new Vector2(x1, y0), new Vector2(x1, y1), new Vector2(x0, y1) };

        private static Rect BoxOf(List<Vector2> p)
        {
            float x = p.Min(v => v.x), y = p.Min(v => v.y);
            return new UnityEngine.Rect(x, y, p.Max(v => v.x) - x, p.Max(v => v.y) - y);
        }

        [Fact]
        public void ARotatedModelGetsTheSwappedRotation()
        {
            // The model stands 20 m along x and 30 m along z, so the 32 x 22 m polygon turns by 90°.
            var box = BoxOf(SafezoneAligner.Align(Rect(-1000f, -1000f, 31000f, 21000f), DwgMin, DwgMax,
                new Bounds(Vector3.zero, new Vector3(20f, 1f, 30f)), Vector3.zero));
            Assert.Equal(22f, box.width, 3);
            Assert.Equal(32f, box.height, 3);
        }

        [Fact]
        public void ReliableBoundsKeepThePolygonOffsetWhileUnreliableOnesCentreIt()
        {
            // The polygon sits 2 m to the right of the model's centre.
            var poly = Rect(2000f, 0f, 32000f, 20000f);
            // The model's bounds centre lies 1 m along x from its position.
            var model = new Bounds(new Vector3(6f, 0f, 7f), new Vector3(30f, 1f, 20f));
            var pos = new Vector3(5f, 0f, 7f);

            var kept = BoxOf(SafezoneAligner.Align(poly, DwgMin, DwgMax, model, pos, true));
            var centred = BoxOf(SafezoneAligner.Align(poly, DwgMin, DwgMax, model, pos, false));
            // Either of the 0/180° pair keeps the 2 m offset from the model centre.
            Assert.Equal(2f, Mathf.Abs(kept.center.x - 1f), 3);
            Assert.Equal(30f, kept.width, 3);
            Assert.True(Vector2.Distance(new Vector2(1f, 0f), centred.center) < 1e-4f);
        }

        [Fact]
        public void ADegenerateBoxFallsBackToCentringOnTheDwgModel()
        {
            // A flat model (1 mm deep) cannot give an aspect: no rotation and no move to its centre.
            var result = SafezoneAligner.Align(Rect(15000f, 10000f, 17000f, 11000f), DwgMin, DwgMax,
                new Bounds(new Vector3(3f, 0f, 4f), new Vector3(30f, 1f, 0.001f)), Vector3.zero);
            Assert.True(result[0].magnitude < 1e-4f);
            Assert.True(Vector2.Distance(new Vector2(2f, 1f), result[2]) < 1e-4f);
        }
    }
}
