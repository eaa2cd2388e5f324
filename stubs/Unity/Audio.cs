// Stand-in for Unity's audio clips and its web request for them (AudioClip,
// UnityWebRequestMultimedia.GetAudioClip, DownloadHandlerAudioClip). The request reads the file
// behind a file:// address at once and decodes PCM WAV, 8 or 16 bit; anything else fails with a
// result other than Success and an error text. No other codec is rebuilt here.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
        MPEG = 13,
        OGGVORBIS = 14,
        WAV = 20,
    }

    public sealed class AudioClip : Object
    {
        private float[] _data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        /// <summary>
        /// The stream argument is ignored: all samples are always held in memory.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                _data = new float[lengthSamples * channels]
            };
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Copy(_data, offsetSamples * channels, data, 0, Math.Min(data.Length, _data.Length - offsetSamples * channels));
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, _data, offsetSamples * channels, Math.Min(data.Length, _data.Length - offsetSamples * channels));
            return true;
        }
    }

    /// <summary>Already complete when it is returned: requests here run at once.</summary>
    public class AsyncOperation
    {
    }
}

namespace UnityEngine.Networking
{
    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler
    {
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        internal AudioClip clip;

        /// <summary>
        /// Only stored; nothing here reads it, whereas Unity streams the clip while it downloads.
        /// </summary>
        public bool streamAudio { get; set; }

        public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).clip;
    }

    public sealed class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            /// <summary>
            /// The real enum also has ProtocolError, valued 3, between these; it never occurs here.
            /// </summary>
            DataProcessingError = 4,
        }

        internal string uri;

        public DownloadHandler downloadHandler { get; internal set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            string path = uri.StartsWith("file://", StringComparison.Ordinal) ? uri.Substring("file://".Length) : uri;
            byte[] bytes;
            try
            {
                bytes = File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                Fail(Result.ConnectionError, "Cannot connect to destination host (" + e.Message + ")");
                return new UnityWebRequestAsyncOperation();
            }
            string problem;
            AudioClip clip = Wav.Decode(Path.GetFileNameWithoutExtension(path), bytes, out problem);
            if (clip == null)
            {
                Fail(Result.DataProcessingError, problem);
                return new UnityWebRequestAsyncOperation();
            }
            ((DownloadHandlerAudioClip)downloadHandler).clip = clip;
            result = Result.Success;
            return new UnityWebRequestAsyncOperation();
        }

        private void Fail(Result failure, string message)
        {
            result = failure;
            error = message;
        }

        /// <summary>
        /// Empty here, whereas the real request frees its native buffers and handlers on Dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// The audio type is ignored and the bytes are always read as WAV, whereas Unity picks the
        /// decoder from it.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest { uri = uri, downloadHandler = new DownloadHandlerAudioClip() };
        }
    }

    /// <summary>RIFF/WAVE reader for integer PCM, 8 bit unsigned or 16 bit signed.</summary>
    internal static class Wav
    {
        internal static AudioClip Decode(string name, byte[] bytes, out string problem)
        {
            problem = "Error: Cannot create FMOD::Sound instance for clip \"" + name + "\" (FMOD error: Unsupported file or audio format.)";
            if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE") return null;
            int channels = 0, frequency = 0, bits = 0, format = 0;
            for (int at = 12; at + 8 <= bytes.Length;)
            {
                string id = Encoding.ASCII.GetString(bytes, at, 4);
                int size = BitConverter.ToInt32(bytes, at + 4);
                int body = at + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToInt16(bytes, body);
                    channels = BitConverter.ToInt16(bytes, body + 2);
                    frequency = BitConverter.ToInt32(bytes, body + 4);
                    bits = BitConverter.ToInt16(bytes, body + 14);
                }
                else if (id == "data")
                {
                    if (format != 1 || channels < 1 || (bits != 8 && bits != 16)) return null;
                    int width = bits / 8;
                    int count = Math.Min(size, bytes.Length - body) / width;
                    float[] data = new float[count - count % channels];
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = bits == 8
                            ? (bytes[body + i] - 128) / 128f
                            : BitConverter.ToInt16(bytes, body + 2 * i) / 32768f;
                    }
                    AudioClip clip = AudioClip.Create(name, data.Length / channels, channels, frequency, false);
                    clip.SetData(data, 0);
                    return clip;
                }
                at = body + size + (size & 1);
            }
            return null;
        }
    }
}
