using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Fonts;

namespace UIOverhaul.Export
{
    /// <summary>
    /// PDFsharp ships no fonts of its own, so the report's "Arial" comes from the system: Arial on
    /// Windows, else a metric-compatible Liberation Sans, else DejaVu Sans. Every family the
    /// report asks for maps to that one face pair.
    /// </summary>
    public class PdfFontResolver : IFontResolver
    {
        private const string RegularFace = "Report#Regular";
        private const string BoldFace = "Report#Bold";

        private readonly Dictionary<string, byte[]> _faces = new Dictionary<string, byte[]>();

        public static void EnsureRegistered()
        {
            // PDFsharp refuses a second resolver once fonts were used, so one is set once a
            // process; a resolver set by someone else is kept.
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new PdfFontResolver();
        }

        private PdfFontResolver()
        {
            string regular = FindFirst(RegularCandidates());
            if (regular == null)
                throw new FileNotFoundException("No report font found (looked for Arial, Liberation Sans, DejaVu Sans).");
            _faces[RegularFace] = File.ReadAllBytes(regular);
            string bold = FindFirst(BoldCandidates());
            if (bold != null) _faces[BoldFace] = File.ReadAllBytes(bold);
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            // Without a bold file PDFsharp thickens the regular face; italic is always simulated
            // since the report never sets it.
            if (isBold && _faces.ContainsKey(BoldFace))
                return new FontResolverInfo(BoldFace, false, isItalic);
            return new FontResolverInfo(RegularFace, isBold, isItalic);
        }

        public byte[] GetFont(string faceName)
        {
            return _faces.TryGetValue(faceName, out byte[] data) ? data : null;
        }

        private static IEnumerable<string> RegularCandidates()
        {
            string win = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            if (!string.IsNullOrEmpty(win)) yield return Path.Combine(win, "arial.ttf");
            yield return "/usr/share/fonts/truetype/liberation/LiberationSans-Regular.ttf";
            yield return "/usr/share/fonts/truetype/liberation2/LiberationSans-Regular.ttf";
            yield return "/usr/share/fonts/liberation-sans/LiberationSans-Regular.ttf";
            yield return "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";
            yield return "/usr/share/fonts/dejavu/DejaVuSans.ttf";
            yield return "/usr/share/fonts/TTF/DejaVuSans.ttf";
        }

        private static IEnumerable<string> BoldCandidates()
        {
            foreach (string path in RegularCandidates())
            {
                string name = Path.GetFileName(path);
                string bold = name == "arial.ttf" ? "arialbd.ttf"
                    : name.Replace("-Regular", "-Bold").Replace("DejaVuSans.ttf", "DejaVuSans-Bold.ttf");
                yield return Path.Combine(Path.GetDirectoryName(path), bold);
            }
        }

        private static string FindFirst(IEnumerable<string> candidates)
        {
            foreach (string path in candidates)
            {
                if (File.Exists(path)) return path;
            }
            return null;
        }
    }
}
