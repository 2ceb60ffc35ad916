/*
 * Writes the children of a GameObject, and everything beneath them, to an FBX file through the FBX
 * SDK. Export sets up a manager and a Y-up, metre-based scene, then calls BuildNode on each child
 * of the root. BuildNode recurses through the hierarchy, creating one FBX node per transform. For
 * transforms that have a mesh, it attaches geometry from BuildMesh and Phong materials from
 * BuildMaterial. Every SDK object hangs off the one manager, which Export destroys once it
 * finishes.
 */
using Autodesk.Fbx;
using UnityEngine;

namespace UIOverhaul.Export.FbxBridge
{
    // LH->RH conversion is done on the export side:
    //   - positions / normals: negate x only
    //   - triangle winding: flipped, to keep faces outward-facing after the x-negation
    //   - rotation: y and z Euler components negated, kept in the engine's Z, X, Y order
    //   - scale: unchanged
    public static class RuntimeFbxExporter
    {
        /// <summary>
        /// Returns false for a null root, a failed exporter initialization or a failed write, and
        /// logs the reason each time; it returns true only when the scene export reports success.
        /// </summary>
        public static bool Export(GameObject root, string path)
        {
            if (root == null)
            {
                Debug.LogError("[RuntimeFbxExporter] null root");
                return false;
            }

            // Scene, settings and exporter are all created under this manager, so destroying it in
            // the finally block releases them on the early return, the normal return or an
            // exception.
            FbxManager manager = FbxManager.Create();
            try
            {
                FbxIOSettings ios = FbxIOSettings.Create(manager, Globals.IOSROOT);
                manager.SetIOSettings(ios);

                FbxScene scene = FbxScene.Create(manager, "Scene");
                scene.GetGlobalSettings().SetAxisSystem(FbxAxisSystem.MayaYUp);
                scene.GetGlobalSettings().SetSystemUnit(FbxSystemUnit.m);

                FbxNode sceneRoot = scene.GetRootNode();

                // The root's own transform and mesh are not written; its children become direct
                // children of the FBX scene root.
                foreach (Transform child in root.transform)
                    BuildNode(scene, sceneRoot, child);

                FbxExporter exporter = FbxExporter.Create(manager, "Exporter");

                // pFileFormat -1 => let the SDK pick by extension (.fbx => binary).
                if (!exporter.Initialize(path, -1, ios))
                {
                    Debug.LogError("[RuntimeFbxExporter] Initialize failed: "
                        + exporter.GetStatus().GetErrorString());
                    return false;
                }

                bool ok = exporter.Export(scene);
                if (!ok)
                    Debug.LogError("[RuntimeFbxExporter] Export failed: "
                        + exporter.GetStatus().GetErrorString());
                return ok;
            }
            finally
            {
                manager.Destroy();
            }
        }

        // One child node per transform, LH->RH, recursive.
        private static void BuildNode(FbxScene scene, FbxNode parent, Transform tr)
        {
            FbxNode node = FbxNode.Create(scene, tr.name);

            Vector3 pos = tr.localPosition;
            Vector3 rot = tr.localEulerAngles;
            Vector3 scale = tr.localScale;

            // LH->RH: translation x and rotation y/z are negated. The engine turns by Z, then X,
            // then Y, so the node says so; FBX's default order is X, Y, Z.
            node.LclTranslation.Set(new FbxDouble3(-pos.x, pos.y, pos.z));
            node.LclRotation.Set(new FbxDouble3(rot.x, -rot.y, -rot.z));
            // Rotation is switched on for the node so that the ZXY order set on the next line
            // takes effect for its source pivot.
            node.SetRotationActive(true);
            node.SetRotationOrder(FbxNode.EPivotSet.eSourcePivot, FbxEuler.EOrder.eOrderZXY);
            node.LclScaling.Set(new FbxDouble3(scale.x, scale.y, scale.z));

            MeshFilter mf = tr.GetComponent<MeshFilter>();
            if (mf != null && mf.sharedMesh != null)
            {
                // Each transform gets its own FbxMesh, even when several transforms share one Mesh
                // asset.
                FbxMesh mesh = BuildMesh(scene, mf.sharedMesh);
                node.SetNodeAttribute(mesh);

                MeshRenderer mr = tr.GetComponent<MeshRenderer>();
                if (mr != null)
                {
                    // Materials are added in sharedMaterials order, so material slot i on the node
                    // is the one that submesh i points to through the per-polygon index written in
                    // BuildMesh.
                    Material[] mats = mr.sharedMaterials;
                    for (int i = 0; i < mats.Length; i++)
                        node.AddMaterial(BuildMaterial(scene, mats[i], string.Format("{0}_mat{1}", tr.name, i)));
                }
            }

            // The node is attached before its children are built, and the recursion goes as deep
            // as the transform hierarchy does.
            parent.AddChild(node);
            foreach (Transform child in tr)
                BuildNode(scene, node, child);
        }

