/*
 * Holds the result of baking one material into PBR channels, where each channel is either a
 * texture or a single constant. Once textures are assigned, SetCoeffsAndColors uses a GPU compute
 * pass to find textures whose pixels all equal their first pixel. It replaces each of those with
 * one color or grayscale coefficient and destroys the texture. The static computeShader must be
 * set before that call, and Dispose destroys whatever textures the fields still hold.
 */
using System;
using UnityEngine.Rendering;

namespace UnityEngine.Evnotec.UnitySDK
{
	using Material = UnityEngine.Material;

	internal class BakedMaterial : IDisposable
	{
		public Material inputMaterial;
		public ColorOrTexture albedo;
		public Texture2D normal;
		public ColorOrTexture emissive;
		public Texture2D ao;
		public CoeffOrTexture roughness;
		public CoeffOrTexture metallic;
		public CoeffOrTexture opacity;

		public static ComputeShader computeShader;

		public class ColorOrTexture
		{
			/// <summary>
			/// Texture is the first member, so a new instance reports Texture until
			/// SetCoeffsAndColors changes it.
			/// </summary>
			public enum Type { Texture, Color }
			public Type type;
			public Texture2D texture;
			public Color color = Color.black;
		}

		public class CoeffOrTexture
		{
			public enum Type { Texture, Coeff }
			public Type type;
			public Texture2D texture;
			public float coeff = 1f;
		}

		public BakedMaterial(Material material = null)
		{
			inputMaterial = material;
			albedo = new ColorOrTexture();
			normal = null;
			emissive = new ColorOrTexture();
			ao = null;
			roughness = new CoeffOrTexture();
			metallic = new CoeffOrTexture();
			opacity = new CoeffOrTexture();
		}

		/// <summary>
		/// Normal and ao are never collapsed, and in the specular workflow metallic always stays a
		/// texture. A collapsed coefficient is the grayscale of the uniform color: a flat (0.5,
		/// 0.5, 0.5) roughness map becomes a coeff of 0.5.
		/// </summary>
		internal void SetCoeffsAndColors(bool specularWorkflow)
		{
			if (TryGetTextureColor(albedo.texture, out var albedoColor))
			{
				albedo.type = ColorOrTexture.Type.Color;
				albedo.color = albedoColor;
				MonoBehaviour.DestroyImmediate(albedo.texture);
			}
			if (TryGetTextureColor(emissive.texture, out var emissiveColor))
			{
				emissive.type = ColorOrTexture.Type.Color;
				emissive.color = emissiveColor;
				MonoBehaviour.DestroyImmediate(emissive.texture);
			}
			if (TryGetTextureColor(roughness.texture, out var roughColor))
			{
				roughness.type = CoeffOrTexture.Type.Coeff;
				roughness.coeff = roughColor.grayscale;
				MonoBehaviour.DestroyImmediate(roughness.texture);
			}
			if (!specularWorkflow && TryGetTextureColor(metallic.texture, out var metalColor))
			{
				metallic.type = CoeffOrTexture.Type.Coeff;
				metallic.coeff = metalColor.grayscale;
				MonoBehaviour.DestroyImmediate(metallic.texture);
			}
			if (TryGetTextureColor(opacity.texture, out var opacityColor))
			{
				opacity.type = CoeffOrTexture.Type.Coeff;
				opacity.coeff = opacityColor.grayscale;
				MonoBehaviour.DestroyImmediate(opacity.texture);
			}
		}

		/// <summary>
		/// Takes pixel (0,0) as the reference and dispatches CSMain with one thread group per
		/// pixel. The single uint in the buffer is zeroed before the dispatch and read back as the
		/// number of matching pixels. A 4x4 texture dispatches 16 groups and returns true only if
		/// the count is 16. Null or zero-size textures return false, with color left black.
		/// </summary>
		private bool TryGetTextureColor(Texture2D texture, out Color color)
		{
			if (computeShader == null && computeShader == null)
				throw new NullReferenceException("ComputeShader need to be set by using Conversions.SetBakeComputeShader");

			color = Color.black;

			if (texture == null)
				return false;
		
			int textureSize = texture.width * texture.height;
			if (textureSize == 0)
				return false;

			color = texture.GetPixel(0, 0);
		
			int kernel = computeShader.FindKernel("CSMain");
			ComputeBuffer resultBuffer = new ComputeBuffer(1, sizeof(uint));
			uint[] equalCountData = new uint[1];
			resultBuffer.SetData(equalCountData);
		
			computeShader.SetVector("reference", color);
			computeShader.SetTexture(kernel, "image", texture);
			computeShader.SetBuffer(kernel, "buffer", resultBuffer);
			computeShader.Dispatch(kernel, texture.width, texture.height, 1);
		
			resultBuffer.GetData(equalCountData);
			uint equalCount = equalCountData[0];
			resultBuffer.Dispose();
		
			if (equalCount != textureSize)
				return false;
		
			return true;
		}

		public void Dispose()
		{
			MonoBehaviour.DestroyImmediate(albedo.texture);
			MonoBehaviour.DestroyImmediate(normal);
			MonoBehaviour.DestroyImmediate(emissive.texture);
			MonoBehaviour.DestroyImmediate(ao);
			MonoBehaviour.DestroyImmediate(roughness.texture);
			MonoBehaviour.DestroyImmediate(metallic.texture);
			MonoBehaviour.DestroyImmediate(opacity.texture);
		}
	}
}
