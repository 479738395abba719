// Stand-in for the phone's microphone and speaker behind Microsoft.Xna.Framework.Audio, with only the members
// that the app's files use. The microphone hears the 16 kHz mono WAV file named by PHONE_MICROPHONE (silence
// when it is unset); the speaker writes what it plays as WAV files into PHONE_SPEAKER and prints a line each.
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework
{
    public static class FrameworkDispatcher
    {
        // Nothing to pump: the devices here run on their own threads.
        public static void Update()
        {
        }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioChannels { Mono = 1, Stereo = 2 }

    public enum MicrophoneState { Started, Stopped }

    public enum SoundState { Playing, Paused, Stopped }

    public sealed class Microphone
    {
        byte[] heard;
        int position;

        public static Microphone Default { get; } = new Microphone();
        /// <summary>
        /// BufferDuration takes any value in this stub, unlike XNA, which throws
        /// ArgumentOutOfRangeException for a duration outside 100 to 1000 milliseconds or not in 10
        /// ms steps.
        /// </summary>
        public TimeSpan BufferDuration { get; set; } = TimeSpan.FromSeconds(1);
        public MicrophoneState State { get; private set; } = MicrophoneState.Stopped;

        public int SampleRate
        {
            get { return 16000; }
        }

        public event EventHandler<EventArgs> BufferReady;

        public int GetSampleSizeInBytes(TimeSpan duration)
        {
            return (int)(duration.TotalSeconds * SampleRate) * 2;
        }

        // Each BufferDuration, on a thread of its own, the next BufferDuration of what it hears is ready.
        public void Start()
        {
            string file = Environment.GetEnvironmentVariable("PHONE_MICROPHONE");
            heard = file == null ? new byte[0] : Wave.Read(File.OpenRead(file), out _, out _);
            position = 0;
            State = MicrophoneState.Started;
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(BufferDuration);
                    if (State != MicrophoneState.Started)
                    {
                        return;
                    }
                    BufferReady?.Invoke(this, EventArgs.Empty);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// This stub always returns the buffer's full length and pads with zeros past the end of
        /// the heard file, unlike XNA, which returns the number of bytes it actually copied.
        /// </summary>
        public int GetData(byte[] buffer)
        {
            Array.Clear(buffer);
            Array.Copy(heard, Math.Min(position, heard.Length), buffer, 0, Math.Clamp(heard.Length - position, 0, buffer.Length));
            position += buffer.Length;
            return buffer.Length;
        }

        public void Stop()
        {
            State = MicrophoneState.Stopped;
        }
    }

    public class SoundEffect : IDisposable
    {
        static int played;

        readonly byte[] buffer;
        readonly int sampleRate;
        readonly int channels;

        public SoundEffect(byte[] buffer, int sampleRate, AudioChannels channels)
        {
            this.buffer = buffer;
            this.sampleRate = sampleRate;
            this.channels = (int)channels;
        }

        public TimeSpan Duration
        {
            get { return TimeSpan.FromSeconds(buffer.Length / 2.0 / channels / sampleRate); }
        }

        public static SoundEffect FromStream(Stream stream)
        {
            byte[] data = Wave.Read(stream, out int rate, out int channels);
            return new SoundEffect(data, rate, (AudioChannels)channels);
        }

        public SoundEffectInstance CreateInstance()
        {
            return new SoundEffectInstance(this);
        }

        public bool Play(float volume, float pitch, float pan)
        {
            Write(volume, pitch);
            return true;
        }

        /// <summary>
        /// Dispose does nothing in this stub, so the effect can still be played afterwards, unlike
        /// XNA, which releases it and throws ObjectDisposedException on later use.
        /// </summary>
        public void Dispose()
        {
        }

        // The speaker: the samples scaled by volume and resampled by 2^pitch, as the phone plays a higher pitch
        // faster, go into a WAV file. Pan makes no difference to one speaker. Returns the seconds it plays.
        internal double Write(float volume, float pitch)
        {
            double step = Math.Pow(2, pitch);
            int frames = (int)(buffer.Length / 2 / channels / step);
            byte[] output = new byte[frames * channels * 2];
            for (int i = 0; i < frames * channels; i++)
            {
                int from = ((int)(i / channels * step) * channels + i % channels) * 2;
                BitConverter.TryWriteBytes(output.AsSpan(i * 2), (short)(BitConverter.ToInt16(buffer, from) * volume));
            }
            string folder = Environment.GetEnvironmentVariable("PHONE_SPEAKER") ?? Path.GetTempPath();
            string file = Path.Combine(folder, "speaker-" + Environment.ProcessId + "-" + Interlocked.Increment(ref played) + ".wav");
            Wave.Write(file, output, sampleRate, channels);
            double seconds = (double)frames / sampleRate;
            Console.WriteLine("speaker: " + file + " " + seconds.ToString("0.00", CultureInfo.InvariantCulture) + " s");
            return seconds;
        }
    }

    public sealed class SoundEffectInstance : IDisposable
    {
        readonly SoundEffect effect;
        DateTime end;

        internal SoundEffectInstance(SoundEffect effect)
        {
            this.effect = effect;
        }

        public SoundState State
        {
            get { return DateTime.Now < end ? SoundState.Playing : SoundState.Stopped; }
        }

        public void Play()
        {
            end = DateTime.Now.AddSeconds(effect.Write(1, 0));
        }

        public void Stop()
        {
            end = DateTime.MinValue;
        }

        public void Dispose()
        {
        }
    }

    // 16-bit PCM WAV files, as the microphone hears, the speech service takes and the speaker writes them.
    internal static class Wave
    {
        internal static byte[] Read(Stream stream, out int sampleRate, out int channels)
        {
            using BinaryReader reader = new BinaryReader(stream);
            reader.ReadBytes(12);
            sampleRate = 16000;
            channels = 1;
            while (true)
            {
                string id = new string(reader.ReadChars(4));
                int size = reader.ReadInt32();
                if (id == "data")
                {
                    return reader.ReadBytes(size);
                }
                byte[] chunk = reader.ReadBytes(size + size % 2);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(chunk, 2);
                    sampleRate = BitConverter.ToInt32(chunk, 4);
                }
            }
        }

        internal static void Write(string file, byte[] data, int sampleRate, int channels)
        {
            using BinaryWriter writer = new BinaryWriter(File.Create(file));
            writer.Write("RIFF"u8);
            writer.Write(36 + data.Length);
            writer.Write("WAVEfmt "u8);
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)channels);
            writer.Write(sampleRate);
            writer.Write(sampleRate * channels * 2);
            writer.Write((short)(channels * 2));
            writer.Write((short)16);
            writer.Write("data"u8);
            writer.Write(data.Length);
            writer.Write(data);
        }
    }
}
