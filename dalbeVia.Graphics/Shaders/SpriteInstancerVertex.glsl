#version 330 core

// SpriteInstancer: one shared unit quad (VertexPos2Tex2, locations 0-1) and one SpriteInstance
// per sprite (pointer offset 2, divisor 1, locations 2-8, in the struct's field order).
layout(location = 0) in vec2 aPosition;
layout(location = 1) in vec2 aTexCoords;
layout(location = 2) in vec2 aInstancePosition;
layout(location = 3) in vec2 aInstanceSize;
layout(location = 4) in vec4 aInstanceColor;
layout(location = 5) in vec4 aInstanceSourceRect;
layout(location = 6) in vec2 aInstanceOrigin;
layout(location = 7) in float aInstanceRotation;
// The uint flag bits are stored as they are and declared as a float, so they are read back as bits.
layout(location = 8) in float aInstanceEffectFlags;

uniform mat4 uProjectionMatrix;

out vec2 vTexCoords;
out vec4 vColor;

// ESpriteEffectFlags
const uint FLIP_HORIZONTALLY = 1u;
const uint FLIP_VERTICALLY = 2u;

void main()
{
	// Origin is a fraction of the sprite size; the sprite turns about it (radians) and the origin
	// lands on InstancePosition.
	vec2 local = (aPosition - aInstanceOrigin) * aInstanceSize;
	float s = sin(aInstanceRotation);
	float c = cos(aInstanceRotation);
	vec2 turned = vec2(c * local.x - s * local.y, s * local.x + c * local.y);
	gl_Position = uProjectionMatrix * vec4(aInstancePosition + turned, 0.0, 1.0);

	uint flags = floatBitsToUint(aInstanceEffectFlags);
	vec2 uv = aTexCoords;
	if ((flags & FLIP_HORIZONTALLY) != 0u)
		uv.x = 1.0 - uv.x;
	if ((flags & FLIP_VERTICALLY) != 0u)
		uv.y = 1.0 - uv.y;

	// Source rectangle (x, y, width, height) in texture-relative units.
	vTexCoords = aInstanceSourceRect.xy + uv * aInstanceSourceRect.zw;
	vColor = aInstanceColor;
}
