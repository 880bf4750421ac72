using System;
using System.Runtime.InteropServices;
using UnityEngine;

#pragma warning disable 0618 // Ignore calls to deprecated attributes

namespace MelreNix.Soundfield
{
    /// <summary>
    /// There are two modes the plugin can be called in.
    /// This is set based on whether the listener script
    /// is attached to the camera object.
    ///
    /// Use this value to know which functions to call in
    /// the spatializer interface:
    /// The spatializer functions can also be called through
    /// the listener script.
    /// </summary>
    public enum PluginMode : int { AppHosted = 0, OsOffload = 1 };

    /// <summary>
    /// Starts at 1 so the levels increase with verbosity.
    /// </summary>
    public enum LogLevel
    {
        ERROR = 1,
        WARNING,
        INFO,
        DEBUG,
        VERBOSE
    }

    /// <summary>
    /// Order sets each parameter index passed to the native plugin; inserting or reordering entries
    /// shifts every later index. P_NUM stays last as the count.
    /// </summary>
    public enum SpatializerParameters
    {
        IS_LISTENER_PLUGIN = 0,
        S_ID,
        S_BILLBOARDING,
        S_SEND_TO_MIXER_GROUP,

        S_OVERRIDE_3D_PROPERTIES,
        S_ATTENUATIONMIN,
        S_ATTENUATIONMAX,
        S_ROLLOFFFACTOR,

        S_OMNIDIRECTIONAL,
        S_INNERANGLE,
        S_OUTERANGLE,
        S_OUTERGAIN_MAIN,
        S_OUTERGAIN_LF,
        S_OUTERGAIN_MF,
        S_OUTERGAIN_HF,
        S_GAIN,

        S_OBSTRUCTION_OVERIDE_MAIN,
        S_OBSTRUCTION_OVERIDE_LF,
        S_OBSTRUCTION_OVERIDE_MF,
        S_OBSTRUCTION_OVERIDE_HF,

        S_DIRECT_LEVEL_MAIN,
        S_DIRECT_LEVEL_LF,
        S_DIRECT_LEVEL_MF,
        S_DIRECT_LEVEL_HF,

        S_INDIRECT_LEVEL_MAIN,
        S_INDIRECT_LEVEL_LF,
        S_INDIRECT_LEVEL_MF,
        S_INDIRECT_LEVEL_HF,

        S_REFLECTIONS_SEND_LEVEL_MAIN,
        S_REFLECTIONS_SEND_LEVEL_LF,
        S_REFLECTIONS_SEND_LEVEL_MF,
        S_REFLECTIONS_SEND_LEVEL_HF,

        S_DISPERSION_SEND_LEVEL_MAIN,
        S_DISPERSION_SEND_LEVEL_LF,
        S_DISPERSION_SEND_LEVEL_MF,
        S_DISPERSION_SEND_LEVEL_HF,

        S_REVERB_SEND_LEVEL_MAIN,
        S_REVERB_SEND_LEVEL_LF,
        S_REVERB_SEND_LEVEL_MF,
        S_REVERB_SEND_LEVEL_HF,

        S_CPU_USAGE,

        S_IS_APPLICATION_PAUSED,

        P_NUM
    };

    /// <summary>
    /// The spatializer parameters that MLPointSource sets, each at its SpatializerParameters index.
    /// _ObstructionsEnabled has no parameter of its own: it only keys the enableObstructions updater.
    /// </summary>
    internal enum Spatializer_Source_Index
    {
        _NativeSourceID = SpatializerParameters.S_ID,
        _Billboarding = SpatializerParameters.S_BILLBOARDING,
        _SendToMixerGroup = SpatializerParameters.S_SEND_TO_MIXER_GROUP,
        _Override3DProperties = SpatializerParameters.S_OVERRIDE_3D_PROPERTIES,
        _DistanceMin = SpatializerParameters.S_ATTENUATIONMIN,
        _DistanceMax = SpatializerParameters.S_ATTENUATIONMAX,
        _RolloffFactor = SpatializerParameters.S_ROLLOFFFACTOR,
        _Radiation_Omnidirectional = SpatializerParameters.S_OMNIDIRECTIONAL,
        _Radiation_InnerConeAngle = SpatializerParameters.S_INNERANGLE,
        _Radiation_OuterConeAngle = SpatializerParameters.S_OUTERANGLE,
        _Radiation_OuterConeGainMain = SpatializerParameters.S_OUTERGAIN_MAIN,
        _Radiation_OuterConeGainLF = SpatializerParameters.S_OUTERGAIN_LF,
        _Radiation_OuterConeGainMF = SpatializerParameters.S_OUTERGAIN_MF,
        _Radiation_OuterConeGainHF = SpatializerParameters.S_OUTERGAIN_HF,
        _Gain = SpatializerParameters.S_GAIN,
        _ObstructionMain = SpatializerParameters.S_OBSTRUCTION_OVERIDE_MAIN,
        _ObstructionLF = SpatializerParameters.S_OBSTRUCTION_OVERIDE_LF,
        _ObstructionMF = SpatializerParameters.S_OBSTRUCTION_OVERIDE_MF,
        _ObstructionHF = SpatializerParameters.S_OBSTRUCTION_OVERIDE_HF,
        _DirectMain = SpatializerParameters.S_DIRECT_LEVEL_MAIN,
        _DirectLF = SpatializerParameters.S_DIRECT_LEVEL_LF,
        _DirectMF = SpatializerParameters.S_DIRECT_LEVEL_MF,
        _DirectHF = SpatializerParameters.S_DIRECT_LEVEL_HF,
        _IndirectMain = SpatializerParameters.S_INDIRECT_LEVEL_MAIN,
        _IndirectLF = SpatializerParameters.S_INDIRECT_LEVEL_LF,
        _IndirectMF = SpatializerParameters.S_INDIRECT_LEVEL_MF,
        _IndirectHF = SpatializerParameters.S_INDIRECT_LEVEL_HF,
        _DispersionSendMain = SpatializerParameters.S_DISPERSION_SEND_LEVEL_MAIN,
        _DispersionSendLF = SpatializerParameters.S_DISPERSION_SEND_LEVEL_LF,
        _DispersionSendMF = SpatializerParameters.S_DISPERSION_SEND_LEVEL_MF,
        _DispersionSendHF = SpatializerParameters.S_DISPERSION_SEND_LEVEL_HF,
        _ReverbSendMain = SpatializerParameters.S_REVERB_SEND_LEVEL_MAIN,
        _ReverbSendLF = SpatializerParameters.S_REVERB_SEND_LEVEL_LF,
        _ReverbSendMF = SpatializerParameters.S_REVERB_SEND_LEVEL_MF,
        _ReverbSendHF = SpatializerParameters.S_REVERB_SEND_LEVEL_HF,
        _Paused = SpatializerParameters.S_IS_APPLICATION_PAUSED,
        _ObstructionsEnabled = SpatializerParameters.P_NUM
    };

