#version 330 core

// Same inputs as PBR_VertexInstanced / PhongVertexInstanced: VertexPos3Nor3Tan3Tex2 (locations
// 0-3) and the per-instance model matrix rows (locations 4-7). Positions and directions are
// passed on in world space; the geometry shader projects them.
layout(location = 0) in vec3 aPosition;
layout(location = 1) in vec3 aNormal;
layout(location = 2) in vec3 aTangent;
layout(location = 3) in vec2 aTexCoords;
layout(location = 4) in mat4 aModelMatrix;

out vec3 vWorldPosition;
out vec3 vNormal;
out vec3 vTangent;

void main()
{
	vec4 worldPosition = aModelMatrix * vec4(aPosition, 1.0);

	vWorldPosition = worldPosition.xyz;
	vNormal = normalize(transpose(inverse(mat3(aModelMatrix))) * aNormal);
	vTangent = normalize(mat3(aModelMatrix) * aTangent);

	gl_Position = worldPosition;
}
