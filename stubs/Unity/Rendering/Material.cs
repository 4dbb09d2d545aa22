// Stand-in for the engine's Material: named properties (floats, ints, colours/vectors, textures with scale/offset, matrices), keywords, tags, render queue, passes.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Material : Object
    {
        sealed class Props
        {
            public Dictionary<int, float> F = new Dictionary<int, float>();
            public Dictionary<int, int> I = new Dictionary<int, int>();
            public Dictionary<int, Vector4> V = new Dictionary<int, Vector4>();
            public Dictionary<int, Texture> T = new Dictionary<int, Texture>();
            public Dictionary<int, Vector4> ST = new Dictionary<int, Vector4>();
            public List<string> Keywords = new List<string>();
            public Dictionary<string, string> Tags = new Dictionary<string, string>();
            public Props Clone() => new Props
            {
                F = new(F), I = new(I), V = new(V), T = new(T), ST = new(ST), Keywords = new(Keywords), Tags = new(Tags)
            };
        }

        Shader _shader;
        Props _p = new Props();
        int _owner;   // instance id owning _p: a shallow copy made by Instantiate clones it on first write
        int _queue = -1;

        public Material(Shader shader)
        {
            if (shader == null) throw new ArgumentNullException(nameof(shader));
            _shader = shader; name = ""; _owner = GetInstanceID();
        }
        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            _shader = source._shader; _p = source._p.Clone(); _queue = source._queue; _owner = GetInstanceID();
            name = source.name; enableInstancing = source.enableInstancing; doubleSidedGI = source.doubleSidedGI; globalIlluminationFlags = source.globalIlluminationFlags;
        }

        Props W()
        {
            int id = GetInstanceID();
            if (_owner != id) { _p = _p.Clone(); _owner = id; }
            return _p;
        }
        ShaderDef Def => _shader == null ? null : _shader.Def;
        ShaderProp Decl(int id) { var n = Shader.IDToName(id); return n == null ? null : Def?.Find(n); }
        static int ID(string name) => Shader.PropertyToID(name);

        public Shader shader { get => _shader; set { if (value != null) _shader = value; } }
        public bool enableInstancing { get; set; }
        public bool doubleSidedGI { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        public int renderQueue { get => _queue >= 0 ? _queue : (_shader != null ? _shader.renderQueue : 2000); set => _queue = value; }

        public Color color { get => GetColor(Def?.MainColor ?? "_Color"); set => SetColor(Def?.MainColor ?? "_Color", value); }
        public Texture mainTexture { get => GetTexture(Def?.MainTex ?? "_MainTex"); set => SetTexture(Def?.MainTex ?? "_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset(Def?.MainTex ?? "_MainTex"); set => SetTextureOffset(Def?.MainTex ?? "_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale(Def?.MainTex ?? "_MainTex"); set => SetTextureScale(Def?.MainTex ?? "_MainTex", value); }

        // ---- floats / ints ----
        public void SetFloat(string name, float value) => SetFloat(ID(name), value);
        public void SetFloat(int nameID, float value) => W().F[nameID] = value;
        public float GetFloat(string name) => GetFloat(ID(name));
        public float GetFloat(int nameID) => _p.F.TryGetValue(nameID, out var f) ? f : _p.I.TryGetValue(nameID, out var i) ? i : Decl(nameID)?.Float ?? 0f;
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => (int)GetFloat(nameID);
        public void SetInteger(string name, int value) => SetInteger(ID(name), value);
        public void SetInteger(int nameID, int value) => W().I[nameID] = value;
        public int GetInteger(string name) => GetInteger(ID(name));
        public int GetInteger(int nameID) => _p.I.TryGetValue(nameID, out var i) ? i : (int)GetFloat(nameID);

        // ---- colours / vectors (one slot, as in the engine) ----
        public void SetColor(string name, Color value) => SetColor(ID(name), value);
        public void SetColor(int nameID, Color value) => W().V[nameID] = new Vector4(value.r, value.g, value.b, value.a);
        public Color GetColor(string name) => GetColor(ID(name));
        public Color GetColor(int nameID) { var v = GetVector(nameID); return new Color(v.x, v.y, v.z, v.w); }
        public void SetVector(string name, Vector4 value) => SetVector(ID(name), value);
        public void SetVector(int nameID, Vector4 value) => W().V[nameID] = value;
        public Vector4 GetVector(string name) => GetVector(ID(name));
        public Vector4 GetVector(int nameID) => _p.V.TryGetValue(nameID, out var v) ? v : Decl(nameID)?.Vec ?? default;

        // ---- textures ----
        public void SetTexture(string name, Texture value) => SetTexture(ID(name), value);
        public void SetTexture(int nameID, Texture value) => W().T[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(ID(name));
        public Texture GetTexture(int nameID) => _p.T.TryGetValue(nameID, out var t) && t != null ? t : null;
        Vector4 ST(int id) => _p.ST.TryGetValue(id, out var v) ? v : new Vector4(1f, 1f, 0f, 0f);
        public void SetTextureOffset(string name, Vector2 value) => SetTextureOffset(ID(name), value);
        public void SetTextureOffset(int nameID, Vector2 value) { var s = ST(nameID); W().ST[nameID] = new Vector4(s.x, s.y, value.x, value.y); }
        public void SetTextureScale(string name, Vector2 value) => SetTextureScale(ID(name), value);
        public void SetTextureScale(int nameID, Vector2 value) { var s = ST(nameID); W().ST[nameID] = new Vector4(value.x, value.y, s.z, s.w); }
        public Vector2 GetTextureOffset(string name) => GetTextureOffset(ID(name));
        public Vector2 GetTextureOffset(int nameID) { var s = ST(nameID); return new Vector2(s.z, s.w); }
        public Vector2 GetTextureScale(string name) => GetTextureScale(ID(name));
        public Vector2 GetTextureScale(int nameID) { var s = ST(nameID); return new Vector2(s.x, s.y); }

        // The shader's texture properties in declaration order, then textures set on the material that the shader does not declare.
        public int[] GetTexturePropertyNameIDs()
        {
            var ids = new List<int>();
            if (Def != null) foreach (var p in Def.Props) if (p.Type == ShaderPropertyType.Texture) ids.Add(ID(p.Name));
            foreach (var id in _p.T.Keys) if (!ids.Contains(id)) ids.Add(id);
            return ids.ToArray();
        }
        public string[] GetTexturePropertyNames() => Array.ConvertAll(GetTexturePropertyNameIDs(), Shader.IDToName);
        public void GetTexturePropertyNames(List<string> outNames) { outNames.Clear(); outNames.AddRange(GetTexturePropertyNames()); }

        // ---- property queries: declared by the shader, or set on this material ----
        public bool HasProperty(string name) => HasProperty(ID(name));
        public bool HasProperty(int nameID) => Decl(nameID) != null || _p.F.ContainsKey(nameID) || _p.I.ContainsKey(nameID) || _p.V.ContainsKey(nameID) || _p.T.ContainsKey(nameID);
        bool Has(int id, bool set, params ShaderPropertyType[] types) { var d = Decl(id); return set || (d != null && Array.IndexOf(types, d.Type) >= 0); }
        public bool HasFloat(string name) => HasFloat(ID(name));
        public bool HasFloat(int nameID) => Has(nameID, _p.F.ContainsKey(nameID), ShaderPropertyType.Float, ShaderPropertyType.Range);
        public bool HasColor(string name) { int id = ID(name); return Has(id, _p.V.ContainsKey(id), ShaderPropertyType.Color); }
        public bool HasTexture(string name) => HasTexture(ID(name));
        public bool HasTexture(int nameID) => Has(nameID, _p.T.ContainsKey(nameID), ShaderPropertyType.Texture);

        // ---- keywords, tags, passes ----
        public void EnableKeyword(string keyword) { if (!_p.Keywords.Contains(keyword)) W().Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { if (_p.Keywords.Contains(keyword)) W().Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) => _p.Keywords.Contains(keyword);
        public string[] shaderKeywords
        {
            get => _p.Keywords.ToArray();
            set { var p = W(); p.Keywords.Clear(); if (value != null) foreach (var k in value) if (!p.Keywords.Contains(k)) p.Keywords.Add(k); }
        }
        public void SetOverrideTag(string tag, string val) { if (string.IsNullOrEmpty(val)) W().Tags.Remove(tag); else W().Tags[tag] = val; }
        public string GetTag(string tag, bool searchFallbacks) => GetTag(tag, searchFallbacks, "");
        public string GetTag(string tag, bool searchFallbacks, string defaultValue)
            => _p.Tags.TryGetValue(tag, out var v) ? v : Def != null && Def.Tags.TryGetValue(tag, out var s) ? s : defaultValue;

        public int passCount => _shader != null ? _shader.passCount : 0;
        public int FindPass(string passName) => _shader != null ? _shader.FindPass(passName) : -1;
        public bool SetPass(int pass) => pass >= 0 && pass < passCount;

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) throw new ArgumentNullException(nameof(mat));
            _p = mat._p.Clone(); _owner = GetInstanceID();
        }
    }
}
