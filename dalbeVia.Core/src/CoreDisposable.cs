/*
 * Base for disposable types: Dispose runs the subclass's Dispose(true) once, later calls return at
 * once, and CheckDisposed throws ObjectDisposedException named after the runtime type.
 */
using System;
using System.Xml.Serialization;

namespace dalbeVia.Core
{
    public abstract class CoreDisposable : IDisposable
    {
        [XmlIgnore]
        public bool IsDisposed { get; private set; }

        private string _Name;

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            Dispose(true);
            GC.SuppressFinalize(this);

            // Set only after Dispose(true) returns, so if it throws the object stays not disposed.
            IsDisposed = true;
        }
        protected abstract void Dispose(bool InDisposing);

        protected CoreDisposable()
        {
            _Name = GetType().Name;
        }
        protected void CheckDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(_Name);
            }
        }
    }
}
