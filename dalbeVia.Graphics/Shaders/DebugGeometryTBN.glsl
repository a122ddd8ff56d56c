#version 330 core

// Draws the tangent (red), bitangent (green) and normal (blue) of each triangle corner as lines
// LineLength long.
layout(triangles) in;
layout(line_strip, max_vertices = 18) out;

in vec3 vWorldPosition[];
in vec3 vNormal[];
in vec3 vTangent[];

uniform mat4 uViewMatrix;
uniform mat4 uProjectionMatrix;
uniform float uLineLength;

out vec4 gColor;

void EmitLine(mat4 InViewProjection, vec3 InStart, vec3 InDirection, vec4 InColor)
{
	gl_Position = InViewProjection * vec4(InStart, 1.0);
	gColor = InColor;
	EmitVertex();
	gl_Position = InViewProjection * vec4(InStart + InDirection * uLineLength, 1.0);
	gColor = InColor;
	EmitVertex();
	EndPrimitive();
}

void main()
{
	mat4 viewProjection = uProjectionMatrix * uViewMatrix;
	for (int i = 0; i < 3; ++i)
	{
		vec3 N = vNormal[i];
		vec3 T = vTangent[i];
		vec3 B = cross(N, T);
		EmitLine(viewProjection, vWorldPosition[i], T, vec4(1.0, 0.0, 0.0, 1.0));
		EmitLine(viewProjection, vWorldPosition[i], B, vec4(0.0, 1.0, 0.0, 1.0));
		EmitLine(viewProjection, vWorldPosition[i], N, vec4(0.0, 0.0, 1.0, 1.0));
	}
}
