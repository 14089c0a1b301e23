/*
 * Drives the program through its standard input and checks the JSON lines it prints and its exit
 * code. Before recording starts, the program waits for one input line that these tests treat as
 * the profile words. Closing input first gives an error naming profileWords and exit 4. Later
 * lines act as commands such as pause, resume, stop and device_changed, and an unknown one is only
 * logged. The asserted exit codes are 0 for stop or closed input, 2 for a missing tenant argument,
 * and 7 for a device change, a lost active microphone or a failed start of sending.
 */
using Xunit;

/// <summary>
/// Program 001 (cloud recognizer process) started as a process on a devices folder made here; the recognizer
/// client stand-in recognizes with pocketsphinx.
/// </summary>
public class CloudProcessTests
{
    /// <summary>
    /// In the stub's ordinal order "capture/Mic" comes before "capture/Other Mic", so it is the
    /// default microphone, the one RemovingActiveMic deletes.
    /// </summary>
    static DeviceFolder Devices() => new DeviceFolder().Tone("capture/Mic").Tone("capture/Other Mic", 0.2f).Tone("render/Speakers", 0);

    static string[] Args(DeviceFolder devices, string authorization = "key", string save = "false")
        => new[] { devices.Out, "p", "false", "", "", "tenant", authorization, save, "|" };

    [Fact]
    public void ListDevices_PrintsFlowExternalAndDefault()
    {
        using var devices = new DeviceFolder().Tone("capture/Mic").Tone("capture/Bluetooth Headset").Tone("render/Speakers");
        using var cloud = ProgramProcess.Cloud(devices, "--list-devices");

        var list = cloud.WaitFor("devices").GetProperty("data").EnumerateArray()
            .Select(d => (d.GetProperty("id").GetString(), d.GetProperty("flow").GetString(), d.GetProperty("isExternal").GetBoolean(), d.GetProperty("isDefault").GetBoolean()));
        // Ordinal order puts "Bluetooth Headset" ahead of "Mic", so the stub makes it the default
        // input; it is also the only device expected to be flagged external.
        Assert.Equal(new[] { ("capture/Bluetooth Headset", "input", true, true), ("capture/Mic", "input", false, false), ("render/Speakers", "output", false, true) }, list);
        Assert.Equal(0, cloud.WaitExit());
    }

    [Fact]
    public void Speech_GivesPartialsAndResult_SavesWav_StopFinalizesReportsDurationAndEnds()
    {
        using var devices = new DeviceFolder().Copy("capture/Mic", ProgramProcess.SampleSpeech).Copy("render/Speakers", ProgramProcess.SampleSpeakerSpeech);
        using var cloud = ProgramProcess.Cloud(devices, Args(devices, save: "true"));
        cloud.Send("");

        cloud.WaitFor("partial");
        var result = cloud.WaitFor("result");
        Assert.Matches("[a-z]", result.GetProperty("data").GetString());
        Assert.True(result.GetProperty("volume").GetDouble() >= 0);
        // stop comes while the speakers' utterance is going: it is still finalized, counted and the session closed
        cloud.WaitFor("partial");
        cloud.Send("stop");
        Assert.Matches("[a-z]", cloud.WaitFor("result").GetProperty("data").GetString());
        Assert.Matches("^[0-9]+$", cloud.WaitFor("duration").GetProperty("data").GetString());
        cloud.WaitFor("info", "Amivoice終了");
        Assert.Equal(0, cloud.WaitExit());
        // Prefix "p" without restart names the file p_audio.wav in the output folder.
        Assert.True(DeviceFolder.AssertWav(Path.Join(devices.Out, "p_audio.wav"), 3.0) > 1000);
    }

    [Fact]
    public void Commands_PauseResumeUnknown_DeviceChangedExits7()
    {
        using var devices = Devices();
        using var cloud = ProgramProcess.Cloud(devices, Args(devices));
        cloud.Send("");

        cloud.WaitFor("debug", "defaultDevices");
        cloud.Send("pause");
        cloud.WaitFor("info", "録音が一時停止されました");
        cloud.Send("resume");
        cloud.WaitFor("info", "録音が再開されました");
        cloud.Send("hello");
        cloud.WaitFor("debug", "command: unknown 'hello'");
        cloud.Send("device_changed");
        Assert.Equal(7, cloud.WaitExit());
    }

    [Fact]
    public void RemovingActiveMic_Exits7()
    {
        using var devices = Devices();
        using var cloud = ProgramProcess.Cloud(devices, Args(devices));
        cloud.Send("");

        cloud.WaitFor("debug", "defaultDevices");
        devices.Remove("capture/Mic");
        cloud.WaitFor("error", "Active device lost");
        cloud.WaitFor("error", "DeviceChanged");
        Assert.Equal(7, cloud.WaitExit());
    }

    [Fact]
    public void ArgumentAndStdinErrors()
    {
        using var devices = Devices();
        // Only five arguments are given, so the tenant id at the sixth position is missing.
        using (var cloud = ProgramProcess.Cloud(devices, devices.Out, "p", "false", "", ""))
        {
            cloud.WaitFor("error", "tenantId");
            Assert.Equal(2, cloud.WaitExit());
        }

        using (var cloud = ProgramProcess.Cloud(devices, Args(devices)))
        {
            cloud.CloseInput();
            cloud.WaitFor("error", "profileWords");
            Assert.Equal(4, cloud.WaitExit());
        }

        using (var cloud = ProgramProcess.Cloud(devices, Args(devices)))
        {
            cloud.Send("");
            cloud.WaitFor("debug", "defaultDevices");
            cloud.CloseInput();
            cloud.WaitFor("info", "Amivoice終了");
            Assert.Equal(0, cloud.WaitExit());
        }

        // With an empty key the Wrp stub's feedDataResume returns false, so the program reports
        // the failed start, logs that it will restart, and exits 7.
        using (var cloud = ProgramProcess.Cloud(devices, Args(devices, authorization: "")))
        {
            cloud.Send("");
            cloud.WaitFor("info", "送信の開始に失敗しました");
            cloud.WaitFor("info", "送信に失敗しました。再起動を試みます。");
            Assert.Equal(7, cloud.WaitExit());
        }
    }
}
