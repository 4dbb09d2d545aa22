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
        Vector2[][] _uv = new Vector2[8][];
        int[] _ib = new int[0];
        SubMeshDescriptor[] _sm = { new SubMeshDescriptor(0, 0) };
        Matrix4x4[] _bind = new Matrix4x4[0];
        BoneWeight[] _bw = new BoneWeight[0];
        Bounds _bounds;

        public Mesh() { }

        /// <summary>
        /// Only stored here: no vertex count or index is checked against it, while a UInt16 index
        /// buffer in Unity can address at most 65535 vertices.
        /// </summary>
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public int vertexCount => _v.Length;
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
                    if (_bw.Length > 0) _bw = Resized(_bw, n);
                    var uv = (Vector2[][])_uv.Clone();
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
        public BoneWeight[] boneWeights { get => (BoneWeight[])_bw.Clone(); set => _bw = Attr(value, "boneWeights") ?? _bw; }
        public Matrix4x4[] bindposes { get => (Matrix4x4[])_bind.Clone(); set => _bind = value == null ? new Matrix4x4[0] : (Matrix4x4[])value.Clone(); }

        public Vector2[] uv { get => GetUV(0); set => SetUVs(0, value); }
        public Vector2[] uv2 { get => GetUV(1); set => SetUVs(1, value); }
        public Vector2[] uv3 { get => GetUV(2); set => SetUVs(2, value); }
        public Vector2[] uv4 { get => GetUV(3); set => SetUVs(3, value); }
        public Vector2[] uv5 { get => GetUV(4); set => SetUVs(4, value); }
        public Vector2[] uv6 { get => GetUV(5); set => SetUVs(5, value); }
        public Vector2[] uv7 { get => GetUV(6); set => SetUVs(6, value); }
        public Vector2[] uv8 { get => GetUV(7); set => SetUVs(7, value); }
        Vector2[] GetUV(int ch) => _uv[ch] == null ? new Vector2[0] : (Vector2[])_uv[ch].Clone();
        public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); if (_uv[channel] != null) uvs.AddRange(_uv[channel]); }
        public void SetUVs(int channel, Vector2[] uvs)
        {
            if (channel < 0 || channel > 7) throw new ArgumentException("The uv channel must be in the range 0..7");
            var a = Attr(uvs, "uv");
            if (a == null) return;
            var uv = (Vector2[][])_uv.Clone();
            uv[channel] = a.Length == 0 ? null : a;
            _uv = uv;
        }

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
        void SetSubMesh(int index, SubMeshDescriptor desc)
        {
            if (index < 0 || index >= _sm.Length) throw new IndexOutOfRangeException("Specified sub mesh is out of range. Must be greater or equal to 0 and less than subMeshCount.");
            if (desc.indexStart < 0 || desc.indexCount < 0 || desc.indexStart + desc.indexCount > _ib.Length) throw new ArgumentException("Specified sub mesh index range is out of the index buffer bounds");
            var s = (SubMeshDescriptor[])_sm.Clone(); s[index] = desc; _sm = s;
        }
        public void SetSubMeshes(SubMeshDescriptor[] desc)
        {
            _sm = new SubMeshDescriptor[desc.Length];
            for (int i = 0; i < desc.Length; i++) SetSubMesh(i, desc[i]);
        }

        public MeshTopology GetTopology(int submesh) { if (!CheckSub(submesh, "getting topology")) return MeshTopology.Triangles; return _sm[submesh].topology; }
        public int[] GetIndices(int submesh, bool applyBaseVertex = true)
        {
            if (!CheckSub(submesh, "getting indices")) return new int[0];
            var d = _sm[submesh];
            var r = new int[d.indexCount];
            for (int i = 0; i < r.Length; i++) r[i] = _ib[d.indexStart + i] + (applyBaseVertex ? d.baseVertex : 0);
            return r;
        }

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
            if (calculateBounds) RecalculateBounds();
        }

        // ---- recalculation ----
        public void RecalculateBounds()
        {
            var b = new Bounds();
            if (_v.Length > 0)
            {
                Vector3 mn = _v[0], mx = _v[0];
                foreach (var p in _v) { mn = Vector3.Min(mn, p); mx = Vector3.Max(mx, p); }
                b.SetMinMax(mn, mx);
            }
            _bounds = b;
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
        public void RecalculateNormals()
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

        public void RecalculateTangents()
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

        /// <summary>
        /// keepVertexLayout is ignored, so every attribute array is emptied either way, whereas
        /// Unity keeps the vertex attribute layout when it is true.
        /// </summary>
        public void Clear(bool keepVertexLayout = true)
        {
            _v = new Vector3[0]; _n = new Vector3[0]; _t = new Vector4[0]; _uv = new Vector2[8][];
            _bw = new BoneWeight[0]; _ib = new int[0]; _sm = new[] { new SubMeshDescriptor(0, 0) }; _bounds = new Bounds();
        }
        /// <summary>
        /// Empty in this stub, whereas Unity uses this call to tell renderers that the mesh
        /// geometry changed.
        /// </summary>
        public void MarkModified() { }
        /// <summary>
        /// Does nothing here, so the mesh stays readable whatever markNoLongerReadable is; Unity
        /// uploads the data to the graphics API and, when the flag is true, frees the CPU-side copy
        /// so the arrays can no longer be read.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }
    }
}
