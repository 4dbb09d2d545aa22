// Stand-in for the engine's rendering enums and small value types (UnityEngine, UnityEngine.Rendering, UnityEngine.Experimental.Rendering).
namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
    public enum TextureFormat
    {
        RGBA32 = 4, RGBAHalf = 17, RFloat = 18, RGBAFloat = 20
    }
    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2,
        DefaultHDR = 9
    }

    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }

    public struct SubMeshDescriptor
    {
        public int indexStart, indexCount, baseVertex;
        public MeshTopology topology;
        public SubMeshDescriptor(int indexStart, int indexCount, MeshTopology topology = MeshTopology.Triangles)
        {
            this.indexStart = indexStart; this.indexCount = indexCount; this.topology = topology;
            baseVertex = 0;
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    /// <summary>
    /// Members here are numbered from 0 in declaration order, which does not follow Unity's
    /// GraphicsFormat values (where 0 is None), so casting these to or from int gives other formats
    /// than in Unity.
    /// </summary>
    public enum GraphicsFormat
    {
        R8G8B8A8_SRGB, R8G8B8A8_UNorm,
        R16G16B16A16_SFloat, R32_SFloat
    }
    [System.Flags] public enum TextureCreationFlags { None = 0 }
    public enum DefaultFormat { HDR = 1 }

    // Pixel layout of a format: channel order as stored ("RGBA", "R") and element size (1, 2, 4 bytes).
    internal readonly struct PixelFormat
    {
        public readonly string Layout; public readonly int Size; public readonly bool Depth;
        public PixelFormat(string layout, int size, bool depth = false) { Layout = layout; Size = size; Depth = depth; }
        public bool Has(char c) => Layout.IndexOf(c) >= 0;

        public static PixelFormat Of(TextureFormat f) => f switch
        {
            TextureFormat.RGBAHalf => new("RGBA", 2),
            TextureFormat.RFloat => new("R", 4), TextureFormat.RGBAFloat => new("RGBA", 4),
            _ => new("RGBA", 1)
        };
        public static PixelFormat Of(RenderTextureFormat f) => f switch
        {
            RenderTextureFormat.Depth => new("R", 4, true),
            RenderTextureFormat.ARGBHalf or RenderTextureFormat.DefaultHDR => new("RGBA", 2),
            _ => new("RGBA", 1)
        };
        public static PixelFormat Of(GraphicsFormat f) => f switch
        {
            GraphicsFormat.R16G16B16A16_SFloat => new("RGBA", 2),
            GraphicsFormat.R32_SFloat => new("R", 4),
            _ => new("RGBA", 1)
        };

        public TextureFormat ToTexture()
        {
            if (Size == 1) return TextureFormat.RGBA32;
            if (Size == 2) return TextureFormat.RGBAHalf;
            return Layout switch { "R" => TextureFormat.RFloat, _ => TextureFormat.RGBAFloat };
        }
        public RenderTextureFormat ToRender()
        {
            if (Depth) return RenderTextureFormat.Depth;
            if (Size == 1) return RenderTextureFormat.ARGB32;
            return RenderTextureFormat.ARGBHalf;
        }

        // What a stored value reads back as: 8-bit formats clamp and quantize, half formats round, absent channels read 0 (alpha 1).
        public Color Store(Color c)
        {
            int size = Size;
            float q(float v) => size == 1 ? Mathf.Round(Mathf.Clamp01(v) * 255f) / 255f : size == 2 ? (float)(System.Half)v : v;
            return new Color(q(c.r), Has('G') ? q(c.g) : 0f, Has('B') ? q(c.b) : 0f, Has('A') ? q(c.a) : 1f);
        }
    }
}
