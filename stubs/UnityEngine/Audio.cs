// Stand-in for the engine's audio: clips keep their samples, sources report what they play
// through StubEngine.SoundPlayed (there is no sound device).
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioClip : Object
    {
        private float[] _data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        /// <summary>
        /// The stream argument is ignored in this stub, and every clip keeps all of its samples in
        /// memory.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };

        public bool SetData(Il2CppStructArray<float> data, int offsetSamples)
        {
            float[] d = data;
            if (d == null || offsetSamples < 0 || offsetSamples * channels >= _data.Length) return false;
            System.Array.Copy(d, 0, _data, offsetSamples * channels, Math.Min(d.Length, _data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, spatialBlend, minDistance = 1f, maxDistance = 500f;
        public bool loop, playOnAwake = true;
        public AudioRolloffMode rolloffMode;

        public void Play() => StubEngine.PlaySound(clip, this, 0f);
        public void PlayDelayed(float delay) => StubEngine.PlaySound(clip, this, delay);
        public void PlayOneShot(AudioClip clip) => StubEngine.PlaySound(clip, this, 0f);
        /// <summary>
        /// This stub ignores volumeScale. In Unity, the one-shot's volume is scaled by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) => StubEngine.PlaySound(clip, this, 0f);
    }
}
