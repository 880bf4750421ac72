/*
 * Tests MLPointSource and its properties against the spatializer parameters read back through
 * Spatializer(). Frames drive the source's updates: registration gives it a native ID, and changed
 * properties are clamped and sent. Obstruction raycasts fill in the per-ear results, and an ID
 * changed on the native side makes the source resend everything. The remaining tests cover
 * property defaults and dirty tracking, setup warnings, and the ambisonic source's decoder
 * parameters.
 */
using UnityEngine;
using Xunit;

namespace MelreNix.Soundfield.Tests
{
    public class PointSourceTests : SceneTest
    {
        [Fact]
        public void PlayingSourceRegistersWithThePluginAndSendsPropertiesAndObstruction()
        {
            Camera();
            Wall(new Vector3(0f, 0f, 2.5f));
            var source = PointSource(new Vector3(0f, 0f, 5f), s =>
            {
                s.gain.Value = 0.5f;
                s.obstructionOverride.main.Value = 0.5f;
                s.enableObstructions.Value = true;
            });
            var audio = source.GetComponent<AudioSource>();

            // playOnAwake is off, and the source is found playing once two frames have run.
            Assert.False(audio.playOnAwake);
            Frames(2);

            Assert.True(audio.isPlaying);
            // The ID is held in a float spatializer parameter; cast back to ulong, it matches
            // source.ID.
            Assert.Equal((ulong)Spatializer(source, SpatializerParameters.S_ID), source.ID);
            // A result of 0 means the plugin accepted the obstruction for this registered ID; the
            // new-ID test below shows an unknown ID being refused.
            Assert.Equal(0, Importer.SetPointSourceObstruction(source.ID, source.left_ear_obstruction, source.right_ear_obstruction));
            Assert.Equal(0.5f, Spatializer(source, SpatializerParameters.S_GAIN));
            Assert.Equal(500f, Spatializer(source, SpatializerParameters.S_ATTENUATIONMAX));
            Assert.Equal(0.5f, Spatializer(source, SpatializerParameters.S_OBSTRUCTION_OVERIDE_MAIN));
            // Both ears are fully blocked by the wall at z = 2.5. The hit point, converted back
            // from the plugin's z-flipped vector, lies at z = 2.4 on the camera's side.
            Assert.Equal(1f, source.left_ear_obstruction.factor);
            Assert.Equal(1f, source.right_ear_obstruction.factor);
            Importer.MLVectorToUnityVector(source.left_ear_obstruction.hit_point, out Vector3 hit);
            Assert.Equal(2.4f, hit.z, 3);
        }

        [Fact]
        public void PropertiesLoadDefaultsAndAreClampedAndRangeChecked()
        {
            Camera();
            var source = PointSource(Vector3.forward, s =>
            {
                // The callback already sees the defined defaults: a gain of 1 with an upper limit
                // of 4.
                Assert.Equal(1f, s.gain.Value);
                Assert.Equal(4f, s.gain._propertyDefinition.max);
                // Every value set here breaks a rule: gain 9 is above 4, the minimum 20 exceeds
                // the maximum 10, and the inner angle 120 exceeds the outer 90.
                s.gain.Value = 9f;
                s.distanceProperties.maxDistance.Value = 10f;
                s.distanceProperties.minDistance.Value = 20f;
                s.radiationProperties.outerAngle.Value = 90f;
                s.radiationProperties.innerAngle.Value = 120f;
            });
            Frames(1);

            // After one frame, the gain is clamped to 4 both on the component and in the plugin.
            // The minimum distance is lowered to the maximum of 10, and the inner angle to the
            // outer 90.
            Assert.Equal(4f, Spatializer(source, SpatializerParameters.S_GAIN));
            Assert.Equal(4f, source.gain.Value);
            Assert.Equal(10f, source.distanceProperties.minDistance.Value);
            Assert.Equal(90f, source.radiationProperties.innerAngle.Value);

            // Reset loads the defaults again: gain 1 and maximum distance 500, which is also the
            // S_ATTENUATIONMAX value seen in the first test.
            source.Reset();
            Assert.Equal(1f, source.gain.Value);
            Assert.Equal(500f, source.distanceProperties.maxDistance.Value);
        }

        [Fact]
        public void UnknownPropertyKeepsItsValueAndWarns()
        {
            var property = new FloatProperty(3f, "noSuchProperty");
            // With no definition under this name, the constructor's value 3 is kept and the
            // missing pair is logged once.
            property.Reset("PointSource");

            Assert.Equal(3f, property.Value);
            Assert.Equal(1, Logged("Property definition [ PointSource / noSuchProperty ] not found!!!"));
        }

        [Fact]
        public void EqualValueLeavesTheDirtyFlag()
        {
            // Assigning the value the property already holds leaves IsDirty false; a different
            // value sets it.
            var property = new FloatProperty(1f, "gain") { IsDirty = false };
            property.Value = 1f;
            Assert.False(property.IsDirty);
            property.Value = 2f;
            Assert.True(property.IsDirty);
        }

