/*
 * Owns a set of temporary render textures that a Drawer produces, indexed by
 * Drawer.TextureIndices. PackToPBR runs them through two packer materials into eight PBR maps
 * indexed by IndicesPBR, then releases the originals and keeps the packed set. If packing throws,
 * the materials are destroyed, the packed temporaries released and the Drawer disposed before the
 * exception is rethrown. Dispose returns the current set to the temporary pool. Because the array
 * is released this way, every texture stored in it must be a RenderTexture temporary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine.Evnotec.UnitySDK
{
    using Material = UnityEngine.Material;

    class DrawerOutput : IDisposable, IEnumerable<RenderTexture>
    {
        /// <summary>
        /// The enum values index the packed array that PackToPBR builds, so its eight members must
        /// match that array's length.
        /// </summary>
        internal enum IndicesPBR { Albedo, AmbientOcclusion, Depth, Emissive, Metallic, Normal, Opacity, Roughness }

        const string packer = "Evnotec/CommonPacker";

        const string URPPacker = "Evnotec/URPPacker";
        const string BuiltInPacker = "Evnotec/BuiltInPacker";
        Drawer drawer;
        RenderTexture[] renderTextures;

        internal int resolution { get; private set; }
        internal int depth { get; private set; }

        internal int Length { get { return renderTextures.Length; } }
        /// <summary>
        /// Replacing an entry moves ownership to this object: Dispose releases it with
        /// ReleaseTemporary.
        /// </summary>
        internal RenderTexture this[int index] { get { return renderTextures[index]; } set { renderTextures[index] = value; } }

        internal DrawerOutput(Drawer drawer, int resolution, int depth, RenderTexture[] renderTextures)
        {
            this.drawer = drawer;
            this.resolution = resolution;
            this.depth = depth;
            this.renderTextures = renderTextures;
        }

        /// <summary>
        /// Each step gets a temporary sized resolution × resolution with the given depth and packs
        /// or copies one source layer into it.
        /// </summary>
        internal void PackToPBR()
        {
            RenderTexture[] packedTextures = new RenderTexture[8];
            var commonMaterial = new Material(Shader.Find(packer));
            var URPMaterial = new Material(Shader.Find(URPPacker));
            try
            {
                packedTextures[(int)IndicesPBR.AmbientOcclusion] = RenderTexture.GetTemporary(resolution, resolution, depth, GraphicsFormat.R8G8B8A8_UNorm);
                TextureUtilities.PackTexture(renderTextures[(int)Drawer.TextureIndices.SpecularOcclusion], packedTextures[(int)IndicesPBR.AmbientOcclusion], 0, commonMaterial);

                // Packs the NormalsSmoothness layer onto itself; the Roughness and Normal steps below
                // read its result, so it must run before them.
                TextureUtilities.PackTexture(renderTextures[(int)Drawer.TextureIndices.NormalsSmoothness], renderTextures[(int)Drawer.TextureIndices.NormalsSmoothness], 0, URPMaterial);

                // Uses the NormalsSmoothness format, and the Normal copy below does the same, so
                // these maps keep that layer's precision.
                packedTextures[(int)IndicesPBR.Roughness] = RenderTexture.GetTemporary(resolution, resolution, depth, renderTextures[(int)Drawer.TextureIndices.NormalsSmoothness].format);
                TextureUtilities.PackTexture(renderTextures[(int)Drawer.TextureIndices.NormalsSmoothness], packedTextures[(int)IndicesPBR.Roughness], 1, commonMaterial);

                packedTextures[(int)IndicesPBR.Metallic] = RenderTexture.GetTemporary(resolution, resolution, depth, GraphicsFormat.R8G8B8A8_UNorm);
                // Takes the Roughness result as an extra input, so the Roughness step must run
                // first.
                TextureUtilities.PackTexture(renderTextures[(int)Drawer.TextureIndices.SpecularOcclusion], packedTextures[(int)IndicesPBR.Metallic], 1, URPMaterial, packedTextures[(int)IndicesPBR.Roughness]);
                
                packedTextures[(int)IndicesPBR.Albedo] = RenderTexture.GetTemporary(resolution, resolution, depth, renderTextures[(int)Drawer.TextureIndices.AlbedoMaterialFlags].format);
                // CopyTexture needs matching size and a compatible format, which is why the target
                // takes the source's format.
                Graphics.CopyTexture(renderTextures[(int)Drawer.TextureIndices.AlbedoMaterialFlags], packedTextures[(int)IndicesPBR.Albedo]);

                packedTextures[(int)IndicesPBR.Normal] = RenderTexture.GetTemporary(resolution, resolution, depth, renderTextures[(int)Drawer.TextureIndices.NormalsSmoothness].format);
                Graphics.CopyTexture(renderTextures[(int)Drawer.TextureIndices.NormalsSmoothness], packedTextures[(int)IndicesPBR.Normal]);

                // Uses the platform's default HDR format so emissive values above 1 are kept.
                packedTextures[(int)IndicesPBR.Emissive] = RenderTexture.GetTemporary(resolution, resolution, depth, SystemInfo.GetGraphicsFormat(DefaultFormat.HDR));
                TextureUtilities.PackTexture(renderTextures[(int)Drawer.TextureIndices.EmissiveGiLighting], packedTextures[(int)IndicesPBR.Emissive], 6, commonMaterial);

                packedTextures[(int)IndicesPBR.Opacity] = RenderTexture.GetTemporary(resolution, resolution, depth, GraphicsFormat.R8G8B8A8_UNorm);
                TextureUtilities.PackTexture(renderTextures[(int)Drawer.TextureIndices.All], packedTextures[(int)IndicesPBR.Opacity], 7, commonMaterial);

                packedTextures[(int)IndicesPBR.Depth] = RenderTexture.GetTemporary(resolution, resolution, depth, RenderTextureFormat.ARGBHalf);
                // Source and target are the same fresh temporary here, with the Depth layer as the
                // extra input.
                TextureUtilities.PackTexture(packedTextures[(int)IndicesPBR.Depth], packedTextures[(int)IndicesPBR.Depth], 8, commonMaterial, renderTextures[(int)Drawer.TextureIndices.Depth]);

                // Both materials are destroyed here on success, and in the catch block on failure.
                UnityEngine.Object.DestroyImmediate(commonMaterial);
                UnityEngine.Object.DestroyImmediate(URPMaterial);
            }
            catch(Exception ex)
            {
                UnityEngine.Object.DestroyImmediate(commonMaterial);
                UnityEngine.Object.DestroyImmediate(URPMaterial);
                // Only the packed textures are released on failure; the original textures stay in
                // renderTextures.
                foreach (var texture in packedTextures)
                    RenderTexture.ReleaseTemporary(texture);
                drawer.Dispose();
                throw ex;
            }

            // The original layers are released only after every pack has succeeded, and the packed
            // set then replaces them.
            foreach (var texture in renderTextures)
            {
                RenderTexture.ReleaseTemporary(texture);
            }
            renderTextures = packedTextures;
        }


        /// <summary>
        /// Nulls the array after releasing it, so a second Dispose or later enumeration would hit a
        /// null array.
        /// </summary>
        public void Dispose()
        {
            foreach (var texture in renderTextures)
            {
                RenderTexture.ReleaseTemporary(texture);
            }
            renderTextures = null;
        }

        /// <summary>
        /// Enumerates whichever array is current, so after PackToPBR it yields the eight packed
        /// maps in IndicesPBR order.
        /// </summary>
        public IEnumerator<RenderTexture> GetEnumerator()
        {
            return ((IEnumerable<RenderTexture>)renderTextures).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return renderTextures.GetEnumerator();
        }
    }
}
