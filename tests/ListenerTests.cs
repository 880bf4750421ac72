/*
 * Tests the listener's life cycle and the plugin's start-up rules. Adding a point source to a
 * scene with a camera creates MLListener. The listener initializes the plugin with the audio
 * buffer size, restarts it when the audio configuration is reset, forwards the pause state, and
 * shuts the plugin down when destroyed. Other tests cover when no listener is made, recreation
 * after the plugin reports a new source, Startup versus Restart, the z-flipping coordinate
 * conversions, and the point-source gizmo.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace MelreNix.Soundfield.Tests
{
    public class ListenerTests : SceneTest
    {
        [Fact]
        public void SourceCreatesTheListenerWhichRunsThePluginUntilDestroyed()
        {
            var camera = Camera();
            camera.transform.position = new Vector3(1f, 2f, 3f);
            var source = PointSource(new Vector3(1f, 2f, 8f));
            var ambisonic = new GameObject("Ambisonic").AddComponent<AudioSource>().gameObject.AddComponent<MLAmbisonicSource>();
            // Adding the source is enough to create the listener on the camera object and
            // initialize the plugin, here with a buffer length of 1024.
            Assert.Same(camera, MLListener.Instance.gameObject);
            Assert.True(Importer.IsInitialized());
            Assert.Equal(1024, Importer.bufferLength);

            Frames(2);
            // After two frames, the listener's rays for this source are drawn as four line
            // renderers, each starting at the camera position (1, 2, 3).
            MLListener.Instance.DrawGizmo(source.ID);
            var rays = Object.FindObjectsOfType<LineRenderer>();
            Assert.Equal(4, rays.Length);
            Assert.All(rays, ray => Assert.Equal(camera.transform.position, ray.GetPosition(0)));

            // The native analysis can also be driven straight through Importer: start it, feed a
            // tone block, read -9.03 dBFS to one decimal, then stop it.
            Importer.StartTraitAnalysis_UserVoiceLevelDbfs();
            ToneBlock();
            Assert.Equal(0, Importer.GetTraitAnalysis_UserVoiceLevelDbfs(out float level));
            Assert.Equal(-9.03f, level, 1);
            Importer.StopTraitAnalysis_UserVoiceLevelDbfs();

            // Pausing reaches both kinds of source: the point source's S_IS_APPLICATION_PAUSED and
            // the ambisonic decoder's parameter 1 read 1, and S_IS_APPLICATION_PAUSED goes back to
            // 0 on resume.
            EngineLoop.Pause(true);
            Assert.Equal(1f, Spatializer(source, SpatializerParameters.S_IS_APPLICATION_PAUSED));
            ambisonic.GetComponent<AudioSource>().GetAmbisonicDecoderFloat(1, out float paused);
            Assert.Equal(1f, paused);
            EngineLoop.Pause(false);
            Assert.Equal(0f, Spatializer(source, SpatializerParameters.S_IS_APPLICATION_PAUSED));

            AudioSettings.Reset(new AudioConfiguration { dspBufferSize = 256 });
            Assert.Equal(256, Importer.bufferLength);
            Assert.True(Importer.IsInitialized());

            // Once the listener is destroyed the plugin is down, and later resets no longer
            // restart it, so the buffer length stays 256 rather than 512.
            Object.DestroyImmediate(MLListener.Instance);
            Assert.False(MLListener.IsInstanceValid());
            Assert.False(Importer.IsInitialized());
            AudioSettings.Reset(new AudioConfiguration { dspBufferSize = 512 });
            Assert.Equal(256, Importer.bufferLength);
        }

        [Fact]
        public void NoListenerWithoutAnAudioListenerOrWhenTheSettingsTurnItOff()
        {
            // No Camera() has been called, so there is no AudioListener, no listener is created,
            // and the reason is logged once.
            PointSource(Vector3.forward);
            Assert.False(MLListener.IsInstanceValid());
            Assert.Equal(1, Logged("No AudioListener found in the scene"));

            // A settings asset registered in Resources under its type name, with
            // autoCreateMLListener off, prevents creation even when an AudioListener exists.
            var settings = ScriptableObject.CreateInstance<MSAGlobalScriptableObject>();
            settings.autoCreateMLListener = false;
            Resources.Add(nameof(MSAGlobalScriptableObject), settings);
            Camera();
            MLListener.CheckCreateInstance();
            Assert.False(MLListener.IsInstanceValid());
        }

        [Fact]
        public void NewSourceReportedByThePluginRunsTheListenerCheckOnTheMainThread()
        {
            Camera();
            PointSource(Vector3.forward);
            // The listener is destroyed while the source lives on; after a collection, one frame
            // is enough for the listener check to recreate it.
            Object.DestroyImmediate(MLListener.Instance);
            GC.Collect();
            GC.WaitForPendingFinalizers();

            Frames(1);
            Assert.True(MLListener.IsInstanceValid());
        }

        [Fact]
        public void StartupRunsOnlyWhenDownWhileRestartAlwaysInitsAndRefusalsAreLogged()
        {
            new GameObject("Debug").AddComponent<MLDebugInfo>().loglevel = LogLevel.INFO;
            // Restart initializes at 256. Startup then finds the plugin already running and does
            // nothing, so the length stays 256 and the success message is logged once.
            Importer.Restart(false, 256, false);
            Importer.Startup(false, false);
            Assert.Equal(256, Importer.bufferLength);
            Assert.Equal(1, Logged("Plugin Hub initialization successful"));

            // A restart with true as its first argument logs success again, together with 'Running
            // on EDITOR'.
            Importer.Restart(true, 128, false);
            Assert.Equal(2, Logged("Plugin Hub initialization successful"));
            Assert.Equal(1, Logged("Running on EDITOR"));

            // A buffer length of zero is refused with MLAudioResult_InvalidBufferSize and leaves
            // the plugin down, so the next Startup does run and uses 1024.
            Importer.Restart(false, 0, false);
            Assert.False(Importer.IsInitialized());
            Assert.Equal(1, Logged("Plugin Hub failed to initialize MLAudioResult_InvalidBufferSize"));

            Importer.Startup(false, false);
            Assert.Equal(1024, Importer.bufferLength);
            Assert.True(Importer.IsInitialized());
            Importer.Shutdown();
        }

        [Fact]
        public void ConversionsFlipTheZAxis()
        {
            var gameObject = new GameObject("Head");
            gameObject.transform.position = new Vector3(1f, 2f, 3f);
            gameObject.transform.rotation = new Quaternion(0.1f, 0.2f, 0.3f, 0.9f);
            Importer.UnityTransformToMLTransform(gameObject.transform, out var pose);
            Importer.UnityVectorToMLVector(new Vector3(4f, 5f, 6f), out var vector);
            Importer.MLVectorToUnityVector(vector, out Vector3 back);

            // Position z is negated. The rotation comes back as (0.1, 0.2, -0.3, -0.9), the same
            // rotation as (-0.1, -0.2, 0.3, 0.9), which is the original quaternion mirrored across
            // the xy-plane.
            Assert.Equal((1f, 2f, -3f), (pose.position.x, pose.position.y, pose.position.z));
            Assert.Equal(0.1f, pose.rotation.x, 5);
            Assert.Equal(0.2f, pose.rotation.y, 5);
            Assert.Equal(-0.3f, pose.rotation.z, 5);
            Assert.Equal(-0.9f, pose.rotation.w, 5);
            // The vector round trip negates z twice, giving back (4, 5, 6).
            Assert.Equal(-6f, vector.z);
            Assert.Equal(new Vector3(4f, 5f, 6f), back);
        }

        [Fact]
        public void PointSourceGizmoDrawsConesOrSphereAndEarLinesWithTheListenerRays()
        {
            Camera();
            // The wall between the camera and the source blocks both ears, and the 60° inner and
            // 120° outer angles give the two cones counted below.
            Wall(new Vector3(0f, 0f, 2.5f));
            var source = PointSource(new Vector3(0f, 0f, 5f), s =>
            {
                s.sourceRadiationGizmoEnabled = true;
                s.enableObstructions.Value = true;
                s.radiationProperties.innerAngle.Value = 60f;
                s.radiationProperties.outerAngle.Value = 120f;
            });
            Frames(2);
            source.DrawGizmo(true);
            var gizmo = source.GetComponentInChildren<MLPointSourceGizmo>();
            // Two cones of 18 rays and 10 rings of 20 steps, two obstructed ear lines in two parts.
            Assert.Equal(2 * (18 + 10 * 20) + 4, gizmo.lineRenderers.Count);
            // The last renderer is the piece of an ear line starting at the hit point z = 2.4. It
            // is dimmed to a colour with saturation 0.7 and brightness 0.3.
            var dimmed = gizmo.lineRenderers[gizmo.lineRenderers.Count - 1];
            Assert.Equal(2.4f, dimmed.GetPosition(0).z, 3);
            Color.RGBToHSV(dimmed.startColor, out _, out float saturation, out float brightness);
            Assert.Equal((0.7f, 0.3f), (saturation, brightness));
            // The listener's raycasts of this source: three clear, one through the wall in two parts.
            Assert.Equal(5, MLListener.Instance.GetComponentInChildren<MLListenerGizmo>().lineRenderers.Count);

            // Omnidirectional radiation replaces the cones with three renderers, the first holding
            // 361 positions, and keeps the four ear-line renderers.
            source.radiationProperties.omnidirectional.Value = true;
            source.DrawGizmo(true);
            Assert.Equal(3 + 4, gizmo.lineRenderers.Count);
            Assert.Equal(361, gizmo.lineRenderers[0].positionCount);

            // Turning the gizmo off deactivates its game object.
            source.DrawGizmo(false);
            Assert.False(gizmo.gameObject.activeSelf);
        }
    }
}
