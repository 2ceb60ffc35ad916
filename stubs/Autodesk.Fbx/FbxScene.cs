// Stand-in for the Autodesk FBX SDK bindings (scene objects): holds the scene the caller describes,
// nodes, meshes, layer elements and Phong materials, for FbxExporter to write as binary FBX.
using System;
using System.Collections.Generic;

namespace Autodesk.Fbx
{
    public static class Globals
    {
        public const string IOSROOT = "IOSRoot";
    }

    public struct FbxDouble3
    {
        public double X, Y, Z;
        public FbxDouble3(double x, double y, double z) { X = x; Y = y; Z = z; }
    }

    public struct FbxVector2
    {
        public double X, Y;
        public FbxVector2(double x, double y) { X = x; Y = y; }
    }

    public struct FbxVector4
    {
        public double X, Y, Z, W;
        public FbxVector4(double x, double y, double z, double w) { X = x; Y = y; Z = z; W = w; }
    }

    public class FbxPropertyDouble3
    {
        private FbxDouble3 _value;
        internal FbxPropertyDouble3(FbxDouble3 value) { _value = value; }
        public bool Set(FbxDouble3 value) { _value = value; return true; }
        internal FbxDouble3 Get() => _value;
    }

    public class FbxObject
    {
        internal readonly string Name;
        protected FbxObject(string name) { Name = name ?? ""; }
    }

    public class FbxManager
    {
        internal readonly List<IDisposable> Owned = new List<IDisposable>();

        public static FbxManager Create() => new FbxManager();
        // Import/export options the writer has no use for.
        public void SetIOSettings(FbxIOSettings ios) { }

        // Frees what the manager made: an exporter's open file is closed here.
        public void Destroy()
        {
            foreach (IDisposable d in Owned)
                d.Dispose();
            Owned.Clear();
        }
    }

    public class FbxIOSettings : FbxObject
    {
        private FbxIOSettings(string name) : base(name) { }
        public static FbxIOSettings Create(FbxManager manager, string name) => new FbxIOSettings(name);
    }

    public class FbxAxisSystem
    {
        // Axis indices and signs as FBX GlobalSettings stores them.
        internal readonly int Up, UpSign, Front, FrontSign, Coord, CoordSign;
        private FbxAxisSystem(int up, int upSign, int front, int frontSign, int coord, int coordSign)
        {
            Up = up; UpSign = upSign; Front = front; FrontSign = frontSign; Coord = coord; CoordSign = coordSign;
        }
        public static readonly FbxAxisSystem MayaYUp = new FbxAxisSystem(1, 1, 2, 1, 0, 1);
    }

    public class FbxSystemUnit
    {
        // FBX measures units in centimetres.
        internal readonly double Centimetres;
        private FbxSystemUnit(double centimetres) { Centimetres = centimetres; }
        public static readonly FbxSystemUnit m = new FbxSystemUnit(100);
        internal static readonly FbxSystemUnit cm = new FbxSystemUnit(1);
    }

    public class FbxGlobalSettings
    {
        internal FbxAxisSystem Axis = FbxAxisSystem.MayaYUp;
        internal FbxSystemUnit Unit = FbxSystemUnit.cm;
        public void SetAxisSystem(FbxAxisSystem axis) => Axis = axis;
        public void SetSystemUnit(FbxSystemUnit unit) => Unit = unit;
    }

    public class FbxScene : FbxObject
    {
        private readonly FbxGlobalSettings _settings = new FbxGlobalSettings();
        private readonly FbxNode _root;

        private FbxScene(string name) : base(name) { _root = new FbxNode("RootNode"); }
        /// <summary>
        /// The manager argument is ignored, so the scene never enters the manager's Owned list and
        /// Destroy does not touch it. In the FBX SDK the manager that creates an object owns it.
        /// </summary>
        public static FbxScene Create(FbxManager manager, string name) => new FbxScene(name);
        public FbxGlobalSettings GetGlobalSettings() => _settings;
        public FbxNode GetRootNode() => _root;
    }

    public class FbxNode : FbxObject
    {
        public readonly FbxPropertyDouble3 LclTranslation = new FbxPropertyDouble3(new FbxDouble3(0, 0, 0));
        public readonly FbxPropertyDouble3 LclRotation = new FbxPropertyDouble3(new FbxDouble3(0, 0, 0));
        public readonly FbxPropertyDouble3 LclScaling = new FbxPropertyDouble3(new FbxDouble3(1, 1, 1));
        internal readonly List<FbxNode> Children = new List<FbxNode>();
        internal readonly List<FbxSurfaceMaterial> Materials = new List<FbxSurfaceMaterial>();
        internal FbxMesh Mesh;
        internal bool RotationActive;
        internal FbxEuler.EOrder RotationOrder = FbxEuler.EOrder.eOrderXYZ;

        public enum EPivotSet { eSourcePivot }

