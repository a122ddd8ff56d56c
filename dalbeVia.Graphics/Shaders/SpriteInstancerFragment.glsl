#version 330 core

in vec2 vTexCoords;
in vec4 vColor;

// Bound by SpriteRenderer on unit 0.
uniform sampler2D uBaseColorTex;

layout(location = 0) out vec4 oColor;

void main()
{
	oColor = texture(uBaseColorTex, vTexCoords) * vColor;
}
