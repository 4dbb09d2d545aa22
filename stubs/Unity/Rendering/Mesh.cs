// Stand-in for the engine's Mesh: vertex attributes, one index buffer cut into submeshes, bounds, Recalculate*.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    // Arrays held here are never written in place (each change stores a new array), so a shallow copy made by Instantiate is safe.
    public sealed class Mesh : Object
    {
        Vector3[] _v = new Vector3[0], _n = new Vector3[0];
        Vector4[] _t = new Vector4[0];
        Color[] _c = new Color[0];
        Vector4[][] _uv = new Vector4[8][];
        int[] _ib = new int[0];
        SubMeshDescriptor[] _sm = { new SubMeshDescriptor(0, 0) };
        Matrix4x4[] _bind = new Matrix4x4[0];
        BoneWeight[] _bw = new BoneWeight[0];
        Bounds _bounds;
        bool _readable = true;

        public Mesh() { }

        internal Mesh Duplicate(string newName)
        {
            var m = new Mesh();
            m._v = _v; m._n = _n; m._t = _t; m._c = _c; m._uv = _uv; m._ib = _ib; m._sm = _sm;
            m._bind = _bind; m._bw = _bw; m._bounds = _bounds; m.indexFormat = indexFormat; m.name = newName;
            return m;
        }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public int vertexCount => _v.Length;
        public bool isReadable => _readable;
        public Bounds bounds { get => _bounds; set => _bounds = value; }

        public Vector3[] vertices
        {
            get => (Vector3[])_v.Clone();
            set
            {
                bool first = _v.Length == 0;
                var v = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                if (v.Length != _v.Length)
                {
                    // Changing the vertex count resizes every other vertex attribute.
                    int n = v.Length;
                    if (_n.Length > 0) _n = Resized(_n, n);
                    if (_t.Length > 0) _t = Resized(_t, n);
                    if (_c.Length > 0) _c = Resized(_c, n);
                    if (_bw.Length > 0) _bw = Resized(_bw, n);
                    var uv = (Vector4[][])_uv.Clone();
                    for (int i = 0; i < 8; i++) if (uv[i] != null) uv[i] = Resized(uv[i], n);
                    _uv = uv;
                }
                _v = v;
                if (first) RecalculateBounds();
            }
        }
        static T[] Resized<T>(T[] a, int n) { var r = new T[n]; Array.Copy(a, r, Math.Min(n, a.Length)); return r; }

        T[] Attr<T>(T[] value, string what)
        {
            if (value == null || value.Length == 0) return new T[0];
            if (value.Length != _v.Length)
            {
                Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return null;
            }
            return (T[])value.Clone();
        }
        public Vector3[] normals { get => (Vector3[])_n.Clone(); set => _n = Attr(value, "normals") ?? _n; }
        public Vector4[] tangents { get => (Vector4[])_t.Clone(); set => _t = Attr(value, "tangents") ?? _t; }
        public Color[] colors { get => (Color[])_c.Clone(); set => _c = Attr(value, "colors") ?? _c; }
        public Color32[] colors32 { get => Array.ConvertAll(_c, c => (Color32)c); set => colors = value == null ? null : Array.ConvertAll(value, c => (Color)c); }
        public BoneWeight[] boneWeights { get => (BoneWeight[])_bw.Clone(); set => _bw = Attr(value, "boneWeights") ?? _bw; }
        public Matrix4x4[] bindposes { get => (Matrix4x4[])_bind.Clone(); set => _bind = value == null ? new Matrix4x4[0] : (Matrix4x4[])value.Clone(); }

        public Vector2[] uv { get => GetUV2(0); set => SetUV(0, Widen(value)); }
        public Vector2[] uv2 { get => GetUV2(1); set => SetUV(1, Widen(value)); }
        public Vector2[] uv3 { get => GetUV2(2); set => SetUV(2, Widen(value)); }
        public Vector2[] uv4 { get => GetUV2(3); set => SetUV(3, Widen(value)); }
        public Vector2[] uv5 { get => GetUV2(4); set => SetUV(4, Widen(value)); }
        public Vector2[] uv6 { get => GetUV2(5); set => SetUV(5, Widen(value)); }
        public Vector2[] uv7 { get => GetUV2(6); set => SetUV(6, Widen(value)); }
        public Vector2[] uv8 { get => GetUV2(7); set => SetUV(7, Widen(value)); }
        Vector2[] GetUV2(int ch) => _uv[ch] == null ? new Vector2[0] : Array.ConvertAll(_uv[ch], v => new Vector2(v.x, v.y));
        static Vector4[] Widen(Vector2[] a) => a == null ? null : Array.ConvertAll(a, v => new Vector4(v.x, v.y, 0f, 0f));
        static Vector4[] Widen(Vector3[] a) => a == null ? null : Array.ConvertAll(a, v => new Vector4(v.x, v.y, v.z, 0f));
        void SetUV(int ch, Vector4[] data)
        {
            if (ch < 0 || ch > 7) throw new ArgumentException("The uv channel must be in the range 0..7");
            var a = Attr(data, "uv");
            if (a == null) return;
            var uv = (Vector4[][])_uv.Clone();
            uv[ch] = a.Length == 0 ? null : a;
            _uv = uv;
        }
        public void SetUVs(int channel, Vector2[] uvs) => SetUV(channel, Widen(uvs));
        public void SetUVs(int channel, Vector3[] uvs) => SetUV(channel, Widen(uvs));
        public void SetUVs(int channel, Vector4[] uvs) => SetUV(channel, uvs);
        public void SetUVs(int channel, List<Vector2> uvs) => SetUVs(channel, uvs?.ToArray());
        public void SetUVs(int channel, List<Vector3> uvs) => SetUVs(channel, uvs?.ToArray());
        public void SetUVs(int channel, List<Vector4> uvs) => SetUVs(channel, uvs?.ToArray());
        public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); if (_uv[channel] != null) foreach (var v in _uv[channel]) uvs.Add(new Vector2(v.x, v.y)); }
        public void GetUVs(int channel, List<Vector3> uvs) { uvs.Clear(); if (_uv[channel] != null) foreach (var v in _uv[channel]) uvs.Add(new Vector3(v.x, v.y, v.z)); }
        public void GetUVs(int channel, List<Vector4> uvs) { uvs.Clear(); if (_uv[channel] != null) uvs.AddRange(_uv[channel]); }
        public void GetVertices(List<Vector3> v) { v.Clear(); v.AddRange(_v); }
        public void SetVertices(List<Vector3> v) => vertices = v?.ToArray();
        public void GetNormals(List<Vector3> n) { n.Clear(); n.AddRange(_n); }
        public void SetNormals(List<Vector3> n) => normals = n?.ToArray();
        public void SetColors(List<Color> c) => colors = c?.ToArray();

        // ---- submeshes and indices ----
        public int subMeshCount
        {
            get => _sm.Length;
            set
            {
                if (value < 0) throw new ArgumentException("subMeshCount can't be negative");
                var s = Resized(_sm, value);
                for (int i = _sm.Length; i < value; i++) s[i] = new SubMeshDescriptor(_ib.Length, 0);
                _sm = s;
            }
        }
        bool CheckSub(int submesh, string what)
        {
            if (submesh >= 0 && submesh < _sm.Length) return true;
            Debug.LogError("Failed " + what + ". Submesh index is out of bounds.");
            return false;
        }
        public SubMeshDescriptor GetSubMesh(int index)
        {
            if (index < 0 || index >= _sm.Length) throw new IndexOutOfRangeException("Specified sub mesh is out of range. Must be greater or equal to 0 and less than subMeshCount.");
            return _sm[index];
        }
        public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            if (index < 0 || index >= _sm.Length) throw new IndexOutOfRangeException("Specified sub mesh is out of range. Must be greater or equal to 0 and less than subMeshCount.");
            if (desc.indexStart < 0 || desc.indexCount < 0 || desc.indexStart + desc.indexCount > _ib.Length) throw new ArgumentException("Specified sub mesh index range is out of the index buffer bounds");
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) SubBounds(ref desc);
            var s = (SubMeshDescriptor[])_sm.Clone(); s[index] = desc; _sm = s;
        }
        public void SetSubMeshes(SubMeshDescriptor[] desc, MeshUpdateFlags flags = MeshUpdateFlags.Default) => SetSubMeshes(desc, 0, desc.Length, flags);
        public void SetSubMeshes(List<SubMeshDescriptor> desc, MeshUpdateFlags flags = MeshUpdateFlags.Default) => SetSubMeshes(desc.ToArray(), flags);
        public void SetSubMeshes(SubMeshDescriptor[] desc, int start, int count, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            _sm = new SubMeshDescriptor[count];
            for (int i = 0; i < count; i++) { _sm[i] = new SubMeshDescriptor(0, 0); SetSubMesh(i, desc[start + i], flags); }
        }
        void SubBounds(ref SubMeshDescriptor d)
        {
            int lo = int.MaxValue, hi = -1; bool any = false; Vector3 mn = default, mx = default;
            for (int i = d.indexStart; i < d.indexStart + d.indexCount; i++)
            {
                int k = _ib[i] + d.baseVertex;
                if (k < 0 || k >= _v.Length) continue;
                lo = Math.Min(lo, k); hi = Math.Max(hi, k);
                if (!any) { mn = mx = _v[k]; any = true; } else { mn = Vector3.Min(mn, _v[k]); mx = Vector3.Max(mx, _v[k]); }
            }
            d.firstVertex = any ? lo : 0; d.vertexCount = any ? hi - lo + 1 : 0;
            var b = new Bounds(); if (any) b.SetMinMax(mn, mx); d.bounds = b;
        }

        public MeshTopology GetTopology(int submesh) { if (!CheckSub(submesh, "getting topology")) return MeshTopology.Triangles; return _sm[submesh].topology; }
        public uint GetIndexStart(int submesh) => CheckSub(submesh, "getting index start") ? (uint)_sm[submesh].indexStart : 0u;
        public uint GetIndexCount(int submesh) => CheckSub(submesh, "getting index count") ? (uint)_sm[submesh].indexCount : 0u;
        public uint GetBaseVertex(int submesh) => CheckSub(submesh, "getting base vertex") ? (uint)_sm[submesh].baseVertex : 0u;

        public int[] GetIndices(int submesh, bool applyBaseVertex = true)
        {
            if (!CheckSub(submesh, "getting indices")) return new int[0];
            var d = _sm[submesh];
            var r = new int[d.indexCount];
            for (int i = 0; i < r.Length; i++) r[i] = _ib[d.indexStart + i] + (applyBaseVertex ? d.baseVertex : 0);
            return r;
        }
        public void GetIndices(List<int> indices, int submesh, bool applyBaseVertex = true) { indices.Clear(); indices.AddRange(GetIndices(submesh, applyBaseVertex)); }

        public int[] GetTriangles(int submesh, bool applyBaseVertex = true)
        {
            if (!CheckSub(submesh, "getting triangles")) return new int[0];
            var idx = GetIndices(submesh, applyBaseVertex);
            switch (_sm[submesh].topology)
            {
                case MeshTopology.Triangles: return idx;
                case MeshTopology.Quads:
                    var t = new List<int>();
                    for (int i = 0; i + 3 < idx.Length; i += 4) t.AddRange(new[] { idx[i], idx[i + 1], idx[i + 2], idx[i], idx[i + 2], idx[i + 3] });
                    return t.ToArray();
                default:
                    Debug.LogError("Failed getting triangles. Submesh topology is lines or points.");
                    return new int[0];
            }
        }

        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                for (int i = 0; i < _sm.Length; i++)
                    if (_sm[i].topology == MeshTopology.Triangles || _sm[i].topology == MeshTopology.Quads) all.AddRange(GetTriangles(i));
                return all.ToArray();
            }
            set
            {
                if (!Valid(value ?? new int[0], MeshTopology.Triangles, 0, "triangles")) return;
                _sm = new[] { new SubMeshDescriptor(0, 0) };
                _ib = new int[0];
                SetIndices(value ?? new int[0], MeshTopology.Triangles, 0, true, 0);
            }
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetTriangles(triangles?.ToArray(), submesh, calculateBounds, baseVertex);
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetIndices(indices?.ToArray(), topology, submesh, calculateBounds, baseVertex);
        bool Valid(int[] idx, MeshTopology topology, int baseVertex, string what)
        {
            int per = topology switch { MeshTopology.Triangles => 3, MeshTopology.Quads => 4, MeshTopology.Lines => 2, _ => 1 };
            if (idx.Length % per != 0) { Debug.LogError("Failed setting " + what + ". The number of supplied " + what + " indices must be a multiple of " + per + "."); return false; }
            foreach (var i in idx)
                if (i + baseVertex < 0 || i + baseVertex >= _v.Length)
                {
                    Debug.LogError("Failed setting " + what + ". Some indices are referencing out of bounds vertices. IndexCount: " + idx.Length + ", VertexCount: " + _v.Length);
                    return false;
                }
            return true;
        }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            if (indices == null) throw new ArgumentNullException(nameof(indices));
            if (!CheckSub(submesh, "setting indices") || !Valid(indices, topology, baseVertex, "indices")) return;
            var ib = new List<int>(_ib.Length + indices.Length);
            var sm = (SubMeshDescriptor[])_sm.Clone();
            for (int s = 0; s < sm.Length; s++)
            {
                int start = ib.Count;
                if (s == submesh) { ib.AddRange(indices); sm[s].topology = topology; sm[s].baseVertex = baseVertex; }
                else for (int i = 0; i < sm[s].indexCount; i++) ib.Add(_ib[sm[s].indexStart + i]);
                sm[s].indexStart = start; sm[s].indexCount = ib.Count - start;
            }
            _ib = ib.ToArray(); _sm = sm;
            if (calculateBounds) RecalculateBounds(); else SubBounds(ref _sm[submesh]);
        }

        // ---- recalculation ----
        public void RecalculateBounds(MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            var b = new Bounds();
            if (_v.Length > 0)
            {
                Vector3 mn = _v[0], mx = _v[0];
                foreach (var p in _v) { mn = Vector3.Min(mn, p); mx = Vector3.Max(mx, p); }
                b.SetMinMax(mn, mx);
            }
            _bounds = b;
            var sm = (SubMeshDescriptor[])_sm.Clone();
            for (int i = 0; i < sm.Length; i++) SubBounds(ref sm[i]);
            _sm = sm;
        }

        IEnumerable<(int a, int b, int c)> AllTriangles()
        {
            for (int s = 0; s < _sm.Length; s++)
            {
                if (_sm[s].topology != MeshTopology.Triangles && _sm[s].topology != MeshTopology.Quads) continue;
                var t = GetTriangles(s);
                for (int i = 0; i + 2 < t.Length; i += 3) yield return (t[i], t[i + 1], t[i + 2]);
            }
        }

        // Area-weighted face normals (cross(b-a, c-a), the engine's clockwise front faces) averaged per vertex index.
        public void RecalculateNormals(MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            var n = new Vector3[_v.Length];
            foreach (var (a, b, c) in AllTriangles())
            {
                var f = Vector3.Cross(_v[b] - _v[a], _v[c] - _v[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _n = n;
        }

        public void RecalculateTangents(MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            int count = _v.Length;
            var s = new Vector3[count]; var t = new Vector3[count];
            var uv = _uv[0];
            if (uv != null)
                foreach (var (a, b, c) in AllTriangles())
                {
                    Vector3 e1 = _v[b] - _v[a], e2 = _v[c] - _v[a];
                    float s1 = uv[b].x - uv[a].x, s2 = uv[c].x - uv[a].x, t1 = uv[b].y - uv[a].y, t2 = uv[c].y - uv[a].y;
                    float det = s1 * t2 - s2 * t1;
                    if (Math.Abs(det) < 1e-12f) continue;
                    float r = 1f / det;
                    var sd = (e1 * t2 - e2 * t1) * r; var td = (e2 * s1 - e1 * s2) * r;
                    s[a] += sd; s[b] += sd; s[c] += sd; t[a] += td; t[b] += td; t[c] += td;
                }
            var res = new Vector4[count];
            for (int i = 0; i < count; i++)
            {
                var n = i < _n.Length ? _n[i] : Vector3.up;
                var tan = (s[i] - n * Vector3.Dot(n, s[i])).normalized;
                if (tan.sqrMagnitude < 1e-8f)
                {
                    tan = Vector3.Cross(n, Math.Abs(n.x) < 0.9f ? Vector3.right : Vector3.up).normalized;
                    if (tan.sqrMagnitude < 1e-8f) tan = Vector3.right;
                }
                float w = Vector3.Dot(Vector3.Cross(n, tan), t[i]) < 0f ? -1f : 1f;
                res[i] = new Vector4(tan.x, tan.y, tan.z, w);
            }
            _t = res;
        }

        public void Clear(bool keepVertexLayout = true)
        {
            _v = new Vector3[0]; _n = new Vector3[0]; _t = new Vector4[0]; _c = new Color[0]; _uv = new Vector4[8][];
            _bw = new BoneWeight[0]; _ib = new int[0]; _sm = new[] { new SubMeshDescriptor(0, 0) }; _bounds = new Bounds();
        }
        public void MarkDynamic() { }
        public void MarkModified() { }
        public void UploadMeshData(bool markNoLongerReadable) { if (markNoLongerReadable) _readable = false; }
    }
}