        internal FbxNode(string name) : base(name) { }
        /// <summary>
        /// The scene argument is ignored. A node belongs to nothing until AddChild puts it under
        /// another node, whereas the SDK creates each node inside the given scene.
        /// </summary>
        public static FbxNode Create(FbxScene scene, string name) => new FbxNode(name);
        public void SetRotationActive(bool active) => RotationActive = active;
        // The stand-in's nodes have the source pivot only.
        public void SetRotationOrder(EPivotSet pivotSet, FbxEuler.EOrder order) => RotationOrder = order;
        public void SetNodeAttribute(FbxMesh mesh) => Mesh = mesh;
        public int AddMaterial(FbxSurfaceMaterial material) { Materials.Add(material); return Materials.Count - 1; }
        public bool AddChild(FbxNode child) { Children.Add(child); return true; }
    }

    public static class FbxEuler
    {
        // The values FBX files store in a Model's RotationOrder.
        public enum EOrder { eOrderXYZ = 0, eOrderZXY = 4 }
    }

    public class FbxSurfaceMaterial : FbxObject
    {
        protected FbxSurfaceMaterial(string name) : base(name) { }
    }

    public class FbxSurfacePhong : FbxSurfaceMaterial
    {
        public readonly FbxPropertyDouble3 Diffuse = new FbxPropertyDouble3(new FbxDouble3(0.8, 0.8, 0.8));
        private FbxSurfacePhong(string name) : base(name) { }
        public static FbxSurfacePhong Create(FbxScene scene, string name) => new FbxSurfacePhong(name);
    }

    public class FbxMesh : FbxObject
    {
        internal FbxVector4[] ControlPoints = new FbxVector4[0];
        internal readonly List<int> PolygonVertices = new List<int>();
        internal readonly List<int> PolygonEnds = new List<int>();
        internal readonly List<FbxLayer> Layers = new List<FbxLayer>();

        private FbxMesh(string name) : base(name) { }
        public static FbxMesh Create(FbxScene scene, string name) => new FbxMesh(name);

        public void InitControlPoints(int count) => ControlPoints = new FbxVector4[count];
        public void SetControlPointAt(FbxVector4 point, int index) => ControlPoints[index] = point;

        public int CreateLayer() { Layers.Add(new FbxLayer()); return Layers.Count - 1; }
        public FbxLayer GetLayer(int index) => index >= 0 && index < Layers.Count ? Layers[index] : null;

        // The polygon's material index goes to a material layer only through that layer's index
        // array, which the caller fills; the argument is kept for the SDK's signature.
        public void BeginPolygon(int material = -1) { }
        public void AddPolygon(int index) => PolygonVertices.Add(index);
        public void EndPolygon() => PolygonEnds.Add(PolygonVertices.Count);
    }

    public class FbxLayer
    {
        internal FbxLayerElementNormal Normals;
        internal FbxLayerElementUV UVs;
        internal FbxLayerElementMaterial Materials;

        public void SetNormals(FbxLayerElementNormal normals) => Normals = normals;
        public void SetUVs(FbxLayerElementUV uvs) => UVs = uvs;
        public void SetMaterials(FbxLayerElementMaterial materials) => Materials = materials;
    }

    public class FbxLayerElementArray<T>
    {
        internal readonly List<T> Items = new List<T>();
        public int Add(T item) { Items.Add(item); return Items.Count - 1; }
    }

    public class FbxLayerElement : FbxObject
    {
        /// <summary>
        /// This stub has only two of the SDK's mapping modes and two of its reference modes, and
        /// the numbers differ. In the SDK, eNone and eByPolygonVertex put eByControlPoint at 1 and
        /// eByPolygon at 3, and eIndex puts eIndexToDirect at 2.
        /// </summary>
        public enum EMappingMode { eByControlPoint, eByPolygon }
        public enum EReferenceMode { eDirect, eIndexToDirect }

        internal EMappingMode Mapping;
        internal EReferenceMode Reference;
        internal readonly FbxLayerElementArray<int> Index = new FbxLayerElementArray<int>();

        protected FbxLayerElement(string name) : base(name) { }
        public void SetMappingMode(EMappingMode mode) => Mapping = mode;
        public void SetReferenceMode(EReferenceMode mode) => Reference = mode;
        public FbxLayerElementArray<int> GetIndexArray() => Index;
    }

    public class FbxLayerElementNormal : FbxLayerElement
    {
        internal readonly FbxLayerElementArray<FbxVector4> Direct = new FbxLayerElementArray<FbxVector4>();
        private FbxLayerElementNormal(string name) : base(name) { }
        public static FbxLayerElementNormal Create(FbxMesh owner, string name) => new FbxLayerElementNormal(name);
        public FbxLayerElementArray<FbxVector4> GetDirectArray() => Direct;
    }

    public class FbxLayerElementUV : FbxLayerElement
    {
        internal readonly FbxLayerElementArray<FbxVector2> Direct = new FbxLayerElementArray<FbxVector2>();
        private FbxLayerElementUV(string name) : base(name) { }
        public static FbxLayerElementUV Create(FbxMesh owner, string name) => new FbxLayerElementUV(name);
        public FbxLayerElementArray<FbxVector2> GetDirectArray() => Direct;
    }

    public class FbxLayerElementMaterial : FbxLayerElement
    {
        private FbxLayerElementMaterial(string name) : base(name) { }
        public static FbxLayerElementMaterial Create(FbxMesh owner, string name) => new FbxLayerElementMaterial(name);
    }
}
