namespace dalbeVia.OpenGL
{
    /// <summary>
    /// Compressed internal formats of core OpenGL 3.3 (RGTC), passed unchanged to the
    /// CompressedTex* calls.
    /// </summary>
    internal enum EOGLCompressedPixelFormat
    {
        CompressedRedRgtc1 = 0x8DBB,
        CompressedSignedRedRgtc1 = 0x8DBC,
        CompressedRgRgtc2 = 0x8DBD,
        CompressedSignedRgRgtc2 = 0x8DBE
    }
}
