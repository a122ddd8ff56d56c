#version 330 core

// VertexPos3Nor3Tan3Tex2 (locations 0-3), then ModelRenderer.ModelInstance: the model matrix as
// four rows (pointer offset 4, divisor 1, locations 4-7). Each row becomes a column here, so
// aModelMatrix * v gives the row-vector product v * M of System.Numerics.
layout(location = 0) in vec3 aPosition;
layout(location = 1) in vec3 aNormal;
layout(location = 2) in vec3 aTangent;
layout(location = 3) in vec2 aTexCoords;
layout(location = 4) in mat4 aModelMatrix;

uniform mat4 uViewMatrix;
uniform mat4 uProjectionMatrix;

out vec3 vWorldPosition;
out vec3 vNormal;
out vec3 vTangent;
out vec2 vTexCoords;
out float vViewDistance;

void main()
{
	vec4 worldPosition = aModelMatrix * vec4(aPosition, 1.0);
	vec4 viewPosition = uViewMatrix * worldPosition;

	vWorldPosition = worldPosition.xyz;
	vNormal = transpose(inverse(mat3(aModelMatrix))) * aNormal;
	vTangent = mat3(aModelMatrix) * aTangent;
	vTexCoords = aTexCoords;
	vViewDistance = length(viewPosition.xyz);

	gl_Position = uProjectionMatrix * viewPosition;
}
