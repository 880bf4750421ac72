using System.Diagnostics;
using UnityEngine;

namespace MelreNix.Soundfield
{
    public static class MLDebugLog
    {
        public static void LogCurrentLevel()
        {
            if (MLDebugInfo.Instance != null)
            {
                UnityEngine.Debug.Log("[MSA - Info] The current debug log level is set to: " + MLDebugInfo.Instance.loglevel.ToString());
            }
            else
            {
                UnityEngine.Debug.Log("[MSA - Info] The current debug log level is defaulted to Warnings and Errors. Add MLDebugInfo component into the scene to change the debug level");
            }
        }

        public static void LogBadResult(int result)
        {
            // Results of zero or below are success and are ignored.
            MLAudioResult audioResult = (MLAudioResult)result;

            // LogBadResult is only called from within the native code
            // The native side, until height currently, would log MLResult as an error code,
            // even if it was success, which only logged if the log level was debug or verbose.
            // Therefore, to not log "Ok" as an error, if the result was successful, continue.
            //
            // Also, note that the stderr logging callback is registered in MLDebugInfo, which
            // redirects the stderr logs in native code, and calls LogFromMSANative() - the log
            // call that has all the output formatting.
            if (result <= 0)
            {
                return;
            }

            // A frame count of 2 reports the caller of LogBadResult as the function name.
            LogError(audioResult.ToString(), 2);
        }

        // This function print debug output for any system
        public static void LogVerbose(string msg)
        {
            // With no MLDebugInfo in the scene, only warnings and errors are logged.
            if (MLDebugInfo.Instance != null && MLDebugInfo.Instance.loglevel >= LogLevel.VERBOSE)
            {
                UnityEngine.Debug.Log("[MSA - Verbose] " + msg);
            }
        }

        public static void LogDebug(string msg)
        {
            if (MLDebugInfo.Instance != null && MLDebugInfo.Instance.loglevel >= LogLevel.DEBUG)
            {
                UnityEngine.Debug.Log("[MSA - Debug] " + msg);
            }
        }

        public static void LogInfo(string msg)
        {
            if (MLDebugInfo.Instance != null && MLDebugInfo.Instance.loglevel >= LogLevel.INFO)
            {
                UnityEngine.Debug.Log("[MSA - Info] " + msg);
            }
        }

        public static void LogWarning(string msg, int frameCount = 1)
        {
            if (MLDebugInfo.Instance == null || MLDebugInfo.Instance.loglevel >= LogLevel.WARNING)
            {
                if (frameCount > 0)
                {
                    // frameCount 1 names the direct caller of this method; 0 or below omits the
                    // function name.
                    StackFrame frame = new StackFrame(frameCount, true);
                    UnityEngine.Debug.LogWarning("[MSA - Warning] " + msg + " in function: " + frame.GetMethod().Name);
                }
                else
                {
                    UnityEngine.Debug.LogWarning("[MSA - Warning] " + msg);
                }
            }
        }

        public static void LogError(string msg, int frameCount = 1)
        {
            if (MLDebugInfo.Instance == null || MLDebugInfo.Instance.loglevel >= LogLevel.ERROR)
            {
                if (frameCount > 0)
                {
                    StackFrame frame = new StackFrame(frameCount, true);
                    UnityEngine.Debug.LogError("[MSA - Error] " + msg + " in function: " + frame.GetMethod().Name);
                }
                else
                {
                    UnityEngine.Debug.LogError("[MSA - Error] " + msg);
                }
            }
        }
    }
} // namespace MelreNix
