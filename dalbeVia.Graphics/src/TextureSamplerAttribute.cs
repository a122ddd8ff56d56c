/*
 * Marks an effect's texture parameter property for a sampler slot in each pass that uses it; a
 * sampler is built from the fields below only when Override is true.
 */
using System;

namespace dalbeVia.Graphics
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class TextureSamplerAttribute : Attribute
    {
        public ETextureMinFilter Min = ETextureMinFilter.LinearMipmapLinear;
        public ETextureMagFilter Mag = ETextureMagFilter.Linear;
        public ETextureWrapMode WrapS = ETextureWrapMode.Repeat;
        public ETextureWrapMode WrapT = ETextureWrapMode.Repeat;
        /// <summary>
        /// When false, EffectPass stores a null sampler and the four fields above have no effect.
        /// </summary>
        public bool Override = false;
    }
}
