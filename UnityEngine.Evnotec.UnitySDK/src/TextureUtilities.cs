namespace UnityEngine.Evnotec.UnitySDK
{
    using Material = UnityEngine.Material;

    /// <summary>
    /// Render texture helpers for the material baker and the impostor generator.
    /// </summary>
    public static class TextureUtilities
    {
        /// <summary>
        /// Name of the packer shaders' second input, bound to PackTexture's extra texture.
        /// </summary>
        public const string ExtraTextureProperty = "_SecondTex";

        /// <summary>
        /// Runs one pass of a packer material from source into target. The extra texture is bound
        /// (or cleared when null) on every call, since one material serves several passes. When
        /// source and target are the same texture the pass goes through a temporary copy.
        /// </summary>
        public static void PackTexture(RenderTexture source, RenderTexture target, int pass, Material material, RenderTexture extra = null)
        {
            material.SetTexture(ExtraTextureProperty, extra);

            if (source != target)
            {
                Graphics.Blit(source, target, material, pass);
                return;
            }

            var copy = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
            try
            {
                Graphics.Blit(source, copy);
                Graphics.Blit(copy, target, material, pass);
            }
            finally
            {
                RenderTexture.ReleaseTemporary(copy);
            }
        }

        /// <summary>
        /// Reads a render texture back into a new readable Texture2D of the same size. Half and
        /// float targets keep their range (RGBAHalf / RGBAFloat), others become RGBA32. linear
        /// makes the texture skip the sRGB conversion.
        /// </summary>
        public static Texture2D RenderTextureToTexture2D(RenderTexture renderTexture, string name, bool linear)
        {
            var format = TextureFormat.RGBA32;
            switch (renderTexture.format)
            {
                case RenderTextureFormat.ARGBHalf:
                case RenderTextureFormat.DefaultHDR:
                    format = TextureFormat.RGBAHalf;
                    break;
                case RenderTextureFormat.Depth:
                    format = TextureFormat.RGBAFloat;
                    break;
            }

            var texture = new Texture2D(renderTexture.width, renderTexture.height, format, false, linear);
            texture.name = name;

            var previous = RenderTexture.active;
            RenderTexture.active = renderTexture;
            texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            texture.Apply();
            RenderTexture.active = previous;

            return texture;
        }
    }
}
