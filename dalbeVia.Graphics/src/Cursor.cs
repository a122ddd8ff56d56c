/*
 * Base for platform cursors: one lazily created shared instance, a fixed set of named cursor types
 * that each platform supplies, and registration of custom cursors from images. The RegisterType
 * overloads chain from file name to stream to decoded image to locked pixel data, which the
 * platform subclass turns into a CursorType. UnregisterType and SetType are left entirely to that
 * subclass.
 */
using System;
using System.IO;

using dalbeVia.Core;
using dalbeVia.Graphics.Platform.User32;
using dalbeVia.Graphics.Platform.X11;

namespace dalbeVia.Graphics
{
    public abstract class Cursor : CoreDisposable
    {
        private static Cursor _Instance;


        public static Cursor Instance
        {
            get
            {
                // A disposed instance is replaced by a fresh one from CursorFactory; callers still
                // holding the old reference keep the disposed object.
                if (_Instance == null || _Instance.IsDisposed)
                    _Instance = CursorFactory.Create();

                return _Instance;
            }
        }

        public abstract CursorType Hidden { get; }
        public abstract CursorType AppStarting { get; }
        public abstract CursorType Arrow { get; }
        public abstract CursorType Cross { get; }
        public abstract CursorType Default { get; }
        public abstract CursorType Hand { get; }
        public abstract CursorType Help { get; }
        public abstract CursorType HSplit { get; }
        public abstract CursorType IBeam { get; }
        public abstract CursorType No { get; }
        public abstract CursorType NoMove2D { get; }
        public abstract CursorType NoMoveHoriz { get; }
        public abstract CursorType NoMoveVert { get; }
        public abstract CursorType PanEast { get; }
        public abstract CursorType PanNE { get; }
        public abstract CursorType PanNorth { get; }
        public abstract CursorType PanNW { get; }
        public abstract CursorType PanSE { get; }
        public abstract CursorType PanSouth { get; }
        public abstract CursorType PanSW { get; }
        public abstract CursorType PanWest { get; }
        public abstract CursorType SizeAll { get; }
        public abstract CursorType SizeNESW { get; }
        public abstract CursorType SizeNS { get; }
        public abstract CursorType SizeNWSE { get; }
        public abstract CursorType SizeWE { get; }
        public abstract CursorType UpArrow { get; }
        public abstract CursorType VSplit { get; }
        public abstract CursorType WaitCursor { get; }
        public abstract Point Position { get; set; }
        public abstract Size Size { get; }


        protected Cursor()
        {
            // Nop
        }


        public CursorType RegisterType(String InFileName)
        {
            if (String.IsNullOrEmpty(InFileName))
                throw new ArgumentException(nameof(InFileName));

            // The file stays open only while its image is decoded and registered, and is disposed
            // afterward.
            using (FileStream FileStream = new FileStream(InFileName, FileMode.Open, FileAccess.Read))
                return RegisterType(FileStream);
        }
        public CursorType RegisterType(Stream InStream)
        {
            if (InStream == null)
                throw new ArgumentNullException(nameof(InStream));

            // The stream is always decoded as PNG, whatever the file name says.
            Image Image = PngImporterFactory.Create().Load(InStream);
            return RegisterType(Image);
        }
        public CursorType RegisterType(Image InImage)
        {
            if (InImage == null)
                throw new ArgumentNullException(nameof(InImage));

            // The pixels stay locked only for the PlatformRegisterType call; the returned
            // CursorType carries the platform handle, not the image.
            IntPtr DataPtr = InImage.LockBits();
            CursorType Cursor = PlatformRegisterType(DataPtr, InImage.Size);
            InImage.UnlockBits(DataPtr);

            return Cursor;
        }


        public abstract void UnregisterType(CursorType InType);
        public abstract void SetType(IntPtr InWindow, CursorType InType);


        protected abstract CursorType PlatformRegisterType(IntPtr InDataPtr, Size InSize);
    }
}
