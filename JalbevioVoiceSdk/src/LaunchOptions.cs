/*
 * Builds the recording settings from either the legacy positional arguments or the hot-standby
 * start JSON. Both paths go through Create, so output file naming and buffer-length normalization
 * are shared. Absent or wrongly typed values become empty strings, false, or a null buffer length
 * that DualAudioRecorder.NormalizeBufferSeconds resolves.
 */
using System;
using System.IO;
using System.Text.Json;

/// <summary>
/// 録音開始の設定（従来モードの引数、またはホットスタンバイの start JSON から作る）
/// </summary>
internal sealed class LaunchOptions
{
    public string OutputDir { get; private init; } = "";
    public string OutputPath { get; private init; } = "";
    public bool SaveAudio { get; private init; }
    public string InputDeviceId { get; private init; } = "";
    public string OutputDeviceId { get; private init; } = "";
    public int BufferSeconds { get; private init; } = DualAudioRecorder.DefaultBufferSeconds;

    /// <summary>
    /// outDir, prefix, isRestart, reserved, saveAudio, inputDeviceId|outputDeviceId[, bufferSeconds]
    /// </summary>
    public static LaunchOptions Parse(string[] args)
    {
        // Missing positions read as empty strings, so a short argument array never throws.
        string Arg(int i) => args.Length > i ? args[i] : "";
        // Split stops at the first pipe: "mic|spk|x" gives input "mic" and output "spk|x", and an
        // argument with no pipe leaves the output id empty.
        string[] devices = Arg(5).Split('|', 2);
        // isRestart must be exactly "true", while saveAudio ignores case; a seventh argument that
        // is not an integer leaves the buffer length null.
        return Create(Arg(0), Arg(1), Arg(2) == "true", Arg(4).Equals("true", StringComparison.OrdinalIgnoreCase),
            devices[0], devices.Length > 1 ? devices[1] : "", int.TryParse(Arg(6), out var seconds) ? seconds : null);
    }

    /// <summary>
    /// {"cmd":"start","outDir":"…","prefix":"…","isRestart":false,"saveAudio":true,"inputDeviceId":"…","outputDeviceId":"…","bufferSeconds":60}
    /// </summary>
    public static LaunchOptions ParseFromJson(JsonDocument doc)
    {
        var root = doc.RootElement;
        string Text(string name) => root.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString()! : "";
        bool Flag(string name) => root.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.True;
        // Only an integral JSON number that fits Int32 is taken; a string such as "30" or a
        // fraction gives null.
        int? seconds = root.TryGetProperty("bufferSeconds", out var b) && b.ValueKind == JsonValueKind.Number && b.TryGetInt32(out var n) ? n : null;
        return Create(Text("outDir"), Text("prefix"), Flag("isRestart"), Flag("saveAudio"), Text("inputDeviceId"), Text("outputDeviceId"), seconds);
    }

    /// <summary>
    /// Naming: prefix "pre" gives "pre_audio.wav", and with isRestart the prefix is replaced by the
    /// 14-digit local time (yyyyMMddHHmmss) before "_audio.wav"; an empty prefix gives "audio.wav"
    /// even on restart.
    /// </summary>
    private static LaunchOptions Create(string outDir, string prefix, bool isRestart, bool saveAudio, string inputDeviceId, string outputDeviceId, int? bufferSeconds)
    {
        // 再起動時はファイル名に再起動時のときなのか明確にする。prefix が無ければ audio.wav
        string fileName = prefix.Length == 0 ? "audio.wav"
            : (isRestart ? DateTime.Now.ToString("yyyyMMddHHmmss") : prefix) + "_audio.wav";
        // An empty outDir leaves OutputPath as the bare file name, relative to the current
        // directory.
        return new LaunchOptions
        {
            OutputDir = outDir,
            OutputPath = outDir.Length == 0 ? fileName : Path.Join(outDir, fileName),
            SaveAudio = saveAudio,
            InputDeviceId = inputDeviceId,
            OutputDeviceId = outputDeviceId,
            BufferSeconds = DualAudioRecorder.NormalizeBufferSeconds(bufferSeconds),
        };
    }
}
