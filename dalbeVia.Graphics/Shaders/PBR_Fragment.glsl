#version 330 core

in vec3 vWorldPosition;
in vec3 vNormal;
in vec3 vTangent;
in vec2 vTexCoords;
in float vViewDistance;

// The material binds these on units 0, 1 and 2 in this order; all three must stay in use so that
// EffectPass counts the units the same way.
uniform sampler2D uBaseColorTex;
uniform sampler2D uNormalMapTex;
// Occlusion (r), roughness (g), metallic (b).
uniform sampler2D uORMTex;

uniform int uHasBaseColor;
uniform int uHasNormalMap;
uniform int uHasORM;
uniform int uAlphaTestEnabled;
uniform int uUnlit;

uniform vec3 uCameraPosition;
// Direction the light travels, e.g. (-1, -1, -1) normalized shines downwards.
uniform vec3 uLightDirection;
uniform vec3 uLightColor;

// FogStart is a fraction (0 to 1) of FogEnd, a view distance; FogEnd 0 or less means no fog.
uniform vec3 uFogColor;
uniform float uFogStart;
uniform float uFogEnd;

layout(location = 0) out vec4 oColor;

const float PI = 3.14159265;
const float ALPHA_CUTOFF = 0.5;
const float AMBIENT = 0.3;

void main()
{
	vec4 baseColor = vec4(1.0);
	if (uHasBaseColor != 0)
		baseColor = texture(uBaseColorTex, vTexCoords);
	if (uAlphaTestEnabled != 0 && baseColor.a < ALPHA_CUTOFF)
		discard;

	vec3 color = baseColor.rgb;
	if (uUnlit == 0)
	{
		vec3 N = normalize(vNormal);
		if (uHasNormalMap != 0)
		{
			vec3 T = normalize(vTangent - N * dot(N, vTangent));
			vec3 B = cross(N, T);
			vec3 mapped = texture(uNormalMapTex, vTexCoords).xyz * 2.0 - 1.0;
			N = normalize(mat3(T, B, N) * mapped);
		}

		vec3 orm = vec3(1.0, 1.0, 0.0);
		if (uHasORM != 0)
			orm = texture(uORMTex, vTexCoords).rgb;
		float occlusion = orm.r;
		float roughness = clamp(orm.g, 0.05, 1.0);
		float metallic = clamp(orm.b, 0.0, 1.0);

		vec3 L = normalize(-uLightDirection);
		vec3 V = normalize(uCameraPosition - vWorldPosition);
		vec3 H = normalize(L + V);
		float NdotL = max(dot(N, L), 0.0);
		float NdotV = max(dot(N, V), 0.001);
		float NdotH = max(dot(N, H), 0.0);
		float VdotH = max(dot(V, H), 0.0);

		// Cook-Torrance: GGX distribution, Schlick-GGX geometry, Schlick Fresnel.
		float a = roughness * roughness;
		float a2 = a * a;
		float d = NdotH * NdotH * (a2 - 1.0) + 1.0;
		float D = a2 / (PI * d * d);
		float k = (roughness + 1.0) * (roughness + 1.0) / 8.0;
		float G = (NdotV / (NdotV * (1.0 - k) + k)) * (NdotL / (NdotL * (1.0 - k) + k));
		vec3 F0 = mix(vec3(0.04), baseColor.rgb, metallic);
		vec3 F = F0 + (1.0 - F0) * pow(1.0 - VdotH, 5.0);

		vec3 specular = D * G * F / (4.0 * NdotV * max(NdotL, 0.001));
		vec3 diffuse = (1.0 - F) * (1.0 - metallic) * baseColor.rgb / PI;

		// The light colour is taken as the light's strength times PI, so a white light on a
		// white surface facing it gives white.
		color = (diffuse + specular) * uLightColor * PI * NdotL
			+ AMBIENT * uLightColor * baseColor.rgb * occlusion;
	}

	if (uFogEnd > 0.0)
	{
		float fogStart = uFogStart * uFogEnd;
		float fog = clamp((vViewDistance - fogStart) / max(uFogEnd - fogStart, 0.0001), 0.0, 1.0);
		color = mix(color, uFogColor, fog);
	}

	oColor = vec4(color, baseColor.a);
}
