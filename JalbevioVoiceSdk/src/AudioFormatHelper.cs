using System;
using NAudio.Wave;

/// <summary>
/// 音声フォーマットの表示・変換・音量計算
/// </summary>
internal static class AudioFormatHelper
{
    /// <summary>
    /// 例: "48000Hz/32bit/2ch/IeeeFloat"
    /// </summary>
    public static string FmtWaveFormat(WaveFormat f)
        => $"{f.SampleRate}Hz/{f.BitsPerSample}bit/{f.Channels}ch/{f.Encoding}";

    /// <summary>
    /// Float32 を Int16 PCM に変換して dst へ書き込み、書き込んだバイト数を返す。範囲外の値はクリップする。
    /// 4バイトに満たない末尾は捨てる。-1.0 は -32767 になる。
    /// </summary>
    public static int Float32ToInt16(byte[] src, int srcBytes, byte[] dst)
    {
        int samples = Math.Min(srcBytes / 4, dst.Length / 2);
        for (int i = 0; i < samples; i++)
        {
            float v = Math.Clamp(BitConverter.ToSingle(src, i * 4), -1.0f, 1.0f);
            BitConverter.TryWriteBytes(dst.AsSpan(i * 2), (short)(v * 32767f));
        }
        return samples * 2;
    }

    /// <summary>
    /// 16bit PCM の RMS 音量（0～1）
    /// </summary>
    public static double CalcRmsVolume(byte[] pcm16, int bytes)
    {
        int sampleCount = bytes / 2;
        if (sampleCount == 0) return 0;

        double sum = 0;
        for (int i = 0; i < sampleCount; i++)
        {
            short s = BitConverter.ToInt16(pcm16, i * 2);
            // s*s は int で計算しても収まる（最大 32768² ≈ 1.07e9）
            sum += s * s;
        }
        return Math.Sqrt(sum / sampleCount) / 32767.0;
    }
}
