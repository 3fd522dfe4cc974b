using System.Collections.Generic;
using System.Linq;
using SharpGLTF.Schema2;
using UnityEngine;

namespace WoodKit;

/// Builds the models the mod carries as embedded glTF binaries.
public static class GltfLoader
{
    /// Builds the default scene of the embedded file under parent and returns the scene's root.
    public static GameObject LoadEmbedded(string file, Transform parent)
    {
        using var s = typeof(GltfLoader).Assembly.GetManifestResourceStream(file)
            ?? throw new System.IO.FileNotFoundException("not embedded in the mod", file);
        var scene = ModelRoot.ReadGLB(s).DefaultScene;
        var root = new GameObject(scene.Name ?? file);
        root.transform.SetParent(parent, false);
        foreach (var n in scene.VisualChildren) Build(n, root.transform);
        return root;
    }

    // glTF is right-handed and the engine left-handed, so x is mirrored and triangles turn round
    private static void Build(Node node, Transform parent)
    {
        var go = new GameObject(node.Name ?? "");
        var tf = go.transform;
        tf.SetParent(parent, false);
        var t = node.LocalTransform;
        tf.localPosition = new Vector3(-t.Translation.X, t.Translation.Y, t.Translation.Z);
        tf.localRotation = new Quaternion(t.Rotation.X, -t.Rotation.Y, -t.Rotation.Z, t.Rotation.W);
        tf.localScale = new Vector3(t.Scale.X, t.Scale.Y, t.Scale.Z);
        if (node.Mesh != null)
        {
            var prims = node.Mesh.Primitives;
            // one mesh for all primitives, each one's triangles shifted past the vertices before it
            var verts = new List<Vector3>();
            var tris = new List<int>();
            foreach (var p in prims)
            {
                var at = verts.Count;
                verts.AddRange(p.GetVertexAccessor("POSITION").AsVector3Array().Select(v => new Vector3(-v.X, v.Y, v.Z)));
                foreach (var (a, b, c) in p.GetTriangleIndices()) tris.AddRange(new[] { at + a, at + c, at + b });
            }
            go.AddComponent<MeshFilter>().sharedMesh = new UnityEngine.Mesh { vertices = verts.ToArray(), triangles = tris.ToArray() };
            go.AddComponent<MeshRenderer>().sharedMaterials = prims.Select(p =>
            {
                var c = p.Material?.FindChannel("BaseColor")?.Color ?? System.Numerics.Vector4.One;
                return Models.Mat(p.Material?.Name ?? "", new Color(c.X, c.Y, c.Z, c.W), 0f, 0.5f);
            }).ToArray();
        }
        foreach (var c in node.VisualChildren) Build(c, tf);
    }
}
