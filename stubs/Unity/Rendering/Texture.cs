// Stand-in for the engine's textures (Texture, Texture2D, RenderTexture): CPU pixel buffers, rows from the bottom.
using System;
using System.Collections.Generic;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int _w, _h;
        internal PixelFormat _pf = new PixelFormat("RGBA", 1);
        internal bool _srgb;
        Color[] _px;   // null: every pixel holds _fill
        Color _fill;
        int _owner;    // instance id of the object owning _px (a copy made by Instantiate gets its own buffer on first write)

        public virtual int width { get => _w; set => throw new NotSupportedException("Texture.width cannot be set on this texture type"); }
        public virtual int height { get => _h; set => throw new NotSupportedException("Texture.height cannot be set on this texture type"); }
        public TextureWrapMode wrapMode { get => wrapModeU; set { wrapModeU = wrapModeV = value; } }
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public virtual TextureDimension dimension { get => TextureDimension.Tex2D; set => throw new NotSupportedException(); }
        public virtual GraphicsFormat graphicsFormat => _pf.ToGraphics(_srgb);
        public virtual int mipmapCount => 1;
        public virtual bool isReadable => true;

        internal void Alloc(int w, int h, PixelFormat pf)
        {
            if (w < 0 || h < 0) throw new ArgumentException("Texture dimensions must not be negative");
            _w = w; _h = h; _pf = pf; _px = null; _fill = pf.Store(new Color(0f, 0f, 0f, 0f)); _owner = GetInstanceID();
        }
        internal Color Px(int x, int y) => _px == null ? _fill : _px[y * _w + x];
        internal bool Uniform => _px == null;
        internal Color FillColor => _fill;
        static bool Same(Color a, Color b) => a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a;
        internal void Fill(Color c) { _px = null; _fill = _pf.Store(c); _owner = GetInstanceID(); }
        internal Color[] Own()
        {
            int id = GetInstanceID();
            if (_px == null) { _px = new Color[_w * _h]; Array.Fill(_px, _fill); }
            else if (_owner != id) _px = (Color[])_px.Clone();
            _owner = id;
            return _px;
        }
        internal void SetPx(Color[] px, int x, int y, Color c) => px[y * _w + x] = _pf.Store(c);

        // Copies a w*h block of src at (sx,sy) into dst at (dx,dy), clipped to both textures.
        internal static void CopyRegion(Texture src, int sx, int sy, int w, int h, Texture dst, int dx, int dy)
        {
            if (src == null || dst == null) return;
            if (sx < 0) { w += sx; dx -= sx; sx = 0; }
            if (sy < 0) { h += sy; dy -= sy; sy = 0; }
            if (dx < 0) { w += dx; sx -= dx; dx = 0; }
            if (dy < 0) { h += dy; sy -= dy; dy = 0; }
            w = Math.Min(w, Math.Min(src._w - sx, dst._w - dx));
            h = Math.Min(h, Math.Min(src._h - sy, dst._h - dy));
            if (w <= 0 || h <= 0) return;
            if (src.Uniform && dx == 0 && dy == 0 && w == dst._w && h == dst._h) { dst.Fill(src._fill); return; }
            if (src.Uniform && dst.Uniform && Same(dst._fill, dst._pf.Store(src._fill))) return;
            var from = ReferenceEquals(src, dst) ? (Color[])src.Own().Clone() : null;
            var px = dst.Own();
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    dst.SetPx(px, dx + x, dy + y, from != null ? from[(sy + y) * src._w + sx + x] : src.Px(sx + x, sy + y));
        }

        // Whole-texture copy with nearest sampling when sizes differ (what a plain Blit does).
        internal static void Resample(Texture src, Texture dst)
        {
            if (src == null || dst == null || ReferenceEquals(src, dst)) return;
            if (src._w == dst._w && src._h == dst._h) { CopyRegion(src, 0, 0, src._w, src._h, dst, 0, 0); return; }
            if (src.Uniform || src._w == 0 || src._h == 0) { dst.Fill(src._w == 0 || src._h == 0 ? new Color(0f, 0f, 0f, 0f) : src._fill); return; }
            var px = dst.Own();
            for (int y = 0; y < dst._h; y++)
                for (int x = 0; x < dst._w; x++)
                    dst.SetPx(px, x, y, src.Px(Math.Min(src._w - 1, (int)((x + 0.5f) * src._w / dst._w)), Math.Min(src._h - 1, (int)((y + 0.5f) * src._h / dst._h))));
        }
    }

    public class Texture2D : Texture
    {
        int _mips;
        bool _readable = true;
        TextureFormat _format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain ? -1 : 1, linear) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear) { Init(width, height, textureFormat, mipCount); _srgb = !linear; }
        public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags) : this(width, height, format, (flags & TextureCreationFlags.MipChain) != 0 ? -1 : 1, flags) { }
        public Texture2D(int width, int height, GraphicsFormat format, int mipCount, TextureCreationFlags flags)
        {
            Init(width, height, PixelFormat.Of(format).ToTexture(), mipCount);
            _srgb = format.ToString().EndsWith("SRGB");
        }

        void Init(int w, int h, TextureFormat f, int mipCount)
        {
            _format = f;
            Alloc(w, h, PixelFormat.Of(f));
            int full = 1; for (int s = Math.Max(w, h); s > 1; s >>= 1) full++;
            _mips = mipCount < 0 ? full : Math.Max(1, Math.Min(mipCount, full));
        }

        public TextureFormat format => _format;
        public override int mipmapCount => _mips;
        public override bool isReadable => _readable;

        static Texture2D s_white, s_black;
        static Texture2D Solid(ref Texture2D t, string name, Color c)
        {
            if (t == null) { t = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name }; t.Fill(c); }
            return t;
        }
        public static Texture2D whiteTexture => Solid(ref s_white, "UnityWhite", new Color(1f, 1f, 1f, 1f));
        public static Texture2D blackTexture => Solid(ref s_black, "UnityBlack", new Color(0f, 0f, 0f, 0f));

        // Out-of-range coordinates repeat or clamp by the wrap mode.
        public Color GetPixel(int x, int y, int mipLevel = 0)
        {
            if (mipLevel == 0) return _w * _h == 0 ? default : Px(Wrap(x, _w, wrapModeU), Wrap(y, _h, wrapModeV));
            var (w, h, px) = Level(mipLevel);
            return px[Wrap(y, h, wrapModeV) * w + Wrap(x, w, wrapModeU)];
        }
        static int Wrap(int i, int n, TextureWrapMode m) => m == TextureWrapMode.Repeat ? ((i % n) + n) % n : Math.Clamp(i, 0, n - 1);

        // Level 0 is the pixel buffer; higher levels are box-filtered from it on demand.
        (int w, int h, Color[] px) Level(int mip)
        {
            if (mip < 0 || mip >= _mips) throw new ArgumentException("Invalid mip level " + mip);
            int w = _w, h = _h;
            var px = new Color[w * h];
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) px[y * w + x] = Px(x, y);
            for (int l = 0; l < mip; l++)
            {
                int nw = Math.Max(1, w / 2), nh = Math.Max(1, h / 2);
                var n = new Color[nw * nh];
                for (int y = 0; y < nh; y++)
                    for (int x = 0; x < nw; x++)
                    {
                        Color s = new Color(0f, 0f, 0f, 0f); int c = 0;
                        for (int j = 0; j < 2; j++) for (int i = 0; i < 2; i++)
                            {
                                int sx = Math.Min(w - 1, x * 2 + i), sy = Math.Min(h - 1, y * 2 + j);
                                s += px[sy * w + sx]; c++;
                            }
                        n[y * nw + x] = _pf.Store(s / c);
                    }
                w = nw; h = nh; px = n;
            }
            return (w, h, px);
        }

        public Color[] GetPixels(int miplevel = 0) => Level(miplevel).px;
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel = 0)
        {
            var (w, h, px) = Level(miplevel);
            if (x < 0 || y < 0 || x + blockWidth > w || y + blockHeight > h) throw new ArgumentException("Texture rectangle is out of bounds");
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) Array.Copy(px, (y + j) * w + x, r, j * blockWidth, blockWidth);
            return r;
        }
        public Color32[] GetPixels32(int miplevel = 0) => Array.ConvertAll(GetPixels(miplevel), c => (Color32)c);

        public void SetPixel(int x, int y, Color color, int mipLevel = 0)
        {
            if (mipLevel != 0 || x < 0 || y < 0 || x >= _w || y >= _h) return;
            SetPx(Own(), x, y, color);
        }
        public void SetPixels(Color[] colors, int miplevel = 0) => SetPixels(0, 0, _w, _h, colors, miplevel);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel = 0)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            if (miplevel != 0) return;
            if (x < 0 || y < 0 || x + blockWidth > _w || y + blockHeight > _h) throw new ArgumentException("Texture rectangle is out of bounds");
            var px = Own();
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPx(px, x + i, y + j, colors[j * blockWidth + i]);
        }
        public void SetPixels32(Color32[] colors, int miplevel = 0) => SetPixels32(0, 0, _w, _h, colors, miplevel);
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors, int miplevel = 0)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            SetPixels(x, y, blockWidth, blockHeight, Array.ConvertAll(colors, c => (Color)c), miplevel);
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { if (makeNoLongerReadable) _readable = false; }

        // Reads a rectangle of the active RenderTexture (bottom-left origin) into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var src = RenderTexture.active;
            if (src == null) { Debug.LogError("ReadPixels was called to read pixels from system frame buffer, which is not available here"); return; }
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            if (sx < 0 || sy < 0 || sx + w > src.width || sy + h > src.height || destX + w > _w || destY + h > _h)
                Debug.LogError("Trying to read pixel out of bounds");
            CopyRegion(src, sx, sy, w, h, this, destX, destY);
        }

        public bool Reinitialize(int width, int height) => Reinitialize(width, height, _format, _mips > 1);
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) { Init(width, height, format, hasMipMap ? -1 : 1); return true; }
        public bool Resize(int width, int height) => Reinitialize(width, height);

        // Raw data: every mip level, pixels row by row from the bottom, channels in the format's byte order.
        public byte[] GetRawTextureData()
        {
            var bytes = new List<byte>();
            for (int m = 0; m < _mips; m++) foreach (var c in Level(m).px) WritePixel(bytes, c);
            return bytes.ToArray();
        }
        public void LoadRawTextureData(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            int bpp = _pf.BytesPerPixel, need = _w * _h * bpp;
            if (data.Length < need) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            var px = Own();
            for (int i = 0; i < _w * _h; i++) px[i] = _pf.Store(ReadPixel(data, i * bpp));
        }
        void WritePixel(List<byte> b, Color c)
        {
            foreach (var ch in _pf.Layout)
            {
                float v = ch switch { 'R' => c.r, 'G' => c.g, 'B' => c.b, _ => c.a };
                if (_pf.Size == 1) b.Add((byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f));
                else if (_pf.Size == 2) b.AddRange(BitConverter.GetBytes((Half)v));
                else b.AddRange(BitConverter.GetBytes(v));
            }
        }
        Color ReadPixel(byte[] d, int o)
        {
            var c = new Color(0f, 0f, 0f, 1f);
            foreach (var ch in _pf.Layout)
            {
                float v = _pf.Size == 1 ? d[o] / 255f : _pf.Size == 2 ? (float)BitConverter.ToHalf(d, o) : BitConverter.ToSingle(d, o);
                o += _pf.Size;
                if (ch == 'R') c.r = v; else if (ch == 'G') c.g = v; else if (ch == 'B') c.b = v; else c.a = v;
            }
            return c;
        }
    }

    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public int msaaSamples { get; set; }
        public int depthBufferBits { get; set; }
        public GraphicsFormat graphicsFormat { get; set; }
        public RenderTextureFormat colorFormat { get => PixelFormat.Of(graphicsFormat).ToRender(); set => graphicsFormat = RenderTexture.Resolve(value).ToGraphics(false); }
        public TextureDimension dimension { get; set; }
        public bool enableRandomWrite { get; set; }
        public bool useMipMap { get; set; }
        public bool sRGB { get; set; }
        public RenderTextureDescriptor(int width, int height) : this(width, height, RenderTextureFormat.Default, 0) { }
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits = 0)
            : this(width, height, RenderTexture.Resolve(colorFormat).ToGraphics(false), depthBufferBits) { }
        public RenderTextureDescriptor(int width, int height, GraphicsFormat colorFormat, int depthBufferBits)
        {
            this.width = width; this.height = height; graphicsFormat = colorFormat; this.depthBufferBits = depthBufferBits;
            msaaSamples = 1; dimension = TextureDimension.Tex2D; enableRandomWrite = false; useMipMap = false; sRGB = false;
        }
    }

    public class RenderTexture : Texture
    {
        RenderTextureDescriptor _desc;
        bool _created;
        static readonly List<RenderTexture> s_pool = new List<RenderTexture>();
        static RenderTexture s_active;
        static int s_tempCount;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
            : this(new RenderTextureDescriptor(width, height, format, depth) { sRGB = readWrite == RenderTextureReadWrite.sRGB }) { }
        public RenderTexture(int width, int height, int depth, GraphicsFormat format) : this(new RenderTextureDescriptor(width, height, format, depth)) { }
        public RenderTexture(RenderTextureDescriptor desc) { descriptor = desc; }

        internal static PixelFormat Resolve(RenderTextureFormat f) =>
            PixelFormat.Of(f == RenderTextureFormat.Default ? RenderTextureFormat.ARGB32 : f == RenderTextureFormat.DefaultHDR ? RenderTextureFormat.ARGBHalf : f);

        public RenderTextureDescriptor descriptor
        {
            get => _desc;
            set { _desc = value; _srgb = value.sRGB; Alloc(value.width, value.height, PixelFormat.Of(value.graphicsFormat)); }
        }
        public override int width { get => _w; set { var d = _desc; d.width = value; descriptor = d; } }
        public override int height { get => _h; set { var d = _desc; d.height = value; descriptor = d; } }
        public int depth { get => _desc.depthBufferBits; set => _desc.depthBufferBits = value; }
        public RenderTextureFormat format { get => _pf.ToRender(); set { var d = _desc; d.colorFormat = value; descriptor = d; } }
        public override GraphicsFormat graphicsFormat => _desc.graphicsFormat;
        public override TextureDimension dimension { get => _desc.dimension; set => _desc.dimension = value; }
        public bool enableRandomWrite { get => _desc.enableRandomWrite; set => _desc.enableRandomWrite = value; }
        public int antiAliasing { get => _desc.msaaSamples; set => _desc.msaaSamples = value; }
        public bool useMipMap { get => _desc.useMipMap; set => _desc.useMipMap = value; }
        public bool sRGB => _desc.sRGB;

        public bool IsCreated() => _created;
        public bool Create() { _created = true; return true; }
        public void Release() { _created = false; Fill(new Color(0f, 0f, 0f, 0f)); }

        public static RenderTexture active { get => s_active; set => s_active = value; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
            => GetTemporary(new RenderTextureDescriptor(width, height, format, depthBuffer) { sRGB = readWrite == RenderTextureReadWrite.sRGB, msaaSamples = antiAliasing });
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, GraphicsFormat format, int antiAliasing = 1)
            => GetTemporary(new RenderTextureDescriptor(width, height, format, depthBuffer) { msaaSamples = antiAliasing });
        public static RenderTexture GetTemporary(RenderTextureDescriptor desc)
        {
            for (int i = 0; i < s_pool.Count; i++)
            {
                var rt = s_pool[i];
                if (rt == null) { s_pool.RemoveAt(i--); continue; }
                var d = rt._desc;
                if (d.width == desc.width && d.height == desc.height && d.depthBufferBits == desc.depthBufferBits && d.graphicsFormat == desc.graphicsFormat && d.msaaSamples == desc.msaaSamples)
                {
                    s_pool.RemoveAt(i);
                    rt.descriptor = desc;
                    return rt;
                }
            }
            var t = new RenderTexture(desc) { name = "TempBuffer " + (++s_tempCount) + " " + desc.width + "x" + desc.height };
            t.Create();
            return t;
        }
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || s_pool.Contains(temp)) return;
            if (s_active == temp) s_active = null;
            s_pool.Add(temp);
        }

        internal static void ResetStatics() { s_pool.Clear(); s_active = null; s_tempCount = 0; }
    }
}
