using UnityEngine;

namespace WoodKit;

public static class Models
{
    /// A lit material, made once per name; the base mod keeps them, so every mod shares one instance.
    public static Material Mat(string name, Color colour, float metallic, float smoothness) =>
        FybCommon.FortifyApi.Mat(name, colour, metallic, smoothness);
}
