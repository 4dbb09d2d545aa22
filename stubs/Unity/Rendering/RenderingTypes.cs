// Stand-in for the engine's rendering enums and small value types (UnityEngine, UnityEngine.Rendering, UnityEngine.Experimental.Rendering).
namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10,
        BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        RG16 = 62, R8 = 63
    }
    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, Default = 7,
        DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15,
        R8 = 16, BGRA32 = 20, RGB111110Float = 22, RG16 = 25, R16 = 28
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
            TextureFormat.Alpha8 => new("A", 1), TextureFormat.RGB24 or TextureFormat.RGB565 or TextureFormat.DXT1 => new("RGB", 1),
            TextureFormat.ARGB32 or TextureFormat.ARGB4444 => new("ARGB", 1), TextureFormat.BGRA32 => new("BGRA", 1),
            TextureFormat.R8 => new("R", 1), TextureFormat.RG16 => new("RG", 1), TextureFormat.R16 => new("R", 2),
            TextureFormat.RHalf => new("R", 2), TextureFormat.RGHalf => new("RG", 2), TextureFormat.RGBAHalf => new("RGBA", 2),
            TextureFormat.RFloat => new("R", 4), TextureFormat.RGFloat => new("RG", 4), TextureFormat.RGBAFloat => new("RGBA", 4),
            _ => new("RGBA", 1)
        };
        public static PixelFormat Of(RenderTextureFormat f) => f switch
        {
            RenderTextureFormat.Depth or RenderTextureFormat.Shadowmap => new("R", 4, true),
            RenderTextureFormat.ARGBHalf or RenderTextureFormat.DefaultHDR or RenderTextureFormat.ARGB64 => new("RGBA", 2),
            RenderTextureFormat.RGB111110Float => new("RGB", 2),
            RenderTextureFormat.ARGBFloat => new("RGBA", 4), RenderTextureFormat.RGFloat => new("RG", 4), RenderTextureFormat.RFloat => new("R", 4),
            RenderTextureFormat.RGHalf => new("RG", 2), RenderTextureFormat.RHalf or RenderTextureFormat.R16 => new("R", 2),
            RenderTextureFormat.R8 => new("R", 1), RenderTextureFormat.RG16 => new("RG", 1), RenderTextureFormat.BGRA32 => new("BGRA", 1),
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
            if (Size == 1) return Layout switch { "R" => TextureFormat.R8, "RG" => TextureFormat.RG16, "RGB" => TextureFormat.RGB24, "BGRA" => TextureFormat.BGRA32, "ARGB" => TextureFormat.ARGB32, "A" => TextureFormat.Alpha8, _ => TextureFormat.RGBA32 };
            if (Size == 2) return Layout switch { "R" => TextureFormat.RHalf, "RG" => TextureFormat.RGHalf, _ => TextureFormat.RGBAHalf };
            return Layout switch { "R" => TextureFormat.RFloat, "RG" => TextureFormat.RGFloat, _ => TextureFormat.RGBAFloat };
        }
        public RenderTextureFormat ToRender()
        {
            if (Depth) return RenderTextureFormat.Depth;
            if (Size == 1) return Layout switch { "R" => RenderTextureFormat.R8, "RG" => RenderTextureFormat.RG16, "BGRA" => RenderTextureFormat.BGRA32, _ => RenderTextureFormat.ARGB32 };
            if (Size == 2) return Layout switch { "R" => RenderTextureFormat.RHalf, "RG" => RenderTextureFormat.RGHalf, "RGB" => RenderTextureFormat.RGB111110Float, _ => RenderTextureFormat.ARGBHalf };
            return Layout switch { "R" => RenderTextureFormat.RFloat, "RG" => RenderTextureFormat.RGFloat, _ => RenderTextureFormat.ARGBFloat };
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
