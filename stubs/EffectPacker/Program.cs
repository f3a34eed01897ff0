// EffectPacker: a stand-in for MonoGame's effect compiler (MGFXC / the content pipeline's
// EffectProcessor), which cannot run here because it needs Windows' HLSL shader compiler.
// Instead of compiling HLSL, it packs hand-written GLSL programs into MonoGame's OpenGL
// effect format (MGFX version 11, profile 0 = OpenGL, as read by MonoGame 3.8.6's
// Effect class) and wraps each one in an .xnb that ContentManager.Load<Effect> reads
// (type reader Microsoft.Xna.Framework.Content.EffectReader, platform 'd' = DesktopGL,
// xnb version 5, uncompressed).
//
// Usage: EffectPacker <sourceDir> <outputDir>
//   Every <name>.glsl in sourceDir becomes <outputDir>/<name>.xnb.
//
// Description format (plain text, one effect per file). Lines starting with '@' are
// directives and are removed from the GLSL; everything else inside a shader section is
// that shader's GLSL source, passed to the driver unchanged. Before the first shader
// section only directives, blank lines and // comments are allowed.
//
//   @param <Name> <type> [= v1 v2 ...]   effect parameter, in order. type is one of
//        float, float2, float3, float4, floatRxC (e.g. float4x4), texture, texture2D,
//        texture3D, textureCube. Optional initial values for the float types.
//   @technique <Name>                   starts a technique
//   @pass <Name> <VertexShader> <FragmentShader>   adds a pass to the last technique
//   @vertex <Name> / @fragment <Name>   starts a shader section
//   Inside a shader section:
//   @uniform <Param> <register>         param is stored from vec4 register <register> of
//        vs_uniforms_vec4[] (vertex) or ps_uniforms_vec4[] (fragment). A floatRxC
//        matrix takes C registers and is stored transposed, exactly as MonoGame's
//        EffectParameter.SetValue(Matrix) leaves it: register i holds column i of the
//        XNA matrix, so in GLSL `v * mat4(r0, r1, r2, r3)` equals HLSL `mul(v, M)`.
//   @sampler <ps_sN|vs_sN> <Param>      sampler uniform bound to texture unit N, fed
//        from the texture parameter <Param> (sampler type from the parameter's type).
//   @attribute <vs_vN> <Usage> <Index>  vertex attribute fed by the vertex element with
//        that VertexElementUsage (Position, Color, TextureCoordinate, Normal, ...) and
//        usage index.
//
// The GLSL must follow the runtime's conventions: `uniform vec4 vs_uniforms_vec4[N];`
// (the constant buffer size is taken from N), `uniform vec4 posFixup;` and MonoGame's
// three posFixup lines at the end of each vertex shader's main().
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

static class EffectPacker
{
    // EffectParameterClass / EffectParameterType / SamplerType / VertexElementUsage values in MonoGame.
    const byte ClassScalar = 0, ClassVector = 1, ClassMatrix = 2, ClassObject = 3;
    const byte TypeSingle = 3;
    static readonly Dictionary<string, byte> TextureTypes = new(StringComparer.OrdinalIgnoreCase)
        { ["texture"] = 5, ["texture1D"] = 6, ["texture2D"] = 7, ["texture3D"] = 8, ["textureCube"] = 9 };
    static readonly string[] Usages = { "Position", "Color", "TextureCoordinate", "Normal", "Binormal", "Tangent",
        "BlendIndices", "BlendWeight", "Depth", "Fog", "PointSize", "Sample", "TessellateFactor" };

    sealed class Param { public string Name = ""; public byte Class, Type, Rows, Cols; public float[]? Values; }
    sealed class Shader
    {
        public string Name = ""; public bool IsVertex; public StringBuilder Code = new();
        public List<(int Param, int Register)> Uniforms = new();
        public List<(string Name, int Slot, int Param)> Samplers = new();
        public List<(string Name, int Usage, int Index)> Attributes = new();
        public int CBuffer = -1;
    }
    sealed class Technique { public string Name = ""; public List<(string Name, string Vs, string Ps)> Passes = new(); }

