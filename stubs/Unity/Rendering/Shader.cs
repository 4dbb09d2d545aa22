// Stand-in for the engine's Shader: a registry of named built-in shaders (properties with defaults, passes, tags), property ids, globals.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    internal sealed class ShaderProp
    {
        public string Name; public char Kind; public Vector4 Vec; public float Float;   // Kind: C colour, V vector, F float, R range, T texture
    }

    internal sealed class ShaderDef
    {
        public string Name, MainColor = "_Color", MainTex = "_MainTex";
        public int Queue = 2000;
        public string[] Passes;
        public List<ShaderProp> Props = new List<ShaderProp>();

        // props: "name:kind=default" separated by spaces (texture defaults are names, read as 0).
        public ShaderDef(string name, string passes, string props)
        {
            Name = name; Passes = passes.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            foreach (var p in props.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                int c = p.IndexOf(':'), e = p.IndexOf('=');
                var prop = new ShaderProp { Name = p.Substring(0, c), Kind = p[c + 1] };
                var f = Array.ConvertAll(p.Substring(e + 1).Split(','), v => float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var x) ? x : 0f);
                if (prop.Kind == 'C' || prop.Kind == 'V') prop.Vec = new Vector4(f[0], f[1], f[2], f[3]); else prop.Float = f[0];
                Props.Add(prop);
            }
        }
        public ShaderProp Find(string name) => Props.Find(p => p.Name == name);

        const string StdCommon = "_Color:C=1,1,1,1 _MainTex:T=white _Cutoff:R=0.5 _Glossiness:R=0.5 ";
        const string StdRest = "_BumpMap:T=bump _ParallaxMap:T=black " +
            "_OcclusionMap:T=white _EmissionColor:C=0,0,0,1 _EmissionMap:T=white _DetailMask:T=white _DetailAlbedoMap:T=grey " +
            "_DetailNormalMap:T=bump _Mode:F=0";
        const string StdPasses = "FORWARD FORWARD_DELTA SHADOWCASTER DEFERRED META";
        const string Packer = "_MainTex:T=white _SecondTex:T=white";

        // The built-in shaders and the shaders the SDK and game ask for by name.
        public static ShaderDef Builtin(string name) => name switch
        {
            "Standard" => new ShaderDef(name, StdPasses, StdCommon + "_Metallic:R=0 _MetallicGlossMap:T=white " + StdRest),
            "Standard (Specular setup)" => new ShaderDef(name, StdPasses, StdCommon + "_SpecColor:C=0.2,0.2,0.2,1 _SpecGlossMap:T=white " + StdRest),
            "Evnotec/CommonPacker" => new ShaderDef(name, "P0 P1 P2 P3 P4 P5 P6 P7 P8", Packer),
            "Evnotec/URPPacker" => new ShaderDef(name, "P0 P1", Packer),
            "Evnotec/BuiltInPacker" => new ShaderDef(name, "P0 P1", Packer),
            "Evnotec/ImpostorPacker" => new ShaderDef(name, "P0 P1 P2 P3 P4 P5 P6 P7 P8", Packer + " _Factor:F=0 _Frames:F=16 _DilateAlpha:F=0"),
            "Shader Graphs/ImpostorGraph" => new ShaderDef(name, "UniversalForward GBuffer ShadowCaster DepthOnly DepthNormals Meta",
                "_Clip:R=0.5 _ImpostorAlbedoOcclusion:T=white _ImpostorMetallicSmoothness:T=white _ImpostorNormals:T=bump _ImpostorEmission:T=black " +
                "_ImpostorDepth:T=white _FullOcta:F=1 _PreciseMesh:F=0 _ImpostorFramesCount:F=16 _OctahedronDiameter:F=1") { MainTex = "_ImpostorAlbedoOcclusion" },
            _ => null
        };
    }

    public sealed class Shader : Object
    {
        internal readonly ShaderDef Def;
        Shader(ShaderDef def) { Def = def; name = def.Name; }

        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        static readonly List<string> s_names = new List<string> { "" };

        // Returns null for a name that is not a known shader, as the engine does.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            lock (s_shaders)
            {
                if (s_shaders.TryGetValue(name, out var s) && s != null) return s;
                // Only the names listed in ShaderDef.Builtin resolve here and any other name gives
                // null, whereas Unity's Shader.Find also finds other shaders that are in the
                // project or the build.
                var def = ShaderDef.Builtin(name);
                if (def == null) return null;
                return s_shaders[name] = new Shader(def);
            }
        }

        public static int PropertyToID(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            lock (s_ids)
            {
                if (!s_ids.TryGetValue(name, out var id)) { id = s_names.Count; s_names.Add(name); s_ids[name] = id; }
                return id;
            }
        }
        internal static string IDToName(int id) { lock (s_ids) return id > 0 && id < s_names.Count ? s_names[id] : null; }

        /// <summary>
        /// Every shader here reports 2000, since no Builtin entry changes Queue from its default;
        /// in Unity the value comes from the shader's own Queue tag.
        /// </summary>
        public int renderQueue => Def.Queue;
        internal int FindPass(string pass) => Array.FindIndex(Def.Passes, p => string.Equals(p, pass, StringComparison.OrdinalIgnoreCase));
    }
}