    /// <summary>
    /// Attribute types that can be applied to float style properties.  Allows the
    /// editor scripting or additional logic in the user code determine how to display
    /// and adjust levels exposed to the user.  For example some types can be treated as
    /// decibel levels vs a normal floating point value.
    /// </summary>
    public enum SliderAttributeType
    {
      // as a linear float value
      Linear,
      // as a decibel level
      Decibel
    }

    /// <summary>
    /// Native struct to map back to unity with this class
    /// </summary>
    internal struct PropertyDefinitionNative
    {
      /// <summary>
      /// Laid out in declaration order to match the native struct; field order and the fixed string
      /// sizes must not change.
      /// </summary>
      public float defaultValue;
      public float min;
      public float max;
      /// <summary>
      /// Fixed 1024-character inline buffer; longer text is cut off when marshaled.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
      public string tooltip;
      /// <summary>
      /// Fixed 32-character inline buffer for the label.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
      public string label;
    }

    /// <summary>
    /// Struct which defines a property to store and allow
    /// managing through a consistent interface.
    /// </summary>
    [System.Serializable]
    public struct PropertyDefinition<T>
    {
      /// <summary>
      /// Generic managed counterpart, filled from the native definition for use by editor and user
      /// code.
      /// </summary>
      public T defaultValue;
      public T min;
      public T max;
      public String tooltip;
      public String label;
    }

    /// <summary>
    /// The shared codes sit at small values. The audio-specific codes share one high prefix and
    /// count up from it, so new ones must keep that prefix and continue the sequence. Unchecked
    /// casting lets the values above the signed range fit in int.
    /// </summary>
    public enum MLAudioResult
    {
      // MLResults are reported in several platform libraries in case you want to use them
      // in your application code.
      MLResult_Ok = 0,
      MLResult_Pending = 1,
      MLResult_Timeout = 2,
      MLResult_Locked = 3,
      MLResult_UnspecifiedFailure = 4,
      MLResult_InvalidParam = 5,
      MLResult_AllocFailed = 6,
      MLResult_PermissionDenied = 7,
      MLResult_NotImplemented = 8,
      MLResult_ClientLimitExceeded = 9,

      // MLAudioResults are specific to MLAudio. Use of these results is optional - 
      // you should not need them if you are simply passing input from the API into
      // the MLHandleBegin(<audio_source>).  If you intend to configure an AudioSource
      // directly, however, then you may find these results helpful.
      MLAudioResult_NotImplemented = unchecked((int)0x9A490000),
      MLAudioResult_HandleNotFound = unchecked((int)0x9A490001),
      MLAudioResult_InvalidSampleRate = unchecked((int)0x9A490002),
      MLAudioResult_InvalidBitsPerSample = unchecked((int)0x9A490003),
      MLAudioResult_InvalidValidBits = unchecked((int)0x9A490004),
      MLAudioResult_InvalidSampleFormat = unchecked((int)0x9A490005),
      MLAudioResult_InvalidChannelCount = unchecked((int)0x9A490006),
      MLAudioResult_InvalidBufferSize = unchecked((int)0x9A490007),
      MLAudioResult_BufferNotReady = unchecked((int)0x9A490008),
      MLAudioResult_FileNotFound = unchecked((int)0x9A490009),
      MLAudioResult_FileNotRecognized = unchecked((int)0x9A49000A),
      MLAudioResult_ResourceNotFound = unchecked((int)0x9A49000B),
      MLAudioResult_ResourceDiscarded = unchecked((int)0x9A49000C),
      MLAudioResult_OperationUnavailable = unchecked((int)0x9A49000D),
      MLAudioResult_OperationNotReady = unchecked((int)0x9A49000E),
      MLAudioResult_InternalConfigError = unchecked((int)0x9A49000F),
    }
}
