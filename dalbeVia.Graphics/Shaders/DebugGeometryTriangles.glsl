#version 330 core

// Draws the outline of each triangle.
layout(triangles) in;
layout(line_strip, max_vertices = 4) out;

in vec3 vWorldPosition[];
in vec3 vNormal[];
in vec3 vTangent[];

uniform mat4 uViewMatrix;
uniform mat4 uProjectionMatrix;

out vec4 gColor;

void main()
{
	mat4 viewProjection = uProjectionMatrix * uViewMatrix;
	for (int i = 0; i <= 3; ++i)
	{
		gl_Position = viewProjection * vec4(vWorldPosition[i % 3], 1.0);
		gColor = vec4(1.0, 1.0, 1.0, 1.0);
		EmitVertex();
	}
	EndPrimitive();
}
