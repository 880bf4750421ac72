using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using Importer = MelreNix.Soundfield.Importer;
using Unity.Profiling;

namespace MelreNix.Soundfield
{
    /// <summary>
    /// ML Audio Sources are game objects in your Unity scene that have audio plugin components attached. These components
    /// let you position and orient your audio sources in 3D space, and estimate their acoustics behavior in the scene.
    ///
    /// To enable ML spatial audio on an audio source, in your project's audio import settings set
    /// [Spatialize](https://docs.unity3d.com/Manual/class-AudioSource.html#Spatialize) to **On** and set
    /// [Spatialize Post Effects](https://docs.unity3d.com/Manual/class-AudioSource.html#SpatializePostEffects) to
    /// **Off**.
    ///
    /// To modify property values in your application, use
    /// [AudioSource.SetSpatializerFloat](https://docs.unity3d.com/ScriptReference/AudioSource.SetSpatializerFloat.html)
    /// or [AudioSource.GetSpatializerFloat](https://docs.unity3d.com/ScriptReference/AudioSource.GetSpatializerFloat.html).
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    [ExecuteAlways]
    [HelpURL("https://developer-docs.example/docs/guides/unity/soundfield-audio/soundfield-components#ml-point-source")]
    [AddComponentMenu("MelreNix/MLPointSource")]
    [DisallowMultipleComponent]
    public class MLPointSource : UniqueID
    {
        /// <summary>
        /// ID of the point source.
        /// </summary>
        public ulong ID => pointSourceID;

        private static readonly ProfilerMarker PropertiesUpdatePerfMarker = new ProfilerMarker("MLPointSource.PropertiesUpdate");
        private static readonly ProfilerMarker ObstructionCheckPerfMarker = new ProfilerMarker("MLPointSource.ObstructionCheck");

        /// <summary>
        /// When true use the mixer group on the audio source.
        /// </summary>
        public BoolProperty sendToMixerGroup = new BoolProperty();

        /// <summary>
        /// When true this audio source will rotate to a mono sound. Use this for voice sources.
        /// </summary>
        public BoolProperty isBillboarding = new BoolProperty();

        [Serializable]
        public class DistanceProperties : PropertyGroup
        {
            /// <summary>
            /// When true the following distance properties will be used. When false, the values in the audio source are used.
            /// </summary>
            public BoolProperty override3DProperties = new BoolProperty();

            /// <summary>
            /// MinDistance is distance, in units, of the closest falloff point along the falloff curve.
            /// </summary>
            [Float(postEditChangeProperty: nameof(MinDistanceRangeCheck))]
            public FloatProperty minDistance = new FloatProperty();

            /// <summary>
            /// MaxDistance is the distance, in units, of the farthest falloff point along the falloff curve.
            /// </summary>
            [Float(postEditChangeProperty: nameof(MaxDistanceRangeCheck))]
            public FloatProperty maxDistance = new FloatProperty();

            /// <summary>
            /// RolloffFactor is the rolloff factor for this sound which scales the magnitude of the attenuation
            /// function. For more information, refer to the Unity documentation:
            /// [Audio Source](https://docs.unity3d.com/Manual/class-AudioSource.html)
            /// </summary>
            [Slider(SliderAttributeType.Linear)]
            public FloatProperty rolloffFactor = new FloatProperty();
        }

        /// <summary>
        /// The distance properties of the point source.
        /// </summary>
        public DistanceProperties distanceProperties = new DistanceProperties();

        [Serializable]
        public class DualConeRadiationProperties : PropertyGroup
        {
            /// <summary>
            /// When true make this source omni directional.
            /// </summary>
            public BoolProperty omnidirectional = new BoolProperty();

            /// <summary>
            /// Inner angle (-360.0 to 360.0 degrees). This is the angle of the inner cone region.
            /// </summary>
            [Slider(SliderAttributeType.Linear, postEditChangeProperty: nameof(InnerAngleRangeCheck))]
            public FloatProperty innerAngle = new FloatProperty();

            /// <summary>
            /// Outer angle (-360.0 to 360.0 degrees). This is the angle of the outer cone region.
            /// </summary>
            [Slider(SliderAttributeType.Linear, postEditChangeProperty: nameof(OuterAngleRangeCheck))]
            public FloatProperty outerAngle = new FloatProperty();

