/*
 * Declares the native audio plugin's entry points and the plain structs passed across that
 * boundary, and manages the plugin's lifetime and callbacks. Startup reads Unity's DSP buffer size
 * into the shared bufferLength and initializes the plugin once; Restart tears it down and
 * reinitializes it with a new length; Shutdown releases it. Native code calls back through Cdecl
 * delegates: log messages are routed to MLDebugLog, and source notifications queue listener
 * creation on the EventDispatcher. Helpers convert vectors and transforms between Unity space and
 * the plugin's space by negating z.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using AOT;
using UInt64 = System.UInt64;

namespace MelreNix.Soundfield
{
    /// <summary>
    /// A static-only bridge: every member is static, and plugin state lives in the native library,
    /// not in instances.
    /// </summary>
    internal class Importer
    {
        /// <summary>
        /// Sequential layout keeps x, y and z in declared order, so the struct is laid out field
        /// for field like the native vector it is passed as.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct MLVec3f
        {
            internal float x;
            internal float y;
            internal float z;
        };

        /// <summary>
        /// Components are stored x, y, z, w, with w last; reordering them would scramble every
        /// rotation passed to the plugin.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct MLQuaternionf
        {
            internal float x;
            internal float y;
            internal float z;
            internal float w;
        }

        /// <summary>
        /// Rotation comes before position in memory, and the native side reads the fields in that
        /// order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct MLTransform
        {
            internal MLQuaternionf rotation;
            internal MLVec3f position;
        }

        /// <summary>
        /// Holds an overall level plus low, mid and high band levels; Serializable lets Unity store
        /// it in serialized data.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential)]
        public struct MultibandLevel : IEquatable<MultibandLevel>
        {
            public float main;
            public float lf;
            public float mf;
            public float hf;

            public static bool operator ==(MultibandLevel c1, MultibandLevel c2)
            {
                return c1.Equals(c2);
            }

            public static bool operator !=(MultibandLevel c1, MultibandLevel c2)
            {
                return !c1.Equals(c2);
            }

            public override int GetHashCode() => base.GetHashCode();

            public override bool Equals(object obj)
            {
                if (obj is MultibandLevel other)
                {
                    return Equals(other);
                }

                return false;
            }

            /// <summary>
            /// Compares with exact float equality, so NaN in any field makes a value unequal even
            /// to itself, while 0 and -0 compare equal.
            /// </summary>
            public bool Equals(MultibandLevel other)
            {
                return main == other.main &&
                       lf == other.lf &&
                       mf == other.mf &&
                       hf == other.hf;
            }
        }

        /// <summary>
        /// Passed by value to SetAcousticSceneReverbDefault and filled by
        /// GetAcousticSceneReverbDefault, so the field order must match the native struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ReverbProperties : IEquatable<ReverbProperties>
        {
            public MultibandLevel gain;
            public float pre_delay;
            public float decay_time;
            public float decay_time_lf_ratio;
            public float decay_time_hf_ratio;

            public static bool operator ==(ReverbProperties c1, ReverbProperties c2)
            {
                return c1.Equals(c2);
            }

            public static bool operator !=(ReverbProperties c1, ReverbProperties c2)
            {
                return !c1.Equals(c2);
            }

            public override int GetHashCode() => base.GetHashCode();

            public override bool Equals(object obj)
            {
                if (obj is ReverbProperties other)
                {
                    return Equals(other);
                }

                return false;
            }

            /// <summary>
            /// Compares gain field by field, which gives the same answer as gain.Equals(other.gain)
            /// with the same exact-float rules.
            /// </summary>
            public bool Equals(ReverbProperties other)
            {
                return pre_delay == other.pre_delay &&
                       decay_time == other.decay_time &&
                       decay_time_lf_ratio == other.decay_time_lf_ratio &&
                       decay_time_hf_ratio == other.decay_time_hf_ratio &&
                       gain.main == other.gain.main &&
                       gain.lf == other.gain.lf &&
                       gain.mf == other.gain.mf &&
                       gain.hf == other.gain.hf;
            }
        }

        /// <summary>
        /// The same gain and pre_delay pair as the reverb struct, without the decay fields; used
        /// for the dispersion defaults.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DispersionProperties : IEquatable<DispersionProperties>
        {
            public MultibandLevel gain;
            public float pre_delay;

            public static bool operator ==(DispersionProperties c1, DispersionProperties c2)
            {
                return c1.Equals(c2);
            }

            public static bool operator !=(DispersionProperties c1, DispersionProperties c2)
            {
                return !c1.Equals(c2);
            }

            public override int GetHashCode() => base.GetHashCode();

            public override bool Equals(object obj)
            {
                if (obj is DispersionProperties other)
                {
                    return Equals(other);
                }

                return false;
            }

            public bool Equals(DispersionProperties other)
            {
                return pre_delay == other.pre_delay &&
                       gain.main == other.gain.main &&
                       gain.lf == other.gain.lf &&
                       gain.mf == other.gain.mf &&
                       gain.hf == other.gain.hf;
            }
        }

        /// <summary>
        /// A line segment from eye_point to end_point in plugin space, whose z is negated relative
        /// to Unity's.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct MLAudioRaycast
        {
            internal MLVec3f eye_point;
            internal MLVec3f end_point;
        }

        /// <summary>
        /// source_id, image_id and leg_index identify which leg of which source path a ray belongs
        /// to.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct MLAudioRaycastRequest
        {
            internal UInt64 source_id;
            internal UInt64 image_id;
            internal UInt32 leg_index;
            internal MLAudioRaycast ray;
        }

        /// <summary>
        /// ObstructionHandler sets factor to 1 when the segment is blocked and to 0 when it is
        /// clear, with hit_point zeroed in the clear case.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct MLAudioObstruction
        {
            internal float factor;
            internal MLVec3f hit_point;
        }

        /// <summary>
        /// Repeats the request's identifying fields and ray, so each result can be paired with its
        /// request, and adds the obstruction found.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct MLAudioRaycastResult
        {
            internal UInt64 source_id;
            internal UInt64 image_id;
            internal UInt32 leg_index;
            internal MLAudioRaycast ray;
            internal MLAudioObstruction obstruction;
        }

        /// <summary>
        /// Cdecl matches the native caller, and LPStr marshals the message as a null-terminated
        /// single-byte C string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void LogCallback(LogLevel level,
            [MarshalAs(UnmanagedType.LPStr)] string log);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SourceCallback();

        /// <summary>
        /// Every Init call here passes this channel count, so the plugin is always set up for
        /// stereo.
        /// </summary>
        public const int kDefaultNumOfChannels = 2;
        /// <summary>
        /// Shared by Startup, which fills it from Unity's DSP buffer size, and Restart, which
        /// overwrites it with the caller's value.
        /// </summary>
        public static int bufferLength = 0;

        /// <summary>
        /// Every DllImport below binds to this library name.
        /// </summary>
        private const string PLUGIN_NAME = "AudioPluginMSASpatializer";

        /// <summary>
        /// Returns a raw status code; callers cast it to MLAudioResult and compare against
        /// MLResult_Ok.
        /// </summary>
        [DllImport(PLUGIN_NAME, EntryPoint = "export_Init")]
        internal static extern Int32 Init(int blockSize, int numChannels, bool enableOffLoadMode);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_Destroy")]
        internal static extern Int32 Destroy();

        /// <summary>
        /// I1 marshals the return as a one-byte bool.
        /// </summary>
        [DllImport(PLUGIN_NAME, EntryPoint = "export_IsInitialized")]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool IsInitialized();

        [DllImport(PLUGIN_NAME, EntryPoint = "export_GetPluginMode")]
        internal static extern int GetPluginMode(out PluginMode mode);

        /// <summary>
        /// [In, Out] copies the buffer to native code and copies its contents back after the call,
        /// so the managed array holds the processed samples.
        /// </summary>
        [DllImport(PLUGIN_NAME, EntryPoint = "export_Process")]
        internal static extern int Process([In, Out] float[] buffer, int length,
            int channels);

        /// <summary>
        /// Takes the transform in plugin space; UnityTransformToMLTransform produces that form from
        /// a Unity Transform.
        /// </summary>
        [DllImport(PLUGIN_NAME, EntryPoint = "export_SetHeadpose")]
        internal static extern int SetHeadpose(MLTransform transform);

        /// <summary>
        /// Takes a raw function pointer such as the one from AllocDelegateAndGetFunctionPointer,
        /// and the delegate behind it must stay reachable while native code can call it.
        /// </summary>
        [DllImport(PLUGIN_NAME, EntryPoint = "export_RegisterLogCallback")]
        internal static extern int RegisterLogCallback(IntPtr callback);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_SetPluginLogLevel")]
        internal static extern int SetPluginLogLevel(LogLevel level);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_RegisterSourceCallback")]
        internal static extern int RegisterSourceCallback(IntPtr callback);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_GetHeadposeRelativeEarPositions")]
        internal static extern int GetHeadposeRelativeEarPositions(
            out MLVec3f out_left_ear,
            out MLVec3f out_right_ear);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_SetAcousticSceneMapEnable")]
        internal static extern int SetAcousticSceneMapEnable(bool is_enabled);

        /// <summary>
        /// Associates a float key with a 64-bit id; unregistering needs only the float key.
        /// </summary>
        [DllImport(PLUGIN_NAME, EntryPoint = "export_RegisterPointSourceUniqueID")]
        internal static extern int RegisterPointSourceUniqueID(float uniqueID, UInt64 id);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_UnregisterPointSourceUniqueID")]
        internal static extern int UnregisterPointSourceUniqueID(float uniqueID);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_SetAcousticSceneReverbDefault")]
        internal static extern int SetAcousticSceneReverbDefault(
            ReverbProperties properties);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_GetAcousticSceneReverbDefault")]
        internal static extern int GetAcousticSceneReverbDefault(
            out ReverbProperties out_properties);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_SetAcousticSceneTransmissionDefault")]
        internal static extern int SetAcousticSceneTransmissionDefault(
            MultibandLevel transmission);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_GetAcousticSceneTransmissionDefault")]
        internal static extern int GetAcousticSceneTransmissionDefault(
            out MultibandLevel transmission);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_SetAcousticSceneDispersionDefault")]
        internal static extern int SetAcousticSceneDispersionDefault(
            DispersionProperties properties);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_GetAcousticSceneDispersionDefault")]
        internal static extern int GetAcousticSceneDispersionDefault(
            out DispersionProperties properties);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_ClearRaycasts")]
        internal static extern int ClearRaycasts();

        /// <summary>
        /// Reports through size how many raycast requests the plugin has.
        /// </summary>
        [DllImport(PLUGIN_NAME, EntryPoint = "export_InitializeRaycastRequests")]
        internal static extern int InitializeRaycastRequests(out int size);

        /// <summary>
        /// [Out] marks the array as written by native code so the plugin's entries appear in the
        /// managed array; size gives how many elements it holds.
        /// </summary>
        [DllImport(PLUGIN_NAME, EntryPoint = "export_FillRaycastRequests")]
        internal static extern int FillRaycastRequests(
            [Out] MLAudioRaycastRequest[] out_unity_raycast_requests, int size);

        /// <summary>
        /// Sends back results whose source_id, image_id and leg_index tie each one to its request.
        /// </summary>
        [DllImport(PLUGIN_NAME, EntryPoint = "export_SetRaycastResults")]
        internal static extern int SetRaycastResults(
            MLAudioRaycastResult[] in_unity_raycast_results, int size);

        /// <summary>
        /// Sets per-ear obstruction for the point source with this id, in the form
        /// ObstructionHandler.Process fills in.
        /// </summary>
        [DllImport(PLUGIN_NAME, EntryPoint = "export_SetPointSourceObstruction")]
        internal static extern int SetPointSourceObstruction(
            UInt64 id,
            MLAudioObstruction left_ear,
            MLAudioObstruction right_ear);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_GetPropertyDefinition")]
        internal static extern int GetPropertyDefinition(
            string propertyName,
            out PropertyDefinitionNative out_property_definition);

        /// <summary>
        /// Each trait below has Start, Stop, IsTraitAvailable and GetTraitAnalysis entry points;
        /// the availability call reports readiness through its out bool and the getter returns a
        /// single float.
        /// </summary>
        [DllImport(PLUGIN_NAME, EntryPoint = "export_StartTraitAnalysis_UserVoicePresence")]
        internal static extern int StartTraitAnalysis_UserVoicePresence();

        [DllImport(PLUGIN_NAME, EntryPoint = "export_StopTraitAnalysis_UserVoicePresence")]
        internal static extern int StopTraitAnalysis_UserVoicePresence();

        [DllImport(PLUGIN_NAME, EntryPoint = "export_IsTraitAvailable_UserVoicePresence")]
        internal static extern int IsTraitAvailable_UserVoicePresence(out bool out_IsReady);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_GetTraitAnalysis_UserVoicePresence")]
        internal static extern int GetTraitAnalysis_UserVoicePresence(out float out_value);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_StartTraitAnalysis_UserVoiceLevelDbfs")]
        internal static extern int StartTraitAnalysis_UserVoiceLevelDbfs();

        [DllImport(PLUGIN_NAME, EntryPoint = "export_StopTraitAnalysis_UserVoiceLevelDbfs")]
        internal static extern int StopTraitAnalysis_UserVoiceLevelDbfs();

        [DllImport(PLUGIN_NAME, EntryPoint = "export_IsTraitAvailable_UserVoiceLevelDbfs")]
        internal static extern int IsTraitAvailable_UserVoiceLevelDbfs(out bool out_IsReady);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_GetTraitAnalysis_UserVoiceLevelDbfs")]
        internal static extern int GetTraitAnalysis_UserVoiceLevelDbfs(out float out_value);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_StartTraitAnalysis_UserVoicePitch")]
        internal static extern int StartTraitAnalysis_UserVoicePitch();

        [DllImport(PLUGIN_NAME, EntryPoint = "export_StopTraitAnalysis_UserVoicePitch")]
        internal static extern int StopTraitAnalysis_UserVoicePitch();

        [DllImport(PLUGIN_NAME, EntryPoint = "export_IsTraitAvailable_UserVoicePitch")]
        internal static extern int IsTraitAvailable_UserVoicePitch(out bool out_IsReady);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_GetTraitAnalysis_UserVoicePitch")]
        internal static extern int GetTraitAnalysis_UserVoicePitch(out float out_value);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_StartTraitAnalysis_AmbientSoundLevelDbfs")]
        internal static extern int StartTraitAnalysis_AmbientSoundLevelDbfs();

        [DllImport(PLUGIN_NAME, EntryPoint = "export_StopTraitAnalysis_AmbientSoundLevelDbfs")]
        internal static extern int StopTraitAnalysis_AmbientSoundLevelDbfs();

        [DllImport(PLUGIN_NAME, EntryPoint = "export_IsTraitAvailable_AmbientSoundLevelDbfs")]
        internal static extern int IsTraitAvailable_AmbientSoundLevelDbfs(out bool out_IsReady);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_GetTraitAnalysis_AmbientSoundLevelDbfs")]
        internal static extern int GetTraitAnalysis_AmbientSoundLevelDbfs(out float out_value);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_StartSpectralAnalysisMFCC")]
        internal static extern int StartSpectralAnalysisMFCC();

        [DllImport(PLUGIN_NAME, EntryPoint = "export_StopSpectralAnalysisMFCC")]
        internal static extern int StopSpectralAnalysisMFCC();

        [DllImport(PLUGIN_NAME, EntryPoint = "export_IsSpectralAnalysisMFCC")]
        internal static extern int IsSpectralAnalysisMFCC(out bool out_IsReady);

        /// <summary>
        /// Reports the coefficient matrix dimensions as rows and columns; GetSpectralAnalysisMFCC
        /// fills the float array it is given.
        /// </summary>
        [DllImport(PLUGIN_NAME, EntryPoint = "export_GetSpectralAnalysisMFCCSize")]
        internal static extern int GetSpectralAnalysisMFCCSize(out int out_rows, out int out_columns);

        [DllImport(PLUGIN_NAME, EntryPoint = "export_GetSpectralAnalysisMFCC")]
        internal static extern int GetSpectralAnalysisMFCC(float[] out_value);

        /// <summary>
        /// MonoPInvokeCallback lets native code call this static method on ahead-of-time compiled
        /// builds; it forwards each message to MLDebugLog by severity.
        /// </summary>
        [MonoPInvokeCallback(typeof(LogCallback))]
        internal static void UnityLogCallback(LogLevel level, string log)
        {
            // A level that matches no case is dropped without logging.
            switch (level)
            {
                case LogLevel.DEBUG:
                    MLDebugLog.LogDebug(log);
                    break;
                case LogLevel.INFO:
                    MLDebugLog.LogInfo(log);
                    break;
                case LogLevel.WARNING:
                    MLDebugLog.LogWarning(log, 0);
                    break;
                case LogLevel.ERROR:
                    MLDebugLog.LogError(log, 0);
                    break;
                case LogLevel.VERBOSE:
                    MLDebugLog.LogVerbose(log);
                    break;
            }
        }

        // Create MLListener object on the main thread
        internal static IEnumerator CheckCreateMLListener()
        {
            MLListener.CheckCreateInstance();
            yield return null;
        }

        /// <summary>
        /// Invoked from native code; instead of creating the listener directly, it queues the
        /// creation coroutine on the EventDispatcher.
        /// </summary>
        [MonoPInvokeCallback(typeof(SourceCallback))]
        internal static void UnitySourceCallback()
        {
            if (EventDispatcher.IsInitialized())
            {
                // The queued coroutine calls MLListener.CheckCreateInstance, then yields once.
                EventDispatcher.Instance().Enqueue(Importer.CheckCreateMLListener());
            }
            else
            {
                // Without a dispatcher nothing is queued, so this notification creates no
                // listener.
                MLDebugLog.LogError("EventDispatcher is not present!!!", 1);
            }
        }

        // Held for the program's life, so the pointer given to the plugin stays valid.
        static readonly SourceCallback sourceCallback = UnitySourceCallback;

        /// <summary>
        /// Converts the retained static delegate, not a temporary, so the pointer handed to the
        /// plugin stays tied to a live object.
        /// </summary>
        internal static void RegisterSourceCallback()
        {
            IntPtr sourceDelegate = AllocDelegateAndGetFunctionPointer(sourceCallback);
            Importer.RegisterSourceCallback(sourceDelegate);
        }

        /// <summary>
        /// Does nothing if the plugin is already initialized, so repeated calls keep the first
        /// buffer length and settings.
        /// </summary>
        internal static void Startup(bool isEditor, bool enableOffload)
        {
            if (!IsInitialized())
            {
                // Stores Unity's DSP buffer length in the shared field and discards the buffer
                // count.
                UnityEngine.AudioSettings.GetDSPBufferSize(out bufferLength, out _);
                if (isEditor)
                {
                    // The editor path passes false for offload regardless of the enableOffload
                    // argument.
                    var result = (MLAudioResult) Importer.Init(
                        bufferLength,
                        kDefaultNumOfChannels,
                        false // Always false for editor
                    );
                    if (result == MLAudioResult.MLResult_Ok)
                    {
                        MLDebugLog.LogInfo("Plugin Hub initialization successful!! Running on EDITOR (App-hosted)");
                    }
                    else
                    {
                        MLDebugLog.LogError("Plugin Hub failed to initialize " + result.ToString(), 1);
                    }
                }
                else
                {
                    // enableOffload is overwritten before Init, so this path also passes false and
                    // the success log prints False.
                    enableOffload = false;
                    var result = (MLAudioResult) Importer.Init(
                        bufferLength,
                        kDefaultNumOfChannels,
                        enableOffload
                    );
                    if (result == MLAudioResult.MLResult_Ok)
                    {
                        MLDebugLog.LogInfo("Plugin Hub initialization successful!! Processor Offload " +
                                           enableOffload.ToString());
                    }
                    else
                    {
                        MLDebugLog.LogError("Plugin Hub failed to initialize " + result.ToString(), 1);
                    }
                }

                // Runs after Init whether or not Init succeeded.
                Importer.ClearRaycasts();
            }
        }

        /// <summary>
        /// Calls Destroy only if the plugin reports it is initialized, so calling this twice is
        /// harmless.
        /// </summary>
        internal static void Shutdown()
        {
            if (IsInitialized())
            {
                var result = (MLAudioResult) Importer.Destroy();

                if (result == MLAudioResult.MLResult_Ok)
                {
                    MLDebugLog.LogInfo("Plugin Hub shutdown was successful!!");
                }
                else
                {
                    MLDebugLog.LogError("Plugin Hub shutdown failed " + result.ToString(), 1);
                }
            }
        }

        /// <summary>
        /// Shuts down first, then initializes without checking IsInitialized, using the same editor
        /// and offload rules as Startup.
        /// </summary>
        internal static void Restart(bool isEditor, int newBufferLength, bool enableOffload)
        {
            Shutdown();
            // Updates the shared field before Init, so later readers see the new length even if
            // Init fails.
            bufferLength = newBufferLength;
            if (isEditor)
            {
                var result = (MLAudioResult) Importer.Init(
                    bufferLength,
                    kDefaultNumOfChannels,
                    false // Always false for editor
                );
                if (result == MLAudioResult.MLResult_Ok)
                {
                    MLDebugLog.LogInfo("Plugin Hub initialization successful!! Running on EDITOR (App-hosted)");
                }
                else
                {
                    MLDebugLog.LogError("Plugin Hub failed to initialize " + result.ToString(), 1);
                }
            }
            else
            {
                enableOffload = false;
                var result = (MLAudioResult) Importer.Init(
                    bufferLength,
                    kDefaultNumOfChannels,
                    enableOffload
                );
                if (result == MLAudioResult.MLResult_Ok)
                {
                    MLDebugLog.LogInfo("Plugin Hub initialization successful!! Processor Offload " +
                                       enableOffload.ToString());
                }
                else
                {
                    MLDebugLog.LogError("Plugin Hub failed to initialize " + result.ToString(), 1);
                }
            }
        }

        /// <summary>
        /// Flips the z axis between Unity space and plugin space, for example position (1, 2, 3)
        /// becomes (1, 2, -3).
        /// </summary>
        internal static void UnityTransformToMLTransform(UnityEngine.Transform inTransform,
            out MLTransform outTransform)
        {
            outTransform.position.x = inTransform.position.x;
            outTransform.position.y = inTransform.position.y;
            outTransform.position.z = -inTransform.position.z;

            outTransform.rotation.x = inTransform.rotation.x;
            outTransform.rotation.y = inTransform.rotation.y;
            // Negating z and w gives the same rotation as negating x and y, because a quaternion
            // and its negation represent the same rotation; this mirrors the rotation to match the
            // flipped z axis.
            outTransform.rotation.z = -inTransform.rotation.z;
            outTransform.rotation.w = -inTransform.rotation.w;
        }

        /// <summary>
        /// Negates z, so (0, 1, 5) becomes (0, 1, -5); MLVectorToUnityVector reverses it exactly.
        /// </summary>
        internal static void UnityVectorToMLVector(UnityEngine.Vector3 inVector, out MLVec3f outVector)
        {
            outVector.x = inVector.x;
            outVector.y = inVector.y;
            outVector.z = -inVector.z;
        }

        /// <summary>
        /// The inverse of UnityVectorToMLVector, since negating z twice restores the original
        /// vector.
        /// </summary>
        internal static void MLVectorToUnityVector(MLVec3f inVector, out UnityEngine.Vector3 outVector)
        {
            outVector.x = inVector.x;
            outVector.y = inVector.y;
            outVector.z = -inVector.z;
        }

        /// <summary>
        /// Wraps Marshal.GetFunctionPointerForDelegate; the returned pointer is only usable while
        /// the delegate is kept alive.
        /// </summary>
        public static IntPtr AllocDelegateAndGetFunctionPointer(System.Delegate _Delegate)
        {
            return Marshal.GetFunctionPointerForDelegate(_Delegate);
        }
    }
}
