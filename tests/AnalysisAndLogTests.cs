/*
 * Checks the acoustic analysis component and the debug logging, using the scene helpers from
 * SceneTest. The analysis test turns on every read toggle and feeds one tone block between frames.
 * It then expects the values, the coefficients and the on-screen labels to appear on the
 * component. The logging tests count matching log lines. They show which messages pass at each log
 * level, that native and listener messages stop once the debug-info component is disabled, and
 * that LogBadResult writes one error for the three codes it is given.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace MelreNix.Soundfield.Tests
{
    public class AnalysisAndLogTests : SceneTest
    {
        [Fact]
        public void AnalysisTogglesStartTheAnalysesAndFixedUpdateCopiesTheResults()
        {
            Camera().AddComponent<MLListener>();
            var analysis = new GameObject("Analysis").AddComponent<MLAcousticAnalysis>();
            analysis.readUserVoicePresence.Value = true;
            analysis.readUserVoiceLevel.Value = true;
            analysis.readUserVoicePitch.Value = true;
            analysis.readAmbientSound.Value = true;
            analysis.readMFCC.Value = true;
            // The first frame lets the toggles take effect before the tone arrives; the values are
            // read only after the frame that follows the tone block.
            Frames(1);
            ToneBlock();
            Frames(1);

            Assert.Equal(1f, analysis.userVoicePresenceLastValue);
            // The third argument is a precision: xUnit rounds both values to one decimal place, so
            // any level that rounds to -9.0 passes.
            Assert.Equal(-9.03f, analysis.userVoiceLevelDbfsLastValue, 1);
            Assert.InRange(analysis.userVoicePitchLastValue, 430f, 450f);
            Assert.Equal(analysis.userVoiceLevelDbfsLastValue, analysis.ambientSoundLevelDbfsLastValue);
            Assert.Equal(13, analysis.mfcc.Length);
            // IndexOf of the maximum being 0 means the first of the 13 coefficients is the
            // largest.
            Assert.Equal(0, Array.IndexOf(analysis.mfcc, analysis.mfcc.Max()));
            Assert.Contains("UVP: 1", GUI.labels);
            Assert.Contains("ASLD: " + analysis.ambientSoundLevelDbfsLastValue, GUI.labels);

            // Turning one toggle off and running a frame must stop that native analysis, so its
            // getter no longer returns 0.
            analysis.readUserVoicePitch.Value = false;
            Frames(1);
            Assert.NotEqual(0, Importer.GetTraitAnalysis_UserVoicePitch(out _));
        }

        [Fact]
        public void NativeAndListenerLogsAreForwardedWhileEnabledAndDetachedOnDisable()
        {
            var gameObject = new GameObject("Debug");
            // The object stays inactive while the fields are set, so the component is first
            // enabled with native logs, DEBUG level and listener debug already chosen.
            gameObject.SetActive(false);
            var info = gameObject.AddComponent<MLDebugInfo>();
            info.enableNativeLogs = true;
            info.loglevel = LogLevel.DEBUG;
            info.enableMLListenerDebug = true;
            gameObject.SetActive(true);
            // A forced collection before any source exists checks that log forwarding still works
            // after the garbage collector has run.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            Camera();
            PointSource(Vector3.forward);
            Assert.Equal(1, Logged("[MSA - Info] Spatializer started"));
            Frames(1);
            Assert.Equal(1, Logged("[MSA - Debug] MLListener sent the head pose (0.00, 0.00, 0.00) and served"));

            info.enabled = false;
            // Resetting the audio restarts the plugin, so the initialization message now counts
            // twice, but 'Spatializer started' stays at one once forwarding has been detached.
            AudioSettings.Reset(new AudioConfiguration { dspBufferSize = 512 });
            Assert.Equal(2, Logged("Plugin Hub initialization successful"));
            Assert.Equal(1, Logged("Spatializer started"));
        }

        [Fact]
        public void LogLevelFiltersWithDebugInfoAndOnlyWarningsAndErrorsPassWithout()
        {
            var info = new GameObject("Debug").AddComponent<MLDebugInfo>();
            MLDebugLog.LogWarning("hidden");
            MLDebugLog.LogError("shown");
            info.loglevel = LogLevel.WARNING;
            MLDebugLog.LogInfo("hidden");
            MLDebugLog.LogWarning("warned");
            Assert.Equal(0, Logged("hidden"));
            // Errors carry the calling method's name, and an error passes even at the default
            // level that hid the warning above.
            Assert.Equal(1, Logged("[MSA - Error] shown in function: LogLevelFiltersWithDebugInfoAndOnlyWarningsAndErrorsPassWithout"));
            Assert.Equal(1, Logged("[MSA - Warning] warned"));

            Object.DestroyImmediate(info.gameObject);
            // With the debug-info component gone, the verbose message is dropped and a notice
            // about the missing component is logged instead.
            MLDebugLog.LogVerbose("verbose");
            Assert.Equal(0, Logged("verbose"));
            Assert.NotEqual(0, Logged("MLDebugInfo is not present in the scene"));
        }

        [Fact]
        public void BadResultsAreLoggedOnlyWhenPositive()
        {
            // Of 0, HandleNotFound and InvalidParam, just one produces an error line, and that
            // line names MLResult_InvalidParam.
            MLDebugLog.LogBadResult(0);
            MLDebugLog.LogBadResult((int)MLAudioResult.MLAudioResult_HandleNotFound);
            MLDebugLog.LogBadResult((int)MLAudioResult.MLResult_InvalidParam);

            Assert.Equal(1, Logged("[MSA - Error]"));
            Assert.Equal(1, Logged("MLResult_InvalidParam"));
        }
    }
}
