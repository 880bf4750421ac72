// Plays the engine's part for the package: builds one scene from its components, runs frames and
// audio blocks through the engine stand-in's loop, and prints what the components did.
using System;
using System.Linq;
using MelreNix.Soundfield;
using UnityEngine;
using Object = UnityEngine.Object;

const int channels = 2;
LayerMask.SetLayerName(8, "MLAudioObstruct");

var camera = new GameObject("Camera");
camera.AddComponent<AudioListener>();

// Components are configured on inactive objects, as a scene's saved values are in place before Awake.
var debugObject = new GameObject("Debug");
debugObject.SetActive(false);
var debugInfo = debugObject.AddComponent<MLDebugInfo>();
debugInfo.enableNativeLogs = true;
debugInfo.loglevel = LogLevel.INFO;
debugObject.SetActive(true);

var wall = new GameObject("Wall") { layer = 8 };
wall.transform.position = new Vector3(0f, 0f, 2.5f);
wall.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 0.2f);

var pointObject = new GameObject("PointSource");
pointObject.SetActive(false);
pointObject.transform.position = new Vector3(0f, 0f, 5f);
var pointAudio = pointObject.AddComponent<AudioSource>();
pointAudio.spatialize = true;
pointAudio.spatialBlend = 1.0f;
var point = pointObject.AddComponent<MLPointSource>();
point.gain.Value = 0.5f;
point.distanceProperties.minDistance.Value = 2.0f;
point.distanceProperties.maxDistance.Value = 50.0f;
point.radiationProperties.innerAngle.Value = 60.0f;
point.radiationProperties.outerAngle.Value = 120.0f;
point.obstructionOverride.main.Value = 0.5f;
point.enableObstructions.Value = true;
point.sourceRadiationGizmoEnabled = true;
pointObject.SetActive(true);
Console.WriteLine($"Listener created: {MLListener.IsInstanceValid()} on {MLListener.Instance.name}, plugin started: {Importer.IsInitialized()}");

var ambisonicObject = new GameObject("AmbisonicSource");
var ambisonicAudio = ambisonicObject.AddComponent<AudioSource>();
var ambisonic = ambisonicObject.AddComponent<MLAmbisonicSource>();
ambisonic.gain.Value = 0.8f;

var analysis = new GameObject("Analysis").AddComponent<MLAcousticAnalysis>();
analysis.readUserVoicePresence.Value = true;
analysis.readUserVoiceLevel.Value = true;
analysis.readUserVoicePitch.Value = true;
analysis.readAmbientSound.Value = true;
analysis.readMFCC.Value = true;

AudioSettings.GetDSPBufferSize(out int frames, out _);
for (int frame = 0; frame < 5; ++frame)
{
    EngineLoop.Frame();
    var block = new float[frames * channels];
    for (int i = 0; i < block.Length; ++i)
    {
        block[i] = 0.5f * MathF.Sin(2f * MathF.PI * 440f * (frame * frames + i / channels) / 48000f);
    }
    EngineLoop.AudioBlock(block, channels);
}

Console.WriteLine($"Point source native id: {point.ID}");
foreach (var (label, index) in new[] { ("gain", SpatializerParameters.S_GAIN), ("min distance", SpatializerParameters.S_ATTENUATIONMIN), ("max distance", SpatializerParameters.S_ATTENUATIONMAX), ("inner angle", SpatializerParameters.S_INNERANGLE), ("outer angle", SpatializerParameters.S_OUTERANGLE), ("obstruction main", SpatializerParameters.S_OBSTRUCTION_OVERIDE_MAIN) })
{
    pointAudio.GetSpatializerFloat((int)index, out float value);
    Console.WriteLine($"  spatializer {label}: {value}");
}
foreach (var (ear, obstruction) in new[] { ("left", point.left_ear_obstruction), ("right", point.right_ear_obstruction) })
{
    Importer.MLVectorToUnityVector(obstruction.hit_point, out Vector3 hitPoint);
    Console.WriteLine($"  {ear} ear obstruction factor {obstruction.factor}, hit point {hitPoint}");
}
ambisonicAudio.GetAmbisonicDecoderFloat(0, out float ambisonicGain);
Console.WriteLine($"Ambisonic decoder gain: {ambisonicGain}");
Console.WriteLine($"Analysis: voice presence {analysis.userVoicePresenceLastValue}, voice level {analysis.userVoiceLevelDbfsLastValue:F2} dBFS, pitch {analysis.userVoicePitchLastValue:F1} Hz, ambient {analysis.ambientSoundLevelDbfsLastValue:F2} dBFS");
Console.WriteLine($"  MFCC band energies: {string.Join(", ", analysis.mfcc.Select(v => v.ToString("F1")))}");
Console.WriteLine($"  OnGUI labels: {string.Join(" | ", GUI.labels)}");

point.DrawGizmo(true);
Console.WriteLine($"Gizmo lines drawn: {Object.FindObjectsOfType<LineRenderer>().Length}");

EngineLoop.Pause(true);
pointAudio.GetSpatializerFloat((int)SpatializerParameters.S_IS_APPLICATION_PAUSED, out float pointPaused);
ambisonicAudio.GetAmbisonicDecoderFloat(1, out float ambisonicPaused);
Console.WriteLine($"Paused: point source sent {pointPaused}, ambisonic source sent {ambisonicPaused}");
EngineLoop.Pause(false);
pointAudio.GetSpatializerFloat((int)SpatializerParameters.S_IS_APPLICATION_PAUSED, out pointPaused);
Console.WriteLine($"Resumed: point source sent {pointPaused}");

foreach (var gameObject in new[] { camera, pointObject, ambisonicObject, analysis.gameObject, wall, debugObject })
{
    Object.DestroyImmediate(gameObject);
}
Console.WriteLine($"Scene destroyed, plugin running: {Importer.IsInitialized()}");
