// DrawModel: textured model effect with three techniques (Unlit, CreateShadowMap, LightWithShadowMap).
// Vertex input is VertexPositionNormalTexture. Hand-written GLSL for EffectPacker
// (stubs/EffectPacker/Program.cs describes the format).
@param World float4x4
@param WorldInvTrans float4x4
@param View float4x4
@param Projection float4x4
@param CameraWorldPos float3
@param DiffuseColor float4 = 1 1 1 1
@param DiffuseTexture texture2D
@param LightDirection float3 = 0 -1 0
@param ShadowMapTexture texture2D
@param EnvMapTexture textureCube

@technique Unlit
@pass P0 ModelVS UnlitPS
@technique CreateShadowMap
@pass P0 ModelVS ShadowMapPS
@technique LightWithShadowMap
@pass P0 ModelVS LitPS

@vertex ModelVS
@uniform World 0
@uniform View 4
@uniform Projection 8
@uniform WorldInvTrans 12
@attribute vs_v0 Position 0
@attribute vs_v1 Normal 0
@attribute vs_v2 TextureCoordinate 0
uniform vec4 vs_uniforms_vec4[16];
uniform vec4 posFixup;
// A matrix parameter arrives transposed (register i = column i of the XNA matrix),
// so `v * mat4(...)` below is XNA's mul(v, M).
#define World mat4(vs_uniforms_vec4[0], vs_uniforms_vec4[1], vs_uniforms_vec4[2], vs_uniforms_vec4[3])
#define View mat4(vs_uniforms_vec4[4], vs_uniforms_vec4[5], vs_uniforms_vec4[6], vs_uniforms_vec4[7])
#define Projection mat4(vs_uniforms_vec4[8], vs_uniforms_vec4[9], vs_uniforms_vec4[10], vs_uniforms_vec4[11])
#define WorldInvTrans mat4(vs_uniforms_vec4[12], vs_uniforms_vec4[13], vs_uniforms_vec4[14], vs_uniforms_vec4[15])
attribute vec4 vs_v0;
attribute vec4 vs_v1;
attribute vec4 vs_v2;
varying vec4 vTexCoord0; // xy = texture coordinate
varying vec4 vTexCoord1; // xyz = world position
varying vec4 vTexCoord2; // xyz = world normal
varying vec4 vTexCoord3; // xy = clip z, w (for the shadow map's depth)

void main()
{
	vec4 worldPos = vec4(vs_v0.xyz, 1.0) * World;
	vec4 clipPos = (worldPos * View) * Projection;
	gl_Position = clipPos;
	vTexCoord0 = vec4(vs_v2.xy, 0.0, 0.0);
	vTexCoord1 = worldPos;
	vTexCoord2 = vec4(vs_v1.xyz, 0.0) * WorldInvTrans;
	vTexCoord3 = vec4(clipPos.z, clipPos.w, 0.0, 0.0);
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}

@fragment UnlitPS
@uniform DiffuseColor 0
@sampler ps_s0 DiffuseTexture
uniform vec4 ps_uniforms_vec4[1];
#define DiffuseColor ps_uniforms_vec4[0]
uniform sampler2D ps_s0;
varying vec4 vTexCoord0;

void main()
{
	gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * DiffuseColor;
}

@fragment ShadowMapPS
varying vec4 vTexCoord3;

void main()
{
	// Depth as z/w (0 at the near plane, 1 at the far plane), for a SurfaceFormat.Single target.
	gl_FragColor = vec4(vTexCoord3.x / vTexCoord3.y, 0.0, 0.0, 1.0);
}

@fragment LitPS
@uniform DiffuseColor 0
@uniform LightDirection 1
@uniform CameraWorldPos 2
@sampler ps_s0 DiffuseTexture
@sampler ps_s1 EnvMapTexture
uniform vec4 ps_uniforms_vec4[3];
#define DiffuseColor ps_uniforms_vec4[0]
#define LightDirection ps_uniforms_vec4[1].xyz
#define CameraWorldPos ps_uniforms_vec4[2].xyz
uniform sampler2D ps_s0;
uniform samplerCube ps_s1;
varying vec4 vTexCoord0;
varying vec4 vTexCoord1;
varying vec4 vTexCoord2;

const float Ambient = 0.35;
const float EnvAmount = 0.15;

void main()
{
	vec3 normal = normalize(vTexCoord2.xyz);
	vec4 color = texture2D(ps_s0, vTexCoord0.xy) * DiffuseColor;
	float light = Ambient + max(dot(normal, -normalize(LightDirection)), 0.0);
	vec3 viewDir = normalize(vTexCoord1.xyz - CameraWorldPos);
	vec3 env = textureCube(ps_s1, reflect(viewDir, normal)).rgb;
	gl_FragColor = vec4(color.rgb * light + env * EnvAmount, color.a);
}
