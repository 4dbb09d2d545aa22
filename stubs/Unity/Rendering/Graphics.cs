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
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest, mat, -1);
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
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
        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight, Texture dst, int dstElement, int dstMip, int dstX, int dstY)
        {
            if (src == null || dst == null) throw new ArgumentNullException(src == null ? nameof(src) : nameof(dst));
            if (srcX < 0 || srcY < 0 || srcX + srcWidth > src.width || srcY + srcHeight > src.height || dstX < 0 || dstY < 0 || dstX + srcWidth > dst.width || dstY + srcHeight > dst.height)
            {
                Debug.LogError("Graphics.CopyTexture called with region out of bounds");
                return;
            }
            if (srcMip == 0 && dstMip == 0) Texture.CopyRegion(src, srcX, srcY, srcWidth, srcHeight, dst, dstX, dstY);
        }

        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
        public static void ExecuteCommandBuffer(CommandBuffer buffer)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            buffer.Execute();
        }

        static void Need(Mesh mesh, Material material)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            if (material == null) throw new ArgumentNullException(nameof(material));
        }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0, MaterialPropertyBlock properties = null, bool castShadows = true, bool receiveShadows = true)
            => Need(mesh, material);
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices)
            => DrawMeshInstanced(mesh, submeshIndex, material, matrices, matrices?.Length ?? 0);
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties = null,
            ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true, int layer = 0, Camera camera = null)
        {
            Need(mesh, material);
            if (matrices == null) throw new ArgumentNullException(nameof(matrices));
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

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> _v = new Dictionary<int, object>();
        public bool isEmpty => _v.Count == 0;
        public void Clear() => _v.Clear();
        public void SetFloat(string name, float value) => _v[Shader.PropertyToID(name)] = value;
        public void SetColor(string name, Color value) => _v[Shader.PropertyToID(name)] = value;
        public void SetTexture(string name, Texture value) => _v[Shader.PropertyToID(name)] = value;
    }

    public enum ComputeBufferType { Default = 0, Raw = 1, Append = 2, Counter = 4, Constant = 8, Structured = 16, IndirectArguments = 256 }

    public sealed class ComputeBuffer : IDisposable
    {
        byte[] _data;
        public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default) { }
        public ComputeBuffer(int count, int stride, ComputeBufferType type)
        {
            if (count <= 0 || stride <= 0) throw new ArgumentException("ComputeBuffer count and stride must be positive");
            this.count = count; this.stride = stride; _data = new byte[count * stride];
        }
        public int count { get; }
        public int stride { get; }
        public bool IsValid() => _data != null;
        public void Release() => _data = null;
        public void Dispose() => Release();

        // Element bytes are copied as laid out in memory (blittable element types), as many as fit in both.
        void Copy(Array a, bool toBuffer)
        {
            int bytes = Math.Min(a.Length * Marshal.SizeOf(a.GetType().GetElementType()), _data.Length);
            var h = GCHandle.Alloc(a, GCHandleType.Pinned);
            try { if (toBuffer) Marshal.Copy(h.AddrOfPinnedObject(), _data, 0, bytes); else Marshal.Copy(_data, 0, h.AddrOfPinnedObject(), bytes); }
            finally { h.Free(); }
        }
        public void SetData(Array data) => Copy(data ?? throw new ArgumentNullException(nameof(data)), true);
        public void GetData(Array data) => Copy(data ?? throw new ArgumentNullException(nameof(data)), false);
    }

    // Kernels are found by name and parameters recorded; Dispatch does nothing (no GPU).
    public sealed class ComputeShader : Object
    {
        readonly List<string> _kernels = new List<string>();
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public ComputeShader() { }   // the engine loads compute shaders as assets; here the host or a test makes one

        public int FindKernel(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Kernel name must not be empty");
            int i = _kernels.IndexOf(name);
            if (i < 0) { _kernels.Add(name); i = _kernels.Count - 1; }
            return i;
        }
        public void GetKernelThreadGroupSizes(int kernelIndex, out uint x, out uint y, out uint z) { x = 8; y = 8; z = 1; }

        void Set(string key, object v) => _values[key] = v;
        public void SetFloat(string name, float val) => Set(name, val);
        public void SetInt(string name, int val) => Set(name, val);
        public void SetVector(string name, Vector4 val) => Set(name, val);
        public void SetTexture(int kernelIndex, string name, Texture texture) => Set(kernelIndex + ":" + name, texture);
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => Set(kernelIndex + ":" + name, buffer);
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
            if (kernelIndex < 0 || kernelIndex >= _kernels.Count) throw new ArgumentException("Kernel index (" + kernelIndex + ") out of range");
        }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
    }

    public static class SystemInfo
    {
        public static GraphicsFormat GetGraphicsFormat(DefaultFormat format) => format switch
        {
            DefaultFormat.HDR => GraphicsFormat.R16G16B16A16_SFloat,
            DefaultFormat.DepthStencil => GraphicsFormat.D32_SFloat_S8_UInt,
            DefaultFormat.Shadow => GraphicsFormat.D16_UNorm,
            _ => GraphicsFormat.R8G8B8A8_SRGB
        };
        public static bool supportsComputeShaders => true;
    }

    // Statics owned by the rendering stand-in; EngineHost.Reset may call this.
    internal static class RenderingStandIn
    {
        public static void Reset()
        {
            RenderTexture.ResetStatics();
            RenderSettings.skybox = null;
            RenderSettings.ambientLight = new Color(0.212f, 0.227f, 0.259f, 1f);
            GraphicsSettings.renderPipelineAsset = null;
        }
    }
}

namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
        internal readonly Texture tex;
        internal readonly BuiltinRenderTextureType type;
        public RenderTargetIdentifier(Texture tex) { this.tex = tex; type = BuiltinRenderTextureType.None; }
        public RenderTargetIdentifier(BuiltinRenderTextureType type) { tex = null; this.type = type; }
        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
        internal RenderTexture Target => tex as RenderTexture ?? (type == BuiltinRenderTextureType.CurrentActive ? RenderTexture.active : null);
    }

    // Records commands; Graphics.ExecuteCommandBuffer runs them: target setup, clears and blits are real, draws leave targets as they are.
    public class CommandBuffer : IDisposable
    {
        readonly List<Action> _cmds = new List<Action>();
        RenderTexture[] _colors = new RenderTexture[0];
        RenderTexture _depth;

        public string name { get; set; } = "";
        public int sizeInBytes => _cmds.Count * 16;
        public void Clear() => _cmds.Clear();
        public void Release() => _cmds.Clear();
        public void Dispose() => Release();
        internal void Execute()
        {
            _colors = RenderTexture.active != null ? new[] { RenderTexture.active } : new RenderTexture[0]; _depth = null;
            foreach (var c in _cmds) c();
        }

        public void SetRenderTarget(RenderTargetIdentifier rt) => SetRenderTarget(new[] { rt }, rt);
        public void SetRenderTarget(RenderTargetIdentifier color, RenderTargetIdentifier depth) => SetRenderTarget(new[] { color }, depth);
        public void SetRenderTarget(RenderTargetIdentifier[] colors, RenderTargetIdentifier depth)
        {
            var cols = (RenderTargetIdentifier[])colors.Clone();
            _cmds.Add(() => { _colors = Array.FindAll(Array.ConvertAll(cols, i => i.Target), t => t != null); _depth = depth.Target; });
        }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1.0f) => _cmds.Add(() =>
        {
            if (clearColor) foreach (var t in _colors) if (!t._pf.Depth) t.Fill(backgroundColor);
            if (clearDepth && _depth != null && _depth._pf.Depth) _depth.Fill(new Color(depth, depth, depth, 1f));
        });
        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            if (material == null) throw new ArgumentNullException(nameof(material));
            if (submeshIndex < 0 || submeshIndex >= Math.Max(1, mesh.subMeshCount)) throw new ArgumentOutOfRangeException(nameof(submeshIndex), "Invalid submesh index " + submeshIndex);
        }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) => _cmds.Add(() => Texture.Resample(source.tex ?? source.Target, dest.Target));
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass = -1) => Blit(source, dest);
    }

    public abstract class RenderPipelineAsset : ScriptableObject
    {
        public virtual Shader defaultShader => null;
        public virtual Material defaultMaterial => null;
    }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset renderPipelineAsset { get; set; }
        public static RenderPipelineAsset defaultRenderPipeline { get => renderPipelineAsset; set => renderPipelineAsset = value; }
    }
}
