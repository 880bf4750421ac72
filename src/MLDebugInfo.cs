using System;
using UnityEngine;

namespace MelreNix.Soundfield
{
    [AddComponentMenu("MelreNix/MLDebugInfo")]
    [DefaultExecutionOrder(-600)]
    // MLDebugInfo initializes MSA's log callback and must run before any MSA code
    [ExecuteAlways]
    [HelpURL("https://developer-docs.example/docs/guides/unity/soundfield-audio/soundfield-components#debug-logging")]
    public class MLDebugInfo : MonoBehaviour
    {
        [Space(5)]
        public bool enableMLListenerDebug        = false;
        public bool enableMLPointSourceDebug     = false;
        public bool enableMLAmbisonicSourceDebug = false;

        [NotifyIfPropertyIsChanged("OnNativeLogPropertyChange")]
        public bool enableNativeLogs             = false;

        // Log levels
        [NotifyIfPropertyIsChanged]
        public LogLevel loglevel = LogLevel.ERROR;

        /// <summary>
        /// Zero means no callback is registered; this stops a second allocation when both Awake and
        /// OnEnable run.
        /// </summary>
        IntPtr logCallback = IntPtr.Zero;     // used to store a reference to the logging function so we can unregister it

        // Held for the program's life, so the pointer given to the plugin stays valid.
        static readonly Importer.LogCallback logDelegate = Importer.UnityLogCallback;

        // Singleton Accessors
        private static MLDebugInfo instance;
        private static bool isInitialized = false;

        void Awake()
        {
            // Awake always takes over the singleton, while OnEnable only fills it when it is
            // empty.
            instance = this;
            isInitialized = true;

            TryRegisterNativeLogs();
        }

        public void OnEnable()
        {
            if (instance == null)
            {
                instance = this;
            }

            TryRegisterNativeLogs();
        }

        // Attempts to setup native logging inside of OnEnable/Awake
        public void TryRegisterNativeLogs()
        {
            if (enableNativeLogs && (logCallback == IntPtr.Zero))
            {
                logCallback = Importer.AllocDelegateAndGetFunctionPointer(logDelegate);
                Importer.RegisterLogCallback(logCallback);
                // The log level is sent only at registration, so later loglevel changes are not
                // passed to the plugin here.
                Importer.SetPluginLogLevel(loglevel);
            }
        }

        // Unregisters native logging
        public void UnregisterNativeLogs()
        {
            // Clears the stored pointer and passes zero to the plugin to detach the callback.
            logCallback = IntPtr.Zero;
            Importer.RegisterLogCallback(IntPtr.Zero);
        }

        // Called when enableNativeLog is changed
        void OnNativeLogPropertyChange(bool flag)
        {
            if (flag)
            {
                // enableNativeLogs is true
                TryRegisterNativeLogs();
            }
            else
            {
                // enableNativeLogs is false
                UnregisterNativeLogs();
            }
        }

        // Cleanup native logs
        public void OnDisable()
        {
            UnregisterNativeLogs();
        }

        public static bool IsInitialized { get { return isInitialized; } }

        public static MLDebugInfo Instance
        {
            get
            {
                // Once initialized but destroyed, each access warns and re-registers the source
                // callback.
                if (IsInitialized && instance == null)
                {
                    Debug.LogWarning("An MSA log was requested but MLDebugInfo is not present in the scene");
                    Importer.RegisterSourceCallback();
                }
                return instance;
            }
        }
    }

}
