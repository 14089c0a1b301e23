/*
 * Pins how LaunchOptions turns positional arguments and the start JSON into settings, and how
 * Float32ToInt16 scales, clips and counts bytes.
 */
using System.Text.Json;
using Xunit;

public class LaunchOptionsTests
{
    [Fact]
    public void Parse_ReadsLegacyArguments()
    {
        // "TRUE" turns saving on because saveAudio ignores case, and only the first pipe splits
        // the devices, so the output id keeps "spk|x".
        var opt = LaunchOptions.Parse(new[] { "out", "pre", "false", "false", "TRUE", "mic|spk|x", "120" });
        Assert.Equal(("out", Path.Join("out", "pre_audio.wav"), true, "mic", "spk|x", 120),
            (opt.OutputDir, opt.OutputPath, opt.SaveAudio, opt.InputDeviceId, opt.OutputDeviceId, opt.BufferSeconds));

        // An empty prefix gives "audio.wav" despite the restart flag, "1" is not read as true, and
        // with no seventh argument the buffer length is 60.
        opt = LaunchOptions.Parse(new[] { "", "", "true", "false", "1", "mic" });
        Assert.Equal(("audio.wav", false, "mic", "", 60), (opt.OutputPath, opt.SaveAudio, opt.InputDeviceId, opt.OutputDeviceId, opt.BufferSeconds));
    }

    [Fact]
    public void WavName_RestartUsesTimestamp()
    {
        var opt = LaunchOptions.Parse(new[] { "out", "pre", "true", "false", "true", "|" });
        Assert.Matches(@"^[0-9]{14}_audio\.wav$", Path.GetFileName(opt.OutputPath));
        // The restart flag is compared case-sensitively, so "True" keeps the prefix.
        Assert.Equal("pre_audio.wav", Path.GetFileName(LaunchOptions.Parse(new[] { "out", "pre", "True", "false", "true", "|" }).OutputPath));
    }

    /// <summary>
    /// Per these cases, 10 and 600 are kept, while values outside that range or unparsable text
    /// fall back to 60.
    /// </summary>
    [Theory]
    [InlineData("5", 60)]
    [InlineData("601", 60)]
    [InlineData("10", 10)]
    [InlineData("600", 600)]
    [InlineData("abc", 60)]
    public void BufferSeconds_OutOfRangeOrNotANumber_TakesDefault(string value, int expected)
        => Assert.Equal(expected, LaunchOptions.Parse(new[] { "o", "p", "false", "false", "true", "|", value }).BufferSeconds);

    [Fact]
    public void ParseFromJson_ReadsStartCommand_MissingFieldsTakeDefaults()
    {
        using var doc = JsonDocument.Parse("{\"cmd\":\"start\",\"outDir\":\"out\",\"prefix\":\"pre\",\"isRestart\":false,\"saveAudio\":true,\"inputDeviceId\":\"mic\",\"outputDeviceId\":\"spk\",\"bufferSeconds\":30}");
        var opt = LaunchOptions.ParseFromJson(doc);
        Assert.Equal(("out", Path.Join("out", "pre_audio.wav"), true, "mic", "spk", 30),
            (opt.OutputDir, opt.OutputPath, opt.SaveAudio, opt.InputDeviceId, opt.OutputDeviceId, opt.BufferSeconds));

        // A string bufferSeconds is not a JSON number, so it falls back to 60; with no outDir the
        // timestamped name stays bare.
        using var empty = JsonDocument.Parse("{\"cmd\":\"start\",\"prefix\":\"pre\",\"isRestart\":true,\"bufferSeconds\":\"30\"}");
        opt = LaunchOptions.ParseFromJson(empty);
        Assert.Matches(@"^[0-9]{14}_audio\.wav$", opt.OutputPath);
        Assert.Equal(("", false, "", "", 60), (opt.OutputDir, opt.SaveAudio, opt.InputDeviceId, opt.OutputDeviceId, opt.BufferSeconds));
    }
}

public class AudioFormatHelperTests
{
    [Fact]
    public void Float32ToInt16_ClipsAndCountsBytes()
    {
        var src = new[] { 0.5f, 1.5f, -2f, -1f, 0f }.SelectMany(BitConverter.GetBytes).ToArray();
        var dst = new byte[10];
        // 17 bytes hold four whole floats (16 bytes), so 8 bytes are written and the fifth value
        // is dropped.
        Assert.Equal(8, AudioFormatHelper.Float32ToInt16(src, 17, dst));
        // 0.5 × 32767 = 16383.5 truncates to 16383, 1.5 and -2 clip to ±1, and the fifth slot
        // stays 0 because it was never written.
        Assert.Equal(new short[] { 16383, 32767, -32767, -32767, 0 }, Enumerable.Range(0, 5).Select(i => BitConverter.ToInt16(dst, i * 2)));
        // A 4-byte destination caps the count at two samples.
        Assert.Equal(4, AudioFormatHelper.Float32ToInt16(src, src.Length, new byte[4]));
    }
}
