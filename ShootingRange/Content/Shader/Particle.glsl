// Particle: camera-facing particle quads animated entirely in the vertex shader.
// Vertex input is ParticleVertex: Corner (Short2, Position0), Position (Vector3, Position1),
// Velocity (Vector3, Normal0), Random (Color, Color0), Time (Single, TextureCoordinate0).
// Hand-written GLSL for EffectPacker (stubs/EffectPacker/Program.cs describes the format).
@param View float4x4
@param Projection float4x4
@param ViewportScale float2
@param CurrentTime float
@param Duration float = 1
@param DurationRandomness float
@param Gravity float3
@param EndVelocity float = 1
@param MinColor float4 = 1 1 1 1
@param MaxColor float4 = 1 1 1 1
@param RotateSpeed float2
@param StartSize float2 = 1 1
@param EndSize float2 = 1 1
@param Texture texture2D

@technique Particles
@pass P0 ParticleVS ParticlePS

@vertex ParticleVS
@uniform View 0
@uniform Projection 4
@uniform ViewportScale 8
@uniform CurrentTime 9
@uniform Duration 10
@uniform DurationRandomness 11
@uniform Gravity 12
@uniform EndVelocity 13
@uniform MinColor 14
@uniform MaxColor 15
@uniform RotateSpeed 16
@uniform StartSize 17
@uniform EndSize 18
@attribute vs_v0 Position 0
@attribute vs_v1 Position 1
@attribute vs_v2 Normal 0
@attribute vs_v3 Color 0
@attribute vs_v4 TextureCoordinate 0
uniform vec4 vs_uniforms_vec4[19];
uniform vec4 posFixup;
// A matrix parameter arrives transposed (register i = column i of the XNA matrix),
// so `v * mat4(...)` below is XNA's mul(v, M).
#define View mat4(vs_uniforms_vec4[0], vs_uniforms_vec4[1], vs_uniforms_vec4[2], vs_uniforms_vec4[3])
#define Projection mat4(vs_uniforms_vec4[4], vs_uniforms_vec4[5], vs_uniforms_vec4[6], vs_uniforms_vec4[7])
#define Projection_m11 vs_uniforms_vec4[5].y
#define ViewportScale vs_uniforms_vec4[8].xy
#define CurrentTime vs_uniforms_vec4[9].x
#define Duration vs_uniforms_vec4[10].x
#define DurationRandomness vs_uniforms_vec4[11].x
#define Gravity vs_uniforms_vec4[12].xyz
#define EndVelocity vs_uniforms_vec4[13].x
#define MinColor vs_uniforms_vec4[14]
#define MaxColor vs_uniforms_vec4[15]
#define RotateSpeed vs_uniforms_vec4[16].xy
#define StartSize vs_uniforms_vec4[17].xy
#define EndSize vs_uniforms_vec4[18].xy
attribute vec4 vs_v0; // Corner
attribute vec4 vs_v1; // Position
attribute vec4 vs_v2; // Velocity
attribute vec4 vs_v3; // Random
attribute vec4 vs_v4; // Time
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	vec2 corner = vs_v0.xy;
	vec4 random = vs_v3;
	float age = CurrentTime - vs_v4.x;
	float duration = Duration * (1.0 + random.x * DurationRandomness);
	float normalizedAge = clamp(age / duration, 0.0, 1.0);

	// Velocity goes linearly from Velocity to Velocity * EndVelocity over the lifetime;
	// this is its integral up to now, plus gravity.
	vec3 position = vs_v1.xyz;
	position += vs_v2.xyz * duration * (normalizedAge + (EndVelocity - 1.0) * normalizedAge * normalizedAge * 0.5);
	position += 0.5 * Gravity * age * age;
	vec4 clipPos = (vec4(position, 1.0) * View) * Projection;

	float startSize = mix(StartSize.x, StartSize.y, random.y);
	float endSize = mix(EndSize.x, EndSize.y, random.z);
	float size = mix(startSize, endSize, normalizedAge) * Projection_m11;

	float rotation = mix(RotateSpeed.x, RotateSpeed.y, random.x) * age;
	float c = cos(rotation);
	float s = sin(rotation);
	vec2 rotatedCorner = vec2(corner.x * c + corner.y * s, corner.y * c - corner.x * s);
	clipPos.xy += rotatedCorner * size * ViewportScale;

	vec4 color = mix(MinColor, MaxColor, random.w);
	color.a *= normalizedAge * (1.0 - normalizedAge) * (1.0 - normalizedAge) * 6.7;

	gl_Position = clipPos;
	vFrontColor = color;
	vTexCoord0 = vec4((corner + 1.0) * 0.5, 0.0, 0.0);
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}

@fragment ParticlePS
@sampler ps_s0 Texture
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;
}