    static int Main(string[] args)
    {
        if (args.Length != 2) { Console.Error.WriteLine("usage: EffectPacker <sourceDir> <outputDir>"); return 2; }
        Directory.CreateDirectory(args[1]);
        var files = Directory.GetFiles(args[0], "*.glsl").OrderBy(f => f, StringComparer.Ordinal).ToArray();
        if (files.Length == 0) { Console.Error.WriteLine($"EffectPacker: no *.glsl in {args[0]}"); return 1; }
        foreach (var file in files)
        {
            var output = Path.Combine(args[1], Path.GetFileNameWithoutExtension(file) + ".xnb");
            try
            {
                File.WriteAllBytes(output, WrapXnb(Pack(file)));
                Console.WriteLine($"EffectPacker: {file} -> {output}");
            }
            catch (FormatException e)
            {
                Console.Error.WriteLine($"{file}: error: {e.Message}");
                return 1;
            }
        }
        return 0;
    }

    static byte[] Pack(string file)
    {
        var pars = new List<Param>(); var shaders = new List<Shader>(); var techs = new List<Technique>();
        Shader? cur = null; int lineNo = 0;
        int ParamIndex(string n) => pars.FindIndex(p => p.Name == n) is var i and >= 0 ? i : throw Err($"unknown parameter '{n}'");
        FormatException Err(string m) => new($"line {lineNo}: {m}");
        int Int(string s) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : throw Err($"'{s}' is not an integer");

        foreach (var raw in File.ReadAllLines(file))
        {
            lineNo++;
            var line = raw.Trim();
            if (!line.StartsWith('@'))
            {
                if (cur != null) cur.Code.Append(raw).Append('\n');
                else if (line.Length > 0 && !line.StartsWith("//")) throw Err("text outside a shader section");
                continue;
            }
            var w = line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            int Need(int n) => w.Length == n ? n : throw Err($"{w[0]} takes {n - 1} arguments");
            switch (w[0])
            {
                case "@param":
                {
                    if (w.Length < 3) throw Err("@param <Name> <type> [= values]");
                    var p = new Param { Name = w[1] };
                    var m = Regex.Match(w[2], @"^float([1-4])?(?:x([1-4]))?$");
                    if (TextureTypes.TryGetValue(w[2], out var tt)) { p.Class = ClassObject; p.Type = tt; }
                    else if (m.Success)
                    {
                        p.Type = TypeSingle;
                        p.Rows = (byte)(m.Groups[2].Success ? Int(m.Groups[1].Value) : 1);
                        p.Cols = (byte)(m.Groups[2].Success ? Int(m.Groups[2].Value) : m.Groups[1].Success ? Int(m.Groups[1].Value) : 1);
                        p.Class = m.Groups[2].Success ? ClassMatrix : p.Cols > 1 ? ClassVector : ClassScalar;
                        p.Values = new float[p.Rows * p.Cols];
                        if (w.Length > 3)
                        {
                            if (w[3] != "=" || w.Length - 4 != p.Values.Length) throw Err($"'{p.Name}' needs '= ' and {p.Values.Length} values");
                            for (int i = 0; i < p.Values.Length; i++) p.Values[i] = float.Parse(w[4 + i], CultureInfo.InvariantCulture);
                        }
                    }
                    else throw Err($"unknown parameter type '{w[2]}'");
                    if (p.Class == ClassObject && w.Length > 3) throw Err("texture parameters take no values");
                    if (pars.Any(q => q.Name == p.Name)) throw Err($"duplicate parameter '{p.Name}'");
                    pars.Add(p);
                    break;
                }
                case "@technique": Need(2); techs.Add(new Technique { Name = w[1] }); break;
                case "@pass":
                    Need(4);
                    if (techs.Count == 0) throw Err("@pass before any @technique");
                    techs[^1].Passes.Add((w[1], w[2], w[3]));
                    break;
                case "@vertex": case "@fragment":
                    Need(2);
                    if (shaders.Any(s => s.Name == w[1])) throw Err($"duplicate shader '{w[1]}'");
                    shaders.Add(cur = new Shader { Name = w[1], IsVertex = w[0] == "@vertex" });
                    break;
                case "@uniform":
                    Need(3);
                    if (cur == null) throw Err("@uniform outside a shader section");
                    int up = ParamIndex(w[1]);
                    if (pars[up].Class == ClassObject) throw Err($"'{w[1]}' is a texture; use @sampler");
                    cur.Uniforms.Add((up, Int(w[2])));
                    break;
                case "@sampler":
                {
                    Need(3);
                    if (cur == null) throw Err("@sampler outside a shader section");
                    var m = Regex.Match(w[1], @"^(vs|ps)_s(\d+)$");
                    if (!m.Success || (m.Groups[1].Value == "vs") != cur.IsVertex) throw Err($"sampler name '{w[1]}' must be {(cur.IsVertex ? "vs" : "ps")}_s<N>");
                    int sp = ParamIndex(w[2]);
                    if (pars[sp].Class != ClassObject) throw Err($"'{w[2]}' is not a texture parameter");
                    cur.Samplers.Add((w[1], Int(m.Groups[2].Value), sp));
                    break;
                }
                case "@attribute":
                {
                    Need(4);
                    if (cur == null || !cur.IsVertex) throw Err("@attribute outside a vertex shader section");
                    int usage = Array.FindIndex(Usages, u => u.Equals(w[2], StringComparison.OrdinalIgnoreCase));
                    if (usage < 0) throw Err($"unknown VertexElementUsage '{w[2]}'");
                    cur.Attributes.Add((w[1], usage, Int(w[3])));
                    break;
                }
                default: throw Err($"unknown directive '{w[0]}'");
            }
        }

        // Checks, and one constant buffer per shader that has uniforms, sized from the GLSL array.
        var cbuffers = new List<(string Name, int Size, List<(int Param, int Offset)> Members)>();
        foreach (var s in shaders)
        {
            var code = s.Code.ToString();
            var prefix = s.IsVertex ? "vs" : "ps";
            string Where(string m) => $"shader '{s.Name}': {m}";
            var decl = Regex.Match(code, $@"uniform\s+vec4\s+{prefix}_uniforms_vec4\s*\[\s*(\d+)\s*\]");
            if (s.Uniforms.Count > 0)
            {
                if (!decl.Success) throw new FormatException(Where($"has @uniform but no 'uniform vec4 {prefix}_uniforms_vec4[N];'"));
                int regs = int.Parse(decl.Groups[1].Value);
                foreach (var (pi, reg) in s.Uniforms)
                {
                    var p = pars[pi];
                    int used = p.Class == ClassMatrix ? p.Cols : p.Rows;
                    if (reg < 0 || reg + used > regs) throw new FormatException(Where($"'{p.Name}' at register {reg} does not fit in {prefix}_uniforms_vec4[{regs}]"));
                }
                s.CBuffer = cbuffers.Count;
                cbuffers.Add(($"{prefix}_uniforms_vec4", regs * 16, s.Uniforms.Select(u => (u.Param, u.Register * 16)).ToList()));
            }
            else if (decl.Success) throw new FormatException(Where($"declares {prefix}_uniforms_vec4 but has no @uniform"));
            foreach (var name in s.Samplers.Select(x => x.Name).Concat(s.Attributes.Select(x => x.Name)))
                if (!Regex.IsMatch(code, $@"\b{name}\b")) throw new FormatException(Where($"'{name}' does not appear in the GLSL"));
            if (s.IsVertex && !code.Contains("posFixup")) Console.Error.WriteLine($"{file}: warning: {Where("no posFixup lines")}");
        }
        int ShaderIndex(string n, bool vertex) => shaders.FindIndex(s => s.Name == n && s.IsVertex == vertex) is var i and >= 0
            ? i : throw new FormatException($"no {(vertex ? "@vertex" : "@fragment")} shader '{n}'");
        if (techs.Count == 0 || techs.Any(t => t.Passes.Count == 0)) throw new FormatException("need at least one @technique, each with a @pass");

        // The MGFX body, in the order MonoGame's Effect.ReadEffect reads it.
        var body = new MemoryStream();
        var bw = new BinaryWriter(body, Encoding.UTF8);
        bw.Write(cbuffers.Count);
        foreach (var (name, size, members) in cbuffers)
        {
            bw.Write(name); bw.Write((short)size); bw.Write(members.Count);
            foreach (var (pi, off) in members) { bw.Write(pi); bw.Write((ushort)off); }
        }
        bw.Write(shaders.Count);
        foreach (var s in shaders)
        {
            bw.Write(s.IsVertex); bw.Write(Path.GetFileName(file)); bw.Write(s.Name);
            var code = Encoding.ASCII.GetBytes(s.Code.ToString());
            bw.Write(code.Length); bw.Write(code);
            bw.Write((byte)s.Samplers.Count);
            foreach (var (name, slot, pi) in s.Samplers)
            {
                bw.Write(pars[pi].Type == TextureTypes["textureCube"] ? (byte)1 : pars[pi].Type == TextureTypes["texture3D"] ? (byte)2 : (byte)0);
                bw.Write((byte)slot); bw.Write((byte)slot); bw.Write(false); // no sampler state: the device's is used
                bw.Write(name); bw.Write((byte)pi);
            }
            if (s.CBuffer >= 0) { bw.Write((byte)1); bw.Write((byte)s.CBuffer); } else bw.Write((byte)0);
            bw.Write((byte)s.Attributes.Count);
            foreach (var (name, usage, index) in s.Attributes) { bw.Write(name); bw.Write((byte)usage); bw.Write((byte)index); bw.Write((short)0); }
        }
        bw.Write(pars.Count);
        foreach (var p in pars)
        {
            bw.Write(p.Class); bw.Write(p.Type); bw.Write(p.Name); bw.Write(""); bw.Write(0); // semantic, annotations
            bw.Write(p.Rows); bw.Write(p.Cols); bw.Write(0); bw.Write(0);                  // no elements, no members
            foreach (var v in p.Values ?? Array.Empty<float>()) bw.Write(v);
        }
        bw.Write(techs.Count);
        foreach (var t in techs)
        {
            bw.Write(t.Name); bw.Write(0); bw.Write(t.Passes.Count);
            foreach (var (name, vs, ps) in t.Passes)
            {
                bw.Write(name); bw.Write(0); bw.Write(ShaderIndex(vs, true)); bw.Write(ShaderIndex(ps, false));
                bw.Write(false); bw.Write(false); bw.Write(false); // no blend/depth/rasterizer state
            }
        }
        bw.Flush();

        // Header + body + tail. The effect key must be unique per effect: the device caches effects by it.
        var bytes = body.ToArray();
        uint key = 2166136261;
        foreach (var b in bytes) key = (key ^ b) * 16777619;
        var mgfx = new MemoryStream();
        var mw = new BinaryWriter(mgfx);
        mw.Write(Encoding.ASCII.GetBytes("MGFX")); mw.Write((byte)11); mw.Write((byte)0); mw.Write(key);
        mw.Write(bytes);
        mw.Write(Encoding.ASCII.GetBytes("MGFX"));
        mw.Flush();
        return mgfx.ToArray();
    }

    static byte[] WrapXnb(byte[] mgfx)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms, Encoding.UTF8);
        w.Write(Encoding.ASCII.GetBytes("XNBd")); w.Write((byte)5); w.Write((byte)0); // DesktopGL, version 5, uncompressed
        w.Write(0);                                                                    // file size, patched below
        w.Write7BitEncodedInt(1);                                                      // one type reader
        w.Write("Microsoft.Xna.Framework.Content.EffectReader"); w.Write(0);
        w.Write7BitEncodedInt(0);                                                      // no shared resources
        w.Write7BitEncodedInt(1);                                                      // object uses reader #1
        w.Write(mgfx.Length); w.Write(mgfx);
        w.Flush();
        var result = ms.ToArray();
        BitConverter.GetBytes(result.Length).CopyTo(result, 6);
        return result;
    }
}
