using System;
using System.Linq;
using MelreNix.Soundfield;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in and the plugin are one process-wide scene, as in Unity.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelreNix.Soundfield.Tests
{
    /// <summary>
    /// Each test builds its scene on the engine stand-in; Dispose destroys it and clears what was
    /// logged and drawn.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        protected const int ObstructionLayer = 8;

        protected SceneTest()
        {
            LayerMask.SetLayerName(ObstructionLayer, "MLAudioObstruct");
            MLLayerMask.Update();
            Debug.messages.Clear();
        }

        public void Dispose()
        {
            foreach (var gameObject in Object.FindObjectsOfType<GameObject>())
            {
                Object.DestroyImmediate(gameObject);
            }
            Resources.Add(nameof(MSAGlobalScriptableObject), null);
            AudioSettings.Reset(new AudioConfiguration { dspBufferSize = 1024 });
            Gizmos.lines.Clear();
            Gizmos.spheres.Clear();
            GL.vertices.Clear();
        }

        protected static GameObject Camera()
        {
            var camera = new GameObject("Camera");
            camera.AddComponent<AudioListener>();
            return camera;
        }

        /// <summary>
        /// A spatialized source, configured before Awake as a scene's saved values are.
        /// </summary>
        protected static MLPointSource PointSource(Vector3 position, Action<MLPointSource> configure = null)
        {
            var gameObject = new GameObject("Source");
            gameObject.SetActive(false);
            gameObject.transform.position = position;
            var audio = gameObject.AddComponent<AudioSource>();
            audio.spatialize = true;
            audio.spatialBlend = 1.0f;
            var source = gameObject.AddComponent<MLPointSource>();
            configure?.Invoke(source);
            gameObject.SetActive(true);
            return source;
        }

        protected static BoxCollider Wall(Vector3 position)
        {
            var wall = new GameObject("Wall") { layer = ObstructionLayer };
            wall.transform.position = position;
            var box = wall.AddComponent<BoxCollider>();
            box.size = new Vector3(4f, 4f, 0.2f);
            return box;
        }

        protected static float Spatializer(MLPointSource source, SpatializerParameters parameter)
        {
            source.GetComponent<AudioSource>().GetSpatializerFloat((int)parameter, out float value);
            return value;
        }

        protected static void Frames(int count)
        {
            for (int i = 0; i < count; ++i)
            {
                EngineLoop.Frame();
            }
        }

        /// <summary>
        /// A block of a 440 Hz tone at half scale, the DSP buffer size long.
        /// </summary>
        protected static void ToneBlock()
        {
            AudioSettings.GetDSPBufferSize(out int frames, out _);
            var block = new float[frames * 2];
            for (int i = 0; i < block.Length; ++i)
            {
                block[i] = 0.5f * MathF.Sin(2f * MathF.PI * 440f * (i / 2) / 48000f);
            }
            EngineLoop.AudioBlock(block, 2);
        }

        protected static int Logged(string text) => Debug.messages.Count(m => m.Contains(text));
    }
}
