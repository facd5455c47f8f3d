/*
 * Reads the current peak level of a voice stream playback through its get_peak method, returning 0
 * when the playback lacks that method.
 */
using Godot;

namespace TordaTix;

public static class OdinVoiceStreamUtils
{
    private static readonly StringName MethodNameGetPeak = "get_peak";

    public static float GetPeakAmplitude(AudioStreamPlayback odinStreamPlayback)
    {
        if (odinStreamPlayback.HasMethod(MethodNameGetPeak))
        {
            return odinStreamPlayback.Call(MethodNameGetPeak).AsSingle();
        }

        return 0f;
    }
}