        private static FbxMesh BuildMesh(FbxScene scene, Mesh mesh)
        {
            FbxMesh fm = FbxMesh.Create(scene, string.IsNullOrEmpty(mesh.name) ? "Mesh" : mesh.name);

            Vector3[] verts = mesh.vertices;
            // There is one control point per vertex. Normals and UVs are mapped by control point,
            // and each is written only when its array length equals the vertex count; otherwise it
            // is left out.
            fm.InitControlPoints(verts.Length);
            for (int i = 0; i < verts.Length; i++)
                // LH->RH: x negated for every position.
                fm.SetControlPointAt(new FbxVector4(-verts[i].x, verts[i].y, verts[i].z, 1.0), i);

            FbxLayer layer = EnsureLayer(fm, 0);

            Vector3[] normals = mesh.normals;
            if (normals != null && normals.Length == verts.Length)
            {
                FbxLayerElementNormal ln = FbxLayerElementNormal.Create(fm, "normals");
                ln.SetMappingMode(FbxLayerElement.EMappingMode.eByControlPoint);
                ln.SetReferenceMode(FbxLayerElement.EReferenceMode.eDirect);
                for (int i = 0; i < normals.Length; i++)
                    ln.GetDirectArray().Add(new FbxVector4(-normals[i].x, normals[i].y, normals[i].z, 1.0));
                layer.SetNormals(ln);
            }

            Vector2[] uvs = mesh.uv;
            if (uvs != null && uvs.Length == verts.Length)
            {
                FbxLayerElementUV luv = FbxLayerElementUV.Create(fm, "uv");
                luv.SetMappingMode(FbxLayerElement.EMappingMode.eByControlPoint);
                luv.SetReferenceMode(FbxLayerElement.EReferenceMode.eDirect);
                for (int i = 0; i < uvs.Length; i++)
                    luv.GetDirectArray().Add(new FbxVector2(uvs[i].x, uvs[i].y));
                layer.SetUVs(luv);
            }

            // Per-submesh material assignment, only if there is more than one submesh.
            FbxLayerElementMaterial lmat = null;
            // When there is a single submesh, no material element is created and every polygon is
            // started with material -1.
            if (mesh.subMeshCount > 1)
            {
                lmat = FbxLayerElementMaterial.Create(fm, "materials");
                lmat.SetMappingMode(FbxLayerElement.EMappingMode.eByPolygon);
                lmat.SetReferenceMode(FbxLayerElement.EReferenceMode.eIndexToDirect);
                layer.SetMaterials(lmat);
            }

            for (int si = 0; si < mesh.subMeshCount; si++)
            {
                int[] tris = mesh.GetTriangles(si);
                for (int t = 0; t < tris.Length; t += 3)
                {
                    fm.BeginPolygon(mesh.subMeshCount > 1 ? si : -1);

                    // Winding is flipped: negating one axis mirrors the geometry, and a mirror
                    // reverses which side counts as "front".
                    fm.AddPolygon(tris[t + 2]);
                    fm.AddPolygon(tris[t + 1]);
                    fm.AddPolygon(tris[t]);

                    fm.EndPolygon();
                    // This adds one index per polygon, in polygon order, to match the by-polygon
                    // mapping; submesh si selects the node's material slot si.
                    lmat?.GetIndexArray().Add(si);
                }
            }

            return fm;
        }

        private static FbxLayer EnsureLayer(FbxMesh mesh, int index)
        {
            // Creates layers one at a time until the requested index exists, then returns that
            // layer.
            while (mesh.GetLayer(index) == null)
                mesh.CreateLayer();
            return mesh.GetLayer(index);
        }

        private static FbxSurfacePhong BuildMaterial(FbxScene scene, Material mat, string fallbackName)
        {
            // Null or unnamed materials take the fallback name, for example "Cube_mat1" for slot 1
            // on a transform named Cube.
            string name = mat != null && !string.IsNullOrEmpty(mat.name) ? mat.name : fallbackName;
            FbxSurfacePhong sp = FbxSurfacePhong.Create(scene, name);

            Color c = Color.white;
            if (mat != null)
            {
                // _BaseColor is checked before _Color. Null materials, and materials with neither
                // property, stay white. Only the red, green and blue channels are written, so
                // alpha is dropped.
                if (mat.HasProperty("_BaseColor"))
                    c = mat.GetColor("_BaseColor");
                else if (mat.HasProperty("_Color"))
                    c = mat.GetColor("_Color");
            }
            sp.Diffuse.Set(new FbxDouble3(c.r, c.g, c.b));

            return sp;
        }
    }
}
