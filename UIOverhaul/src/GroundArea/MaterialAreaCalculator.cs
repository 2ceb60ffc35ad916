using System;
using System.Collections.Generic;
using Clipper2Lib;

namespace UIOverhaul.GroundArea
{
    public struct MaterialAreaResult
    {
        public GroundMaterial Material;
        /// <summary>Visible area in m², after the areas laid on top have taken their part.</summary>
        public float NetArea;
        /// <summary>Closed areas of this material, counted even when fully covered.</summary>
        public int Count;
    }

    public struct AreaSummary
    {
        public MaterialAreaResult[] Materials;
        public float TotalNetArea;

        public static AreaSummary Empty => new AreaSummary { Materials = new MaterialAreaResult[0] };
    }

    /// <summary>
    /// Net surfacing per material. Areas are laid in list order, so a later area lies on top
    /// and its footprint is taken away from every earlier one: what is ordered is what shows.
    /// </summary>
    public static class MaterialAreaCalculator
    {
        public static AreaSummary Calculate(IReadOnlyList<GroundArea> areas)
        {
            if (areas == null) return AreaSummary.Empty;

            // Open outlines enclose nothing, so they neither count nor cover.
            var closed = new List<(GroundMaterial material, PathD path)>();
            foreach (var area in areas)
            {
                if (area == null || area.IsOpen || area.SampledPoints.Count < 3) continue;
                var path = new PathD(area.SampledPoints.Count);
                foreach (var p in area.SampledPoints) path.Add(new PointD(p.x, p.y));
                closed.Add((area.Material, path));
            }

            var net = new Dictionary<GroundMaterial, double>();
            var counts = new Dictionary<GroundMaterial, int>();
            for (int i = 0; i < closed.Count; i++)
            {
                var above = new PathsD();
                for (int j = i + 1; j < closed.Count; j++) above.Add(closed[j].path);
                var subject = new PathsD { closed[i].path };
                // The union also untangles a self-crossing outline before it is measured.
                var visible = above.Count > 0
                    ? Clipper.Difference(subject, above, FillRule.NonZero)
                    : Clipper.Union(subject, FillRule.NonZero);
                // Outer rings and holes come back with opposite signs, so the sum is the net area.
                double area = Math.Abs(Clipper.Area(visible));

                var m = closed[i].material;
                net.TryGetValue(m, out double sum);
                net[m] = sum + area;
                counts.TryGetValue(m, out int c);
                counts[m] = c + 1;
            }

            var results = new List<MaterialAreaResult>();
            float total = 0f;
            foreach (GroundMaterial m in Enum.GetValues(typeof(GroundMaterial)))
            {
                if (!counts.ContainsKey(m)) continue;
                results.Add(new MaterialAreaResult { Material = m, NetArea = (float)net[m], Count = counts[m] });
                total += (float)net[m];
            }
            return new AreaSummary { Materials = results.ToArray(), TotalNetArea = total };
        }
    }
}
