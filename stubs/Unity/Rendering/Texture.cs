// Stand-in for the engine's textures (Texture, Texture2D, RenderTexture): CPU pixel buffers, rows from the bottom.
using System;
using System.Collections.Generic;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int _w, _h;
        internal PixelFormat _pf = new PixelFormat("RGBA", 1);
        Color[] _px;   // null: every pixel holds _fill
        Color _fill;
        int _owner;    // instance id of the object owning _px (a copy made by Instantiate gets its own buffer on first write)

        public int width => _w;
        public int height => _h;

        internal void Alloc(int w, int h, PixelFormat pf)
        {
            if (w < 0 || h < 0) throw new ArgumentException("Texture dimensions must not be negative");
            _w = w; _h = h; _pf = pf; _px = null; _fill = pf.Store(new Color(0f, 0f, 0f, 0f)); _owner = GetInstanceID();
        }
        internal Color Px(int x, int y) => _px == null ? _fill : _px[y * _w + x];
        internal bool Uniform => _px == null;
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

    // One pixel buffer for CPU and GPU side: Apply uploads nothing, copies and reads see SetPixel at once.
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// mipChain and linear are ignored here, so there is one buffer with no mip levels or
        /// colour-space handling; Unity builds a mip chain and samples linear or sRGB as asked.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) { Alloc(width, height, PixelFormat.Of(textureFormat)); }
        public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags) : this(width, height, PixelFormat.Of(format).ToTexture(), false, false) { }

        // Out-of-range coordinates repeat (the default wrap mode).
        public Color GetPixel(int x, int y) => _w * _h == 0 ? default : Px(((x % _w) + _w) % _w, ((y % _h) + _h) % _h);
        public Color32[] GetPixels32()
        {
            var r = new Color32[_w * _h];
            for (int y = 0; y < _h; y++) for (int x = 0; x < _w; x++) r[y * _w + x] = Px(x, y);
            return r;
        }
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < _w && y < _h) SetPx(Own(), x, y, color);
        }
        public void SetPixels32(Color32[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (colors.Length < _w * _h) throw new ArgumentException("Array size must be at least width*height");
            var px = Own();
            for (int i = 0; i < _w * _h; i++) px[i] = _pf.Store(colors[i]);
        }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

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
    }

    public class RenderTexture : Texture
    {
        int _depth;
        static readonly List<RenderTexture> s_pool = new List<RenderTexture>();
        static int s_tempCount;

        RenderTexture(int width, int height, int depth, PixelFormat pf) { _depth = depth; Alloc(width, height, pf); }

        public RenderTextureFormat format => _pf.ToRender();
        public static RenderTexture active { get; set; }

        /// <summary>
        /// DefaultHDR always becomes ARGBHalf here, while Unity resolves it to the platform's
        /// preferred HDR format.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
            => Temporary(width, height, depthBuffer, PixelFormat.Of(format == RenderTextureFormat.DefaultHDR ? RenderTextureFormat.ARGBHalf : format));
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, GraphicsFormat format) => Temporary(width, height, depthBuffer, PixelFormat.Of(format));
        static RenderTexture Temporary(int w, int h, int depth, PixelFormat pf)
        {
            s_pool.RemoveAll(t => t == null);
            var rt = s_pool.Find(t => t._w == w && t._h == h && t._depth == depth && t._pf.Equals(pf));
            // A reused temporary is cleared to transparent black by Alloc, whereas in Unity its
            // contents are undefined.
            if (rt != null) { s_pool.Remove(rt); rt.Alloc(w, h, pf); return rt; }
            return new RenderTexture(w, h, depth, pf) { name = "TempBuffer " + (++s_tempCount) + " " + w + "x" + h };
        }
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || s_pool.Contains(temp)) return;
            if (active == temp) active = null;
            // Released textures stay pooled until ResetStatics, whereas Unity destroys temporaries
            // that go unused for a few frames.
            s_pool.Add(temp);
        }

        internal static void ResetStatics() { s_pool.Clear(); active = null; s_tempCount = 0; }
    }
}
