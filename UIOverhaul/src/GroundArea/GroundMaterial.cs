/*
 * Lists the playground surfacings a ground area can be made of and maps each one to a label and a
 * viewport outline colour through two plain switches.
 */
using UnityEngine;

namespace UIOverhaul.GroundArea
{
    /// <summary>Playground surfacing a ground area is made of.</summary>
    public enum GroundMaterial
    {
        Grass,
        Sand,
        WoodChips,
        RubberMulch,
        PouredRubber,
        ArtificialTurf,
    }

    public static class GroundMaterialDefs
    {
        public static string DisplayName(GroundMaterial material)
        {
            switch (material)
            {
                case GroundMaterial.Grass: return "Grass";
                case GroundMaterial.Sand: return "Sand";
                case GroundMaterial.WoodChips: return "Wood chips";
                case GroundMaterial.RubberMulch: return "Rubber mulch";
                case GroundMaterial.PouredRubber: return "Poured rubber";
                case GroundMaterial.ArtificialTurf: return "Artificial turf";
                // A value outside the named members falls back to its enum name, so an integer
                // cast to the enum still shows some label.
                default: return material.ToString();
            }
        }

        /// <summary>Outline colour of an area in the viewport.</summary>
        public static Color Color(GroundMaterial material)
        {
            switch (material)
            {
                case GroundMaterial.Grass: return new Color(0.35f, 0.65f, 0.25f);
                case GroundMaterial.Sand: return new Color(0.90f, 0.80f, 0.50f);
                case GroundMaterial.WoodChips: return new Color(0.55f, 0.38f, 0.20f);
                case GroundMaterial.RubberMulch: return new Color(0.60f, 0.20f, 0.15f);
                case GroundMaterial.PouredRubber: return new Color(0.20f, 0.45f, 0.80f);
                // ArtificialTurf has no case of its own and takes this default green.
                default: return new Color(0.25f, 0.75f, 0.35f);
            }
        }
    }
}
