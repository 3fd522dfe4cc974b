using UnityEngine;
using WoodKit;

namespace GreenhouseMod
{
    /// <summary>
    /// The Greenhouse model: the embedded glTF with its glass made see-through, and
    /// box colliders for the walls, the door opening, the pitched roof, the gables
    /// and a bench.
    /// </summary>
    internal static class GreenModel
    {
        /// <summary>
        /// Greenhouses.Inside uses 2.05 across, just within this.
        /// </summary>
        public const float HalfW = 2.1f;   // outer, per side
        public const float HalfL = 3f;
        public const float Eave = 2.2f;
        public const float Ridge = 3.3f;
        /// <summary>
        /// Must stay half of the 1.1 door in Template, or the front legs won't meet the opening.
        /// </summary>
        public const float DoorHalf = 0.55f;   // half the door opening

        private static Material? _glass;

        // the light bars' look while the lamps are off
        public static Material LightOff =>
            FybCommon.FortifyApi.Mat("gh_light_off", new Color(0.32f, 0.28f, 0.34f), 0f, 0.6f);

        public static GameObject Template()
        {
            var root = new GameObject("gh_Greenhouse");
            var model = GltfLoader.LoadEmbedded("GH_Greenhouse.glb", root.transform);
            model.name = "Model";

            // glass materials are swapped for a see-through one that casts no shadow
            var glass = GlassMat();
            foreach (var r in root.GetComponentsInChildren<Renderer>(true))
            {
                var mats = r.sharedMaterials;
                var touched = false;
                for (var i = 0; i < mats.Length; i++)
                    if (mats[i] != null && mats[i].name.Contains("gh_glass")) { mats[i] = glass; touched = true; }
                if (touched) r.sharedMaterials = mats;
                // Shadows are turned off only when the first material slot is the glass.
                if (r.sharedMaterial == glass) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }

            var tf = root.transform;
            const float door = 1.1f;
            // (4.2 − 1.1) / 2 = 1.55 either side.
            var leg = (HalfW * 2 - door) / 2;        // door left and right of centre

            // walls: full height down the sides and the back, a leg either side of
            // the door in front and a transom above it
            Box(tf, "WallL", new Vector3(-HalfW, Eave / 2, 0), new Vector3(0.12f, Eave, HalfL * 2));
            Box(tf, "WallR", new Vector3(HalfW, Eave / 2, 0), new Vector3(0.12f, Eave, HalfL * 2));
            Box(tf, "WallBack", new Vector3(0, Eave / 2, HalfL), new Vector3(HalfW * 2 + 0.12f, Eave, 0.12f));
            // Centre at -(0.55 + 0.775) = -1.325, spanning -2.1 to -0.55.
            Box(tf, "FrontL", new Vector3(-(DoorHalf + leg / 2), Eave / 2, -HalfL), new Vector3(leg, Eave, 0.12f));
            Box(tf, "FrontR", new Vector3(DoorHalf + leg / 2, Eave / 2, -HalfL), new Vector3(leg, Eave, 0.12f));
            // Centre 2.125, height 0.15: spans 2.05 to 2.2, so its top meets the eave.
            Box(tf, "Transom", new Vector3(0, 2.0f + 0.25f / 2, -HalfL), new Vector3(door, 0.25f - 0.1f, 0.12f));

            // pitched roof: two slopes meeting at the ridge, tilted so the far edge
            // drops to the eave line on top of the wall
            var pitch = Mathf.Atan2(Ridge - Eave, HalfW) * Mathf.Rad2Deg;
            var along = Mathf.Sqrt(HalfW * HalfW + (Ridge - Eave) * (Ridge - Eave));
            // Centre height halfway between eave and ridge: 3.3 − 0.55 = 2.75.
            Box(tf, "RoofL", new Vector3(-HalfW / 2, Ridge - (Ridge - Eave) / 2, 0), new Vector3(along, 0.08f, HalfL * 2), new Vector3(0, 0, pitch));
            Box(tf, "RoofR", new Vector3(HalfW / 2, Ridge - (Ridge - Eave) / 2, 0), new Vector3(along, 0.08f, HalfL * 2), new Vector3(0, 0, -pitch));
            // the gable ends are just wall to the ridge
            Box(tf, "GableF", new Vector3(0, Ridge - (Ridge - Eave) / 2, -HalfL), new Vector3(HalfW * 2, Ridge - Eave, 0.1f));
            Box(tf, "GableB", new Vector3(0, Ridge - (Ridge - Eave) / 2, HalfL), new Vector3(HalfW * 2, Ridge - Eave, 0.1f));

            // a bench along the back wall
            Box(tf, "Bench", new Vector3(0, 0.9f / 2, HalfL - 0.45f), new Vector3(2f, 0.9f, 0.6f));
            return root;
        }

        private static void Box(Transform parent, string name, Vector3 c, Vector3 size, Vector3? euler = null)
        {
            var go = new GameObject("GH_" + name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = c;
            if (euler != null) go.transform.localRotation = Quaternion.Euler(euler.Value);
            go.AddComponent<BoxCollider>().size = size;
        }

        /// <summary>
        /// See-through tinted glass material, made once.
        /// </summary>
        private static Material GlassMat()
        {
            // Made once and shared, so every glass renderer holds the same instance and the check
            // against it in Template works.
            if (_glass != null) return _glass;
            var m = Models.Mat("gh_glass_clear", new Color(0.78f, 0.9f, 0.92f, 0.14f), 0.10f, 0.95f);
            // If any of these fail, the material is still cached and used as it is.
            try
            {
                // Surface 1 is transparent and Blend 0 is alpha blending.
                m.SetFloat("_Surface", 1f);
                m.SetFloat("_Blend", 0f);
                m.SetOverrideTag("RenderType", "Transparent");
                m.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                m.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                // No depth write, so the glass doesn't hide what lies behind it. The transparent
                // queue draws it after opaque geometry.
                m.SetInt("_ZWrite", 0);
                m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                m.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
            }
            catch { }
            _glass = m;
            return m;
        }
    }
}
