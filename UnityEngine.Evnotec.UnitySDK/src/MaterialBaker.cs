/*
 * Bakes a material into flat PBR textures by drawing it onto a quad that fills the view through
 * Drawer. Each packed output is then turned into a Texture2D on a BakedMaterial. An orthographic
 * camera on +Z frames the quad exactly, so the result covers the quad's whole UV range. The drawer
 * and the quad are destroyed on both success and failure.
 */
using System;

namespace UnityEngine.Evnotec.UnitySDK
{
	using Material = UnityEngine.Material;

	internal static class MaterialBaker
	{
		/// <summary>
		/// The quad spans -1..1 in X and Y at z=0 and faces +Z. All eight UV channels hold the same
		/// values, so any UV set the material samples covers it fully. U runs from 1 at x=-1 to 0
		/// at x=1.
		/// </summary>
		private static Mesh CreateQuadMesh()
		{
			Vector3[] vertices = new Vector3[4]
			{
				new Vector3(-1.0f, -1.0f),
				new Vector3( 1.0f, -1.0f),
				new Vector3(-1.0f,  1.0f),
				new Vector3( 1.0f,  1.0f)
			};

			Vector3[] normals = new Vector3[4]
			{
				new Vector3(0f,0f,1f),
				new Vector3(0f,0f,1f),
				new Vector3(0f,0f,1f),
				new Vector3(0f,0f,1f)
			};

			int[] indices = new int[6]
			{
			1, 3, 0,
			0, 3, 2
			};

			Vector2[] uv = new Vector2[4]
			{
				new Vector2(1, 0),
				new Vector2(0, 0),
				new Vector2(1, 1),
				new Vector2(0, 1)
			};

			Mesh mesh = new Mesh
			{
				vertices = vertices,
				triangles = indices,
				normals = normals,
				uv = uv,
				uv2 = uv,
				uv3 = uv,
				uv4 = uv,
				uv5 = uv,
				uv6 = uv,
				uv7 = uv,
				uv8 = uv,
				subMeshCount = 1
			};
			mesh.RecalculateBounds();
			mesh.MarkModified();

			return mesh;
		}

		/// <summary>
		/// A null material returns defaults without any rendering. A resolution of -1 picks the
		/// largest width or height among the material's textures, at least 2: textures of 512x256
		/// and 300x1024 give 1024.
		/// </summary>
		internal static BakedMaterial Run(Material inputMaterial, int textureResolution = -1, bool specularWorkflow = false)
		{
			var bakedMaterial = new BakedMaterial(inputMaterial);

			if (inputMaterial == null)
				return bakedMaterial;

			if (textureResolution == -1)
			{
				textureResolution = 2;
				foreach (var id in inputMaterial.GetTexturePropertyNameIDs())
				{
					var t = inputMaterial.GetTexture(id);
					if (t == null)
						continue;
					
					if (textureResolution < t.width)
						textureResolution = t.width;
					if (textureResolution < t.height)
						textureResolution = t.height;
				}
			}

			var quad = CreateQuadMesh();

			var matrix = Matrix4x4.identity;

			// Compute mesh cameras
			var cameraPosition = new Vector4(0, 0, 1, 1);
			GetViewProj(matrix, cameraPosition, out var view, out var proj);

			var drawer = new Drawer();
			try
			{
				drawer.AddRenderConstellation(view, proj, new Mesh[] { quad }, new Matrix4x4[] { matrix }, new Material[][] { new Material[] { inputMaterial } });
				drawer.Run(textureResolution);
				// Only one constellation was added, so its output is the first entry.
				var result = drawer.Results[0];
				result.PackToPBR();

				// write results to baked textures
				bakedMaterial.albedo.texture = TextureUtilities.RenderTextureToTexture2D(result[(int)DrawerOutput.IndicesPBR.Albedo], "Albedo", true);
				bakedMaterial.ao = TextureUtilities.RenderTextureToTexture2D(result[(int)DrawerOutput.IndicesPBR.AmbientOcclusion], "AmbientOcclusion", true);
				bakedMaterial.metallic.texture = TextureUtilities.RenderTextureToTexture2D(result[(int)DrawerOutput.IndicesPBR.Metallic], "Metal", true);
				bakedMaterial.normal = TextureUtilities.RenderTextureToTexture2D(result[(int)DrawerOutput.IndicesPBR.Normal], "Normal", true);
				bakedMaterial.opacity.texture = TextureUtilities.RenderTextureToTexture2D(result[(int)DrawerOutput.IndicesPBR.Opacity], "Opacity", true);
				bakedMaterial.roughness.texture = TextureUtilities.RenderTextureToTexture2D(result[(int)DrawerOutput.IndicesPBR.Roughness], "Roughness", true);
				bakedMaterial.emissive.texture = TextureUtilities.RenderTextureToTexture2D(result[(int)DrawerOutput.IndicesPBR.Emissive], "Emissive", true);
				// All conversions finish before drawer.Dispose disposes the outputs they read.
				bakedMaterial.SetCoeffsAndColors(specularWorkflow);
			}
			catch (Exception e)
			{
				drawer.Dispose();
				GameObject.DestroyImmediate(quad);
				throw e;
			}

			drawer.Dispose();
			GameObject.DestroyImmediate(quad);
			return bakedMaterial;
		}

		/// <summary>
		/// The orthographic box -1..1 matches the quad's extent, and the camera at z=1 lies inside
		/// the 0..10 depth range. Scaling Z by -1 turns the inverted camera-to-world matrix into
		/// Unity's view convention, where the camera looks down negative Z.
		/// </summary>
		private static void GetViewProj(Matrix4x4 meshMatrix, Vector4 cameraPosition, out Matrix4x4 view, out Matrix4x4 proj)
		{
			const float zNear = 0.0f;
			const float zFar = 10.0f;
			proj = Matrix4x4.Ortho(-1f, 1f, -1f, 1f, zNear, zFar);

			// Set up camera position and orientation
			var cameraForward = meshMatrix.GetColumn(3) - cameraPosition;
			var cameraSide = Vector3.up;
			Matrix4x4 transformCameraC2W = Matrix4x4.LookAt(cameraPosition, cameraForward, cameraSide);
			var f = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, -1f));

			view = f * transformCameraC2W.inverse;
		}
	}
}
