/*
 * Runs the SDK program end to end as a child process: each test builds a fresh devices folder with
 * two capture tones and a silent render device, starts the program with positional arguments or
 * with --hot-standby, sends plain or JSON commands on stdin, and waits for JSON lines in the order
 * they must appear. Checks cover exit codes, the device list fields and WAV files written under
 * the folder's Out directory. A device change is simulated by deleting a WAV file while the
 * program runs.
 */
using System.Text.Json;
using Xunit;

/// <summary>
/// Program 002 (JalbevioVoiceSdk) started as a process in its run folder, on a devices folder made here.
/// </summary>
public class SdkProcessTests
{
    /// <summary>
    /// Matched as substrings of info-line data.
    /// </summary>
    const string Recording = "録音を開始しました";
    const string Stopped = "録音が停止されました";

    /// <summary>
    /// Mic gets amplitude 0.5, USB Mic 0.2, and Speakers silence.
    /// </summary>
    static DeviceFolder Devices() => new DeviceFolder().Tone("capture/Mic").Tone("capture/USB Mic", 0.2f).Tone("render/Speakers", 0);

    /// <summary>
    /// Empty device ids and saveAudio true, so a prefix_audio.wav file is expected in Out.
    /// </summary>
    static string Start(DeviceFolder devices, string prefix)
        => JsonSerializer.Serialize(new { cmd = "start", outDir = devices.Out, prefix, saveAudio = true, inputDeviceId = "", outputDeviceId = "" });

    [Fact]
    public void ListDevices_PrintsFlowExternalAndDefault()
    {
        using var devices = Devices();
        using var sdk = ProgramProcess.Sdk(devices, "--list-devices");

        var list = sdk.WaitFor("devices").GetProperty("data").EnumerateArray()
            .Select(d => (d.GetProperty("id").GetString(), d.GetProperty("type").GetString(), d.GetProperty("isExternal").GetBoolean(), d.GetProperty("isDefault").GetBoolean()));
        // Assert.Equal on sequences also checks that the order matches.
        Assert.Equal(new[] { ("capture/Mic", "input", false, true), ("capture/USB Mic", "input", true, false), ("render/Speakers", "output", false, true) }, list);
        Assert.Equal(0, sdk.WaitExit());
    }

    [Fact]
    public void LegacyStart_RecordsMixedWav_ReportsLicenceRefusal_StopDrainsAndExits()
    {
        using var devices = Devices();
        using var sdk = ProgramProcess.Sdk(devices, devices.Out, "legacy", "false", "false", "true", "|");

        // The error must come before the Recording line, because the cursor moves past everything
        // up to the match.
        sdk.WaitFor("error", "ライセンスエラー");
        sdk.WaitFor("info", Recording);
        // Keeps recording long enough for the 1.0-second minimum in AssertWav below.
        Thread.Sleep(1500);
        sdk.Send("stop");
        sdk.WaitFor("info", "[STOP]");
        sdk.WaitFor("stopped");
        Assert.Equal(0, sdk.WaitExit());
        // Mic at 0.5 peaks near 16384; the 12000–20000 range excludes silence and the 0.2 USB Mic
        // tone, which peaks near 6550.
        Assert.InRange(DeviceFolder.AssertWav(Path.Join(devices.Out, "legacy_audio.wav"), 1.0), 12000, 20000);
    }

    [Fact]
    public void HotStandby_StartStopStartExit()
    {
        using var devices = Devices();
        using var sdk = ProgramProcess.Sdk(devices, "--hot-standby");

        // Waits until the program is ready before sending the first start.
        sdk.WaitFor("debug", "ready_standby");
        sdk.Send(Start(devices, "first"));
        sdk.WaitFor("info", Recording);
        Thread.Sleep(500);
        sdk.Send("stop");
        sdk.WaitFor("stopped");
        sdk.Send(Start(devices, "second"));
        sdk.WaitFor("info", Recording);
        Thread.Sleep(500);
        sdk.Send("exit");
        Assert.Equal(0, sdk.WaitExit());
        // Each start writes its own file named by its prefix.
        DeviceFolder.AssertWav(Path.Join(devices.Out, "first_audio.wav"), 0.2);
        DeviceFolder.AssertWav(Path.Join(devices.Out, "second_audio.wav"), 0.2);
    }

