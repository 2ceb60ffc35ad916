using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.DwgImport
{
    /// <summary>The drawing units of $INSUNITS, with their DXF codes.</summary>
    public enum DwgInsUnits
    {
        Unitless = 0,
        Inches = 1,
        Feet = 2,
        Millimeters = 4,
        Centimeters = 5,
        Meters = 6,
    }

    /// <summary>The entity kinds DwgParser reads.</summary>
    public enum DwgEntityType
    {
        Line,
        LwPolyline,
        Polyline,
        Circle,
        Arc,
    }

    /// <summary>One entity as a point chain in drawing units; circles and arcs come sampled.</summary>
    public class DwgShape
    {
        public DwgEntityType EntityType;
        public string LayerName;
        public bool IsClosed;
        public List<Vector2> Points = new List<Vector2>();
    }

    public class DwgDimension
    {
        public double RotationRad;
        public double Measurement;
        /// <summary>The two extension-line definition points (DXF 13/23 and 14/24).</summary>
        public Vector2 FirstPoint;
        public Vector2 SecondPoint;
    }

    public class DwgData
    {
        public string Version;
        public int InsUnits;
        public List<DwgShape> Shapes = new List<DwgShape>();
        public List<DwgDimension> Dimensions = new List<DwgDimension>();
        /// <summary>Over all shape points (dimensions left out); zero when there are none.</summary>
        public Vector2 BoundsMin;
        public Vector2 BoundsMax;

        /// <summary>Metres per drawing unit; 0 when the drawing does not say.</summary>
        public float UnitsToMeters
        {
            get
            {
                switch ((DwgInsUnits)InsUnits)
                {
                    case DwgInsUnits.Inches: return 0.0254f;
                    case DwgInsUnits.Feet: return 0.3048f;
                    case DwgInsUnits.Millimeters: return 0.001f;
                    case DwgInsUnits.Centimeters: return 0.01f;
                    case DwgInsUnits.Meters: return 1f;
                    default: return 0f;
                }
            }
        }
    }
}
