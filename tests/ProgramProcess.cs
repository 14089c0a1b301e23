/*
 * Launches a built test program through dotnet with a given devices folder and library path,
 * parses every non-blank stdout line as JSON into a shared list, and lets a test wait for lines by
 * type and text in output order. WaitFor keeps a cursor, so each match consumes every line before
 * it, and later waits see only newer lines. DeviceFolder writes the capture and render WAV files
 * that the program reads through AUDIO_DEVICES_DIR, and it checks the WAV files the program
 * writes.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;
using NAudio.Wave;

/// <summary>
/// Starts one of the two programs as the front end does (built dll, AUDIO_DEVICES_DIR, LD_LIBRARY_PATH)
/// and reads its JSON lines in order.
/// </summary>
sealed class ProgramProcess : IDisposable
{
    /// <summary>
    /// Read from the test assembly's AssemblyMetadata attributes; First throws when the key is
    /// absent, which fails the type initializer.
    /// </summary>
    static readonly string Root = Meta("RepoRoot");
    public static readonly string RunFolder = Path.Join(Root, "stubs", "jalbevio");
    public static readonly string SampleSpeech = Path.Join(Root, "stubs", "devices", "capture", "Microphone.wav");
    public static readonly string SampleSpeakerSpeech = Path.Join(Root, "stubs", "devices", "render", "Speakers.wav");

    /// <summary>
    /// _lines holds every parsed output line, and _next is the index of the first line WaitFor has
    /// not scanned yet; both are only touched under lock (_lines).
    /// </summary>
    readonly Process _process;
    readonly List<JsonElement> _lines = new();
    int _next;

    static string Meta(string key)
        => typeof(ProgramProcess).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == key).Value!;

    public static ProgramProcess Cloud(DeviceFolder devices, params string[] args)
        => new("CloudRecognizer", devices.Path, Path.GetTempPath(), args);

    public static ProgramProcess Sdk(DeviceFolder devices, params string[] args) => SdkIn(RunFolder, devices, args);

    public static ProgramProcess SdkIn(string workDir, DeviceFolder devices, params string[] args)
        => new("JalbevioVoiceSdk", devices.Path, workDir, args);

    ProgramProcess(string name, string devices, string workDir, string[] args)
    {
        // Stdin is redirected for Send and CloseInput; stderr is redirected and drained so a full
        // pipe cannot block the child.
        var info = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = workDir,
        };
        // For example, with Configuration "Debug" this is Root/name/bin/Debug/net10.0/name.dll.
        info.ArgumentList.Add(Path.Join(Root, name, "bin", Meta("Configuration"), "net10.0", name + ".dll"));
        foreach (var arg in args) info.ArgumentList.Add(arg);
        info.Environment["AUDIO_DEVICES_DIR"] = devices;
        info.Environment["LD_LIBRARY_PATH"] = Path.Join(RunFolder, "lib");
        _process = Process.Start(info)!;
        // Runs on a pool thread; JsonDocument.Parse throws there for any non-JSON line, and Clone
        // lets the element outlive the document.
        _process.OutputDataReceived += (_, e) =>
        {
            if (string.IsNullOrWhiteSpace(e.Data)) return;
            lock (_lines)
            {
                _lines.Add(JsonDocument.Parse(e.Data).RootElement.Clone());
                // Wakes any WaitFor blocked in Monitor.Wait so it rescans the new lines.
                Monitor.PulseAll(_lines);
            }
        };
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
    }

    public void Send(string line) => _process.StandardInput.WriteLine(line);

    public void CloseInput() => _process.StandardInput.Close();

    /// <summary>
    /// The next line, after the last one found, of this type whose data contains the text (any data when null).
    /// </summary>
    public JsonElement WaitFor(string type, string? text = null, int seconds = 30)
    {
        // The deadline is fixed once, so repeated wake-ups cannot extend the total wait beyond the
        // given seconds.
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        lock (_lines)
        {
            while (true)
            {
                // Lines skipped here are passed for good, so tests must wait for lines in the
                // order the program prints them.
                for (; _next < _lines.Count; _next++)
                {
                    var line = _lines[_next];
                    // GetProperty throws when a line lacks "data" or "type".
                    var data = line.GetProperty("data");
                    if (line.GetProperty("type").GetString() == type
                        && (text == null || (data.ValueKind == JsonValueKind.String && data.GetString()!.Contains(text))))
                    {
                        _next++;
                        return line;
                    }
                }
                var left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero) throw new Xunit.Sdk.XunitException($"no '{type}' line with '{text}' in:\n" + string.Join("\n", _lines));
                // Releases the lock until a new line is pulsed or the remaining time runs out,
                // then loops to rescan.
                Monitor.Wait(_lines, left);
            }
        }
    }

    public int WaitExit(int seconds = 30)
    {
        if (!_process.WaitForExit(seconds * 1000)) throw new Xunit.Sdk.XunitException("the program did not exit");
        // After the timed wait succeeds, the untimed WaitForExit also waits for the redirected
        // output to be fully read, so every line has reached _lines.
        _process.WaitForExit();
        return _process.ExitCode;
    }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree.
        if (!_process.HasExited) _process.Kill(true);
        _process.Dispose();
    }
}

/// <summary>
/// A devices folder for the device stand-in: capture/*.wav and render/*.wav, made in a temp folder.
/// </summary>
sealed class DeviceFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("devices").FullName;
    /// <summary>
    /// Not created here; the launched program is given this path to write into.
    /// </summary>
    public string Out => System.IO.Path.Join(Path, "out");

    /// <summary>
    /// A device id such as "capture/Mic" maps to Path/capture/Mic.wav.
    /// </summary>
    string File(string device) => System.IO.Path.Join(Path, device + ".wav");

    /// <summary>
    /// A 440 Hz tone (silence when amplitude is 0), 16 kHz 16-bit mono.
    /// </summary>
    public DeviceFolder Tone(string device, float amplitude = 0.5f, double seconds = 1)
    {
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(File(device))!);
        using var writer = new WaveFileWriter(File(device), new WaveFormat(16000, 16, 1));
        // The sample count is seconds × 16000, so 1 second gives 16000 samples; amplitude 0.5
        // peaks at about half of 16-bit full scale.
        for (int i = 0; i < seconds * 16000; i++) writer.WriteSample(amplitude * MathF.Sin(2 * MathF.PI * 440 * i / 16000));
        return this;
    }

    public DeviceFolder Copy(string device, string source)
    {
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(File(device))!);
        // File.Copy without overwrite throws if the device file already exists.
        System.IO.File.Copy(source, File(device));
        return this;
    }

    public void Remove(string device) => System.IO.File.Delete(File(device));

    /// <summary>
    /// Asserts a 16 kHz 16-bit mono WAV of at least the given length and returns its loudest sample.
    /// </summary>
    public static int AssertWav(string path, double minSeconds)
    {
        using var reader = new WaveFileReader(path);
        Xunit.Assert.Equal((16000, 16, 1), (reader.WaveFormat.SampleRate, reader.WaveFormat.BitsPerSample, reader.WaveFormat.Channels));
        Xunit.Assert.True(reader.TotalTime.TotalSeconds >= minSeconds, $"{path}: {reader.TotalTime}");
        var bytes = new byte[reader.Length];
        reader.ReadExactly(bytes);
        int max = 0;
        // The int cast before Math.Abs keeps -32768 from overflowing; it becomes 32768.
        for (int i = 0; i + 1 < bytes.Length; i += 2) max = Math.Max(max, Math.Abs((int)BitConverter.ToInt16(bytes, i)));
        return max;
    }

    /// <summary>
    /// Deletes the folder recursively, including Out and any files the program wrote.
    /// </summary>
    public void Dispose() => Directory.Delete(Path, true);
}
