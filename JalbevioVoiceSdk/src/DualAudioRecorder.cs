/*
 * Captures the microphone, either by WASAPI or by a waveIn fallback on the default device, and
 * optionally the speaker output by WASAPI loopback. Each stream lands in its own ring buffer in
 * its native device format, sized from BufferDuration, and is converted at read time to 16 kHz
 * mono float before a mixer sums both streams. ReadMixedPcm16Into then turns the mix into 16-bit
 * PCM. The constructor resolves devices and builds this pipeline, Start begins capture, and Stop
 * or Dispose ends it. Capture callbacks write into the buffers on capture threads while the reader
 * pulls through the mixer, and CanRead gates reading on the mic buffer alone.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

internal sealed class DualAudioRecorder : IDisposable
{
    /// <summary>
    /// Format of the mixed stream; both inputs are downmixed and resampled to this rate and channel
    /// count.
    /// </summary>
    public const int SampleRate = 16000;
    public const int Channels = 1;
    private readonly bool _useLoopback;

    // 音声バッファ秒数の既定・上下限（秒）
    public const int DefaultBufferSeconds = 60;
    public const int MinBufferSeconds = 10;
    public const int MaxBufferSeconds = 600;

    // バッファ確保バイト数は64-bit演算で求め、この値でクランプする（メモリ事故防止）
    private const long MaxBufferBytes = 256L * 1024 * 1024;

    /// <summary>
    /// At most one of _micCapture and _waveInMic exists, chosen by the waveInFallback argument.
    /// </summary>
    private WasapiCapture? _micCapture;
    private WaveInEvent? _waveInMic;
    /// <summary>
    /// Mic and loopback buffers hold raw device-format bytes; conversion to 16 kHz happens only
    /// when the mixer reads.
    /// </summary>
    private BufferedWaveProvider? _micBuf;
    private WasapiLoopbackCapture? _loop;
    private BufferedWaveProvider? _loopBuf;
    private IWaveProvider? _loopFloat16k;
    private readonly MixingWaveProvider32 _mixer;
    /// <summary>
    /// Running totals of bytes received per stream in native formats; they are never reset.
    /// </summary>
    private long _micTotalBytes;
    private long _loopTotalBytes;
    /// <summary>
    /// Set on the first non-empty callback so the first-data log line appears once per stream.
    /// </summary>
    private bool _micFirst;
    private bool _loopFirst;
    /// <summary>
    /// Requested IDs are kept only for diagnostic logs; InputDeviceId and OutputDeviceId hold what
    /// was actually resolved.
    /// </summary>
    private readonly string? _requestedInputId;
    private readonly string? _requestedOutputId;

    public TimeSpan BufferDuration { get; }

    /// <summary>
    /// Example: 60 s of 48 kHz stereo float (384000 B/s) gives 23,040,000 bytes; even 600 s at that
    /// rate (230,400,000) stays under the 268,435,456-byte cap. Fractional seconds are truncated by
    /// the long cast.
    /// </summary>
    private static int SafeBufferLength(WaveFormat fmt, TimeSpan duration)
    {
        // int 演算のオーバーフローを避けるため long で計算する
        long want = (long)duration.TotalSeconds * fmt.AverageBytesPerSecond;
        return (int)Math.Min(want, MaxBufferBytes);
    }

    // バッファ秒数値を有効範囲に正規化（除外文字入力・設定破損への防御）
    public static int NormalizeBufferSeconds(int? seconds)
    {
        // Out-of-range values fall back to the default rather than to the nearest bound: 5 or 700
        // both become 60.
        if (seconds is null or < MinBufferSeconds or > MaxBufferSeconds)
            return DefaultBufferSeconds;
        return seconds.Value;
    }

    /// <summary>
    /// Resolved IDs, which can differ from the requested ones after a fallback to the default
    /// endpoint.
    /// </summary>
    public string? InputDeviceId { get; private set; }
    public string? OutputDeviceId { get; private set; }

    // 実際に解決できたデバイスが外部(USB/Bluetooth)かどうか
    public bool IsMicResolvedDeviceExternal { get; private set; }
    public bool IsLoopResolvedDeviceExternal { get; private set; }

    // waveInフォールバック中は true
    public bool IsWaveInFallback { get; }

    /// <summary>
    /// FloatFormat runs at 64000 B/s and Pcm16Format at 32000 B/s; HasThreshold and
    /// ReadMixedPcm16Into rely on this two-to-one ratio.
    /// </summary>
    public readonly WaveFormat FloatFormat = WaveFormat.CreateIeeeFloatWaveFormat(SampleRate, Channels);
    public readonly WaveFormat Pcm16Format = new(SampleRate, 16, Channels);
    /// <summary>
    /// 6400 bytes is 200 ms of 16-bit mono at 16 kHz (32000 B/s). Capture buffers are compared
    /// against the same 200 ms in their own format's bytes (HasThreshold).
    /// </summary>
    public int ThresholdBytes { get; } = 6400;   // 200ms @16kHz
    /// <summary>
    /// Drops summed between warnings and cleared each time a warning is written.
    /// </summary>
    private long _overflowDroppedBytes;
    /// <summary>
    /// Not started until the first overflow warning, so the first overflow always warns.
    /// </summary>
    private readonly Stopwatch _lastOverflowWarnAt = new();

    /// <summary>
    /// Restarted at the end of the constructor so Start and the retry logs report time since device
    /// acquisition.
    /// </summary>
    private readonly Stopwatch _sinceAcquired = Stopwatch.StartNew();

    public DualAudioRecorder(bool useLoopback = false, string? inputDeviceId = null, string? outputDeviceId = null, bool waveInFallback = false, int bufferSeconds = DefaultBufferSeconds)
    {
        _useLoopback = useLoopback;
        BufferDuration = TimeSpan.FromSeconds(NormalizeBufferSeconds(bufferSeconds));
        _requestedInputId = inputDeviceId;
        _requestedOutputId = outputDeviceId;
        IsWaveInFallback = waveInFallback;

        // One enumerator resolves both the mic and the output device.
        var en = new MMDeviceEnumerator();

        // The waveIn path asks the device for 16 kHz mono float directly; the endpoint ID read
        // afterwards is only used for comparisons and logs, not to pick the device.
        if (waveInFallback)
        {
            // waveIn API は DeviceNumber 指定しか受け付けないため既定デバイス固定で開始
            AppLog.Info("[AUDIO] waveInフォールバックでマイクを初期化します: 既定デバイス固定, Format=" + AudioFormatHelper.FmtWaveFormat(FloatFormat));
            _waveInMic = new WaveInEvent
            {
                WaveFormat = FloatFormat
            };
            _micBuf = new BufferedWaveProvider(FloatFormat)
            {
                BufferLength = SafeBufferLength(FloatFormat, BufferDuration),
                DiscardOnBufferOverflow = true,
                ReadFully = true
            };
            _waveInMic.DataAvailable += OnMicDataAvailable;
            _waveInMic.RecordingStopped += (s, e) =>
            {
                if (e.Exception != null)
                {
                    AppLog.Warn("[AUDIO] waveInマイクが停止しました: " + e.Exception.Message);
                }
            };

            try
            {
                var micDev = en.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Console);
                InputDeviceId = micDev.ID;
                IsMicResolvedDeviceExternal = Program.IsExternalDevice(micDev);
            }
            catch (Exception ex)
            {
                // 監視のみに使うIDは失敗しても致命的でない
                AppLog.Warn("[AUDIO] 既定マイクのID取得に失敗しました(既定デバイス変更の監視のみ有効): " + ex.Message);
                // A fixed text is stored so InputDeviceId is still set when the default endpoint
                // cannot be read.
                InputDeviceId = "wavein-default";
                IsMicResolvedDeviceExternal = false;
            }
        }
        else
        {
            MMDevice micDev;
            try
            {
                // ResolveDevice already falls back to the default for unknown IDs; this catch
                // covers exceptions it raises, and a failure of the default lookup here propagates
                // out of the constructor.
                micDev = ResolveDevice(en, DataFlow.Capture, inputDeviceId);
            }
            catch (Exception ex)
            {
                AppLog.Debug("Failed to initialize mic WasapiCapture with specified device. Error: " + ex.Message);
                micDev = en.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Console);
            }
            InputDeviceId = micDev.ID;
            IsMicResolvedDeviceExternal = Program.IsExternalDevice(micDev);

            AppLog.Debug($"[DIAG] マイク解決: 要求='{_requestedInputId}' → 解決: Name='{micDev.FriendlyName}', "
                      + $"ID={micDev.ID}, State={micDev.State}, External={IsMicResolvedDeviceExternal}");

            _micCapture = new WasapiCapture(micDev);
            AppLog.Info("[AUDIO] マイク初期化(WASAPI): Format=" + AudioFormatHelper.FmtWaveFormat(_micCapture.WaveFormat));

            // Buffered in the capture's own format, whatever rate and channel count the device
            // runs at.
            _micBuf = new BufferedWaveProvider(_micCapture.WaveFormat)
            {
                BufferLength = SafeBufferLength(_micCapture.WaveFormat, BufferDuration),
                DiscardOnBufferOverflow = true,
                ReadFully = true
            };

            _micCapture.DataAvailable += OnMicDataAvailable;
            _micCapture.RecordingStopped += (s, e) =>
            {
                if (e.Exception != null)
                {
                    AppLog.Warn("[AUDIO] マイクキャプチャが停止しました: " + e.Exception.GetType().Name + ": " + e.Exception.Message);
                }
            };
        }

        // Speaker Loopback(WASAPI)
        MMDevice? outDev;
        // The output device is resolved even with loopback off, so OutputDeviceId is always
        // available for device watching and diagnostics.
        try
        {
            outDev = ResolveDevice(en, DataFlow.Render, outputDeviceId);
            OutputDeviceId = outDev.ID;
        }
        catch (Exception ex)
        {
            AppLog.Debug("Failed to initialize loopback WasapiCapture with specified output device. Error: " + ex.Message);
            outDev = en.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console);
        }
        OutputDeviceId = outDev.ID;
        IsLoopResolvedDeviceExternal = Program.IsExternalDevice(outDev);

        AppLog.Debug($"[DIAG] ループバック解決: 要求='{_requestedOutputId}' → 解決: Name='{outDev.FriendlyName}', "
                  + $"ID={outDev.ID}, State={outDev.State}, External={IsLoopResolvedDeviceExternal}");

        if (_useLoopback)
        {
            _loop = new WasapiLoopbackCapture(outDev);
            AppLog.Info($"[AUDIO] ループバック初期化: Device={_loop.CaptureState}, Format={AudioFormatHelper.FmtWaveFormat(_loop.WaveFormat)}");
            _loopBuf = new BufferedWaveProvider(_loop.WaveFormat)
            {
                BufferLength = SafeBufferLength(_loop.WaveFormat, BufferDuration),
                DiscardOnBufferOverflow = true,
                ReadFully = true
            };
            _loop.DataAvailable += OnLoopDataAvailable;

            _loop.RecordingStopped += (s, e) =>
            {
                if (e.Exception != null)
                {
                    AppLog.Warn("[AUDIO] ループバックキャプチャが停止しました: " + e.Exception.GetType().Name + ": " + e.Exception.Message);
                }
            };

            // The loopback pipeline is built once here; if loopback later fails to start, this
            // input stays in the mixer.
            var loopReader = new BufferedWaveProviderReader(_loopBuf!);
            _loopFloat16k = ConvertTo16kMonoFloat(loopReader);
        }
        else
        {
            AppLog.Debug("[AUDIO] ループバック無効で起動");
        }

        // MixingWaveProvider32 needs float inputs of one format, which ConvertTo16kMonoFloat
        // guarantees. Because the buffers use ReadFully, an empty buffer reads as silence instead
        // of ending its input.
        _mixer = new MixingWaveProvider32();
        if (_micBuf != null)
        {
            var micReader = new BufferedWaveProviderReader(_micBuf);
            _mixer.AddInputStream(ConvertTo16kMonoFloat(micReader));
        }
        if (_useLoopback && _loopFloat16k != null)
        {
            _mixer.AddInputStream(_loopFloat16k);
        }

        AppLog.Debug($"[AUDIO] Mixer初期化: MicFormat={(_micBuf != null ? AudioFormatHelper.FmtWaveFormat(_micBuf.WaveFormat) : "Unknown")}, " +
                    $"UseLoopback={_useLoopback}, ThresholdBytes={ThresholdBytes}, BufferSeconds={BufferDuration.TotalSeconds:F0}");

        _sinceAcquired.Restart();
    }

    /// <summary>
    /// A mic start failure after retries propagates to the caller, while a loopback failure only
    /// drops loopback. The waveIn mic is started once with no retry.
    /// </summary>
    public void Start()
    {
        AppLog.Debug($"[AUDIO] StartRecording 呼び出し (デバイス取得から {_sinceAcquired.ElapsedMilliseconds}ms 経過)");
        // 開始直前の状態(disabled/not present/exclusive占有などが原因かを切り分ける診断ログ)
        AppLog.Debug($"[DIAG] 開始直前デバイス状態: Mic[{DescribeDevice(InputDeviceId)}], Loop[{DescribeDevice(OutputDeviceId)}]");
        if (IsWaveInFallback)
        {
            _waveInMic?.StartRecording();
            StartLoopbackSafely();
            return;
        }
        StartMicWithRetry();
        StartLoopbackSafely();
    }

    /// <summary>
    /// Stops capture only; handlers stay attached and buffered audio remains readable.
    /// </summary>
    public void Stop()
    {
        AppLog.Debug("[AUDIO] StopRecording 呼び出し");
        _micCapture?.StopRecording();
        _waveInMic?.StopRecording();
        _loop?.StopRecording();
    }

    /// <summary>
    /// マイクのStartRecordingを最大2回試行する。失敗したときは短い待機の後、
    /// キャプチャを作り直して再挑戦する。
    /// </summary>
    private void StartMicWithRetry()
    {
        const int maxAttempts = 2;
        for (int attempt = 1; attempt <= maxAttempts; attempt++)
        {
            try
            {
                _micCapture?.StartRecording();
                return;
            }
            catch (Exception ex)
            {
                // The HRESULT is logged to tell device errors apart, such as a disabled or
                // exclusively held device.
                int hr = Marshal.GetHRForException(ex);
                AppLog.Warn($"[AUDIO] マイクのStartRecordingに失敗 (試行 {attempt}/{maxAttempts}, 取得から{_sinceAcquired.ElapsedMilliseconds}ms): "
                         + $"{ex.GetType().Name}(HRESULT=0x{hr:X8}): {ex.Message}"
                         + (ex.InnerException is null ? "" : " / Inner=" + ex.InnerException.GetType().Name + ": " + ex.InnerException.Message));
                AppLog.Warn($"[DIAG] 失敗時マイク状態: 要求='{_requestedInputId}', 解決=[{DescribeDevice(InputDeviceId)}]");
                if (attempt >= maxAttempts)
                {
                    // A bare throw rethrows the last attempt's exception with its original stack.
                    throw;
                }
                // After a 200 ms pause a fresh capture is built for the next attempt, so two
                // attempts mean at most one recreation.
                Thread.Sleep(200);
                RecreateMicCapture();
            }
        }
    }

    /// <summary>
    /// 解決済みのマイクデバイスでWasapiCaptureを作り直す。リトライ用。
    /// </summary>
    private void RecreateMicCapture()
    {
        try
        {
            if (_micCapture != null)
            {
                // Detached before disposal so the old capture can no longer write into _micBuf,
                // which the new capture reuses.
                _micCapture.DataAvailable -= OnMicDataAvailable;
            }
        }
        catch
        {
            // no-op
        }
        try
        {
            _micCapture?.Dispose();
        }
        catch
        {
            // no-op
        }
        var en = new MMDeviceEnumerator();
        // Uses the resolved ID; if that device is no longer active, ResolveDevice returns the
        // current default instead.
        var micDev = ResolveDevice(en, DataFlow.Capture, InputDeviceId);
        _micCapture = new WasapiCapture(micDev);
        _micCapture.DataAvailable += OnMicDataAvailable;
    }

    /// <summary>
    /// ループバックのStartRecordingを試行する。失敗したときはループバックを
    /// 諦めてマイクのみで録音を継続する。
    /// </summary>
    private void StartLoopbackSafely()
    {
        // Nothing to do when loopback is disabled or was already dropped by an earlier failure.
        if (!_useLoopback || _loop is null)
        {
            return;
        }
        try
        {
            _loop.StartRecording();
        }
        catch (Exception ex)
        {
            int loopHr = Marshal.GetHRForException(ex);
            AppLog.Warn($"[AUDIO] ループバックのStartRecordingに失敗。マイクのみで録音を継続します "
                     + $"(取得から{_sinceAcquired.ElapsedMilliseconds}ms): {ex.GetType().Name}(HRESULT=0x{loopHr:X8}): {ex.Message}"
                     + (ex.InnerException is null ? "" : " / Inner=" + ex.InnerException.GetType().Name + ": " + ex.InnerException.Message));
            AppLog.Warn($"[DIAG] 失敗時ループバック状態: 要求='{_requestedOutputId}', 解決=[{DescribeDevice(OutputDeviceId)}]");
            try
            {
                _loop.DataAvailable -= OnLoopDataAvailable;
            }
            catch
            {
                // no-op
            }
            try
            {
                _loop.Dispose();
            }
            catch
            {
                // no-op
            }
            // With _loop null, later Start calls skip loopback; _loopBuf stays empty and its mixer
            // input reads as silence, so the mix is mic only.
            _loop = null;
        }
    }

    /// <summary>
    /// Example: 48 kHz stereo float is downmixed by MultiChannelToMonoSampleProvider, then
    /// WDL-resampled to 16000; a 16 kHz mono source skips both steps and only passes through sample
    /// conversion.
    /// </summary>
    private static IWaveProvider ConvertTo16kMonoFloat(IWaveProvider provider)
    {
        // any multi-channel -> mono
        ISampleProvider p = provider.ToSampleProvider();
        if (p.WaveFormat.Channels > 1)
        {
            if (p.WaveFormat.Channels > 2)
            {
                AppLog.Info($"[AUDIO] {p.WaveFormat.Channels}chソースをモノラルへダウンミックスします");
            }
            p = new MultiChannelToMonoSampleProvider(p);
        }

        // 16k / float32
        if (p.WaveFormat.SampleRate != SampleRate)
        {
            p = new WdlResamplingSampleProvider(p, SampleRate);
        }

        return p.ToWaveProvider(); // float32, mono, 16k
    }

    /// <summary>
    /// Only the mic buffer gates reading. Loopback readiness is not required.
    /// </summary>
    public bool CanRead() => HasThreshold(_micBuf!);

    /// <summary>
    /// ThresholdBytes (200 ms) converted to the buffer's native byte rate. Example: 48 kHz stereo
    /// float (384000 B/s) needs 76800 bytes.
    /// </summary>
    private bool HasThreshold(BufferedWaveProvider buf)
        => buf.BufferedBytes >= (long)ThresholdBytes * buf.WaveFormat.AverageBytesPerSecond / Pcm16Format.AverageBytesPerSecond;

    public int ReadMixedPcm16Into(byte[] int16Buffer)
    {
        // Float samples take 4 bytes and int16 samples take 2, so a 6400-byte output needs 12800
        // float bytes, which is 3200 samples or 200 ms. A new temporary array is allocated on each
        // call.
        int need = int16Buffer.Length * 2;
        var floatTmp = new byte[need];
        int got = _mixer.Read(floatTmp, 0, need);
        // Zero or negative from the mixer is reported as zero bytes written.
        if (got <= 0) return 0;

        return AudioFormatHelper.Float32ToInt16(floatTmp, got, int16Buffer);
    }

    /// <summary>
    /// Raw native-format byte counts, not comparable across streams; loop is 0 when loopback is
    /// disabled.
    /// </summary>
    public (int micBuf, int loopBuf) BufferedBytes()
        => (_micBuf!.BufferedBytes, _loopBuf?.BufferedBytes ?? 0);

    public (long mic, long loop) TotalBytes()
        => (_micTotalBytes, _loopTotalBytes);

    public string GetReadStatus()
    {
        // Without loopback the status is "Mic" whatever the mic buffer holds.
        if (!_useLoopback) return "Mic";
        bool micReady = HasThreshold(_micBuf!);
        bool loopReady = _loopBuf != null && HasThreshold(_loopBuf);
        if (micReady && loopReady) return "Mixed";
        if (micReady) return "MicReady";
        if (loopReady) return "LoopReady";
        return "Waiting";
    }

    public double MicBufferUsage()
    {
        // Fraction of capacity in use, 0 to 1; 0 when there is no buffer or its length is zero.
        if (_micBuf != null && _micBuf.BufferLength != 0)
        {
            return (double)_micBuf.BufferedBytes / _micBuf.BufferLength;
        }
        return 0.0;
    }

    /// <summary>
    /// バッファに滞留している秒数。
    /// </summary>
    public double MicBufferedSeconds()
    {
        if (_micBuf != null)
        {
            // Uses the buffer's native rate: 384000 buffered bytes at 384000 B/s is 1.0 s.
            return (double)_micBuf.BufferedBytes / _micBuf.WaveFormat.AverageBytesPerSecond;
        }
        return 0.0;
    }

    public bool HasPendingMicAudio()
    {
        return _micBuf != null && _micBuf.BufferedBytes > 0;
    }

    /// <summary>
    /// Runs on the mic capture thread; empty callbacks are skipped so they neither count nor mark
    /// first data.
    /// </summary>
    private void OnMicDataAvailable(object? s, WaveInEventArgs e)
    {
        if (e.BytesRecorded > 0 && _micBuf != null)
        {
            if (!_micFirst)
            {
                AppLog.Debug($"[AUDIO] マイク初回データを受信: {e.BytesRecorded} bytes, MicWaveFormat={AudioFormatHelper.FmtWaveFormat(_micBuf.WaveFormat)}");
                _micFirst = true;
            }
            _micTotalBytes += e.BytesRecorded;
            // Checked before AddSamples because the estimate needs the buffer level from before
            // this data arrives.
            WarnIfOverflow(_micBuf, e.BytesRecorded, "マイク");
            _micBuf.AddSamples(e.Buffer, 0, e.BytesRecorded);
        }
    }

    // 入れきれない分はBufferedWaveProviderに捨てられるので、破棄を警告して量を計上する
    // マイクとループバックの両キャプチャスレッドから呼ばれるため、計上と警告の間引きは排他する
    [MethodImpl(MethodImplOptions.Synchronized)]
    private void WarnIfOverflow(BufferedWaveProvider buf, int incomingBytes, string name)
    {
        // Example: BufferLength 23,040,000, buffered 23,000,000, incoming 76,800 gives 36,800
        // bytes dropped.
        int dropped = buf.BufferedBytes + incomingBytes - buf.BufferLength;
        if (dropped <= 0) return;
        _overflowDroppedBytes += dropped;
        // Warnings are spaced more than 5000 ms apart; drops in between are summed into the next
        // warning.
        if (!_lastOverflowWarnAt.IsRunning || _lastOverflowWarnAt.ElapsedMilliseconds > 5000)
        {
            double droppedSec = (double)_overflowDroppedBytes / buf.WaveFormat.AverageBytesPerSecond;
            AppLog.Warn($"[AUDIO] {name}バッファがあふれたため音声を破棄しました: 直近の破棄={droppedSec:F1}秒分, " +
                       $"バッファ時間={BufferDuration.TotalSeconds:F0}秒（認識が追いついていません。設定でバッファ時間を延ばすと欠落を減らせます）");
            _overflowDroppedBytes = 0;
            _lastOverflowWarnAt.Restart();
        }
    }

    /// <summary>
    /// Same steps as the mic handler, on the loopback capture thread.
    /// </summary>
    private void OnLoopDataAvailable(object? s, WaveInEventArgs e)
    {
        if (e.BytesRecorded > 0 && _loopBuf != null)
        {
            if (!_loopFirst)
            {
                AppLog.Debug($"[AUDIO] ループバック初回データを受信: {e.BytesRecorded} bytes");
                _loopFirst = true;
            }
            _loopTotalBytes += e.BytesRecorded;
            WarnIfOverflow(_loopBuf, e.BytesRecorded, "ループバック");
            _loopBuf.AddSamples(e.Buffer, 0, e.BytesRecorded);
        }
    }

    /// <summary>
    /// Each stop is wrapped separately so one failing device does not prevent stopping the others.
    /// </summary>
    public void Dispose()
    {
        // デバイス停止 → 短い待機 → イベント購読解除 → 破棄
        try { _micCapture?.StopRecording(); } catch { }
        try { _waveInMic?.StopRecording(); } catch { }
        try { _loop?.StopRecording(); } catch { }

        // 停止処理中のDataAvailableの取りこぼしを防ぐため短く待機する
        Thread.Sleep(50);

        // Handlers are detached only after the pause, so late callbacks during shutdown still
        // reach live buffers.
        if (_micCapture != null) _micCapture.DataAvailable -= OnMicDataAvailable;
        if (_waveInMic != null) _waveInMic.DataAvailable -= OnMicDataAvailable;
        if (_loop != null) _loop.DataAvailable -= OnLoopDataAvailable;

        _loop?.Dispose();
        _micCapture?.Dispose();
        _waveInMic?.Dispose();

        // Fields are cleared after disposal, so a second Dispose finds nothing to stop or dispose.
        _loop = null;
        _micCapture = null;
        _waveInMic = null;
    }

    // ---- 診断ヘルパー ----
    // デバイスIDから現在の状態(デバイス名/状態/NotPresentか)を読む。開始失敗時の原因切り分け用
    private static string DescribeDevice(string? id)
    {
        // Enumerates every flow and every state, so disabled or unplugged endpoints are still
        // described. Failures are returned as text, never thrown.
        if (string.IsNullOrEmpty(id)) return "id=null";
        try
        {
            var en = new MMDeviceEnumerator();
            foreach (var d in en.EnumerateAudioEndPoints(DataFlow.All, DeviceState.All))
            {
                if (string.Equals(d.ID, id, StringComparison.OrdinalIgnoreCase))
                {
                    return $"Name='{d.FriendlyName}', State={d.State}";
                }
            }
            return $"id='{id}' (列挙に存在せず=削除/NotPresentの可能性)";
        }
        catch (Exception ex)
        {
            return $"id='{id}' (状態取得失敗: {ex.GetType().Name}: {ex.Message})";
        }
    }

    /// <summary>
    /// Accepts null, empty or "sysdefault" for the Console-role default, "external" for the first
    /// active device that Program.IsExternalDevice accepts, or an exact ID compared ignoring case.
    /// Anything unmatched, including an ID that is no longer active, falls back to the default.
    /// </summary>
    private static MMDevice ResolveDevice(MMDeviceEnumerator en, DataFlow flow, string? idOrSpecial)
    {
        if (string.IsNullOrEmpty(idOrSpecial) || string.Equals(idOrSpecial, "sysdefault", StringComparison.OrdinalIgnoreCase))
        {
            return en.GetDefaultAudioEndpoint(flow, Role.Console);
        }

        if (string.Equals(idOrSpecial, "external", StringComparison.OrdinalIgnoreCase))
        {
            foreach (var d in en.EnumerateAudioEndPoints(flow, DeviceState.Active))
            {
                if (Program.IsExternalDevice(d)) return d;
            }

            return en.GetDefaultAudioEndpoint(flow, Role.Console);
        }

        foreach (var d in en.EnumerateAudioEndPoints(flow, DeviceState.Active))
        {
            if (string.Equals(d.ID, idOrSpecial, StringComparison.OrdinalIgnoreCase))
            {
                return d;
            }
        }

        return en.GetDefaultAudioEndpoint(flow, Role.Console);
    }

    /// <summary>
    /// Pass-through IWaveProvider over a BufferedWaveProvider; the format is copied once at
    /// construction, and each Read goes straight to the buffer.
    /// </summary>
    private sealed class BufferedWaveProviderReader : IWaveProvider
    {
        private readonly BufferedWaveProvider _src;

        public BufferedWaveProviderReader(BufferedWaveProvider src)
        {
            _src = src;
            WaveFormat = src.WaveFormat;
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return _src.Read(buffer, offset, count);
        }

        public WaveFormat WaveFormat { get; }
    }
}
