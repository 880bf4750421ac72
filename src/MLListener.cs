using UnityEngine;

namespace MelreNix.Soundfield
{
    /// <summary>
    /// Listener side of the spatializer, on the AudioListener's GameObject: starts the plugin and
    /// restarts it when the audio configuration changes, sends the head pose, passes each audio
    /// block to the plugin, serves its raycast requests with Physics and hands pause to the sources.
    /// </summary>
    [AddComponentMenu("MelreNix/MLListener")]
    [HelpURL("https://developer-docs.example/docs/guides/unity/soundfield-audio/soundfield-components#ml-listener")]
    [DisallowMultipleComponent]
    public class MLListener : MonoBehaviour
    {
        private static MLListener instance = null;

        internal UniqueIDManager uniqueIDManager = new UniqueIDManager();

        /// <summary>
        /// Results of the last raycast requests served, kept for the gizmo.
        /// </summary>
        Importer.MLAudioRaycastResult[] raycastResults = new Importer.MLAudioRaycastResult[0];
        ObstructionHandler obstructionHandler = new ObstructionHandler();
        bool debugEnable = false;

        public static MLListener Instance => instance;

        public static bool IsInstanceValid()
        {
            return instance != null;
        }

        /// <summary>
        /// Adds the listener to the GameObject of the scene's AudioListener, unless one exists or
        /// the project settings turn autoCreateMLListener off.
        /// </summary>
        public static void CheckCreateInstance()
        {
            if (IsInstanceValid())
            {
                return;
            }

            var settings = Resources.Load<MSAGlobalScriptableObject>(nameof(MSAGlobalScriptableObject));
            if (settings != null && !settings.autoCreateMLListener)
            {
                return;
            }

            var audioListener = FindObjectOfType<AudioListener>();
            if (audioListener == null)
            {
                MLDebugLog.LogWarning("No AudioListener found in the scene, MLListener was not created");
                return;
            }
            audioListener.gameObject.AddComponent<MLListener>();
        }

        void Awake()
        {
            instance = this;

            // Importer.UnitySourceCallback queues its work on the dispatcher.
            if (!EventDispatcher.IsInitialized())
            {
                new GameObject("EventDispatcher").AddComponent<EventDispatcher>();
            }

            if (MLDebugInfo.Instance)
            {
                debugEnable = MLDebugInfo.Instance.enableMLListenerDebug;
            }

            Importer.Startup(Application.isEditor, false);
            Importer.RegisterSourceCallback();
            AudioSettings.OnAudioConfigurationChanged += OnAudioConfigurationChanged;
        }

        void OnAudioConfigurationChanged(bool deviceWasChanged)
        {
            AudioSettings.GetDSPBufferSize(out int bufferLength, out _);
            Importer.Restart(Application.isEditor, bufferLength, false);
        }

        private void Update()
        {
            Importer.UnityTransformToMLTransform(transform, out Importer.MLTransform headpose);
            MLDebugLog.LogBadResult(Importer.SetHeadpose(headpose));

            MLDebugLog.LogBadResult(Importer.InitializeRaycastRequests(out int size));
            var requests = new Importer.MLAudioRaycastRequest[size];
            MLDebugLog.LogBadResult(Importer.FillRaycastRequests(requests, size));

            var results = new Importer.MLAudioRaycastResult[size];
            for (int i = 0; i < size; ++i)
            {
                results[i].source_id = requests[i].source_id;
                results[i].image_id = requests[i].image_id;
                results[i].leg_index = requests[i].leg_index;
                results[i].ray = requests[i].ray;

                Importer.MLVectorToUnityVector(requests[i].ray.eye_point, out Vector3 eyePoint);
                Importer.MLVectorToUnityVector(requests[i].ray.end_point, out Vector3 endPoint);
                obstructionHandler.CheckRay(eyePoint, endPoint, ref results[i].obstruction, transform, null);
            }
            MLDebugLog.LogBadResult(Importer.SetRaycastResults(results, size));
            raycastResults = results;

            if (debugEnable)
            {
                MLDebugLog.LogDebug("MLListener sent the head pose " + transform.position + " and served " + size + " raycast requests");
            }
        }

        private void OnAudioFilterRead(float[] data, int channels)
        {
            MLDebugLog.LogBadResult(Importer.Process(data, data.Length, channels));
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            foreach (var source in FindObjectsOfType<MLPointSource>())
            {
                source.SetApplicationIsPaused(pauseStatus);
            }

            foreach (var source in FindObjectsOfType<MLAmbisonicSource>())
            {
                source.SetApplicationIsPaused(pauseStatus);
            }
        }

        /// <summary>
        /// Draws the last raycasts of one source.
        /// </summary>
        public void DrawGizmo(ulong sourceID)
        {
            MLListenerGizmo.Create(this).DrawGizmo(sourceID, raycastResults);
        }

        private void OnDestroy()
        {
            AudioSettings.OnAudioConfigurationChanged -= OnAudioConfigurationChanged;
            Importer.Shutdown();
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
