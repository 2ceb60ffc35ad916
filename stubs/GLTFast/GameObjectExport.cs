// Stand-in for glTFast's GameObjectExport: writes the added GameObjects, their transforms, meshes
// (positions, normals, UVs, one primitive per submesh) and material colours as GLB through
// SharpGLTF.Core. Unity's left-handed space becomes glTF's right-handed one by mirroring x (with the
// winding reversed), and UVs are flipped to glTF's top-left origin.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SharpGLTF.Schema2;
using UnityEngine;
using N = System.Numerics;

namespace GLTFast.Export
{
    public enum GltfFormat { Binary }

    public class ExportSettings
    {
        public GltfFormat Format { get; set; }
    }

    public class GameObjectExport
    {
        private readonly List<(GameObject[] objects, string name)> _scenes = new List<(GameObject[], string)>();

        /// <summary>
        /// The settings are ignored, so the output is always binary GLB. glTFast reads
        /// ExportSettings, including the choice of format.
        /// </summary>
        public GameObjectExport(ExportSettings exportSettings = null) { }

        public bool AddScene(ICollection<GameObject> gameObjects, string name = null)
        {
            _scenes.Add((gameObjects?.ToArray() ?? new GameObject[0], name));
            return true;
        }

        public Task<bool> SaveToStreamAndDispose(Stream stream)
        {
            try
            {
                var model = ModelRoot.CreateModel();
                var materials = new Dictionary<UnityEngine.Material, SharpGLTF.Schema2.Material>();
                foreach (var (objects, name) in _scenes)
                {
                    Scene scene = model.UseScene(name ?? "Scene");
                    foreach (GameObject go in objects)
                    {
                        if (go == null)
                            throw new ArgumentNullException(nameof(go), "a GameObject to export is null or destroyed");
                        AddNode(model, scene.CreateNode(go.name), go.transform, materials);
                    }
                }
                model.WriteGLB(stream);
                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                Debug.LogError("[GameObjectExport] " + e.Message);
                return Task.FromResult(false);
            }
            finally
            {
                _scenes.Clear();
            }
        }

        private static void AddNode(ModelRoot model, Node node, Transform t, Dictionary<UnityEngine.Material, SharpGLTF.Schema2.Material> materials)
        {
            Vector3 p = t.localPosition, s = t.localScale;
            Quaternion q = t.localRotation;
            node.LocalTransform = new SharpGLTF.Transforms.AffineTransform(
                new N.Vector3(s.x, s.y, s.z), new N.Quaternion(q.x, -q.y, -q.z, q.w), new N.Vector3(-p.x, p.y, p.z));

            MeshFilter mf = t.GetComponent<MeshFilter>();
            UnityEngine.Mesh mesh = mf != null ? mf.sharedMesh : null;
            if (mesh != null && mesh.vertexCount > 0)
                node.Mesh = BuildMesh(model, mesh, t.GetComponent<MeshRenderer>()?.sharedMaterials, materials);

            foreach (Transform child in t)
                AddNode(model, node.CreateNode(child.name), child, materials);
        }

        private static SharpGLTF.Schema2.Mesh BuildMesh(ModelRoot model, UnityEngine.Mesh mesh, UnityEngine.Material[] slots,
            Dictionary<UnityEngine.Material, SharpGLTF.Schema2.Material> materials)
        {
            Vector3[] v = mesh.vertices;
            // Only positions, normals and the first UV set are written. Tangents, vertex colours,
            // further UV sets and skinning, which glTFast can export, are left out.
            var attributes = new List<(string, Accessor)>
            {
                ("POSITION", Vertices(model, v.Select(a => new N.Vector3(-a.x, a.y, a.z)).ToArray(), DimensionType.VEC3)),
            };
            Vector3[] normals = mesh.normals;
            if (normals != null && normals.Length == v.Length)
                attributes.Add(("NORMAL", Vertices(model, normals.Select(n => UnitOrUp(new N.Vector3(-n.x, n.y, n.z))).ToArray(), DimensionType.VEC3)));
            Vector2[] uv = mesh.uv;
            if (uv != null && uv.Length == v.Length)
                attributes.Add(("TEXCOORD_0", Vertices(model, uv.Select(a => new N.Vector2(a.x, 1 - a.y)).ToArray(), DimensionType.VEC2)));

            var result = model.CreateMesh(mesh.name);
            for (int sub = 0; sub < mesh.subMeshCount; sub++)
            {
                int[] tris = mesh.GetTriangles(sub);
                if (tris.Length == 0)
                    continue;
                // Mirroring x turns faces inside out, so each triangle's order is reversed.
                var indices = new int[tris.Length];
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    indices[i] = tris[i];
                    indices[i + 1] = tris[i + 2];
                    indices[i + 2] = tris[i + 1];
                }
                MeshPrimitive prim = result.CreatePrimitive();
                foreach (var (key, accessor) in attributes)
                    prim.SetVertexAccessor(key, accessor);
                Accessor ia = model.CreateAccessor();
                ia.SetIndexData(model.UseBufferView(MemoryMarshal.AsBytes(indices.AsSpan()).ToArray(), 0, null, 0, BufferMode.ELEMENT_ARRAY_BUFFER),
                    0, indices.Length, IndexEncodingType.UNSIGNED_INT);
                prim.SetIndexAccessor(ia);
                prim.Material = MaterialFor(model, slots != null && sub < slots.Length ? slots[sub] : null, materials);
            }
            return result;
        }

        private static Accessor Vertices<T>(ModelRoot model, T[] data, DimensionType dim) where T : unmanaged
        {
            Accessor a = model.CreateAccessor();
            a.SetVertexData(model.UseBufferView(MemoryMarshal.AsBytes(data.AsSpan()).ToArray(), 0, null, 0, BufferMode.ARRAY_BUFFER),
                0, data.Length, dim, EncodingType.FLOAT, false);
            return a;
        }

        private static N.Vector3 UnitOrUp(N.Vector3 n) => n.LengthSquared() > 1e-12f ? N.Vector3.Normalize(n) : N.Vector3.UnitY;

        private static SharpGLTF.Schema2.Material MaterialFor(ModelRoot model, UnityEngine.Material source,
            Dictionary<UnityEngine.Material, SharpGLTF.Schema2.Material> materials)
        {
            if (source == null)
                return null;
            if (materials.TryGetValue(source, out var m))
                return m;
            // Only a base colour is carried over. Textures and the other material properties that
            // glTFast exports are not.
            Color c = source.HasProperty("_BaseColor") ? source.GetColor("_BaseColor")
                : source.HasProperty("_Color") ? source.GetColor("_Color") : Color.white;
            m = model.CreateMaterial(source.name);
            m.InitializePBRMetallicRoughness();
            var channel = m.FindChannel("BaseColor").Value;
            channel.Color = new N.Vector4(c.r, c.g, c.b, c.a);
            materials[source] = m;
            return m;
        }
    }
}
