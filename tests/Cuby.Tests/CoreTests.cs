/*
 * Tests the core helpers one at a time: PNG writing and loading, Log line formatting,
 * ObjectManager instance creation with registered initializers, string encryption, and the file
 * hash of GameFile. WritePng pins a managed pixel buffer so Png can read it through a raw pointer,
 * and both PNG tests load its bytes back through PngImporterFactory. The test that registers an
 * initializer, which is shared state, undoes the registration in a finally block.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using dalbeVia.Core;
using Xunit;

namespace Cuby.Tests
{
    public class CoreTests
    {
        private static byte[] WritePng(int InWidth, int InHeight, byte[] InPixels)
        {
            // Pinned so the garbage collector cannot move the array while Png holds its address;
            // it is freed in finally even if saving throws.
            GCHandle Handle = GCHandle.Alloc(InPixels, GCHandleType.Pinned);
            try
            {
                using (Png Image = new Png(InWidth, InHeight, Handle.AddrOfPinnedObject()))
                using (MemoryStream Stream = new MemoryStream())
                {
                    Image.Save(Stream);
                    return Stream.ToArray();
                }
            }
            finally
            {
                Handle.Free();
            }
        }

        [Fact]
        public void PngWrittenAndReadBackKeepsItsPixels()
        {
            // 3 by 2 pixels at 4 bytes each is 24 bytes. i * 11 tops out at 23 * 11 = 253, so
            // every value fits in a byte and no two are equal, which makes a shifted or swapped
            // channel show up.
            byte[] Pixels = new byte[3 * 2 * 4];
            for (int i = 0; i < Pixels.Length; i++)
                Pixels[i] = (byte)(i * 11);

            byte[] File = WritePng(3, 2, Pixels);
            using (Png Loaded = PngImporterFactory.Create().Load(new MemoryStream(File)))
            {
                Assert.Equal(3, Loaded.Width);
                Assert.Equal(2, Loaded.Height);
                IntPtr Bits = Loaded.LockBits();
                byte[] Read = new byte[Pixels.Length];
                // Reads the bytes while the bits are still locked, and unlocks only afterwards.
                Marshal.Copy(Bits, Read, 0, Read.Length);
                Loaded.UnlockBits(Bits);
                Assert.Equal(Pixels, Read);
            }
        }

        [Fact]
        public void PngWithBadSignatureOrBadHeaderIsRefused()
        {
            byte[] File = WritePng(1, 1, new byte[] { 1, 2, 3, 4 });

            byte[] BadSignature = (byte[])File.Clone();
            // Byte 1 lies inside the 8-byte PNG signature, so the signature check is expected to
            // reject this copy.
            BadSignature[1] = (byte)'X';
            Assert.Throws<PngBadFormatException>(() => PngImporterFactory.Create().Load(new MemoryStream(BadSignature)));

            // IHDR's width (after 8 signature bytes, 4 length and 4 type bytes) set to zero.
            byte[] ZeroWidth = (byte[])File.Clone();
            // A zero width is invalid in PNG; the test expects the header check, not the signature
            // check, to reject this copy.
            Array.Clear(ZeroWidth, 16, 4);
            Assert.Throws<PngBadHeaderException>(() => PngImporterFactory.Create().Load(new MemoryStream(ZeroWidth)));
        }

        [Fact]
        public void LogWritesTypeUpperCasedAndStripsColorsOnlyWhenFlagged()
        {
            using (Log TestLog = Log.Open("CoreTests"))
            {
                TestLog.LogLineFormat = "{0:%ty%%te%}";
                TestLog.TypeFormat = "[{0}] ";
                TestLog.CapsLogType = true;
                TestLog.HistoryCount = 10;

                // Only the warning line carries StripColors, so only it loses the escape sequence.
                // Both lines get their type in brackets and in upper case from TypeFormat and
                // CapsLogType.
                TestLog.WriteLine("\x1b[1mred", ELogType.Warning, ELogFlags.StripColors);
                TestLog.WriteLine("\x1b[1mred", ELogType.Error, ELogFlags.None);

                // History keeps the lines in write order, each with the line ending appended.
                Assert.Equal("[WARNING] red" + Environment.NewLine, TestLog.History[0]);
                Assert.Equal("[ERROR] \x1b[1mred" + Environment.NewLine, TestLog.History[1]);
            }
        }

        private class Counted
        {
            public int Constructed;
            public string Initialized;
            /// <summary>
            /// Constructed starts at 0, so it equals the argument only when this private
            /// constructor has run.
            /// </summary>
            private Counted(int InValue) { Constructed += InValue; }
        }

        private class Initializer : IObjectInitializer
        {
            public void InitializeObject(Type InType, object InObject)
            {
                if (InObject is Counted Target)
                    Target.Initialized = "yes";
            }
        }

        [Fact]
        public void CreateInstanceRunsInitializersAndConstructorUnlessFlagged()
        {
            Initializer Init = new Initializer();
            // Registration applies to ObjectManager as a whole, so it is undone in finally to keep
            // this initializer out of other tests.
            ObjectManager.Register(Init);
            try
            {
                Counted Full = ObjectManager.CreateInstance<Counted>(5);
                Assert.Equal(("yes", 5), (Full.Initialized, Full.Constructed));

                // Each flag skips one step; this one skips the initializer, leaving Initialized
                // null.
                Counted NoInit = ObjectManager.CreateInstance<Counted>(ECreateInstanceFlags.NoInitializerCall, 5);
                Assert.Equal((null, 5), (NoInit.Initialized, NoInit.Constructed));

                // Without the constructor call the object still exists and is still initialized,
                // but Constructed stays 0.
                Counted NoCtor = ObjectManager.CreateInstance<Counted>(ECreateInstanceFlags.NoConstructorCall, 5);
                Assert.Equal(("yes", 0), (NoCtor.Initialized, NoCtor.Constructed));
            }
            finally
            {
                ObjectManager.Unregister(Init);
            }
        }

        [Fact]
        public void TextEncryptedWithPasswordDecryptsOnlyWithIt()
        {
            string Secret = "hello team".Encrypt("pw");
            Assert.NotEqual("hello team", Secret);
            Assert.Equal("hello team", Secret.Decrypt("pw"));
            // Any exception type is accepted for the wrong password.
            Assert.ThrowsAny<Exception>(() => Secret.Decrypt("other"));
        }

        [Fact]
        public void GameFileHashesTheFileContent()
        {
            string Path = System.IO.Path.GetTempFileName();
            File.WriteAllText(Path, "abc");
            // The file is deleted right after construction, so the test relies on GameFile having
            // read the content while it was being built.
            GameFile Game = new GameFile(Path);
            File.Delete(Path);
            // SHA-512 of "abc".
            Assert.StartsWith("ddaf35a193617aba", Game.Hash);
        }
    }
}
