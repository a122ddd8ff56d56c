#version 330 core

in vec4 gColor;

layout(location = 0) out vec4 oColor;

void main()
{
	oColor = gColor;
}
