// Skybox: a +-1 cube around the camera, textured from a cube map, drawn at the far plane.
// Hand-written GLSL for EffectPacker (stubs/EffectPacker/Program.cs describes the format).
@param ViewMatrix float4x4
@param ProjectionMatrix float4x4
@param SkyboxTexture textureCube

@technique Skybox
@pass P0 SkyboxVS SkyboxPS

@vertex SkyboxVS
@uniform ViewMatrix 0
@uniform ProjectionMatrix 4
@attribute vs_v0 Position 0
uniform vec4 vs_uniforms_vec4[8];
uniform vec4 posFixup;
// A matrix parameter arrives transposed (register i = column i of the XNA matrix),
// so `v * mat4(...)` below is XNA's mul(v, M).
#define ViewMatrix mat4(vs_uniforms_vec4[0], vs_uniforms_vec4[1], vs_uniforms_vec4[2], vs_uniforms_vec4[3])
#define ProjectionMatrix mat4(vs_uniforms_vec4[4], vs_uniforms_vec4[5], vs_uniforms_vec4[6], vs_uniforms_vec4[7])
attribute vec4 vs_v0;
varying vec4 vTexCoord0;

void main()
{
	// w = 0 drops the view matrix's translation: the sky turns with the camera but never moves.
	vec4 viewPos = vec4(vs_v0.xyz, 0.0) * ViewMatrix;
	vec4 clipPos = vec4(viewPos.xyz, 1.0) * ProjectionMatrix;
	// z = w puts every vertex on the far plane (depth 1, passes LessEqual against a cleared buffer).
	gl_Position = clipPos.xyww;
	vTexCoord0 = vec4(vs_v0.xyz, 0.0);
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}

@fragment SkyboxPS
@sampler ps_s0 SkyboxTexture
uniform samplerCube ps_s0;
varying vec4 vTexCoord0;

void main()
{
	gl_FragColor = textureCube(ps_s0, vTexCoord0.xyz);
}
