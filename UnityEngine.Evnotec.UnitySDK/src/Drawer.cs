/*
 * Renders meshes into square G-buffer render textures from given view and projection matrices.
 * Callers queue constellations with AddRenderConstellation, call Run once, then read Results,
 * where entry k holds the targets of the k-th constellation. G-buffer draws are recorded into one
 * command buffer that runs at the end of Run, while opacity is rendered at once with a temporary
 * camera. The scene skybox is saved on first use and cleared during opacity renders. Only Dispose
 * restores it, and Dispose also disposes every output.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace UnityEngine.Evnotec.UnitySDK
{
	using Material = UnityEngine.Material;

	internal class Drawer : IDisposable
	{
		internal enum TextureIndices
		{
			AlbedoMaterialFlags, SpecularOcclusion, NormalsSmoothness, EmissiveGiLighting, Depth, All
		}

		/// <summary>
		/// Layer that isolates the temporary opacity mesh: the camera's culling mask, 1 &lt;&lt; 5
		/// = 32, sees only this layer.
		/// </summary>
		private const int CAMERA_LAYER = 5;

		public ProgressReporter progressReporter = new ProgressReporter();

		private CommandBuffer commandBuffer;
		private RenderTargetIdentifier[] rtIDs;
		private Material skybox;
		private List<RenderConstellation> renderConstellations;
		private bool initialized = false;

		private List<DrawerOutput> results;
		public List<DrawerOutput> Results { get => results; }

		/// <summary>
		/// meshes, transforms and materials are parallel arrays: mesh i is drawn at transforms[i]
		/// with each material in materials[i], and material j is applied to submesh j.
		/// </summary>
		private struct RenderConstellation
		{
			internal Matrix4x4 view;
			internal Matrix4x4 proj;
			internal Mesh[] meshes;
			internal Matrix4x4[] transforms;
			internal Material[][] materials;
		}

		private void Initialize()
		{
			results = new List<DrawerOutput>();
			renderConstellations = new List<RenderConstellation>();
			commandBuffer = new CommandBuffer();
			skybox = RenderSettings.skybox;
			initialized = true;
		}

		internal void AddRenderConstellation(Matrix4x4 view, Matrix4x4 proj, Mesh[] meshes, Matrix4x4[] transforms, Material[][] materials)
		{
			if (meshes.Length != transforms.Length || transforms.Length != materials.Length)
				throw new Exception("Lists need to be of equal length!");

			if (!initialized)
				Initialize();

			var rc = new RenderConstellation();
			rc.view = view;
			rc.proj = proj;
			rc.meshes = meshes;
			rc.transforms = transforms;
			rc.materials = materials;
			renderConstellations.Add(rc);
		}

		/// <summary>
		/// Throws when nothing was queued. depth is the depth-buffer bit count passed to every
		/// temporary render texture.
		/// </summary>
		internal void Run(int resolution, bool renderOpacity = true, int depth = 32)
		{
			if (renderConstellations.Count == 0)
				throw new ArgumentException("No render constellations added!");

			progressReporter.Report(0f,"Rendering...");
			foreach (var rc in renderConstellations)
			{
				var result = SetCurrentRenderTarget(resolution, depth);
				// update rendering
				rtIDs = new RenderTargetIdentifier[4];
				rtIDs[0] = result[(int)TextureIndices.AlbedoMaterialFlags];
				rtIDs[1] = result[(int)TextureIndices.SpecularOcclusion];
				rtIDs[2] = result[(int)TextureIndices.NormalsSmoothness];
				rtIDs[3] = result[(int)TextureIndices.EmissiveGiLighting];
				// The four color targets are bound together as multiple render targets, in
				// TextureIndices order, with the Depth texture as the depth buffer.
				commandBuffer.SetRenderTarget(rtIDs, result[(int)TextureIndices.Depth]);
				commandBuffer.ClearRenderTarget(true, true, Color.clear, 1.0f);
				commandBuffer.SetViewProjectionMatrices(rc.view, rc.proj);
				// Only the first opacity render of a constellation clears its target, so the
				// opacity texture holds every mesh and material drawn.
				bool clearOpacity = true;
				for (int i = 0; i < rc.meshes.Length; i++)
				{
					// A null mesh is skipped but keeps its index, so later meshes still pair with
					// their own transforms and materials.
					if (rc.meshes[i] == null)
						continue;

					for (int j = 0; j < rc.materials[i].Length; j++)
					{

						if (renderOpacity)
						{
							RenderOpacity(rc.proj, rc.view, rc.meshes[i], rc.transforms[i], rc.materials[i][j], result[(int)TextureIndices.All], clearOpacity);
							clearOpacity = false;
						}

						// The material index doubles as the submesh index, and the pass is looked
						// up by name for each material.
						commandBuffer.DrawMesh(rc.meshes[i], rc.transforms[i], rc.materials[i][j], j, FindDeferredPass(rc.materials[i][j]));

					}
				}
			}

			// Nothing recorded in the command buffer runs before this call, so the opacity renders
			// above happen first.
			Graphics.ExecuteCommandBuffer(commandBuffer);
			progressReporter.Report(1.0f);
		}

		public void Dispose()
		{
			// Restores the skybox saved at initialization, which RenderOpacity sets to null.
			commandBuffer.Dispose(); commandBuffer = null;
			RenderSettings.skybox = skybox;
			renderConstellations.Clear(); renderConstellations = null;
			for (int i = 0; i < results.Count; i++)
			{
				results[i].Dispose();
			}
			results = null;
			initialized = false;
		}

		/// <summary>
		/// Allocates six square temporary textures of resolution x resolution, registers them as
		/// one DrawerOutput in results, and returns it.
		/// </summary>
		private DrawerOutput SetCurrentRenderTarget(int resolution, int depth)
		{
			// The array order below must match TextureIndices.
			var depthTexture = RenderTexture.GetTemporary(resolution, resolution, depth, RenderTextureFormat.Depth);
			var albedoMaterialFlags = RenderTexture.GetTemporary(resolution, resolution, depth, RenderTextureFormat.ARGB32);
			var specularOcclusion = RenderTexture.GetTemporary(resolution, resolution, depth, RenderTextureFormat.ARGB32);
			var normalsSmoothness = RenderTexture.GetTemporary(resolution, resolution, depth, RenderTextureFormat.ARGBHalf);
			var emissiveGiLighting = RenderTexture.GetTemporary(resolution, resolution, depth, RenderTextureFormat.DefaultHDR);
			var opacityTexture = RenderTexture.GetTemporary(resolution, resolution, depth, RenderTextureFormat.ARGB32); // all texture for opacity result -5

			var result = new DrawerOutput(this, resolution, depth, new RenderTexture[] { albedoMaterialFlags, specularOcclusion, normalsSmoothness, emissiveGiLighting, depthTexture, opacityTexture });
			results.Add(result);
			return result;
		}

		/// <summary>
		/// Tries the pass names "DEFERRED", "Deferred" and then "GBuffer", and returns -1 when none
		/// exists.
		/// </summary>
		private static int FindDeferredPass(Material material)
		{
			int deferredPass = 0;
		
			deferredPass = material.FindPass("DEFERRED");
			if (deferredPass == -1)
				deferredPass = material.FindPass("Deferred");
			if (deferredPass == -1)
				deferredPass = material.FindPass("GBuffer");

			return deferredPass;
		}

		/// <summary>
		/// Builds a throwaway camera and mesh object, renders the mesh with the given matrices into
		/// target, and destroys both objects, also on failure before rethrowing. When clear is set,
		/// uncovered pixels become magenta. Otherwise earlier content is kept, so several draws add
		/// up.
		/// </summary>
		private void RenderOpacity(Matrix4x4 proj, Matrix4x4 view, Mesh mesh, Matrix4x4 matrix, Material material, RenderTexture target, bool clear)
		{
			var cameraGo = new GameObject("Temp opacity camera");
			var camera = cameraGo.AddComponent<Camera>();
			var meshGo = new GameObject("Temp opacity mesh", typeof(MeshRenderer), typeof(MeshFilter));
			var meshFilter = meshGo.GetComponent<MeshFilter>();

			try
			{
				RenderSettings.skybox = null;
				camera.targetTexture = target;
				camera.backgroundColor = Color.magenta;
				camera.clearFlags = clear ? CameraClearFlags.SolidColor : CameraClearFlags.Nothing;
				camera.projectionMatrix = proj;
				camera.worldToCameraMatrix = view;
				meshFilter.sharedMesh = mesh;
				// The mesh is placed as the G-buffer draw places it.
				meshGo.transform.SetFromLocalMatrix(matrix);
				meshGo.GetComponent<MeshRenderer>().sharedMaterial = material;
				meshGo.gameObject.layer = CAMERA_LAYER;
				camera.cullingMask = 1 << CAMERA_LAYER;
				camera.Render();
				camera.Render();
				camera.targetTexture = null;
			}
			catch(Exception e)
			{
				RenderSettings.skybox = skybox;
				GameObject.DestroyImmediate(cameraGo);
				GameObject.DestroyImmediate(meshGo);
				throw e;
			}

			GameObject.DestroyImmediate(cameraGo);
			GameObject.DestroyImmediate(meshGo);
		}
	}
}
