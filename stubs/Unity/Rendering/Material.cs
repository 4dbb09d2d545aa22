// Stand-in for the engine's Material: named properties (floats, colours, textures with scale/offset) over the shader's defaults, keywords, render queue, passes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        sealed class Props
        {
            public Dictionary<int, float> F = new Dictionary<int, float>();
            public Dictionary<int, Vector4> V = new Dictionary<int, Vector4>();
            public Dictionary<int, Texture> T = new Dictionary<int, Texture>();
            public Dictionary<int, Vector4> ST = new Dictionary<int, Vector4>();
            public List<string> Keywords = new List<string>();
            public Props Clone() => new Props { F = new(F), V = new(V), T = new(T), ST = new(ST), Keywords = new(Keywords) };
        }

        Shader _shader;
        Props _p = new Props();
        int _owner;   // instance id owning _p: a copy made by Instantiate clones it on first write
        int _queue = -1;

        public Material(Shader shader)
        {
            if (shader == null) throw new ArgumentNullException(nameof(shader));
            _shader = shader; _owner = GetInstanceID();
        }
        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            _shader = source._shader; _p = source._p.Clone(); _queue = source._queue; _owner = GetInstanceID();
            name = source.name; enableInstancing = source.enableInstancing;
        }

        Props OwnProps()
        {
            int id = GetInstanceID();
            if (_owner != id) { _p = _p.Clone(); _owner = id; }
            return _p;
        }
        ShaderDef Def => _shader?.Def;
        ShaderProp Decl(int id) { var n = Shader.IDToName(id); return n == null ? null : Def?.Find(n); }
        static int ID(string name) => Shader.PropertyToID(name);

        public Shader shader { get => _shader; set { if (value != null) _shader = value; } }
        public bool enableInstancing { get; set; }
        public int renderQueue { get => _queue >= 0 ? _queue : _shader.renderQueue; set => _queue = value; }
        public Color color { get => GetColor(Def.MainColor); set => SetColor(Def.MainColor, value); }
        public Texture mainTexture { get => GetTexture(Def.MainTex); set => SetTexture(Def.MainTex, value); }

        // SetInt stores a float, as the engine does.
        public void SetFloat(string name, float value) => OwnProps().F[ID(name)] = value;
        public void SetInt(string name, int value) => SetFloat(name, value);
        public float GetFloat(string name) { int id = ID(name); return _p.F.TryGetValue(id, out var f) ? f : Decl(id)?.Float ?? 0f; }

        public void SetColor(string name, Color value) => OwnProps().V[ID(name)] = new Vector4(value.r, value.g, value.b, value.a);
        public Color GetColor(string name)
        {
            int id = ID(name);
            var v = _p.V.TryGetValue(id, out var c) ? c : Decl(id)?.Vec ?? default;
            return new Color(v.x, v.y, v.z, v.w);
        }

        public void SetTexture(string name, Texture value) => SetTexture(ID(name), value);
        public void SetTexture(int nameID, Texture value) => OwnProps().T[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(ID(name));
        public Texture GetTexture(int nameID) => _p.T.TryGetValue(nameID, out var t) && t != null ? t : null;
        Vector4 ST(string name) => _p.ST.TryGetValue(ID(name), out var v) ? v : new Vector4(1f, 1f, 0f, 0f);
        public void SetTextureOffset(string name, Vector2 value) { var s = ST(name); OwnProps().ST[ID(name)] = new Vector4(s.x, s.y, value.x, value.y); }
        public void SetTextureScale(string name, Vector2 value) { var s = ST(name); OwnProps().ST[ID(name)] = new Vector4(value.x, value.y, s.z, s.w); }
        public Vector2 GetTextureOffset(string name) { var s = ST(name); return new Vector2(s.z, s.w); }
        public Vector2 GetTextureScale(string name) { var s = ST(name); return new Vector2(s.x, s.y); }

        // The shader's texture properties in declaration order, then textures set on the material that the shader does not declare.
        public int[] GetTexturePropertyNameIDs()
        {
            var ids = new List<int>();
            if (Def != null) foreach (var p in Def.Props) if (p.Kind == 'T') ids.Add(ID(p.Name));
            foreach (var id in _p.T.Keys) if (!ids.Contains(id)) ids.Add(id);
            return ids.ToArray();
        }
        public string[] GetTexturePropertyNames() => Array.ConvertAll(GetTexturePropertyNameIDs(), Shader.IDToName);

        // Declared by the shader, or set on this material.
        public bool HasProperty(string name)
        {
            int id = ID(name);
            return Decl(id) != null || _p.F.ContainsKey(id) || _p.V.ContainsKey(id) || _p.T.ContainsKey(id);
        }

        public void EnableKeyword(string keyword) { if (!_p.Keywords.Contains(keyword)) OwnProps().Keywords.Add(keyword); }
        public int FindPass(string passName) => _shader.FindPass(passName);
    }
}
