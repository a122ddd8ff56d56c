using System;
using System.Text;
using dalbeVia.Graphics;

namespace dalbeVia.OpenGL
{
    /// <summary>Information about the OpenGL device.</summary>
    internal class OGLGraphicsDeviceVendor : IGraphicsDeviceVendor
    {
        /// <summary>Vendor information for the current display device.</summary>
        public String Vendor { get; protected set; }

        /// <summary>Version information for the current display device.</summary>
        public String Version { get; protected set; }

        /// <summary>Shading language version information for the current display device.</summary>
        public String ShadingVersion { get; protected set; }

        /// <summary>Constructor.</summary>
        public OGLGraphicsDeviceVendor()
        {
            // These queries need a current context, so this object is only built after the context
            // exists.
            Vendor = OGL.GetString(EOGLStringName.Vendor);
            Version = OGL.GetString(EOGLStringName.Version);
            ShadingVersion = OGL.GetString(EOGLStringName.ShadingLanguageVersion);
        }
    }
}