            /// <summary>
            /// Outer cone gain (dB). This is the volume of the outer cone region.
            /// </summary>
            public MultibandLevelProperties outerGain = new MultibandLevelProperties();
        }

        /// <summary>
        /// The radiation properties of the point source.
        /// </summary>
        public DualConeRadiationProperties radiationProperties = new DualConeRadiationProperties();

        /// <summary>
        /// Overall gain (dB). This value is applied on the direct, dispersion, indirect, and reverb levels.
        /// </summary>
        [DecibelsSlider]
        public FloatProperty gain = new FloatProperty();

        /// <summary>
        /// Overall obstruction factor. This value is applied on the direct obstruction level.
        /// </summary>
        public MultibandOverrideProperties obstructionOverride = new MultibandOverrideProperties();

        /// <summary>
        /// Source's direct level parameters. These values are relative to the overall gain.
        /// Main value is in dB, while band values are normalized relative to max gain.
        /// </summary>
        public MultibandLevelProperties directLevel = new MultibandLevelProperties();

        /// <summary>
        /// Source's indirect level parameters. These values are relative to the overall gain.
        /// Main value is in dB, while band values are normalized relative to max gain.
        /// </summary>
        public MultibandLevelProperties indirectLevel = new MultibandLevelProperties();

        /// <summary>
        /// Source's widening level parameters. These values are relative to the overall gain.
        /// Main value is in dB, while band values are normalized relative to max gain.
        /// </summary>
        public MultibandLevelProperties dispersionSendLevel = new MultibandLevelProperties();

        /// <summary>
        /// Source's reverberant level parameters. These values are relative to the overall gain.
        /// Main value is in dB, while band values are normalized relative to max gain.
        /// </summary>
        public MultibandLevelProperties reverbSendLevel = new MultibandLevelProperties();

        /// <summary>
        /// When true will allow occlusions and geometric transparencies for the sound.
        /// </summary>
        public BoolProperty enableObstructions = new BoolProperty();

        /// <summary>
        /// When enabled this will draw the emission cones of the source.
        /// Note that the transparence of the cones is determined by the spatialized sound intensity.
        /// </summary>
        public bool sourceRadiationGizmoEnabled = false;

        /// <summary>
        /// Emission cone vertex scale.
        /// </summary>
        [MinFloat(0.0f)]
        public float sourceRadiationGizmoScale = 0.25f;

        /// <summary>
        /// Emission cone alpha blending.
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float sourceRadiationGizmoAlpha = 1.0f;

        MLPropertiesManager<MLPropertyUpdaterBase> propertiesManager = new MLPropertiesManager<MLPropertyUpdaterBase>();

        /// <summary>
        /// Holds INVALID_POINT_SOURCE_ID until Update reads a native ID from the spatializer, which
        /// happens only while the audio source is playing.
        /// </summary>
        ulong pointSourceID = INVALID_POINT_SOURCE_ID;
        /// <summary>
        /// All bits set marks "no native source". Update compares against this value to decide
        /// between registering and unregistering the unique ID.
        /// </summary>
        const ulong INVALID_POINT_SOURCE_ID = 0xFFFFFFFFFFFFFFFF;

        AudioSource audioSource = null;
        ObstructionHandler obstructionHandler = new ObstructionHandler();
        Collider sourceCollider = null;
        bool playOnAwake = false;
        bool playOnAwakeProcessed = false;

        internal Importer.MLAudioObstruction left_ear_obstruction;
        internal Importer.MLAudioObstruction right_ear_obstruction;

        public MLPointSource()
        {
            // Building the component loads each property's default from the native property
            // definitions, so these defaults exist before Unity applies any serialized values.
            Reset();
        }

        /// <summary>
        /// Resets component to default values.
        /// </summary>
        public void Reset()
        {
            // "PointSource" is the path prefix for every property definition lookup. A property
            // whose definition is not found keeps its current value and only logs a warning.
            propertiesManager.Reset("PointSource", this);
        }

        internal Property<float> MinDistanceRangeCheck(Property<float> value)
        {
            // Clamps minDistance to the range 0..maxDistance. For example, with maxDistance 10, an
            // input of -2 becomes 0 and an input of 15 becomes 10.
            value.Value = Mathf.Min(Mathf.Max(value.Value, 0.0f), distanceProperties.maxDistance.Value);
            return value;
        }

