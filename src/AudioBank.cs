/*
 * Loads sound files embedded as manifest resources under the LycansAudio. prefix into the game's
 * sound bank. LoadEmbedded hooks GameManager.Spawned, and on the first spawn each matching
 * resource gets its own coroutine on the GameManager. Each coroutine extracts the file to a temp
 * folder, reads it back as an AudioClip through UnityWebRequest and stores it in
 * soundBank.dictionary under its upper-cased file name. Names ending in __split go through
 * DetectSegments and AddSplit instead, which cut the clip at silences into numbered clips.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

namespace LycansMods.Shared
{
    /// <summary>
    /// Sons embarques dans les mods.
    ///
    /// Le jeu joue ses sons en nommant une cle texte : un son embarque n'a
    /// besoin que d'etre ajoute au dictionnaire de la banque de sons
    /// (soundBank.dictionary) sous ce nom pour etre joue comme n'importe quel
    /// son de la banque.
    ///
    /// Les clips sont lus une fois le jeu charge (GameManager.Spawned), car la
    /// banque de sons du jeu n'est creee que par AudioManager.Awake.
    ///
    /// Un son se decoupe sans outil, en le nommant avec __split :
    ///   cris__split.wav  ->  cles CRIS_1, CRIS_2... un par segment separe de silence.
    /// </summary>
    public static class AudioBank
    {
        /// <summary>
        /// The rest of the resource name after this prefix becomes both the extracted file name and
        /// the source of the sound key.
        /// </summary>
        public const string ResourcePrefix = "LycansAudio.";

        private static Assembly _assembly;
        /// <summary>
        /// Set on the first Spawned so that later spawns only run the game's own method.
        /// </summary>
        private static bool _loaded;

        public static void LoadEmbedded(Assembly assembly)
        {
            // Only the first assembly passed is used; a later call returns before hooking, so that
            // assembly's sounds are never loaded.
            if (_assembly != null) return;
            _assembly = assembly;
            On.GameManager.Spawned += delegate(On.GameManager.orig_Spawned orig, GameManager self)
            {
                orig(self);
                if (_loaded) return;
                _loaded = true;
                foreach (string resource in _assembly.GetManifestResourceNames())
                {
                    if (resource.StartsWith(ResourcePrefix, StringComparison.Ordinal))
                        self.StartCoroutine(Load(resource));
                }
            };
        }

        private static IEnumerator Load(string resource)
        {
            string fileName = resource.Substring(ResourcePrefix.Length);
            string path;
            try
            {
                string dir = Path.Combine(Path.GetTempPath(), "LycansModsAudio");
                Directory.CreateDirectory(dir);
                path = Path.Combine(dir, fileName);
                using (Stream input = _assembly.GetManifestResourceStream(resource))
                using (FileStream output = File.Create(path)) input.CopyTo(output);
            }
            catch (Exception ex)
            {
                Log.Error("[AudioBank] Extraction impossible de " + fileName + " : " + ex.Message);
                // A failed extraction ends only this resource's coroutine; the other sounds still
                // load.
                yield break;
            }

            string name = Path.GetFileNameWithoutExtension(fileName);
            bool split = name.EndsWith("__split", StringComparison.OrdinalIgnoreCase);
            // Backslashes become forward slashes for the URL, and the decoder type comes from the
            // file extension through TypeOf.
            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip("file://" + path.Replace("\\", "/"), TypeOf(path)))
            {
                if (split)
                {
                    // Streaming is turned off for split sounds so the clip is fully decoded, since
                    // AddSplit reads its samples with GetData.
                    DownloadHandlerAudioClip handler = request.downloadHandler as DownloadHandlerAudioClip;
                    if (handler != null) handler.streamAudio = false;
                }
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Log.Error("[AudioBank] Lecture impossible de " + fileName + " : " + request.error);
                    yield break;
                }
                AudioClip clip = DownloadHandlerAudioClip.GetContent(request);
                AudioManager audio = AudioManager.Instance;
                if (clip == null || audio == null || audio.soundBank == null || audio.soundBank.dictionary == null)
                {
                    Log.Error("[AudioBank] " + fileName + " : son ou banque de sons du jeu indisponible.");
                    yield break;
                }
                if (split)
                {
                    // For example cris__split gives the base key CRIS, whose parts become CRIS_1,
                    // CRIS_2 and so on.
                    AddSplit(audio, clip, name.Substring(0, name.Length - "__split".Length).ToUpperInvariant());
                    yield break;
                }
                // Howl.ogg becomes key HOWL; an existing entry with that key is replaced.
                string key = name.ToUpperInvariant();
                clip.name = key;
                audio.soundBank.dictionary[key] = clip;
                Log.Info("[AudioBank] Son « " + key + " » ajouté.");
            }
        }

        private static void AddSplit(AudioManager audio, AudioClip clip, string baseKey)
        {
            // Treated as at least one channel so the sample buffer and the frame count in
            // DetectSegments never divide by zero.
            int channels = Math.Max(1, clip.channels);
            // Samples are interleaved, so the buffer holds one value per channel for each frame.
            float[] data = new float[clip.samples * channels];
            clip.GetData(data, 0);
            var segments = DetectSegments(data, channels, clip.frequency);
            // When nothing rises above the threshold, the whole clip is kept under the base key.
            if (segments.Count == 0)
            {
                clip.name = baseKey;
                audio.soundBank.dictionary[baseKey] = clip;
                Log.Warning("[AudioBank] « " + baseKey + " » : aucun segment, son entier ajouté.");
                return;
            }
            for (int index = 0; index < segments.Count; index++)
            {
                int start = segments[index][0];
                int frames = segments[index][1] - segments[index][0];
                float[] part = new float[frames * channels];
                // Offsets are multiplied by the channel count because of interleaving; frame 100
                // of a stereo clip starts at index 200.
                Array.Copy(data, start * channels, part, 0, frames * channels);
                // Parts are numbered from 1 in the order they occur.
                string key = baseKey + "_" + (index + 1);
                AudioClip partClip = AudioClip.Create(key, frames, channels, clip.frequency, false);
                partClip.SetData(part, 0);
                audio.soundBank.dictionary[key] = partClip;
            }
            Log.Info("[AudioBank] « " + baseKey + " » découpé en " + segments.Count + " son(s).");
        }

        private static System.Collections.Generic.List<int[]> DetectSegments(float[] data, int channels, int frequency)
        {
            int frames = data.Length / channels;
            float maximum = 0.0f;
            foreach (float value in data) maximum = Mathf.Max(maximum, Mathf.Abs(value));
            // The threshold is 8% of the loudest sample, never below 0.02: a peak of 0.5 gives
            // 0.04, while a peak of 0.1 gives 0.008 and so is raised to 0.02.
            float threshold = Mathf.Max(0.02f, maximum * 0.08f);
            // At 44100 Hz the gap is 5292 frames (0.12 s), the minimum segment 2205 frames and the
            // pad 882 frames; since the gap exceeds twice the pad, padded segments never overlap.
            int gap = Mathf.Max(1, (int)(frequency * 0.12f));
            int minSegment = Mathf.Max(1, (int)(frequency * 0.05f));
            int pad = (int)(frequency * 0.02f);
            var segments = new System.Collections.Generic.List<int[]>();
            bool inSegment = false;
            int start = 0;
            int quiet = 0;
            for (int frame = 0; frame < frames; frame++)
            {
                float amplitude = 0.0f;
                // A frame counts as loud when any of its channels is loud.
                for (int channel = 0; channel < channels; channel++)
                    amplitude = Mathf.Max(amplitude, Mathf.Abs(data[frame * channels + channel]));
                if (amplitude >= threshold)
                {
                    // Any loud frame starts a segment if none is open and resets the count of
                    // quiet frames.
                    if (!inSegment) { inSegment = true; start = frame; }
                    quiet = 0;
                    continue;
                }
                if (!inSegment) continue;
                quiet++;
                if (quiet >= gap)
                {
                    // The end is exclusive: with the last loud frame at L, quiet reaches gap at
                    // frame L+gap, so end = L+1.
                    AddSegment(segments, start, frame - quiet + 1, frames, minSegment, pad);
                    inSegment = false;
                }
            }
            // A sound still going at the last frame closes at the clip's end.
            if (inSegment) AddSegment(segments, start, frames, frames, minSegment, pad);
            return segments;
        }

        private static void AddSegment(System.Collections.Generic.List<int[]> segments, int start, int end, int frames, int minSegment, int pad)
        {
            // Padding is clamped to the clip, and the minimum length is checked after padding, so
            // short clicks are dropped.
            start = Math.Max(0, start - pad);
            end = Math.Min(frames, end + pad);
            if (end - start >= minSegment) segments.Add(new[] { start, end });
        }

        private static AudioType TypeOf(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".mp3": return AudioType.MPEG;
                case ".ogg": return AudioType.OGGVORBIS;
                case ".wav": return AudioType.WAV;
                // An unrecognised extension is passed as UNKNOWN and left to Unity to handle.
                default: return AudioType.UNKNOWN;
            }
        }
    }
}
