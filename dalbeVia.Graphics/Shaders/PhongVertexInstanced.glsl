// The Phong pass transforms vertices exactly as the PBR pass does.
#include_resource PBR_VertexInstanced.glsl;
