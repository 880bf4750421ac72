// Stand-in for the Unity engine: audio sources and settings, physics and layers, with the members
// that are called.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}

namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
    }

    /// <summary>
    /// Keeps the spatializer and ambisonic decoder floats by index. A spatialized source that
    /// starts playing gets its own source number at spatializer parameter 1, standing in for the
    /// spatializer effect that Unity attaches to it.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        static int nextSourceNumber;
        readonly Dictionary<int, float> spatializerFloats = new Dictionary<int, float>();
        readonly Dictionary<int, float> ambisonicDecoderFloats = new Dictionary<int, float>();
        bool playOnAwakePending;

        public bool isPlaying { get; private set; }
        // Set by the host: the engine makes a source virtual when it culls its voice.
        public bool isVirtual { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool spatialize { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public void Play()
        {
            isPlaying = true;
            if (spatialize && !spatializerFloats.ContainsKey(1))
            {
                spatializerFloats[1] = ++nextSourceNumber;
            }
        }

        public void Stop() => isPlaying = false;

        public bool SetSpatializerFloat(int index, float value)
        {
            spatializerFloats[index] = value;
            return true;
        }

        public bool GetSpatializerFloat(int index, out float value) => spatializerFloats.TryGetValue(index, out value);

        public bool SetAmbisonicDecoderFloat(int index, float value)
        {
            ambisonicDecoderFloats[index] = value;
            return true;
        }

        public bool GetAmbisonicDecoderFloat(int index, out float value) => ambisonicDecoderFloats.TryGetValue(index, out value);

        void OnEnable() => playOnAwakePending = true;

        // Called by EngineLoop at the first frame after the source was enabled.
        internal void PlayOnAwakeIfPending()
        {
            if (playOnAwakePending && playOnAwake)
            {
                Play();
            }
            playOnAwakePending = false;
        }
    }

    public struct AudioConfiguration
    {
        public int dspBufferSize;
    }

    public sealed class AudioSettings
    {
        public delegate void AudioConfigurationChangeHandler(bool deviceWasChanged);

        public static event AudioConfigurationChangeHandler OnAudioConfigurationChanged;

        static AudioConfiguration configuration = new AudioConfiguration { dspBufferSize = 1024 };

        public static void GetDSPBufferSize(out int bufferLength, out int numBuffers)
        {
            bufferLength = configuration.dspBufferSize;
            numBuffers = 4;
        }

        public static AudioConfiguration GetConfiguration() => configuration;

        public static bool Reset(AudioConfiguration config)
        {
            configuration = config;
            OnAudioConfigurationChanged?.Invoke(false);
            return true;
        }
    }

    public class Collider : Component
    {
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1, 1, 1);

        /// <summary>
        /// Where the segment enters the box, as a fraction of its length; a segment that starts
        /// inside the box doesn't hit it, as in Unity.
        /// </summary>
        internal bool Segment(Vector3 start, Vector3 end, out float enter)
        {
            var inverse = Quaternion.Inverse(transform.rotation);
            Vector3 origin = inverse * (start - transform.position) - center, direction = inverse * (end - start);
            float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z }, h = { size.x / 2, size.y / 2, size.z / 2 };
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (MathF.Abs(d[i]) < 1e-9f)
                {
                    if (MathF.Abs(o[i]) > h[i])
                    {
                        near = float.PositiveInfinity;
                    }
                    continue;
                }
                float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
                near = MathF.Max(near, MathF.Min(t1, t2));
                far = MathF.Min(far, MathF.Max(t1, t2));
            }
            enter = near;
            return near <= far && near >= 0f && near <= 1f;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>
        /// The nearest BoxCollider of an active object on the masked layers that the segment hits.
        /// </summary>
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
        {
            hitInfo = default;
            float nearest = float.PositiveInfinity;
            foreach (var box in Object.FindObjectsOfType<BoxCollider>())
            {
                if ((layerMask & (1 << box.gameObject.layer)) != 0 && box.Segment(start, end, out float enter) && enter < nearest)
                {
                    nearest = enter;
                    hitInfo = new RaycastHit { point = start + (end - start) * enter, collider = box };
                }
            }
            return hitInfo.collider != null;
        }
    }

    public struct LayerMask
    {
        static readonly string[] names = new string[32];

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";

        /// <summary>
        /// Not Unity API: the host names a layer, as the project's tag manager does.
        /// </summary>
        public static void SetLayerName(int layer, string name) => names[layer] = name;
    }
}
