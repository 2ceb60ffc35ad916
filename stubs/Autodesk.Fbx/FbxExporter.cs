// Stand-in for the Autodesk FBX SDK bindings (exporter): writes the scene as a binary FBX 7.4 file
// after the format's public description: node records with 32-bit offsets, zlib-compressed arrays,
// Objects (Model, Geometry, Material) and Connections, and the usual footer.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Autodesk.Fbx
{
    public class FbxStatus
    {
        internal string Error = "";
        public string GetErrorString() => Error;
    }

    public class FbxExporter : FbxObject, IDisposable
    {
        private readonly FbxStatus _status = new FbxStatus();
        private FileStream _file;

        private FbxExporter(string name) : base(name) { }

        public static FbxExporter Create(FbxManager manager, string name)
        {
            var exporter = new FbxExporter(name);
            manager.Owned.Add(exporter);
            return exporter;
        }

        public FbxStatus GetStatus() => _status;

        // Opens the target as the SDK does, so an unwritable path fails here rather than in Export.
        public bool Initialize(string fileName, int fileFormat = -1, FbxIOSettings ios = null)
        {
            // fileFormat and ios are ignored in this stub, so the file is always binary FBX 7.4.
            // The SDK chooses the writer from fileFormat, using its native format for -1, and
            // applies the IO settings.
            try
            {
                _file?.Dispose();
                _file = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                return true;
            }
            catch (Exception e)
            {
                _status.Error = "Cannot open " + fileName + " for writing: " + e.Message;
                return false;
            }
        }

        public bool Export(FbxScene scene)
        {
            if (_file == null)
            {
                _status.Error = "Exporter is not initialized";
                return false;
            }
            try
            {
                _file.Write(FbxBinaryWriter.Write(scene));
                return true;
            }
            catch (Exception e)
            {
                _status.Error = e.Message;
                return false;
            }
            finally
            {
                Dispose();
            }
        }

        public void Dispose()
        {
            _file?.Dispose();
            _file = null;
        }
    }

    internal sealed class FbxRecord
    {
        public readonly string Name;
        public readonly object[] Props;
        public readonly List<FbxRecord> Children = new List<FbxRecord>();

        public FbxRecord(string name, params object[] props) { Name = name; Props = props; }

        public FbxRecord Add(string name, params object[] props) => Add(new FbxRecord(name, props));
        public FbxRecord Add(FbxRecord child) { Children.Add(child); return this; }
    }

    internal static class FbxBinaryWriter
    {
        private const uint Version = 7400;
        private static readonly byte[] FooterId = { 0xfa, 0xbc, 0xab, 0x09, 0xd0, 0xc8, 0xd4, 0x66, 0xb1, 0x76, 0xfb, 0x83, 0x1c, 0xf7, 0x26, 0x7e };
        private static readonly byte[] FooterMagic = { 0xf8, 0x5a, 0x8c, 0x6a, 0xde, 0xf5, 0xd9, 0x7e, 0xec, 0xe9, 0x0c, 0xe3, 0x75, 0x8f, 0x29, 0x0b };

        public static byte[] Write(FbxScene scene)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("Kaydara FBX Binary  \0"));
            w.Write((byte)0x1a);
            w.Write((byte)0);
            w.Write(Version);
            foreach (FbxRecord r in Describe(scene))
                WriteRecord(w, r);
            w.Write(new byte[13]);
            w.Write(FooterId);
            w.Write(new byte[16 - ms.Position % 16]);
            w.Write(0u);
            w.Write(Version);
            w.Write(new byte[120]);
            w.Write(FooterMagic);
            return ms.ToArray();
        }

        private static IEnumerable<FbxRecord> Describe(FbxScene scene)
        {
            FbxGlobalSettings gs = scene.GetGlobalSettings();
            var settings = new FbxRecord("Properties70");
            foreach (var (name, value) in new[] { ("UpAxis", gs.Axis.Up), ("UpAxisSign", gs.Axis.UpSign),
                ("FrontAxis", gs.Axis.Front), ("FrontAxisSign", gs.Axis.FrontSign), ("CoordAxis", gs.Axis.Coord),
                ("CoordAxisSign", gs.Axis.CoordSign), ("OriginalUpAxis", gs.Axis.Up), ("OriginalUpAxisSign", gs.Axis.UpSign) })
                settings.Add("P", name, "int", "Integer", "", value);
            settings.Add("P", "UnitScaleFactor", "double", "Number", "", gs.Unit.Centimetres);
            settings.Add("P", "OriginalUnitScaleFactor", "double", "Number", "", gs.Unit.Centimetres);

            var objects = new FbxRecord("Objects");
            var connections = new FbxRecord("Connections");
            var ids = new Dictionary<object, long>();
            var counts = new Dictionary<string, int> { ["Model"] = 0, ["Geometry"] = 0, ["Material"] = 0 };
            long nextId = 1000000;

            // Shared meshes and materials are written once and connected to every node using them.
            long IdOf(object o, Func<long, FbxRecord> describe, string type)
            {
                if (ids.TryGetValue(o, out long id))
                    return id;
                ids[o] = id = nextId++;
                objects.Add(describe(id));
                counts[type]++;
                return id;
            }

            void AddNode(FbxNode node, long parentId)
            {
                long id = IdOf(node, i => Model(i, node), "Model");
                connections.Add("C", "OO", id, parentId);
                if (node.Mesh != null)
                    connections.Add("C", "OO", IdOf(node.Mesh, i => Geometry(i, node.Mesh, node.Materials.Count > 0), "Geometry"), id);
                foreach (FbxSurfaceMaterial m in node.Materials)
                    connections.Add("C", "OO", IdOf(m, i => Material(i, m), "Material"), id);
                foreach (FbxNode child in node.Children)
                    AddNode(child, id);
            }

            // Children of the root node hang from the file's implicit root, id 0.
            foreach (FbxNode child in scene.GetRootNode().Children)
                AddNode(child, 0);

            var definitions = new FbxRecord("Definitions").Add("Version", 100).Add("Count", counts.Values.Sum() + 1)
                .Add(new FbxRecord("ObjectType", "GlobalSettings").Add("Count", 1));
            foreach (var kv in counts.Where(kv => kv.Value > 0))
                definitions.Add(new FbxRecord("ObjectType", kv.Key).Add("Count", kv.Value));

            // In this stub the header holds only the two versions and Creator. Files written by
            // the SDK also carry a creation time stamp, scene info, and top-level FileId,
            // Documents, References and Takes records.
            return new[]
            {
                new FbxRecord("FBXHeaderExtension").Add("FBXHeaderVersion", 1003).Add("FBXVersion", (int)Version)
                    .Add("Creator", "UIOverhaul FBX SDK stand-in"),
                new FbxRecord("GlobalSettings").Add("Version", 1000).Add(settings),
                definitions,
                objects,
                connections,
            };
        }

        private static string ClassName(FbxObject o, string cls) => o.Name + "\0\u0001" + cls;

        private static FbxRecord Vector(string name, string type, FbxDouble3 v) =>
            new FbxRecord("P", name, type, "", "A", v.X, v.Y, v.Z);

        private static FbxRecord Model(long id, FbxNode node) =>
            new FbxRecord("Model", id, ClassName(node, "Model"), node.Mesh != null ? "Mesh" : "Null")
                .Add("Version", 232)
                .Add(new FbxRecord("Properties70")
                    .Add(Vector("Lcl Translation", "Lcl Translation", node.LclTranslation.Get()))
                    .Add(Vector("Lcl Rotation", "Lcl Rotation", node.LclRotation.Get()))
                    .Add(Vector("Lcl Scaling", "Lcl Scaling", node.LclScaling.Get()))
                    .Add("P", "RotationActive", "bool", "", "", node.RotationActive ? 1 : 0)
                    .Add("P", "RotationOrder", "enum", "", "", (int)node.RotationOrder));

        private static FbxRecord Material(long id, FbxSurfaceMaterial material)
        {
            var props = new FbxRecord("Properties70");
            // Only a phong material gets a colour in this stub, and only its diffuse one. A
            // Lambert material is written with no properties, though the SDK writes its diffuse,
            // ambient and emissive values.
            if (material is FbxSurfacePhong phong)
                props.Add(Vector("DiffuseColor", "Color", phong.Diffuse.Get())).Add("P", "DiffuseFactor", "Number", "", "A", 1.0);
            // ShadingModel is always phong in this stub, where the SDK writes lambert for a
            // Lambert material.
            return new FbxRecord("Material", id, ClassName(material, "Material"), "")
                .Add("Version", 102).Add("ShadingModel", "phong").Add("MultiLayer", 0).Add(props);
        }

        private static FbxRecord Geometry(long id, FbxMesh mesh, bool hasMaterials)
        {
            var polygonIndex = new int[mesh.PolygonVertices.Count];
            int start = 0;
            foreach (int end in mesh.PolygonEnds)
            {
                for (int i = start; i < end; i++)
                    polygonIndex[i] = i == end - 1 ? ~mesh.PolygonVertices[i] : mesh.PolygonVertices[i];
                start = end;
            }
            var g = new FbxRecord("Geometry", id, ClassName(mesh, "Geometry"), "Mesh")
                .Add("Vertices", mesh.ControlPoints.SelectMany(p => new[] { p.X, p.Y, p.Z }).ToArray())
                .Add("PolygonVertexIndex", polygonIndex)
                .Add("GeometryVersion", 124);
            for (int li = 0; li < mesh.Layers.Count; li++)
            {
                FbxLayer layer = mesh.Layers[li];
                var entry = new FbxRecord("Layer", li).Add("Version", 100);
                if (layer.Normals != null)
                    g.Add(Element("LayerElementNormal", li, layer.Normals, entry)
                        .Add("Normals", layer.Normals.Direct.Items.SelectMany(n => new[] { n.X, n.Y, n.Z }).ToArray()));
                // When the reference is IndexToDirect, this stub writes only the direct UV values
                // and no UVIndex array, which the SDK writes alongside them. Normals likewise get
                // no NormalsIndex array.
                if (layer.UVs != null)
                    g.Add(Element("LayerElementUV", li, layer.UVs, entry)
                        .Add("UV", layer.UVs.Direct.Items.SelectMany(u => new[] { u.X, u.Y }).ToArray()));
                if (layer.Materials != null)
                    g.Add(Element("LayerElementMaterial", li, layer.Materials, entry)
                        .Add("Materials", layer.Materials.Index.Items.ToArray()));
                // Without a material layer the node's first material covers the mesh; readers
                // only apply it when a layer says so, hence an all-same element.
                if (li == 0 && hasMaterials && !mesh.Layers.Any(l => l.Materials != null))
                {
                    entry.Add(new FbxRecord("LayerElement").Add("Type", "LayerElementMaterial").Add("TypedIndex", 0));
                    g.Add(new FbxRecord("LayerElementMaterial", 0).Add("Version", 101).Add("Name", "")
                        .Add("MappingInformationType", "AllSame").Add("ReferenceInformationType", "IndexToDirect").Add("Materials", new[] { 0 }));
                }
                g.Add(entry);
            }
            return g;
        }

        private static FbxRecord Element(string type, int index, FbxLayerElement e, FbxRecord layerEntry)
        {
            layerEntry.Add(new FbxRecord("LayerElement").Add("Type", type).Add("TypedIndex", index));
            // Every mode but eByPolygon is written as ByVertice in this stub. The SDK writes
            // ByPolygonVertex for eByPolygonVertex and AllSame for eAllSame.
            string mapping = e.Mapping == FbxLayerElement.EMappingMode.eByPolygon ? "ByPolygon" : "ByVertice";
            string reference = e.Reference == FbxLayerElement.EReferenceMode.eIndexToDirect ? "IndexToDirect" : "Direct";
            return new FbxRecord(type, index).Add("Version", 101).Add("Name", e.Name)
                .Add("MappingInformationType", mapping).Add("ReferenceInformationType", reference);
        }

        private static void WriteRecord(BinaryWriter w, FbxRecord r)
        {
            Stream s = w.BaseStream;
            long start = s.Position;
            w.Write(new byte[12]); // end offset, property count and property bytes, patched below
            byte[] name = Encoding.ASCII.GetBytes(r.Name);
            w.Write((byte)name.Length);
            w.Write(name);
            long propStart = s.Position;
            foreach (object p in r.Props)
                WriteProperty(w, p);
            long propLength = s.Position - propStart;
            // A record with children, or with nothing at all, ends in a 13-byte null record.
            if (r.Children.Count > 0 || r.Props.Length == 0)
            {
                foreach (FbxRecord c in r.Children)
                    WriteRecord(w, c);
                w.Write(new byte[13]);
            }
            long end = s.Position;
            s.Position = start;
            w.Write((uint)end);
            w.Write((uint)r.Props.Length);
            w.Write((uint)propLength);
            s.Position = end;
        }

        private static void WriteProperty(BinaryWriter w, object p)
        {
            switch (p)
            {
                case int i: w.Write((byte)'I'); w.Write(i); break;
                case long l: w.Write((byte)'L'); w.Write(l); break;
                case double d: w.Write((byte)'D'); w.Write(d); break;
                case string str:
                    byte[] bytes = Encoding.UTF8.GetBytes(str);
                    w.Write((byte)'S'); w.Write(bytes.Length); w.Write(bytes);
                    break;
                case double[] da: WriteArray(w, 'd', da.Length, da.SelectMany(BitConverter.GetBytes).ToArray()); break;
                case int[] ia: WriteArray(w, 'i', ia.Length, ia.SelectMany(BitConverter.GetBytes).ToArray()); break;
                default: throw new ArgumentException("Unsupported FBX property " + p?.GetType());
            }
        }

        private static void WriteArray(BinaryWriter w, char type, int length, byte[] raw)
        {
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true))
                z.Write(raw);
            w.Write((byte)type);
            w.Write(length);
            w.Write(1); // zlib
            w.Write((int)packed.Length);
            w.Write(packed.ToArray());
        }
    }
}