        internal Property<float> MaxDistanceRangeCheck(Property<float> value)
        {
            // maxDistance may not drop below minDistance, but it has no upper bound here. Together
            // with MinDistanceRangeCheck this keeps 0 <= min <= max.
            value.Value = Mathf.Max(value.Value, distanceProperties.minDistance.Value);
            return value;
        }

        internal Property<float> InnerAngleRangeCheck(Property<float> value)
        {
            // Clamps the inner angle to the range 0..outerAngle. For example, with outerAngle 90,
            // an input of 120 becomes 90, so the inner cone never extends past the outer cone.
            value.Value = Mathf.Min(Mathf.Max(value.Value, 0.0f), radiationProperties.outerAngle.Value);
            return value;
        }

        internal Property<float> OuterAngleRangeCheck(Property<float> value)
        {
            // The outer angle is only raised up to innerAngle and is never capped from above.
            value.Value = Mathf.Max(value.Value, radiationProperties.innerAngle.Value);
            return value;
        }

        void Awake()
        {
            // Registering here and again in OnEnable covers both first creation and later
            // re-enables.
            RegisterUniqueID();

            // create the listener
            MLListener.CheckCreateInstance();

            audioSource = gameObject.GetComponent<AudioSource>();

            if (audioSource == null)
            {
                // Returning here skips every updater registration and SetupAudioSource. Update and
                // SetApplicationIsPaused would then dereference a null audioSource.
                MLDebugLog.LogError("Failed to locate an audio source!!");
                return;
            }

            if (!audioSource.isActiveAndEnabled)
            {
                Debug.LogWarning("AudioSource associated with MLPointSource " + name + " is not enabled");
            }

            // Walk up the parent chain in this gameObjects search for the first collider in any Parent
            sourceCollider = null;
            // Searches this object first and then each ancestor, stopping at the first Collider it
            // finds. sourceCollider stays null if no object in the chain has one, and the
            // obstruction handler receives that null.
            GameObject obj = gameObject;
            while (obj != null && sourceCollider == null)
            {
                sourceCollider = obj.GetComponent<Collider>();
                if (sourceCollider == null)
                {
                    if (obj.transform.parent != null)
                    {
                        obj = obj.transform.parent.gameObject;
                    }
                    else
                    {
                        obj = null;
                    }
                }
            }

            // Uses the instance ID to tag this object's property manager, including its debug
            // output.
            propertiesManager.id = gameObject.GetInstanceID();

            if (MLDebugInfo.Instance)
            {
                propertiesManager.debugEnable = MLDebugInfo.Instance.enableMLPointSourceDebug;
            }

            // Assigning the checks in code as well as through the attribute ties each delegate to
            // this instance's ranges. Each check reads the other property's current value.
            distanceProperties.minDistance.PostEditChangeProperty = MinDistanceRangeCheck;
            distanceProperties.maxDistance.PostEditChangeProperty = MaxDistanceRangeCheck;

            radiationProperties.innerAngle.PostEditChangeProperty = InnerAngleRangeCheck;
            radiationProperties.outerAngle.PostEditChangeProperty = OuterAngleRangeCheck;

            // Toggling obstructions rewrites all four obstruction bands in one step. Enabled sends
            // the override values, and disabled forces each band to 1.0.
            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._ObstructionsEnabled, new MLPropertyUpdater<bool>(enableObstructions, (index, value) =>
            {
                // when obstruction data is available is when the value should be applied
                if (value)
                {
                    // Sends the stored override values directly, because
                    // SetObstructionOverrideParameter would still read the old enableObstructions
                    // state here.
                    SetSpatializerParameter((int)Spatializer_Source_Index._ObstructionMain, obstructionOverride.main.Value);
                    SetSpatializerParameter((int)Spatializer_Source_Index._ObstructionLF, obstructionOverride.lf.Value);
                    SetSpatializerParameter((int)Spatializer_Source_Index._ObstructionMF, obstructionOverride.mf.Value);
                    SetSpatializerParameter((int)Spatializer_Source_Index._ObstructionHF, obstructionOverride.hf.Value);
                }
                else
                {
                    // override it to be 1.0 if we dont care
                    SetSpatializerParameter((int)Spatializer_Source_Index._ObstructionMain, 1.0f);
                    // A value of 1.0 in every band is the neutral setting.
                    SetSpatializerParameter((int)Spatializer_Source_Index._ObstructionLF, 1.0f);
                    SetSpatializerParameter((int)Spatializer_Source_Index._ObstructionMF, 1.0f);
                    SetSpatializerParameter((int)Spatializer_Source_Index._ObstructionHF, 1.0f);
                }
            }));

