using dalbeVia.Core;
using dalbeVia.Graphics;
using System;
using System.Linq;

namespace dalbeVia.OpenGL
{
    /// <summary>Object containing a single Int32 value for use in an Effect object.</summary>
    public class OGLEffectParameter_Int32 : EffectParameter_Int32
    {
        /// <summary>Internal constructor, should only be called from the OGLGraphicsDevice class.</summary>
        /// <param name="InName">Name of this object.</param>
        protected internal OGLEffectParameter_Int32(string InName) : base(InName) { }

        /// <summary>
        /// Each Upload_Platform writes to the uniform at InLocation in the program currently in
        /// use, so the program must be active before this runs.
        /// </summary>
        protected override void Upload_Platform(int InLocation)
        {
            // The Int32 overload must meet an int uniform in the shader; the float overload in the
            // Single parameter is a different call.
            OGL.Uniform1(InLocation, Value);
        }
    }

    /// <summary>Object containing a single Mat4 value for use in an Effect object.</summary>
    public class OGLEffectParameter_Mat4 : EffectParameter_Mat4
    {
        /// <summary>Internal constructor, should only be called from the OGLGraphicsDevice class.</summary>
        /// <param name="InName">Name of this object.</param>
        protected internal OGLEffectParameter_Mat4(string InName) : base(InName) { }

        /// <summary>
        /// No transpose: Value is passed in its stored layout and OpenGL reads the 16 floats
        /// column-major.
        /// </summary>
        protected override void Upload_Platform(int InLocation)
        {
            OGL.UniformMatrix4(InLocation, false, Value);
        }
    }

    /// <summary>Object containing a single Float values for use in an Effect object.</summary>
    public class OGLEffectParameter_Single : EffectParameter_Single
    {
        /// <summary>Internal constructor, should only be called from the OGLGraphicsDevice class.</summary>
        /// <param name="InName">Name of this object.</param>
        protected internal OGLEffectParameter_Single(string InName) : base(InName) { }

        protected override void Upload_Platform(int InLocation)
        {
            // Same call name as the Int32 parameter, but a float value, so the shader uniform must
            // be declared as a float.
            OGL.Uniform1(InLocation, Value);
        }
    }

    /// <summary>Object contains a single Texture value for use in an Effect object.</summary>
    public class OGLEffectParameter_Texture : EffectParameter_Texture
    {
        /// <summary>Internal constructor, should only be called from the OGLGraphicsDevice class.</summary>
        /// <param name="InName">Name of this object.</param>
        protected internal OGLEffectParameter_Texture(string InName) : base(InName) { }

        /// <summary>
        /// A sampler uniform takes the texture unit index, not a texture name, so this uploads Unit
        /// and the texture must be bound on that unit.
        /// </summary>
        protected override void Upload_Platform(int InLocation)
        {
            OGL.Uniform1(InLocation, Unit);
        }
    }

    /// <summary>Object containing a single Vec2 value for use in an Effect object.</summary>
    public class OGLEffectParameter_Vec2 : EffectParameter_Vec2
    {
        /// <summary>Internal constructor, should only be called from the OGLGraphicsDevice class.</summary>
        /// <param name="InName">Name of this object.</param>
        protected internal OGLEffectParameter_Vec2(string InName) : base(InName) { }

        protected override void Upload_Platform(int InLocation)
        {
            // Uniform2, Uniform3 and Uniform4 must match the vec2, vec3 or vec4 declared in the
            // shader, or OpenGL rejects the upload.
            OGL.Uniform2(InLocation, Value);
        }
    }

    /// <summary>Object containing a single Vec3 value for use in an Effect object.</summary>
    public class OGLEffectParameter_Vec3 : EffectParameter_Vec3
    {
        /// <summary>Internal constructor, should only be called from the OGLGraphicsDevice class.</summary>
        /// <param name="InName">Name of this object.</param>
        protected internal OGLEffectParameter_Vec3(string InName) : base(InName) { }

        protected override void Upload_Platform(int InLocation)
        {
            OGL.Uniform3(InLocation, Value);
        }
    }

    /// <summary>Object containing a single Vec4 value for use in an Effect object.</summary>
    public class OGLEffectParameter_Vec4 : EffectParameter_Vec4
    {
        /// <summary>Internal constructor, should only be called from the OGLGraphicsDevice class.</summary>
        /// <param name="InName">Name of this object.</param>
        protected internal OGLEffectParameter_Vec4(string InName) : base(InName) { }
        
        protected override void Upload_Platform(int InLocation)
        {
            OGL.Uniform4(InLocation, Value);
        }
    }
}