    [Fact]
    public void Commands_PauseResumeInvalidUnknownDeviceChanged()
    {
        using var devices = Devices();
        using var sdk = ProgramProcess.Sdk(devices, devices.Out, "cmd", "false", "false", "false", "|", "120");

        sdk.WaitFor("info", Recording);
        sdk.Send("pause");
        sdk.WaitFor("info", "録音が一時停止されました");
        sdk.Send("resume");
        sdk.WaitFor("info", "録音が再開されました");
        // Valid JSON with an unrecognized cmd and malformed JSON both give the same parse error,
        // while a bare word gives a warning.
        sdk.Send("{\"cmd\":\"other\"}");
        sdk.WaitFor("error", "JSONコマンド解析エラー");
        sdk.Send("{broken");
        sdk.WaitFor("error", "JSONコマンド解析エラー");
        sdk.Send("hello");
        sdk.WaitFor("warn", "未知のコマンド: hello");
        sdk.Send("device_changed");
        // After device_changed, Stopped comes before the DeviceChanged warning.
        sdk.WaitFor("info", Stopped);
        sdk.WaitFor("warn", "DeviceChanged");
        sdk.Send(Start(devices, "again"));
        sdk.WaitFor("info", Recording);
        sdk.Send("exit");
        Assert.Equal(0, sdk.WaitExit());
        Assert.False(File.Exists(Path.Join(devices.Out, "cmd_audio.wav")));
    }

    [Fact]
    public void RemovingActiveMic_StopsAndWaitsForNewStart()
    {
        using var devices = Devices();
        using var sdk = ProgramProcess.Sdk(devices, "--hot-standby");

        sdk.Send(Start(devices, "before"));
        sdk.WaitFor("info", Recording);
        devices.Remove("capture/Mic");
        // Deleting the active mic file makes the warning appear before Stopped, the opposite order
        // of the command path.
        sdk.WaitFor("warn", "DeviceChanged");
        sdk.WaitFor("info", Stopped);
        sdk.Send(Start(devices, "after"));
        // With an empty inputDeviceId, the restart must pick USB Mic, the only remaining capture
        // file.
        sdk.WaitFor("debug", "Name='USB Mic'");
        sdk.WaitFor("info", Recording);
        sdk.Send("exit");
        Assert.Equal(0, sdk.WaitExit());
    }

    [Fact]
    public void WrongArgumentsAndMissingFiles_ExitWith1()
    {
        using var devices = Devices();
        using (var sdk = ProgramProcess.Sdk(devices, devices.Out, "p", "false"))
        {
            sdk.WaitFor("error", "Invalid arguments");
            Assert.Equal(1, sdk.WaitExit());
        }

        // A run folder with no files, so the engine check fails first.
        var empty = Directory.CreateTempSubdirectory("run").FullName;
        using (var sdk = ProgramProcess.SdkIn(empty, devices, "--hot-standby"))
        {
            sdk.WaitFor("error", "認識エンジンファイルが見つかりません");
            Assert.Equal(1, sdk.WaitExit());
        }

        var engine = Path.Join(empty, "res", "systems", "JalbevioTfmrNaturalSpeech16k_VoXT_General_Lstm", "recognizer.xc");
        Directory.CreateDirectory(Path.GetDirectoryName(engine)!);
        // An empty file is enough to pass the engine check and move the failure on to the licence
        // check.
        File.WriteAllText(engine, "");
        using (var sdk = ProgramProcess.SdkIn(empty, devices, "--hot-standby"))
        {
            sdk.WaitFor("error", "ライセンスファイルが見つかりません");
            Assert.Equal(1, sdk.WaitExit());
        }
        // Reached only when every assertion above passes.
        Directory.Delete(empty, true);
    }
}
