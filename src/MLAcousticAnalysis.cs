/*
 * Turns per-feature Inspector toggles into native voice and ambient-sound analysis sessions and
 * polls their results. Awake registers one updater per toggle with the properties manager, whose
 * callback starts the matching analysis when the value is true and stops it when false, and Update
 * drives the manager every frame. FixedUpdate reads each enabled trait only after its availability
 * check passes, copying it into a public last-value field. OnDestroy stops every analysis whose
 * toggle is still set, and OnGUI shows four of the values as on-screen labels.
 */
using UnityEngine;

namespace MelreNix.Soundfield
{
    [AddComponentMenu("MelreNix/MLAcousticAnalysis")]
    [HelpURL("https://docs.example/docs/guides/unity/soundfield-audio/soundfield-components#unity-analysis-component")]
    public class MLAcousticAnalysis : MonoBehaviour
    {        
        #region Variables that will be user-facing in the Inspector
        /// <summary>
        /// Each toggle is read as a bool through implicit conversion in OnDestroy and FixedUpdate,
        /// but a change to it reaches the native layer only through the updater Awake registers for
        /// it.
        /// </summary>
        public BoolProperty readUserVoicePresence = new BoolProperty();
        public BoolProperty readUserVoiceLevel = new BoolProperty();
        public BoolProperty readUserVoicePitch = new BoolProperty();
        public BoolProperty readAmbientSound = new BoolProperty();
        public BoolProperty readMFCC = new BoolProperty();
        #endregion
        
        #region Output Analysis Values
        /// <summary>
        /// These fields are written only when their trait is enabled and reported available, so
        /// otherwise they keep the last value read, or zero if nothing was ever read.
        /// </summary>
        public float userVoicePresenceLastValue;
        public float userVoiceLevelDbfsLastValue;
        public float userVoicePitchLastValue;
        public float ambientSoundLevelDbfsLastValue;
        /// <summary>
        /// Stays null until the first fixed step that finds an MFCC result queued, and is then
        /// replaced by a fresh array on each such step.
        /// </summary>
        public float[] mfcc;
        #endregion

        #region PropertiesManager
        /// <summary>
        /// Holds the property updaters: it is reset in the constructor and in Reset, filled in
        /// Awake and driven from Update.
        /// </summary>
        private MLPropertiesManager<MLPropertyUpdaterBase> propertiesManager = new MLPropertiesManager<MLPropertyUpdaterBase>();
        #endregion
        
        #region Constructor
        // Constructor
        public MLAcousticAnalysis() : base()
        {
            // Running Reset here prepares the properties manager with this component's name before
            // Awake registers the updaters.
            Reset();
        }
        #endregion
        
        /// <summary>
        /// Unity also calls Reset when the component is added or reset from the Inspector, which
        /// re-runs the manager setup.
        /// </summary>
        public void Reset()
        {
            propertiesManager.Reset("AcousticAnalysis", this);
        }

        #region Unity Lifecycle callbacks
        private void Awake()
        {
            // Property updates callbacks
            {
                // These callbacks ignore the index argument, so only the new bool chooses between
                // the Start and Stop native call, and each call's result goes through
                // MLDebugLog.LogBadResult.
                propertiesManager.RegisterPropertyUpdater(new MLPropertyUpdater<bool>(readUserVoicePresence,
                    (index, value) => { if (value) MLDebugLog.LogBadResult(Importer.StartTraitAnalysis_UserVoicePresence()); else MLDebugLog.LogBadResult(Importer.StopTraitAnalysis_UserVoicePresence()); }
                ));

                propertiesManager.RegisterPropertyUpdater(new MLPropertyUpdater<bool>(readUserVoiceLevel,
                    (index, value) => { if (value) MLDebugLog.LogBadResult(Importer.StartTraitAnalysis_UserVoiceLevelDbfs()); else MLDebugLog.LogBadResult(Importer.StopTraitAnalysis_UserVoiceLevelDbfs()); }
                ));

                propertiesManager.RegisterPropertyUpdater(new MLPropertyUpdater<bool>(readUserVoicePitch,
                    (index, value) => { if (value) MLDebugLog.LogBadResult(Importer.StartTraitAnalysis_UserVoicePitch()); else MLDebugLog.LogBadResult(Importer.StopTraitAnalysis_UserVoicePitch()); }
                ));

                propertiesManager.RegisterPropertyUpdater(new MLPropertyUpdater<bool>(readAmbientSound,
                    (index, value) => { if (value) MLDebugLog.LogBadResult(Importer.StartTraitAnalysis_AmbientSoundLevelDbfs()); else MLDebugLog.LogBadResult(Importer.StopTraitAnalysis_AmbientSoundLevelDbfs()); }
                ));

                propertiesManager.RegisterPropertyUpdater(new MLPropertyUpdater<bool>(readMFCC,
                    (index, value) => { if (value) MLDebugLog.LogBadResult(Importer.StartSpectralAnalysisMFCC()); else MLDebugLog.LogBadResult(Importer.StopSpectralAnalysisMFCC()); }
                ));
            }
        }

        private void OnEnable()
        {
        }

