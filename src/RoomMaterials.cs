using System;
using UnityEngine;

/// <summary>
/// The room shaders that take an environment tint through their "_Tint" colour.
/// </summary>
public static class RoomMaterials
{
    private static readonly string[] s_tintedShaders = { "Rooms/Tinted", "Rooms/TintedTransparent" };

    public static bool IsIncludedShader(Shader shader)
    {
        return shader != null && Array.IndexOf(s_tintedShaders, shader.name) >= 0;
    }
}
