using System;

using dalbeVia.Core;
using dalbeVia.Graphics.Platform.User32;
using dalbeVia.Graphics.Platform.X11;

namespace dalbeVia.Graphics
{
    /// <summary>
    /// Represents an operating system clipboard.
    /// </summary>
    public abstract class Clipboard
    {
        /// <summary>
        /// Created lazily on first access with no locking, so two threads racing on the first
        /// access can each create an instance.
        /// </summary>
        private static Clipboard _Instance;


        /// <summary>
        /// Returns the single instance of a <see cref="Clipboard"/> on this platform.
        /// </summary>
        public static Clipboard Instance
        {
            get
            {
                if (_Instance == null)
                    _Instance = ClipboardFactory.Create();

                return _Instance;
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="Clipboard"/> class.
        /// </summary>
        protected Clipboard()
        {
            // Nop
        }


        /// <summary>
        /// Gets clipboard text content if present.
        /// </summary>
        /// <returns>Clipboard text.</returns>
        public abstract String GetText();
        /// <summary>
        /// Sets clipboard text content.
        /// </summary>
        /// <param name="InText">Clipboard text.</param>
        public abstract void SetText(String InText);
    }
}