        private void OnDestroy()
        {
            // Only analyses whose toggle is true at destruction are stopped here, so a toggle
            // switched off earlier depends on its updater having already issued the Stop call.
            if (readUserVoicePresence) MLDebugLog.LogBadResult(Importer.StopTraitAnalysis_UserVoicePresence());
            if (readUserVoiceLevel) MLDebugLog.LogBadResult(Importer.StopTraitAnalysis_UserVoiceLevelDbfs());
            if (readUserVoicePitch) MLDebugLog.LogBadResult(Importer.StopTraitAnalysis_UserVoicePitch());
            if (readAmbientSound) MLDebugLog.LogBadResult(Importer.StopTraitAnalysis_AmbientSoundLevelDbfs());
            if (readMFCC) MLDebugLog.LogBadResult(Importer.StopSpectralAnalysisMFCC());
        }

        private void Update()
        {
            // Property changes, and with them the Start and Stop calls, are handled on the frame
            // loop, while results are read in FixedUpdate.
            propertiesManager.Update();
        }

        static readonly Unity.Profiling.ProfilerMarker GetTraitAnalysis_UserVoicePresencePerfMarker = new Unity.Profiling.ProfilerMarker("MLAcousticAnalysis.GetTraitAnalysis_UserVoicePresence");
        static readonly Unity.Profiling.ProfilerMarker GetTraitAnalysis_UserVoiceLevelDbfsPerfMarker = new Unity.Profiling.ProfilerMarker("MLAcousticAnalysis.GetTraitAnalysis_UserVoiceLevelDbfs");
        static readonly Unity.Profiling.ProfilerMarker GetTraitAnalysis_UserVoicePitchPerfMarker = new Unity.Profiling.ProfilerMarker("MLAcousticAnalysis.GetTraitAnalysis_UserVoicePitch");
        static readonly Unity.Profiling.ProfilerMarker GetTraitAnalysis_AmbientSoundLevelDbfsPerfMarker = new Unity.Profiling.ProfilerMarker("MLAcousticAnalysis.GetTraitAnalysis_AmbientSoundLevelDbfs");
        static readonly Unity.Profiling.ProfilerMarker GetSpectralAnalysisMFCCPerfMarker = new Unity.Profiling.ProfilerMarker("MLAcousticAnalysis.GetSpectralAnalysisMFCC");

        private void FixedUpdate()
        {
            // One out variable is shared by the four trait checks, and each IsTraitAvailable call
            // overwrites it before it is tested.
            bool isTraitAvailable;
            
            if (readUserVoicePresence)
            {
                MLDebugLog.LogBadResult(Importer.IsTraitAvailable_UserVoicePresence(out isTraitAvailable));
                // If the trait is reported unavailable the read is skipped, and the last value
                // stays unchanged.
                if (isTraitAvailable)
                {
                    MLDebugLog.LogBadResult(Importer.GetTraitAnalysis_UserVoicePresence(out userVoicePresenceLastValue));
                }
            }

            if (readUserVoiceLevel)
            {
                MLDebugLog.LogBadResult(Importer.IsTraitAvailable_UserVoiceLevelDbfs(out isTraitAvailable));
                if (isTraitAvailable)
                {
                    MLDebugLog.LogBadResult(Importer.GetTraitAnalysis_UserVoiceLevelDbfs(out userVoiceLevelDbfsLastValue));
                }
            }

            if (readUserVoicePitch)
            {
                MLDebugLog.LogBadResult(Importer.IsTraitAvailable_UserVoicePitch(out isTraitAvailable));
                if (isTraitAvailable)
                {
                    MLDebugLog.LogBadResult(Importer.GetTraitAnalysis_UserVoicePitch(out userVoicePitchLastValue));
                }
            }

            if (readAmbientSound)
            {
                MLDebugLog.LogBadResult(Importer.IsTraitAvailable_AmbientSoundLevelDbfs(out isTraitAvailable));
                if (isTraitAvailable)
                {
                    MLDebugLog.LogBadResult(Importer.GetTraitAnalysis_AmbientSoundLevelDbfs(out ambientSoundLevelDbfsLastValue));
                }
            }

            if (readMFCC)
            {
                var isQueued = false;
                // MFCC uses a queued check instead of an availability flag, and the matrix is
                // fetched only when a result is reported as waiting.
                MLDebugLog.LogBadResult(Importer.IsSpectralAnalysisMFCC(out isQueued));
                if (isQueued)
                {
                    int dim1;
                    int dim2;
                    MLDebugLog.LogBadResult(Importer.GetSpectralAnalysisMFCCSize(out dim1, out dim2));
                    // The buffer is sized from the reported dimensions on each fetch, so its
                    // length follows any change in size. For example, 13 by 20 gives 260 floats,
                    // and a zero dimension gives an empty array.
                    mfcc = new float[dim1 * dim2];
                    MLDebugLog.LogBadResult(Importer.GetSpectralAnalysisMFCC(mfcc));
                }
            }
        }
        #endregion

        private void OnGUI()
        {
            // Labels sit at fixed positions 10 pixels apart and are redrawn on each GUI pass, and
            // the MFCC array is not shown.
            GUI.Label(new Rect(10, 10, 200, 20), "UVP: " + userVoicePresenceLastValue);
            GUI.Label(new Rect(10, 20, 200, 20), "UVLD: " + userVoiceLevelDbfsLastValue);
            GUI.Label(new Rect(10, 30, 200, 20), "UVPitch: " + userVoicePitchLastValue);
            GUI.Label(new Rect(10, 40, 200, 20), "ASLD: " + ambientSoundLevelDbfsLastValue);
        }
    }
}
