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
    public enum GraphicsFormat
    {
        R8_SRGB, R8G8_SRGB, R8G8B8_SRGB, R8G8B8A8_SRGB, R8_UNorm, R8G8_UNorm, R8G8B8_UNorm, R8G8B8A8_UNorm,
        R16_UNorm, R16G16B16A16_UNorm, R16_SFloat, R16G16_SFloat, R16G16B16A16_SFloat, R32_SFloat, R32G32_SFloat,
        R32G32B32A32_SFloat, B8G8R8A8_SRGB, B8G8R8A8_UNorm, B10G11R11_UFloatPack32,
        D16_UNorm, D24_UNorm_S8_UInt, D32_SFloat, D32_SFloat_S8_UInt
    }
    [System.Flags] public enum TextureCreationFlags { None = 0 }
    public enum DefaultFormat { HDR = 1, DepthStencil = 2, Shadow = 3 }

    // Pixel layout of a format: channel order as stored ("RGBA", "ARGB", "BGRA", "RGB", "RG", "R", "A") and element size (1, 2, 4 bytes).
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
            GraphicsFormat.R8_SRGB or GraphicsFormat.R8_UNorm => new("R", 1), GraphicsFormat.R8G8_SRGB or GraphicsFormat.R8G8_UNorm => new("RG", 1),
            GraphicsFormat.R8G8B8_SRGB or GraphicsFormat.R8G8B8_UNorm => new("RGB", 1),
            GraphicsFormat.B8G8R8A8_SRGB or GraphicsFormat.B8G8R8A8_UNorm => new("BGRA", 1),
            GraphicsFormat.R16_UNorm or GraphicsFormat.R16_SFloat => new("R", 2), GraphicsFormat.R16G16_SFloat => new("RG", 2),
            GraphicsFormat.R16G16B16A16_UNorm or GraphicsFormat.R16G16B16A16_SFloat => new("RGBA", 2),
            GraphicsFormat.B10G11R11_UFloatPack32 => new("RGB", 2),
            GraphicsFormat.R32_SFloat => new("R", 4), GraphicsFormat.R32G32_SFloat => new("RG", 4), GraphicsFormat.R32G32B32A32_SFloat => new("RGBA", 4),
            GraphicsFormat.D16_UNorm or GraphicsFormat.D24_UNorm_S8_UInt or GraphicsFormat.D32_SFloat or GraphicsFormat.D32_SFloat_S8_UInt => new("R", 4, true),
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
            if (Layout == "A") return new Color(0f, 0f, 0f, q(c.a));
            return new Color(q(c.r), Has('G') ? q(c.g) : 0f, Has('B') ? q(c.b) : 0f, Has('A') ? q(c.a) : 1f);
        }
    }
}
