/*
 * Tests the helper code: unique IDs, the debug drawing, decibel conversion, reverb property
 * comparison, object paths and the obstruction layer lookup. Some helpers keep static state:
 * MLDebugDraw.gizmoDraw, MLDebugDraw.transform and the layer names. The tests that use it set it,
 * check the recorded Gizmos or GL output, and put it back before returning.
 */
using UnityEngine;
using Xunit;

namespace MelreNix.Soundfield.Tests
{
    public class HelperTests : SceneTest
    {
        /// <summary>
        /// Copies the stored ID string and float from another object, so this object looks like a
        /// duplicate of it.
        /// </summary>
        class CopiedID : UniqueID
        {
            internal void CopyFrom(UniqueID other)
            {
                uniqueIDString = other.UniqueIDString;
                uniqueIDFloat = other.UniqueIDFloat;
            }
        }

        [Fact]
        public void UniqueIDsPersistAndADuplicateGetsAFreshOne()
        {
            Camera();
            var source = PointSource(Vector3.forward);
            string id = source.UniqueIDString;
            var copy = new GameObject("Copy").AddComponent<CopiedID>();
            copy.CopyFrom(source);

            // The copy registers first, yet the original keeps its ID and the copy is the one
            // given a new ID.
            copy.RegisterUniqueID();
            source.RegisterUniqueID();

            Assert.Equal(id, source.UniqueIDString);
            Assert.NotEqual(0f, source.UniqueIDFloat);
            Assert.NotEqual(id, copy.UniqueIDString);
        }

        [Fact]
        public void DebugDrawUsesGizmosOrWorldSpaceGLLines()
        {
            MLDebugDraw.gizmoDraw = true;
            MLDebugDraw.DrawRay(Vector3.zero, Vector3.up, Color.red);
            MLDebugDraw.DrawSphere(Vector3.zero, Color.red, 2f);
            MLDebugDraw.gizmoDraw = false;
            Assert.Equal((Vector3.zero, Vector3.up, Color.red), Gizmos.lines[0]);
            Assert.Equal((Vector3.zero, 2f, Color.red), Gizmos.spheres[0]);

            // Without a transform, a GL line logs a message and emits no vertices.
            MLDebugDraw.DrawLine(Vector3.zero, Vector3.up, Color.red);
            Assert.Equal(1, Logged("MLDebugDraw transform is not set!!!"));
            Assert.Empty(GL.vertices);

            // The frame is moved to x = 5 and turned 90° about up, yet the GL vertices equal the
            // given points unchanged.
            var frame = new GameObject("Frame");
            frame.transform.position = new Vector3(5f, 0f, 0f);
            frame.transform.rotation = Quaternion.AngleAxis(90f, Vector3.up);
            MLDebugDraw.transform = frame.transform;
            MLDebugDraw.DrawLine(new Vector3(1f, 2f, 3f), new Vector3(4f, 5f, 6f), Color.red);
            Assert.True(GL.vertices[0].vertex == new Vector3(1f, 2f, 3f));
            Assert.True(GL.vertices[1].vertex == new Vector3(4f, 5f, 6f));

            GL.vertices.Clear();
            MLDebugDraw.DrawCone(Vector3.zero, Vector3.forward, Color.red, 45f, 1f);
            // Each GL line adds two vertices: 36 rays plus 10 rings of 20 segments make 236 lines,
            // or 472 vertices.
            Assert.Equal(2 * (36 + 10 * 20), GL.vertices.Count);
            GL.vertices.Clear();
            MLDebugDraw.DrawSphere(Vector3.zero, Color.red, 1f);
            Assert.All(GL.vertices, v => Assert.Equal(1f, v.vertex.magnitude, 4));
            MLDebugDraw.transform = null;
        }

        [Fact]
        public void DecibelConversionsClampAtTheirLimits()
        {
            // LinearToDB is 20·log10 clamped to ±96. 0 gives -96 instead of minus infinity, 10
            // gives 20, and 1e9 (180 dB) is cut to 96.
            Assert.Equal(-96f, Utils.LinearToDB(0f));
            Assert.Equal(0f, Utils.LinearToDB(1f));
            Assert.Equal(20f, Utils.LinearToDB(10f));
            Assert.Equal(96f, Utils.LinearToDB(1e9f));
            // DBToLinear is the inverse, 10^(-6/20) ≈ 0.501. Its input is clamped the same way, so
            // -500 acts as -96 and 500 acts as 96.
            Assert.Equal(0.501f, Utils.DBToLinear(-6f), 3);
            Assert.Equal(Utils.DBToLinear(-96f), Utils.DBToLinear(-500f));
            Assert.Equal(Utils.DBToLinear(96f), Utils.DBToLinear(500f));
        }

        [Fact]
        public void ReverbPropertiesDifferingInDecayCompareUnequal()
        {
            Assert.True(new Importer.ReverbProperties() != new Importer.ReverbProperties { decay_time_hf_ratio = 0.5f });
        }

        [Fact]
        public void PathWalksUpToTheRoot()
        {
            var root = new GameObject("Root");
            var child = new GameObject("Child");
            var leaf = new GameObject("Leaf");
            child.transform.parent = root.transform;
            leaf.transform.parent = child.transform;

            Assert.Equal("/Root/Child/Leaf", Utils.GetGameObjectPath(leaf));
        }

        [Fact]
        public void ObstructionLayerIsTheFirstUserLayerNamedForItElseZero()
        {
            // With the obstruction layer unnamed, naming layer 3 does not count, and the lookup
            // falls back to index 0 with mask 1.
            LayerMask.SetLayerName(ObstructionLayer, "");
            LayerMask.SetLayerName(3, "MLAudioObstruct");
            MLLayerMask.Update();
            Assert.Equal((0, 1), (MLLayerMask.GetIndex(), MLLayerMask.GetMask()));

            // Layers 20 and 12 both contain the name, one in lower case and one with a suffix. The
            // lower index, 12, is chosen, giving mask 1 << 12 = 4096.
            LayerMask.SetLayerName(20, "walls_mlaudioobstruct");
            LayerMask.SetLayerName(12, "MLAudioObstructDoors");
            MLLayerMask.Update();
            Assert.Equal((12, 1 << 12), (MLLayerMask.GetIndex(), MLLayerMask.GetMask()));

            foreach (var layer in new[] { 3, 12, 20 })
            {
                LayerMask.SetLayerName(layer, "");
            }
        }
    }
}