            // Every boolean property is sent to the spatializer as a float, 1.0 for true and 0.0
            // for false.
            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._Billboarding, new MLPropertyUpdater<bool>(isBillboarding, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value ? 1.0f : 0.0f);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._SendToMixerGroup, new MLPropertyUpdater<bool>(sendToMixerGroup, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value ? 1.0f : 0.0f);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._Override3DProperties, new MLPropertyUpdater<bool>(distanceProperties.override3DProperties, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value ? 1.0f : 0.0f);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._DistanceMin, new MLPropertyUpdater<float>(distanceProperties.minDistance, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._DistanceMax, new MLPropertyUpdater<float>(distanceProperties.maxDistance, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._RolloffFactor, new MLPropertyUpdater<float>(distanceProperties.rolloffFactor, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._Radiation_Omnidirectional, new MLPropertyUpdater<bool>(radiationProperties.omnidirectional, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value ? 1.0f : 0.0f);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._Radiation_InnerConeAngle, new MLPropertyUpdater<float>(radiationProperties.innerAngle, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._Radiation_OuterConeAngle, new MLPropertyUpdater<float>(radiationProperties.outerAngle, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._Radiation_OuterConeGainMain, new MLPropertyUpdater<float>(radiationProperties.outerGain.main, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._Radiation_OuterConeGainLF, new MLPropertyUpdater<float>(radiationProperties.outerGain.lf, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._Radiation_OuterConeGainMF, new MLPropertyUpdater<float>(radiationProperties.outerGain.mf, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._Radiation_OuterConeGainHF, new MLPropertyUpdater<float>(radiationProperties.outerGain.hf, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._Gain, new MLPropertyUpdater<float>(gain, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            // The obstruction bands go through SetObstructionOverrideParameter, so they send 1.0
            // while obstructions are disabled, whatever value is stored.
            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._ObstructionMain, new MLPropertyUpdater<float>(obstructionOverride.main, (index, value) =>
            {
                SetObstructionOverrideParameter(index, value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._ObstructionLF, new MLPropertyUpdater<float>(obstructionOverride.lf, (index, value) =>
            {
                SetObstructionOverrideParameter(index, value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._ObstructionMF, new MLPropertyUpdater<float>(obstructionOverride.mf, (index, value) =>
            {
                SetObstructionOverrideParameter(index, value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._ObstructionHF, new MLPropertyUpdater<float>(obstructionOverride.hf, (index, value) =>
            {
                SetObstructionOverrideParameter(index, value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._DirectMain, new MLPropertyUpdater<float>(directLevel.main, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._DirectLF, new MLPropertyUpdater<float>(directLevel.lf, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._DirectMF, new MLPropertyUpdater<float>(directLevel.mf, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._DirectHF, new MLPropertyUpdater<float>(directLevel.hf, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._IndirectMain, new MLPropertyUpdater<float>(indirectLevel.main, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._IndirectLF, new MLPropertyUpdater<float>(indirectLevel.lf, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._IndirectMF, new MLPropertyUpdater<float>(indirectLevel.mf, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._IndirectHF, new MLPropertyUpdater<float>(indirectLevel.hf, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._DispersionSendMain, new MLPropertyUpdater<float>(dispersionSendLevel.main, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._DispersionSendLF, new MLPropertyUpdater<float>(dispersionSendLevel.lf, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._DispersionSendMF, new MLPropertyUpdater<float>(dispersionSendLevel.mf, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._DispersionSendHF, new MLPropertyUpdater<float>(dispersionSendLevel.hf, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._ReverbSendMain, new MLPropertyUpdater<float>(reverbSendLevel.main, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._ReverbSendLF, new MLPropertyUpdater<float>(reverbSendLevel.lf, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._ReverbSendMF, new MLPropertyUpdater<float>(reverbSendLevel.mf, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            propertiesManager.RegisterPropertyUpdaterWithIndex((int)Spatializer_Source_Index._ReverbSendHF, new MLPropertyUpdater<float>(reverbSendLevel.hf, (index, value) =>
            {
                SetSpatializerParameter(index, value.Value);
            }));

            // Apply the audio source settings - overrides audio source playOnAwake with the point source's own handling
            SetupAudioSource();
        }

        private void OnEnable()
        {
            RegisterUniqueID();
        }

        private void OnDisable()
        {
            // Zeroing both ear factors and pushing them to the native source removes any
            // obstruction left over from the last update. This uses whatever pointSourceID is
            // current, which may be the invalid ID.
            left_ear_obstruction.factor = 0.0f;
            right_ear_obstruction.factor = 0.0f;
            MLDebugLog.LogBadResult(Importer.SetPointSourceObstruction(pointSourceID, left_ear_obstruction, right_ear_obstruction));
        }

        private void OnDestroy()
        {
            UnregisterUniqueID();

            if (audioSource != null)
            {
                audioSource.Stop();
                // Clearing this flag lets play-on-awake fire again if the object is ever updated
                // afterwards.
                playOnAwakeProcessed = false;
            }
        }

        internal void SetApplicationIsPaused(bool pauseStatus)
        {
            // Unlike SetSpatializerParameter, this call has no null check, so it requires Awake to
            // have found an AudioSource.
            audioSource.SetSpatializerFloat((int)Spatializer_Source_Index._Paused, pauseStatus ? 1.0f : 0.0f);
        }

        private void Update()
        {
            // Plays once on the first Update after Awake. This replaces AudioSource.playOnAwake,
            // which SetupAudioSource may have turned off.
            if (playOnAwake && playOnAwakeProcessed == false)
            {
                audioSource.Play();
                playOnAwakeProcessed = true;
            }

            if (audioSource.isPlaying)
            {
                // Get the ID if it was delay loaded
                audioSource.GetSpatializerFloat((int)Spatializer_Source_Index._NativeSourceID, out float sourceID);
                // The native ID arrives as a float through the spatializer interface. Casting it
                // back to ulong only round-trips IDs that a float represents exactly.
                var newID = (ulong)sourceID;
                if (pointSourceID != newID)
                {
                    pointSourceID = newID;
                    if (pointSourceID != INVALID_POINT_SOURCE_ID)
                    {
                        // Links the float form of this component's unique ID to the native source
                        // so native code can map between the two.
                        Importer.RegisterPointSourceUniqueID(uniqueIDFloat, pointSourceID);
                    }
                    else
                    {
                        Importer.UnregisterPointSourceUniqueID(uniqueIDFloat);
                    }
                    // Marks every property dirty, so the next propertiesManager.Update resends all
                    // values to the newly attached native source.
                    propertiesManager.ResetDirtyFlag();
                }

                using (PropertiesUpdatePerfMarker.Auto())
                {
                    propertiesManager.Update();
                }

                using (ObstructionCheckPerfMarker.Auto())
                {
                    // Update geometric attenuation data if available or needed
                    if (Importer.IsInitialized() && CheckObstructionsAreEnabled() == true && pointSourceID != INVALID_POINT_SOURCE_ID)
                    {
                        obstructionHandler.Process(transform, ref left_ear_obstruction, ref right_ear_obstruction, sourceCollider);
                        MLDebugLog.LogBadResult(Importer.SetPointSourceObstruction(pointSourceID, left_ear_obstruction, right_ear_obstruction));
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when the AudioSource is missing, so updaters are safe to run before or
        /// after it exists.
        /// </summary>
        void SetSpatializerParameter(int index, float value)
        {
            if (audioSource)
            {
                audioSource.SetSpatializerFloat(index, value);
            }
        }

        /// <summary>
        /// Sends 1.0 in place of the stored value while obstructions are disabled. The stored value
        /// stays in place and is sent again when obstructions are re-enabled.
        /// </summary>
        void SetObstructionOverrideParameter(int index, Property<float> property)
        {
            if (audioSource)
            {
                if (enableObstructions.Value)
                {
                    audioSource.SetSpatializerFloat(index, property.Value);
                }
                else
                {
                    audioSource.SetSpatializerFloat(index, 1.0f);
                }
            }
        }

        void SetupAudioSource()
        {
            // We want to distinguish the cases MLPointSource is playing, not playing, editor gain, ...
            // The default behavior of AudioSource do not distinguish these cases and have different behaviors if spatializer is active or not
            // For this reason reset from the beginning the AudioSource to avoid different behaviors

            // Only check the audioSource if you are in runtime due to variable range issue in the editor when setting the mute and playOnAwake
            if (audioSource && Application.isPlaying)
            {
                // Audio Source is not allowed to call playOnAwake properly since it depends on mute
                // We are overriding this behavior here, and using playOnAwake for MLAudioSource instead of audio source
                // By reading the playOnAwake setting in MLAudioSource and calling play on it as needed
                if (gain.Value < 1.0f && audioSource.playOnAwake == true)
                {
                    // Play-on-awake is taken over only when gain is below 1.0. Otherwise
                    // AudioSource keeps its own play-on-awake behaviour, and this component's flag
                    // stays false.
                    playOnAwake = audioSource.playOnAwake;
                    audioSource.playOnAwake = false;
                    MLDebugLog.LogWarning("Overriding play on awake for Audio Source: " + audioSource + ", play on awake is handled by the MLPointSource component");
                }

                // Since we are spatializing we should make sure spatialBlend value is 1.0, not 0.0
                if (audioSource.spatialBlend != 1.0f)
                {
                    // This only warns and leaves spatialBlend unchanged.
                    MLDebugLog.LogWarning("Wrong value for spatial blend, should be 1.0 in order to get full effect for MSA in Audio Source: " + audioSource + ", please set in Inspector to silence this warning");
                }

                // We will use spatializer plugin to have a higher resolution control
                if (!audioSource.spatialize)
                {
                    // MLAudio Object was not set with the right value, disabling the MLAudioSource
                    this.enabled = false;
                    // Disabling the component here stops Update and all parameter pushes for this
                    // source until it is re-enabled.
                    MLDebugLog.LogWarning("Wrong value for spatialize, should be set to true for Audio Source: " + audioSource + ", please set in Inspector to silence this warning, ...disabling MLPointSource");
                }

                // if you have set the mixer group on the audio source set the property to true.
                if (audioSource.outputAudioMixerGroup)
                {
                    // Only ever set to true here, never cleared, so a value already set to true
                    // persists even when no mixer group is assigned.
                    sendToMixerGroup.Value = true;
                }
            }
        }

        private MLPointSourceGizmo gizmo;

        private void OnDrawGizmos()
        {
            // isGizmoDrawEnabled is never assigned in this class, so this path depends on a
            // default value of false.
            if (isGizmoDrawEnabled)
            {
                // The static flag is raised only for the duration of this call, so gizmo code can
                // tell an OnDrawGizmos pass apart from other calls.
                MLGizmoBase.gizmoDraw = true;
                DrawGizmo(isVisible: true);
                MLGizmoBase.gizmoDraw = false;
            }
        }

        bool isGizmoDrawEnabled;

        public void DrawGizmo(bool isVisible)
        {
            // In play mode the cone is hidden while the source is stopped or virtual. In edit mode
            // the play state is not checked.
            if (MLListener.Instance == null || isVisible == false || sourceRadiationGizmoEnabled == false || (Application.isPlaying && (audioSource.isPlaying == false || audioSource.isVirtual)))
            {
                if (gizmo != null && gizmo.gameObject.activeSelf)
                {
                    gizmo.gameObject.SetActive(false);
                }
                return;
            }

            if (gizmo == null)
            {
                // The gizmo object is created lazily on first visible draw and then reused, being
                // shown or hidden rather than recreated.
                gizmo = MLPointSourceGizmo.Create(this);
            }

            if (!gizmo.gameObject.activeSelf)
            {
                gizmo.gameObject.SetActive(true);
            }
            gizmo.DrawGizmo(this);
        }

        internal bool CheckObstructionsAreEnabled()
        {
            // Follows enableObstructions. A virtual source skips obstruction work entirely.
            return (audioSource.isVirtual == false) && enableObstructions.Value;
        }
    }
}
