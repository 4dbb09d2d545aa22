// Stand-in for the engine's drawing services (Graphics, CommandBuffer, GL, compute, pipeline/render settings): copies are real, draws leave targets as cleared.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        // Blit copies source into dest (nearest sampling when sizes differ); a material's shader is not run. dest becomes the active target.
        public static void Blit(Texture source, RenderTexture dest)
        {
            RenderTexture.active = dest;
            Texture.Resample(source, dest);
        }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
            if (mat == null) throw new ArgumentNullException(nameof(mat));
            Blit(source, dest);
        }

        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src == null || dst == null) throw new ArgumentNullException(src == null ? nameof(src) : nameof(dst));
            if (src.width != dst.width || src.height != dst.height) { Debug.LogError("Graphics.CopyTexture called with mismatching texture sizes (src " + src.width + "x" + src.height + " dst " + dst.width + "x" + dst.height + ")"); return; }
            Texture.CopyRegion(src, 0, 0, src.width, src.height, dst, 0, 0);
        }
        /// <summary>
        /// srcElement and dstElement are ignored in this stub, so every copy reads and writes the
        /// first slice. The engine copies between the given array or cubemap elements.
        /// </summary>
        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight, Texture dst, int dstElement, int dstMip, int dstX, int dstY)
        {
            if (src == null || dst == null) throw new ArgumentNullException(src == null ? nameof(src) : nameof(dst));
            if (srcX < 0 || srcY < 0 || srcX + srcWidth > src.width || srcY + srcHeight > src.height || dstX < 0 || dstY < 0 || dstX + srcWidth > dst.width || dstY + srcHeight > dst.height)
            {
                Debug.LogError("Graphics.CopyTexture called with region out of bounds");
                return;
            }
            // Any nonzero mip level makes this a silent no-op here. The engine copies between the
            // chosen mip levels.
            if (srcMip == 0 && dstMip == 0) Texture.CopyRegion(src, srcX, srcY, srcWidth, srcHeight, dst, dstX, dstY);
        }

        public static void ExecuteCommandBuffer(CommandBuffer buffer)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            buffer.Execute();
        }

        // Drawing is plain: arguments are checked as the engine does, nothing is drawn.
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            if (material == null) throw new ArgumentNullException(nameof(material));
            if (matrices == null) throw new ArgumentNullException(nameof(matrices));
            if (matrices.Length > 1023) throw new ArgumentOutOfRangeException("count", "at most 1023 instances can be drawn at once");
        }
    }

    public static class GL
    {
        // Clears the active render target (what a camera with solid-colour clear leaves in its target).
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1.0f)
        {
            var rt = RenderTexture.active;
            if (rt == null) return;
            if (rt._pf.Depth) { if (clearDepth) rt.Fill(new Color(depth, depth, depth, 1f)); }
            else if (clearColor) rt.Fill(backgroundColor);
        }
    }

    public sealed class ComputeBuffer : IDisposable
    {
        byte[] _data;
        public ComputeBuffer(int count, int stride)
        {
            if (count <= 0 || stride <= 0) throw new ArgumentException("ComputeBuffer count and stride must be positive");
            _data = new byte[count * stride];
        }
        public void Dispose() => _data = null;
        public void SetData(Array data) => Copy(data ?? throw new ArgumentNullException(nameof(data)), true);
        public void GetData(Array data) => Copy(data ?? throw new ArgumentNullException(nameof(data)), false);
        // Element bytes are copied as laid out in memory (blittable element types), as many as fit in both.
        void Copy(Array a, bool toBuffer)
        {
            int bytes = Math.Min(a.Length * Marshal.SizeOf(a.GetType().GetElementType()), _data.Length);
            var h = GCHandle.Alloc(a, GCHandleType.Pinned);
            try { if (toBuffer) Marshal.Copy(h.AddrOfPinnedObject(), _data, 0, bytes); else Marshal.Copy(_data, 0, h.AddrOfPinnedObject(), bytes); }
            finally { h.Free(); }
        }
    }

    // Kernels are found by name and parameters recorded; Dispatch does nothing (no GPU).
    public sealed class ComputeShader : Object
    {
        readonly List<string> _kernels = new List<string>();
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public ComputeShader() { }   // the engine loads compute shaders as assets; here the host or a test makes one

        /// <summary>
        /// Any non-empty name becomes a kernel here, numbered in order of first lookup. The engine
        /// finds only kernels the shader defines, with fixed indices.
        /// </summary>
        public int FindKernel(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Kernel name must not be empty");
            if (!_kernels.Contains(name)) _kernels.Add(name);
            return _kernels.IndexOf(name);
        }
        public void SetVector(string name, Vector4 val) => _values[name] = val;
        public void SetTexture(int kernelIndex, string name, Texture texture) => _values[kernelIndex + ":" + name] = texture;
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => _values[kernelIndex + ":" + name] = buffer;
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
            if (kernelIndex < 0 || kernelIndex >= _kernels.Count) throw new ArgumentException("Kernel index (" + kernelIndex + ") out of range");
        }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// The mapping is fixed in this stub. Any format other than HDR, including depth formats,
        /// gives R8G8B8A8_SRGB. The engine chooses by platform and colour space.
        /// </summary>
        public static GraphicsFormat GetGraphicsFormat(DefaultFormat format) => format switch
        {
            DefaultFormat.HDR => GraphicsFormat.R16G16B16A16_SFloat,
            _ => GraphicsFormat.R8G8B8A8_SRGB
        };
    }

    // Statics owned by the rendering stand-in; EngineHost.Reset calls this.
    internal static class RenderingStandIn
    {
        public static void Reset()
        {
            RenderTexture.ResetStatics();
            RenderSettings.skybox = null;
            GraphicsSettings.renderPipelineAsset = null;
        }
    }
}

namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
        internal readonly RenderTexture rt;
        public RenderTargetIdentifier(Texture tex) { rt = tex as RenderTexture; }
        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
    }

    // Records commands; Graphics.ExecuteCommandBuffer runs them: target setup and clears are real, draws leave targets as they are.
    public class CommandBuffer : IDisposable
    {
        readonly List<Action> _cmds = new List<Action>();
        RenderTexture[] _colors = new RenderTexture[0];
        RenderTexture _depth;

        public void Dispose() => _cmds.Clear();
        internal void Execute()
        {
            _colors = RenderTexture.active != null ? new[] { RenderTexture.active } : new RenderTexture[0]; _depth = null;
            foreach (var c in _cmds) c();
        }

        public void SetRenderTarget(RenderTargetIdentifier[] colors, RenderTargetIdentifier depth)
        {
            var cols = Array.FindAll(Array.ConvertAll(colors, i => i.rt), t => t != null);
            _cmds.Add(() => { _colors = cols; _depth = depth.rt; });
        }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1.0f) => _cmds.Add(() =>
        {
            if (clearColor) foreach (var t in _colors) if (!t._pf.Depth) t.Fill(backgroundColor);
            if (clearDepth && _depth != null && _depth._pf.Depth) _depth.Fill(new Color(depth, depth, depth, 1f));
        });
        /// <summary>
        /// The matrices are dropped in this stub, since no recorded draw renders anything.
        /// </summary>
        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            if (material == null) throw new ArgumentNullException(nameof(material));
            // This check keeps index 0 valid even when mesh.subMeshCount is zero, so DrawMesh on
            // an empty mesh does not throw.
            if (submeshIndex < 0 || submeshIndex >= Math.Max(1, mesh.subMeshCount)) throw new ArgumentOutOfRangeException(nameof(submeshIndex), "Invalid submesh index " + submeshIndex);
        }
    }

    public abstract class RenderPipelineAsset : ScriptableObject
    {
        public virtual Shader defaultShader => null;
    }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset renderPipelineAsset { get; set; }
    }
}
