/*
 * Plays real audio through the BASS-backed AudioManager, using WAV files that WriteWav builds in a
 * shared temp folder. Each test makes its own manager with Create and disposes it through using.
 * Logged wraps an action and captures the log lines it raises, so tests can check initialisation
 * and load failures by their text. Volume reads a channel's volume straight from the library,
 * which shows what the manager's volume properties produced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using dalbeVia.Audio;
using dalbeVia.Core;
using Xunit;
using BASS = dalbeVia.Audio.Platform.BASS;

namespace Cuby.Tests
{
    public class AudioTests
    {
        /// <summary>
        /// Shared by every test, so files with the same name are overwritten; Missing.ogg is never
        /// written here, so loading it must fail.
        /// </summary>
        private static readonly string Dir = Path.Combine(Path.GetTempPath(), "CubyAudioTests");

        /// <summary>
        /// A mono 8-bit WAV at 100 Hz holding InSeconds of silence.
        /// </summary>
        private static string WriteWav(string InName, int InSeconds)
        {
            Directory.CreateDirectory(Dir);
            string Path = System.IO.Path.Combine(Dir, InName);
            // One byte per sample at 100 samples a second, so 10 seconds gives 1000 data bytes.
            int DataLength = 100 * InSeconds;
            using (BinaryWriter Writer = new BinaryWriter(File.Create(Path)))
            {
                Writer.Write("RIFF".ToCharArray());
                // The RIFF size counts everything after this field: 36 header bytes plus the
                // payload, so 1000 data bytes give 1036.
                Writer.Write(36 + DataLength);
                Writer.Write("WAVEfmt ".ToCharArray());
                // The PCM format chunk holds format 1, one channel, 100 Hz, 100 bytes a second,
                // 1-byte blocks and 8 bits, which matches DataLength's one byte per sample.
                Writer.Write(16);
                Writer.Write((short)1);
                Writer.Write((short)1);
                Writer.Write(100);
                Writer.Write(100);
                Writer.Write((short)1);
                Writer.Write((short)8);
                Writer.Write("data".ToCharArray());
                Writer.Write(DataLength);
                Writer.Write(new byte[DataLength]);
            }
            return Path;
        }

        /// <summary>
        /// The lines InAction writes to the default log.
        /// </summary>
        private static List<string> Logged(Action InAction)
        {
            List<string> Lines = new List<string>();
            EventHandler<LogEventArgs> Handler = (s, e) => Lines.Add(e.Text);
            // The handler is removed in finally, so a throwing action does not leave it attached
            // to the process-wide default log for later tests.
            Log.Default.LogNotify += Handler;
            try
            {
                InAction();
            }
            finally
            {
                Log.Default.LogNotify -= Handler;
            }
            return Lines;
        }

        /// <summary>
        /// Creates the manager as GameCore.SetupAudio does.
        /// </summary>
        private static AudioManager Create()
        {
            AudioManager Manager = new AudioManager(IntPtr.Zero, -1, 48000, EInitFlags.Device_Default);
            Manager.Set3DFactors(0.015625f, 0.02f, 0f);
            return Manager;
        }

        private static float Volume(Channel InChannel)
        {
            // Starts at -1 so an untouched value cannot pass for a real volume; the Assert fails
            // first if the library reports the read as failed.
            float Value = -1.0f;
            Assert.True(BASS.BASS.ChannelGetAttribute(InChannel.Handle, EChannelAttribute.Vol, ref Value));
            return Value;
        }

        [Fact]
        public void SoundFromFilePlaysPausesAndStops()
        {
            AudioManager Manager = null;
            // The manager is built inside Logged so that the version line and any failure line
            // from its initialisation are captured.
            List<string> Lines = Logged(() => Manager = Create());
            using (Manager)
            {
                Assert.Contains(Lines, l => l.Contains("BASS Version: "));
                Assert.DoesNotContain(Lines, l => l.Contains("failed"));

                Sound Sound = Manager.LoadSound(WriteWav("Jump.wav", 10), 32, ESampleLoadFlags.Default);
                Assert.NotNull(Sound);
                Channel Channel = Sound.GetChannel(false);
                // 1000 bytes at 100 bytes a second is 10.0 seconds, compared to 3 decimal places.
                Assert.Equal(10.0, Channel.PlaybackLength, 3);

                Channel.Play(false);
                Assert.Equal(EChannelStatus.Playing, Channel.Status);
                Channel.Pause();
                Assert.Equal(EChannelStatus.Paused, Channel.Status);
                Channel.Play(false);
                Assert.Equal(EChannelStatus.Playing, Channel.Status);
                Channel.Stop();
                Assert.Equal(EChannelStatus.Stopped, Channel.Status);

                // A name beyond ASCII goes to the library as UTF-16 when the Unicode flag is set.
                Assert.NotNull(Manager.LoadSound(WriteWav("Sprünge.wav", 1), 32, ESampleLoadFlags.Unicode));
                Assert.NotNull(Manager.LoadMusic(WriteWav("Thème.ogg", 1), EMusicLoadFlags.Unicode));
            }
        }

        [Fact]
        public void VolumesReachPlayingMusicAndSoundChannels()
        {
            using (AudioManager Manager = Create())
            {
                Music Music = Manager.LoadMusic(WriteWav("Theme.ogg", 10), EMusicLoadFlags.Default);
                Sound Sound = Manager.LoadSound(WriteWav("Hit.ogg", 10), 4, ESampleLoadFlags.Default);
                Music.Channel.Play();
                Channel Channel = Sound.GetChannel(false);
                Channel.Play();

                Manager.MasterVolume = 0.5f;
                Manager.MusicVolume = 0.5f;

                // Music channels are expected to take master times music volume, 0.5 × 0.5 = 0.25,
                // while a sound channel takes only the master 0.5.
                Assert.Equal(0.25f, Volume(Music.Channel), 3);
                Assert.Equal(0.5f, Volume(Channel), 3);
            }
        }

        [Fact]
        public void MissingFileIsRefusedWithTheLibraryError()
        {
            using (AudioManager Manager = Create())
            {
                Sound Sound = null;
                List<string> Lines = Logged(() => Sound = Manager.LoadSound(Path.Combine(Dir, "Missing.ogg"), 32, ESampleLoadFlags.Default));
                Assert.Null(Sound);
                // A failed load returns null and logs the file name, "failed!" and the library's
                // error name in parentheses.
                Assert.Contains(Lines, l => l.Contains("Missing.ogg failed! (FileOpen)"));
            }
        }

        [Fact]
        public void ChannelsOfAnUnknownSampleAreNull()
        {
            // This sample handle was never loaded through the manager, and GetChannels is expected
            // to answer null for it.
            using (AudioManager Manager = Create())
                Assert.Null(new Sound(Manager, 0xBADu, 4).GetChannels());
        }
    }
}
