/*
 * Wraps a native pointer value for subclasses, converting implicitly to IntPtr, with null becoming
 * IntPtr.Zero, and comparing and hashing by the pointer alone.
 */
using System;

namespace dalbeVia.Core
{
    public class CoreHandle : IEquatable<CoreHandle>
    {
        private readonly IntPtr _Handle;

        public static implicit operator IntPtr(CoreHandle InCoreHandle)
        {
            if (InCoreHandle == null)
            {
                return IntPtr.Zero;
            }
            return InCoreHandle._Handle;
        }

        public override string ToString()
        {
            return _Handle.ToString();
        }
        public override int GetHashCode()
        {
            return _Handle.GetHashCode();
        }
        /// <summary>
        /// Accepts any CoreHandle subclass, so two different handle types wrapping the same pointer
        /// are equal.
        /// </summary>
        public override bool Equals(object InObject)
        {
            if (!(InObject is CoreHandle Handle))
            {
                return false;
            }
            return Equals(Handle);
        }
        public bool Equals(CoreHandle InCoreHandle)
        {
            return _Handle == InCoreHandle._Handle;
        }

        protected CoreHandle(IntPtr InHandle)
        {
            _Handle = InHandle;
        }
    }
}