        [Fact]
        public void NewNativeIdResendsEveryProperty()
        {
            Camera();
            var source = PointSource(Vector3.forward, s => s.gain.Value = 0.5f);
            var audio = source.GetComponent<AudioSource>();
            Frames(1);
            ulong firstID = source.ID;

            // Writing the parameters directly zeroes the gain and puts a new ID, 500, in S_ID.
            audio.SetSpatializerFloat((int)SpatializerParameters.S_GAIN, 0f);
            audio.SetSpatializerFloat((int)SpatializerParameters.S_ID, 500f);
            Frames(1);

            // On seeing the new ID, the source adopts 500 and resends every property, so the gain
            // is 0.5 again. The plugin accepts obstructions for 500 and refuses the first ID.
            Assert.Equal(500ul, source.ID);
            Assert.Equal(0.5f, Spatializer(source, SpatializerParameters.S_GAIN));
            Assert.Equal(0, Importer.SetPointSourceObstruction(500, default, default));
            Assert.NotEqual(0, Importer.SetPointSourceObstruction(firstID, default, default));
        }

        [Fact]
        public void ObstructionToggleSendsOverridesOrNeutralBands()
        {
            Camera();
            Wall(new Vector3(0f, 0f, 2.5f));
            var source = PointSource(new Vector3(0f, 0f, 5f), s =>
            {
                s.obstructionOverride.main.Value = 0.5f;
                s.obstructionOverride.hf.Value = 0.25f;
            });
            Frames(1);
            // With obstructions off, both overrides are sent as 1 instead of the set 0.5 and 0.25,
            // and the left-ear factor stays 0 despite the wall.
            Assert.Equal(1f, Spatializer(source, SpatializerParameters.S_OBSTRUCTION_OVERIDE_MAIN));
            Assert.Equal(1f, Spatializer(source, SpatializerParameters.S_OBSTRUCTION_OVERIDE_HF));
            Assert.Equal(0f, source.left_ear_obstruction.factor);

            // Turning the toggle on sends the set overrides, and the raycast now finds the wall.
            source.enableObstructions.Value = true;
            Frames(1);
            Assert.Equal(0.5f, Spatializer(source, SpatializerParameters.S_OBSTRUCTION_OVERIDE_MAIN));
            Assert.Equal(0.25f, Spatializer(source, SpatializerParameters.S_OBSTRUCTION_OVERIDE_HF));
            Assert.Equal(1f, source.left_ear_obstruction.factor);
        }

        [Fact]
        public void OwnColliderDoesNotObstructAndClearLineResetsTheHitPoint()
        {
            Camera();
            var wall = Wall(new Vector3(0f, 0f, 2.5f));
            var source = PointSource(new Vector3(0f, 0f, 5f), s =>
            {
                // The source's own box collider sits on the obstruction layer, yet once the wall
                // is removed the factor drops to 0, so the collider itself blocks nothing.
                s.enableObstructions.Value = true;
                s.gameObject.AddComponent<BoxCollider>();
                s.gameObject.layer = ObstructionLayer;
            });
            Frames(1);
            Assert.Equal(1f, source.left_ear_obstruction.factor);

            Object.DestroyImmediate(wall.gameObject);
            Frames(1);

            // With the line clear, the hit point is reset to z = 0 as well.
            Assert.Equal(0f, source.left_ear_obstruction.factor);
            Assert.Equal(0f, source.left_ear_obstruction.hit_point.z);
        }

        [Fact]
        public void AudioSourceSetupWarnsAndSpatializeOffDisablesTheComponent()
        {
            Camera();
            var gameObject = new GameObject("Plain");
            var audio = gameObject.AddComponent<AudioSource>();
            var source = gameObject.AddComponent<MLPointSource>();

            // A plain AudioSource with playOnAwake on gets one warning each for spatial blend and
            // spatialize, and the MLPointSource component ends up disabled.
            Assert.False(source.enabled);
            Assert.True(audio.playOnAwake);
            Assert.Equal(1, Logged("Wrong value for spatial blend"));
            Assert.Equal(1, Logged("Wrong value for spatialize"));
        }

        [Fact]
        public void AmbisonicSourceSendsGainAndPauseToTheDecoder()
        {
            Camera();
            var gameObject = new GameObject("Ambisonic");
            var audio = gameObject.AddComponent<AudioSource>();
            var source = gameObject.AddComponent<MLAmbisonicSource>();
            source.gain.Value = 0.8f;
            Frames(1);
            EngineLoop.Pause(true);

            // Decoder parameter 0 holds the gain and parameter 1 holds the pause flag.
            audio.GetAmbisonicDecoderFloat(0, out float gain);
            audio.GetAmbisonicDecoderFloat(1, out float paused);
            Assert.Equal(0.8f, gain);
            Assert.Equal(1f, paused);
        }
    }
}
