/*
 * Sends ambisonic decoder settings for this GameObject's AudioSource to the ambisonic decoder
 * plugin. Awake makes sure the listener exists, sets up the properties manager and registers the
 * gain property under its enum index. Both the manager's callbacks and SetApplicationIsPaused end
 * in SetAmbisonicDecoderFloat with an index taken from AmbisonicParameters. Update drives the
 * manager each frame, and because of ExecuteAlways it also runs in edit mode.
 */
using UnityEngine;

namespace MelreNix.Soundfield
{
    [AddComponentMenu("MelreNix/MLAmbisonicSource")]
    [RequireComponent(typeof(AudioSource)), ExecuteAlways]
    [HelpURL("https://docs.example/docs/guides/unity/soundfield-audio/soundfield-components#ml-ambisonic-source")]
    [DisallowMultipleComponent]
    public class MLAmbisonicSource : MonoBehaviour
    {
        private AudioSource audioSource = null;

        /// <summary>
        /// These values are used directly as the parameter indices passed to
        /// SetAmbisonicDecoderFloat.
        /// </summary>
        enum AmbisonicParameters
        {
            Gain = 0,
            Is_Application_Paused = 1,   // 0 false     1 true
        }

        [DecibelsSlider]
        public FloatProperty gain = new FloatProperty();

        #region PropertiesManager
        private MLPropertiesManager<MLPropertyUpdaterBase> propertiesManager = new MLPropertiesManager<MLPropertyUpdaterBase>();
        #endregion

        #region Constructor
        // Constructor
        public MLAmbisonicSource() : base()
        {
            Reset();
        }
        #endregion

        public void Reset()
        {
            propertiesManager.Reset("AmbisonicSource", this);
        }

        /// <summary>
        /// internal usage for MLSoundfieldSetup / needed to blend with values handled by MLAmbisonicSource
        /// </summary>
        /// <param name="pauseStatus">is the app paused?</param>
        internal void SetApplicationIsPaused(bool pauseStatus)
        {
            // The bool is encoded as a float, with true giving 1.0 and false giving 0.0, because
            // decoder parameters are floats.
            SetAmbisonicParameter((int)AmbisonicParameters.Is_Application_Paused, (pauseStatus == true ? 1.0f : 0.0f));
        }

        // Callbacks - Unity Lifecycle
        #region Unity Lifecycle callbacks
        private void Awake()
        {
            MLListener.CheckCreateInstance();

            // The instance ID gives the manager a per-GameObject identifier. The debug flag is
            // copied only when an MLDebugInfo instance exists, and otherwise the manager's default
            // is kept.
            propertiesManager.id = gameObject.GetInstanceID();

            if (MLDebugInfo.Instance)
                propertiesManager.debugEnable = MLDebugInfo.Instance.enableMLAmbisonicSourceDebug;

            // RequireComponent guarantees an AudioSource here, and it is cached so
            // SetAmbisonicParameter can reach it.
            audioSource = gameObject.GetComponent<AudioSource>();

            // Property update callbacks
            {
                // The Gain enum value is the index registered here, and the callback forwards
                // whatever index and value it receives to SetAmbisonicParameter.
                propertiesManager.RegisterPropertyUpdaterWithIndex((int)AmbisonicParameters.Gain, new MLPropertyUpdater<float>(gain,
                (index, value) => { SetAmbisonicParameter(index, value); }
                ));
            }

            // Check config
            if (!audioSource.isActiveAndEnabled)
            {
                Debug.LogWarning("AudioSource associated with MLAmbisonicSource " + this.name + " is not enabled");
            }
        }

        private void SetAmbisonicParameter(int index, float value)
        {
            // The call is skipped while no AudioSource is cached, for example if
            // SetApplicationIsPaused runs before Awake.
            if (audioSource)
            {
                audioSource.SetAmbisonicDecoderFloat(index, value);
            }
        }

        private void OnEnable()
        {
        }

        private void OnDestroy()
        {
        }

        static readonly Unity.Profiling.ProfilerMarker PropertiesUpdatePerfMarker = new Unity.Profiling.ProfilerMarker("MLAmbisonicSource.PropertiesUpdate");

        private void Update()
        {
            // The profiler marker scopes the manager update, so its cost shows under
            // MLAmbisonicSource.PropertiesUpdate.
            using (PropertiesUpdatePerfMarker.Auto())
            {
                propertiesManager.Update();
            }
        }
        #endregion
    }
}
