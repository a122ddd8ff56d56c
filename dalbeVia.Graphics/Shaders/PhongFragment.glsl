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

uniform vec3 uCameraPosition;
// Direction the light travels, e.g. (-1, -1, -1) normalized shines downwards. The light is white.
uniform vec3 uLightDirection;
uniform float uAmbientIntensity;
uniform float uDiffuseIntensity;
uniform float uSpecularIntensity;

// FogStart is a fraction (0 to 1) of FogEnd, a view distance; FogEnd 0 or less means no fog.
uniform vec3 uFogColor;
uniform float uFogStart;
uniform float uFogEnd;

layout(location = 0) out vec4 oColor;

const float ALPHA_CUTOFF = 0.5;

void main()
{
	vec4 baseColor = vec4(1.0);
	if (uHasBaseColor != 0)
		baseColor = texture(uBaseColorTex, vTexCoords);
	if (uAlphaTestEnabled != 0 && baseColor.a < ALPHA_CUTOFF)
		discard;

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
	// Smooth surfaces get a tight highlight; metals tint it with the base colour.
	float shininess = mix(128.0, 4.0, clamp(orm.g, 0.0, 1.0));
	vec3 specularColor = mix(vec3(1.0), baseColor.rgb, clamp(orm.b, 0.0, 1.0));

	// Blinn-Phong.
	vec3 L = normalize(-uLightDirection);
	vec3 V = normalize(uCameraPosition - vWorldPosition);
	vec3 H = normalize(L + V);
	float NdotL = max(dot(N, L), 0.0);
	float specular = NdotL > 0.0 ? pow(max(dot(N, H), 0.0), shininess) : 0.0;

	vec3 color = uAmbientIntensity * occlusion * baseColor.rgb
		+ uDiffuseIntensity * NdotL * baseColor.rgb
		+ uSpecularIntensity * specular * specularColor;

	if (uFogEnd > 0.0)
	{
		float fogStart = uFogStart * uFogEnd;
		float fog = clamp((vViewDistance - fogStart) / max(uFogEnd - fogStart, 0.0001), 0.0, 1.0);
		color = mix(color, uFogColor, fog);
	}

	oColor = vec4(color, baseColor.a);
}
