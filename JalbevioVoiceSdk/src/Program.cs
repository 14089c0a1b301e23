/*
 * Entry point of a child process that drives the recognizer from line commands on stdin and
 * reports through AppLog on stdout. With --list-devices it prints a device JSON and returns.
 * Otherwise it loads the engine once and then either starts recording right away (6 or 7 legacy
 * arguments) or waits for a JSON start command (--hot-standby). A background monitor thread pulls
 * 20 ms PCM chunks from a DualAudioRecorder, feeds them to the engine, optionally writes a WAV and
 * logs backlog diagnostics. A stdin thread calls the local StartRecording and StopRecording. The
 * two threads share captured locals, guarded by recordLock. The main thread waits until stdin
 * closes and then shuts down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Unicode;
using System.Threading;
using System.Threading.Tasks;
using JALBEVIO;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.Wave;

class Program
{
    // ---------------------------------------------------------------
    // 終了コード（規約）
    //   0 = 正常終了
    //   1 = 起動時の引数不正 / ファイル不在 / 録音開始失敗
    //   9 = 致命的例外（Main・各スレッドの未処理例外）
    // ---------------------------------------------------------------
    const int ExitOk                 = 0;
    /// <summary>
    /// Also returned when --list-devices cannot enumerate devices, when the engine file is missing
    /// and when StartRecording fails; a missing license file exits with the same value, 1.
    /// </summary>
    const int ExitArgsError          = 1;
    /// <summary>
    /// The monitor thread, the stdin thread and the outer catch of Main all exit with this value
    /// when an exception escapes them.
    /// </summary>
    const int ExitCrash              = 9;

    // ---------------------------------------------------------------
    // 監視スレッドの閾値
    // ---------------------------------------------------------------
    /// <summary>この処理チャンク数ごとにThread.Yieldする</summary>
    const int YieldEveryChunks       = 50;
    /// <summary>この秒数以上マイクバッファが滞留していたら警告する閾値</summary>
    const double BacklogWarnSeconds  = 5.0;

    /// <summary>停止時に残りの音声を処理する上限時間</summary>
    static readonly TimeSpan MaxDrainDuration = TimeSpan.FromSeconds(170);

    // ---------------------------------------------------------------
    // 認識エンジン・ライセンス・セグメンタの配置パス
    // ---------------------------------------------------------------
    static readonly string LicenseFileName = Path.Join(Directory.GetCurrentDirectory(), "license", "license.lic");
    /// <summary>
    /// All three paths are built from the current working directory when the class is initialized,
    /// so the process has to be launched with its working directory at the folder holding license,
    /// res and lib.
    /// </summary>
    static readonly string ResourceFileName = Path.Join(Directory.GetCurrentDirectory(), "res", "systems", "JalbevioTfmrNaturalSpeech16k_VoXT_General_Lstm", "recognizer.xc");
    static readonly string SegmenterBin = Path.Join(Directory.GetCurrentDirectory(), "res", "segmenterG5", "lstm16k.bin");

    /// <summary>
    /// JalbevioVoice SDK ホットスタンバイ実行ファイル用のエントリポイント。
    /// 認識エンジンを読み込んだ後、監視スレッドで録音データを認識エンジンへ供給し、
    /// 標準入力のコマンド（start JSON / stop / pause / resume / device_changed / exit）で録音を制御する。
    /// デバイス変更を検出すると録音を停止し、新しいstartコマンドを待つ。
    /// </summary>
    public static void Main(string[] args)
    {
        try
        {
            // Runs before the recognizer is constructed, so that native libraries the SDK loads
            // can be found in the lib folder.
            SetDllDirectory(System.IO.Path.Join(Directory.GetCurrentDirectory(), "lib"));
            SetUtf8StdIO();
            AppLog.Debug("[起動] ネイティブDLL検索パスを設定: '" + System.IO.Path.Join(Directory.GetCurrentDirectory(), "lib") + "'");
            
            // These locals are captured by both threads and the local functions below. mixer,
            // writer, devNotifier and isRecording are changed only inside recordLock. paused and
            // currentVolume are also written outside it.
            bool paused = false;
            bool isRecording = false;
            var cts = new CancellationTokenSource();
            double currentVolume = 0;  // RMS volume のリアルタイム共有用
            object recordLock = new object();
            DualAudioRecorder? mixer = null;
            WaveFileWriter? writer = null;
            JalbevioVoiceRecognizer? engine = null;
            MMDeviceEnumerator? enumerator = null;
            AudioDeviceWatcher? devNotifier = null;
            bool isHotStandby = false;
            LaunchOptions? legacyOpts = null;

            // ---- 起動モードの判定 ----
            // 従来モード: JalbevioVoiceSdk.exe <outDir> <prefix> false false <saveAudio(true/false)> <inputDeviceId|outputDeviceId>
            // 新モード   : JalbevioVoiceSdk.exe --hot-standby  → ホットスタンバイ実行ファイルとして動作（推奨）
            if (args.Length > 0 && args[0] == "--list-devices")
            {
                // Returns before the "started" log, the device dump and engine loading, so listing
                // devices never touches the recognizer.
                PrintDeviceListJson();
                return;
            }
            else
            {
                AppLog.Started("JalbevioVoice SDK process started.");
            }
            // Hot standby needs exactly one argument. "--hot-standby" followed by any extra
            // argument falls through to the argument-count checks.
            if (args.Length == 1 && args[0] == "--hot-standby")
            {
                isHotStandby = true;
                AppLog.Debug("[起動] JalbevioVoice SDK ホットスタンバイモードで起動");
            }
            else if (args.Length == 6 || args.Length == 7)
            {
                // The legacy 6 or 7 arguments are parsed right away, and recording starts further
                // down once the engine is loaded.
                legacyOpts = LaunchOptions.Parse(args);
                AppLog.Debug("[起動] JalbevioVoice SDK 従来モード 出力パス: '" + legacyOpts.OutputPath + "'");
            }
            else
            {
                // Any other argument count exits with ExitArgsError before any device or engine
                // work.
                AppLog.Error("Invalid arguments. expected: 6 or 7 (outDir, prefix, isRestart, reserved, saveAudio, inputDeviceId|outputDeviceId[, bufferSeconds]) or --list-devices or --hot-standby.");
                Environment.Exit(ExitArgsError);
                return;
            }

            // Logs default and all capture and render devices before engine loading. Its failures
            // are logged as warnings, not thrown.
            DumpDefaultDevices();

            // -------------------------------- 認識エンジンを1回だけ
            // ロード（Initialize → SetLicenseData → LoadRecognizer → Segmenter設定 → Mode設定）
            if (!File.Exists(ResourceFileName))
            {
                // A missing engine file exits with 1 before the license check, so when both files
                // are missing only this error is logged.
                AppLog.Error("JalbevioVoice SDK 認識エンジンファイルが見つかりません: " + ResourceFileName);
                Environment.Exit(ExitArgsError);
                return;
            }

            if (!File.Exists(LicenseFileName))
            {
                AppLog.Error("JalbevioVoice SDK ライセンスファイルが見つかりません: " + LicenseFileName);
                Environment.Exit(1);
                return;
            }

            // Throws InvalidOperationException if loading or grammar setup fails, which lands in
            // the outer catch and exits with 9. The lambda captures the currentVolume variable
            // itself, so callbacks see the monitor thread's latest value.
            engine = new JalbevioVoiceRecognizer(LicenseFileName, ResourceFileName, SegmenterBin, () => currentVolume);
            // The same enumerator is later used by StartRecording to register device notifications
            // and by StopRecording to unregister them.
            enumerator = new MMDeviceEnumerator();

            AppLog.Debug("[起動] JalbevioVoice SDK 認識エンジン読み込み終了");

            if (!isHotStandby && legacyOpts != null)
            {
                // 従来モードは録音も開始する。ホットスタンバイモードはstdinからのstartコマンドを待つ。
                StartRecording(legacyOpts);
            }
            else
            {
                // In hot standby nothing records until a start JSON arrives on stdin. This message
                // only reports that state.
                var standby = new StandbyMessage { type = "ready_standby", data = "Waiting for JSON start command via stdin" };
                AppLog.Debug(AppLog.Serialize(standby));
            }

            // -------------------------------- 監視スレッドを開始
            var monitorThread = new Thread(() =>
            {
                try
                {
                    // 640 bytes is 20 ms at the 32000 bytes per second the recognizer assumes,
                    // which is why 500 chunks per 10 seconds means real time.
                    byte[] buffer = new byte[640];

                    // Only these four status strings are counted. A status outside them is read
                    // and fed as usual but left out of the statistics.
                    var stateCounters = new Dictionary<string, int> { ["Mixed"] = 0, ["MicReady"] = 0, ["LoopReady"] = 0, ["Waiting"] = 0 };
                    var readFailWatch = Stopwatch.StartNew();

                    // 認識エンジン Feed / WAV書き込みの所要時間計測用
                    long feedTotalMs = 0; int feedCount = 0;
                    long writeTotalMs = 0; int writeCount = 0;
                    var statsWatch = Stopwatch.StartNew();   // 滞留遅延(backlog)の10秒間隔集計
                    var noAudioWatch = Stopwatch.StartNew(); // データ無し判定の3秒間隔集計（データ受信時にリセット）
                    var flushWatch = Stopwatch.StartNew();   // WAVの1秒間隔フラッシュ
                    int yieldCounter = 0;

                    // 逼迫警告は最大5秒に1回に抑える
                    var lastWarnWatch = Stopwatch.StartNew();
                    bool warned = false;

                    // The loop ends only when cts is cancelled, and that happens only when stdin
                    // reaches end of input.
                    while (!cts.IsCancellationRequested)
                    {
                        // This unlocked check keeps the thread sleeping in 100 ms steps while
                        // paused or idle. isRecording is checked again under the lock, because a
                        // stop can land in between.
                        if (paused || !isRecording)
                        {
                            Thread.Sleep(100);
                            continue;
                        }

                        // The whole read, feed and write step holds recordLock. StopRecording,
                        // pause and resume therefore wait for the current chunk, and mixer and
                        // writer cannot be disposed mid-chunk.
                        lock (recordLock)
                        {
                            if (!isRecording || mixer == null)
                            {
                                continue;
                            }

                            // When no data is ready, the thread sleeps 20 ms while still holding
                            // the lock and then retries.
                            if (!mixer.CanRead())
                            {
                                if (readFailWatch.ElapsedMilliseconds > 2000) readFailWatch.Restart();
                                Thread.Sleep(20);
                                continue;
                            }

                            // The status is taken before the read, so it describes the buffer
                            // state that this chunk was mixed from.
                            string status = mixer.GetReadStatus();
                            int bytesRead = mixer.ReadMixedPcm16Into(buffer);

                            // A read that yields nothing leaves every counter and timer alone, so
                            // it counts toward the NO-AUDIO timeout.
                            if (bytesRead <= 0)
                            {
                                Thread.Sleep(10);
                                continue;
                            }

                            if (stateCounters.ContainsKey(status)) stateCounters[status]++;

                            // データ受信時刻を更新（NO-AUDIO判定用）
                            noAudioWatch.Restart();

                            // ボリューム計算（UI用）
                            currentVolume = AudioFormatHelper.CalcRmsVolume(buffer, bytesRead);

                            // Timing uses whole milliseconds, so feeds that finish in under 1 ms
                            // add 0 to the total while still raising feedCount.
                            var feedSw = Stopwatch.StartNew();
                            engine?.Feed(buffer, bytesRead);
                            feedSw.Stop();
                            feedTotalMs += feedSw.ElapsedMilliseconds;
                            feedCount++;

                            // writer is non-null only when the start options asked for SaveAudio.
                            // A failure while writing is logged and the chunk is still counted as
                            // fed.
                            if (writer != null)
                            {
                                try
                                {
                                    var writeSw = Stopwatch.StartNew();
                                    writer.Write(buffer, 0, bytesRead);
                                    // The WAV is flushed at most once per second rather than on
                                    // every chunk. Flush time is included in the measured write
                                    // time.
                                    if (flushWatch.ElapsedMilliseconds >= 1000)
                                    {
                                        writer.Flush();
                                        flushWatch.Restart();
                                    }
                                    writeSw.Stop();
                                    writeTotalMs += writeSw.ElapsedMilliseconds;
                                    writeCount++;
                                }
                                catch (Exception ex)
                                {
                                    AppLog.Error("WAV 書き込み失敗: " + ex.Message + "（ディスク容量・パス権限を確認）");
                                }
                            }

                            // マイクバッファ逼迫の警告（最大5秒に1回）
                            double usage = mixer.MicBufferUsage();
                            double seconds = mixer.MicBufferedSeconds();
                            // The warning fires at 90% buffer usage or at BacklogWarnSeconds (5.0)
                            // of buffered mic audio, whichever comes first.
                            if (usage >= 0.9 || seconds >= BacklogWarnSeconds)
                            {
                                // The first warning is logged at once, and later ones at most once
                                // every 5 s. warned is never cleared, so the throttle stays in
                                // force for the rest of the process.
                                if (!warned || lastWarnWatch.ElapsedMilliseconds > 5000)
                                {
                                    // These averages cover only the chunks since the last
                                    // 10-second stats reset.
                                    double feedAvg = feedCount > 0 ? (double)feedTotalMs / feedCount : 0;
                                    string writeAvg = writer != null
                                        ? (writeCount > 0 ? $"WAV書込平均={(double)writeTotalMs / writeCount:F0}ms(直近{writeCount}件)" : "WAV書込平均=-(直近サンプル無し)")
                                        : "WAV書込=対象外";
                                    AppLog.Warn($"マイクバッファが逼迫しています: 使用率={usage:F2}, 滞留={seconds:F1}秒, {RuntimeStats.Snapshot()}, " +
                                         $"認識処理平均={feedAvg:F0}ms(直近{feedCount}件), {writeAvg}, " +
                                         $"音声データ保存={(writer != null ? "有効" : "無効")}");
                                    warned = true;
                                    lastWarnWatch.Restart();
                                }
                            }
                        }

                        // 10秒ごとにバッファ状態統計と滞留を出力
                        if (statsWatch.ElapsedMilliseconds > 10000)
                        {
                            // Example: 500 chunks in the window × 20 ms = 10 s of audio in 10 s,
                            // which is real time. Fewer chunks means the stream is falling behind
                            // or has gaps.
                            int totalChunks = stateCounters["Mixed"] + stateCounters["MicReady"] + stateCounters["LoopReady"] + stateCounters["Waiting"];
                            // The status counters reset only when something was counted, while the
                            // feed and write timings below reset every window.
                            if (totalChunks > 0)
                            {
                                AppLog.Debug($"[STATS] バッファ状態統計（10秒間）: Mixed={stateCounters["Mixed"]}, MicReady={stateCounters["MicReady"]}, LoopReady={stateCounters["LoopReady"]}, Waiting={stateCounters["Waiting"]}, Total={totalChunks}");
                                stateCounters["Mixed"] = stateCounters["MicReady"] = stateCounters["LoopReady"] = stateCounters["Waiting"] = 0;
                            }

                            // The lock is taken again because mixer may have been disposed and set
                            // to null since the main step released it.
                            lock (recordLock)
                            {
                                if (mixer != null)
                                {
                                    double feedAvg = feedCount > 0 ? (double)feedTotalMs / feedCount : 0;
                                    AppLog.Info($"[BACKLOG] 滞留: マイク={mixer.MicBufferedSeconds():F1}秒, SDK内部={engine?.BufferedSeconds() ?? 0:F1}秒, " +
                                         $"処理チャンク数(10秒間)={totalChunks}(500で実時間), FeedData平均={feedAvg:F1}ms");
                                }
                            }

                            // The timing counters are reset at each stats tick, so the averages in
                            // the backlog warning never span more than about 10 seconds.
                            feedTotalMs = 0; feedCount = 0;
                            writeTotalMs = 0; writeCount = 0;
                            statsWatch.Restart();
                        }

                        // 3秒以上データが無い場合にNO-AUDIO診断を出す
                        if (noAudioWatch.ElapsedMilliseconds > 3000)
                        {
                            // Reached only while recording and not paused, because those branches
                            // continue earlier. noAudioWatch is restarted afterwards, so this
                            // diagnostic repeats at most every 3 s.
                            lock (recordLock)
                            {
                                if (mixer != null)
                                {
                                    var (micBuf, loopBuf) = mixer.BufferedBytes();
                                    var (micBytes, loopBytes) = mixer.TotalBytes();
                                    AppLog.Debug($"[NO-AUDIO] 直近3秒データ無し: micBuf={micBuf}, loopBuf={loopBuf}, 直近総受信 mic={micBytes} bytes, loop={loopBytes} bytes. " +
                                                 $"対処例: マイク入力/音量、既定入力デバイス、アプリのマイク許可、ループバック音量を確認");
                                }
                            }

                            noAudioWatch.Restart();
                        }

                        // Counts only iterations that processed a chunk, since every early
                        // continue skips this, so the thread yields once per 50 chunks (about 1 s
                        // of audio).
                        if (++yieldCounter >= YieldEveryChunks)
                        {
                            yieldCounter = 0;
                            Thread.Yield();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception escaping the loop ends the whole process with ExitCrash, not
                    // just this thread.
                    AppLog.Error($"監視スレッドの未処理例外: {ex}");
                    Environment.Exit(ExitCrash);
                }
            });

            // Background threads, so Environment.Exit and the end of Main are not held up by them.
            monitorThread.IsBackground = true;
            monitorThread.Start();
            AppLog.Debug("[TH] 監視スレッド開始");

            // -------------------------------- 標準入力の行単位コマンドを処理するスレッド
            // - {"cmd":"start",...}: 録音開始
            // - stop: 残りの音声を処理してから録音停止（ホットスタンバイでなければプロセス終了）
            // - exit: 録音停止してプロセス終了
            // - pause / resume: 録音と認識への供給を一時停止 / 再開
            // - device_changed: 録音を停止して次の start を待つ
            var readStdinThread = new Thread(() =>
            {
                try
                {
                    AppLog.Debug("[TH] コマンドスレッド開始（stop/pause/resume を標準入力で受け付け）");

                    while (true)
                    {
                        string? line = Console.ReadLine();

                        // A null line means stdin reached end of input. Cancelling cts is what
                        // releases the main thread's wait and stops the monitor loop.
                        if (line == null)
                        {
                            AppLog.Debug("[CMD] 標準入力が閉じられました（親プロセス終了の可能性）");
                            cts.Cancel();
                            break;
                        }

                        // Trimming and lowercasing are only for keyword matching. The JSON branch
                        // parses the original line, so JSON keys and values keep their case.
                        var cmd = line.Trim().ToLowerInvariant();

                        switch (cmd)
                        {
                            case "stop":
                                AppLog.Info("録音が停止されました（stop コマンド受信）");
                                // A drained stop feeds the mic backlog to the engine before
                                // feeding stops, for up to MaxDrainDuration.
                                StopRecording(drain: true);  // ★ 残り音声の処理を待ってから停止
                                AppLog.Stopped();
                                // In legacy mode a stop ends the process with code 0. In hot
                                // standby the engine stays loaded and the thread waits for the
                                // next start.
                                if (!isHotStandby)
                                {
                                    try { engine?.Dispose(); } catch { }
                                    Environment.Exit(ExitOk);
                                    return;
                                }
                                break;
                            case "exit":
                                // exit skips draining, so any audio still buffered is discarded
                                // before the engine is disposed.
                                StopRecording(drain: false);
                                try { engine?.Dispose(); } catch { }
                                Environment.Exit(ExitOk);
                                return;
                            case "pause":
                                // pause works only during an active, unpaused recording. A
                                // repeated pause, or a pause before start, is only logged.
                                if (!paused && isRecording)
                                {
                                    // paused is set before taking the lock, so the monitor loop's
                                    // unlocked check stops reading as soon as its current chunk
                                    // finishes.
                                    paused = true;
                                    try
                                    {
                                        AppLog.Debug("[CMD] pause: mixer.Stop() / engine.StopFeeding() を呼び出し");
                                        lock (recordLock)
                                        {
                                            mixer?.Stop();
                                            engine?.StopFeeding();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        AppLog.Warn("pause 中の停止で例外: " + ex.Message);
                                    }
                                    AppLog.Info("録音が一時停止されました");
                                }
                                else
                                {
                                    AppLog.Debug("[CMD] 既に一時停止中か録音開始されていません");
                                }
                                break;
                            // Stops without draining, and logs the same "DeviceChanged" warning as
                            // the watcher path, so either trigger looks the same to the parent.
                            case "device_changed":
                                AppLog.Debug("[CMD] 親プロセスからの指示によるデバイス再構成を受信");
                                StopRecording();
                                AppLog.Warn("DeviceChanged");
                                break;
                            case "resume":
                                if (paused && isRecording)
                                {
                                    // paused is cleared before the restart. The monitor loop may
                                    // then try to read, but it blocks on recordLock until both the
                                    // mixer and feeding have started.
                                    paused = false;
                                    try
                                    {
                                        AppLog.Debug("[CMD] resume: mixer.Start() / engine.StartFeeding() を呼び出し");
                                        lock (recordLock)
                                        {
                                            mixer?.Start();
                                            engine?.StartFeeding();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        AppLog.Warn("resume 中の開始で例外: " + ex.Message);
                                    }
                                    AppLog.Info("録音が再開されました");
                                }
                                else
                                {
                                    AppLog.Debug("[CMD] 一時停止ではありません（無視）");
                                }
                                break;
                            default:
                                // Any line starting with "{" is treated as JSON. Anything else
                                // that is not a keyword is logged as unknown and ignored.
                                if (line.Trim().StartsWith("{"))
                                {
                                    try
                                    {
                                        using var doc = JsonDocument.Parse(line);
                                        // The match on "start" is case-sensitive because it reads
                                        // the unlowered line. A missing cmd, or any other value,
                                        // is rejected.
                                        if (doc.RootElement.TryGetProperty("cmd", out var cmdProp) && cmdProp.GetString() == "start")
                                        {
                                            // A start that arrives while already recording is
                                            // ignored inside StartRecording. It does not replace
                                            // the current devices or options.
                                            var opts = LaunchOptions.ParseFromJson(doc);
                                            StartRecording(opts);
                                        }
                                        else
                                        {
                                            AppLog.Warn("無効なJSONコマンドです: " + line);
                                            // Throwing sends invalid commands down the same error
                                            // log as parse failures, and the thread keeps reading
                                            // lines.
                                            throw new Exception(line);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        AppLog.Error("JSONコマンド解析エラー: " + ex.Message);
                                    }
                                }
                                else
                                {
                                    AppLog.Warn("未知のコマンド: " + line);
                                }
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppLog.Error($"コマンドスレッドの未処理例外: {ex}");
                    Environment.Exit(ExitCrash);
                }
            });

            readStdinThread.IsBackground = true;
            readStdinThread.Start();

            // Blocks until stdin closes, since only the stdin thread cancels cts. The steps after
            // it run a final non-draining stop and dispose the engine, and then Main exits with
            // ExitOk.
            cts.Token.WaitHandle.WaitOne();
            // Join returns once the monitor loop sees the cancellation, so StopRecording below
            // cannot race a chunk being read.
            monitorThread.Join();
            StopRecording(drain: false);
            engine?.Dispose();

            // -------------------------------- 録音の開始・停止
            void StartRecording(LaunchOptions opt)
            {
                // The lock is held for the whole setup, so the monitor loop, pause and resume
                // cannot see a half-built recorder.
                lock (recordLock)
                {
                    // Starting while already recording is a silent no-op.
                    if (isRecording)
                    {
                        return;
                    }

                    // An empty OutputDir skips directory creation. If creation fails, the function
                    // returns without recording and the process keeps running.
                    if (!string.IsNullOrEmpty(opt.OutputDir))
                    {
                        try
                        {
                            Directory.CreateDirectory(opt.OutputDir);
                        }
                        catch (Exception dirEx)
                        {
                            AppLog.Error("出力ディレクトリ作成失敗: " + dirEx.Message);
                            return;
                        }
                    }

                    try
                    {
                        // デバイス変更通知は1回だけ処理する
                        bool isDeviceChangeNotified = false;
                        // A fresh flag and lock are made for each StartRecording, so each
                        // recording session reacts to at most one device-change notification.
                        object notifyLock = new object();
                        Action<Exception> onDeviceChanged = cause =>
                        {
                            lock (notifyLock)
                            {
                                if (isDeviceChangeNotified)
                                {
                                    return;
                                }
                                isDeviceChangeNotified = true;
                            }

                            AppLog.Warn("[DEV] デバイス変更イベントを受信 → 録音を停止して待機: " + cause.Message);
                            AppLog.Warn("DeviceChanged");
                            // The stop runs on a separate task, so the notification callback
                            // returns at once instead of waiting for recordLock. It does not
                            // drain, and recording resumes only when a new start JSON arrives.
                            Task.Run(() =>
                            {
                                StopRecording(false);
                                AppLog.Debug("[AUDIO] Device changed. Stopped recording and waiting for restart JSON...");
                            });
                        };

                        try
                        {
                            // The first attempt uses the requested input and output devices
                            // through WASAPI.
                            mixer = new DualAudioRecorder(true, opt.InputDeviceId, opt.OutputDeviceId, false, opt.BufferSeconds);
                            mixer.Start();
                        }
                        catch (Exception wasapiEx)
                        {
                            AppLog.Warn("[AUDIO] WASAPIでの録音開始に失敗しました: " + wasapiEx.GetType().Name + ": " + wasapiEx.Message);
                            AppLog.Info("[AUDIO] 旧実装(waveIn)へフォールバックします: マイクは既定デバイス固定になります");
                            // A recorder that was constructed but failed to start is disposed
                            // before the fallback replaces it.
                            if (mixer != null)
                            {
                                try { mixer.Dispose(); } catch { }
                                mixer = null;
                            }

                            // The fallback passes null for the input device, so the mic is the
                            // system default whatever was requested. If this attempt also throws,
                            // the outer catch exits the process with 1.
                            mixer = new DualAudioRecorder(true, null, opt.OutputDeviceId, true, opt.BufferSeconds);
                            mixer.Start();
                            AppLog.Info("[AUDIO] waveInフォールバックで録音を開始しました");
                        }

                        // The watcher gets both the requested and the resolved device ids for mic
                        // and loopback. While on the fallback, "sysdefault" stands in for the
                        // requested input.
                        devNotifier = new AudioDeviceWatcher(
                            onDeviceChanged,
                            mixer.IsWaveInFallback ? "sysdefault" : opt.InputDeviceId,
                            mixer.InputDeviceId,
                            mixer.IsMicResolvedDeviceExternal,
                            opt.OutputDeviceId,
                            mixer.OutputDeviceId,
                            mixer.IsLoopResolvedDeviceExternal);

                        try
                        {
                            // A registration failure is only a warning. Recording continues, but
                            // device changes then trigger nothing.
                            enumerator.RegisterEndpointNotificationCallback(devNotifier);
                            AppLog.Debug("[DEV] デバイス通知コールバック登録完了");
                            if (mixer.IsWaveInFallback)
                            {
                                AppLog.Info("[AUDIO] waveInフォールバック中もデバイス変更を監視します(検知時はWASAPIから再構成)");
                            }
                        }
                        catch (Exception regEx)
                        {
                            AppLog.Warn("[DEV] デバイス通知コールバック登録失敗: " + regEx.GetType().Name + ": " + regEx.Message);
                        }

                        // A null engine counts as a failure just as a false result does, and both
                        // abort the start with exit code 1.
                        if (!(engine?.StartFeeding() ?? false))
                        {
                            throw new InvalidOperationException("JalbevioVoice SDKへの音声データ供給開始に失敗しました");
                        }

                        // The WAV file is opened only after feeding has started, using the mixer's
                        // PCM16 format, so its header matches the chunks the monitor loop writes.
                        if (opt.SaveAudio)
                        {
                            writer = new WaveFileWriter(opt.OutputPath, mixer.Pcm16Format);
                            AppLog.Debug("[AUDIO] 出力WAV初期化: Path='" + opt.OutputPath + "'");
                        }

                        // isRecording becomes true only after every step succeeds, and paused is
                        // cleared so a session paused before a device change starts fresh.
                        isRecording = true;
                        paused = false;
                        AppLog.Info("録音を開始しました");
                        AppLog.Started(null);
                    }
                    catch (Exception startEx)
                    {
                        // Any failure here ends the process with ExitArgsError, even in hot
                        // standby.
                        AppLog.Error("StartRecording に失敗: " + startEx.Message);
                        Environment.Exit(ExitArgsError);
                    }
                }
            }

            void StopRecording(bool drain = false)
            {
                lock (recordLock)
                {
                    // Stopping when not recording does nothing, so stop, device_changed and the
                    // final shutdown stop can overlap.
                    if (!isRecording)
                    {
                        return;
                    }

                    // Cleared first. The monitor loop is blocked on this lock and, once it gets
                    // in, finds isRecording false and skips the chunk.
                    isRecording = false;

                    // A drain happens only for a requested drain while not paused. While paused,
                    // the mixer is already stopped and feeding already paused.
                    if (drain && !paused && mixer != null)
                    {
                        // Capture stops before draining, so DrainMixer empties a fixed backlog
                        // instead of chasing new audio.
                        try { mixer.Stop(); } catch { }
                        DrainMixer(mixer);
                    }

                    // Feeding stops only after the drain, so the drained audio reaches the engine
                    // first. The second mixer Stop covers the paths that skipped draining.
                    try { engine?.StopFeeding(); } catch { }
                    try { mixer?.Stop(); } catch { }

                    if (writer != null)
                    {
                        try
                        {
                            // Disposing the writer completes the WAV file. The field is cleared
                            // only when dispose succeeds.
                            writer.Dispose();
                            writer = null;
                        }
                        catch { }
                    }

                    if (devNotifier != null)
                    {
                        try
                        {
                            // The callback is unregistered before the mixer is disposed, so no
                            // device notification arrives for a recorder that is being torn down.
                            enumerator?.UnregisterEndpointNotificationCallback(devNotifier);
                            devNotifier = null;
                        }
                        catch { }
                    }

                    if (mixer != null)
                    {
                        try
                        {
                            mixer.Dispose();
                            mixer = null;
                        }
                        catch { }
                    }

                    AppLog.Info("録音が停止されました");
                }
            }

            // 停止時にマイクバッファに残っている音声を上限時間まで認識エンジン（とWAV）へ流す
            void DrainMixer(DualAudioRecorder source)
            {
                byte[] chunk = new byte[640];
                var drainWatch = Stopwatch.StartNew();
                // The drain runs inside StopRecording's lock, so the monitor loop cannot read from
                // the same buffer at the same time.
                double backlogAtStop = source.MicBufferedSeconds();
                int chunkCount = 0;

                // Stops when the mic backlog is empty, when MaxDrainDuration (170 s) has passed,
                // or when a read returns no data.
                while (source.HasPendingMicAudio() && drainWatch.Elapsed < MaxDrainDuration)
                {
                    int read = source.ReadMixedPcm16Into(chunk);
                    if (read <= 0)
                    {
                        break;
                    }

                    // Drained chunks go to the engine and the WAV like live ones, but they skip
                    // the volume update and the timing counters.
                    engine?.Feed(chunk, read);

                    if (writer != null)
                    {
                        try
                        {
                            writer.Write(chunk, 0, read);
                        }
                        catch (Exception writeEx)
                        {
                            AppLog.Error("WAV 書き込み失敗: " + writeEx.Message + "（ディスク容量・パス権限を確認）");
                        }
                    }

                    chunkCount++;
                }

                // Anything left after the time limit is never fed. It is lost when the mixer is
                // disposed in StopRecording.
                if (source.HasPendingMicAudio())
                {
                    AppLog.Warn($"[STOP] 残りの音声の処理が上限時間({MaxDrainDuration.TotalSeconds:F0}秒)に達したため、未処理分を破棄します: 残り={source.MicBufferedSeconds():F1}秒");
                }

                // Each chunk is counted as 20 ms. Example: 250 chunks × 0.02 = 5.0 s processed.
                AppLog.Info($"[STOP] 残りの音声を処理しました: 停止時の滞留={backlogAtStop:F1}秒, 処理={chunkCount * 0.02:F1}秒分, 所要={drainWatch.ElapsedMilliseconds}ms");
            }
        }
        catch (Exception ex)
        {
            // Catches failures on the main thread, including engine construction, and exits with
            // ExitCrash.
            AppLog.Error($"致命的エラー: {ex}");
            Environment.Exit(ExitCrash);
            return;
        }

        Environment.Exit(ExitOk);
    }

    /// <summary>
    /// 標準出力・標準エラーを UTF-8（BOMなし）・AutoFlush 有効に設定する。
    /// Node側が親プロセスから stdout を JSONLines / 診断ログとして読み取るため、
    /// Windows既定のコードページ（例: CP932）だと日本語テキストが文字化けする。
    /// </summary>
    static void SetUtf8StdIO()
    {
        var stdout = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true };
        var stderr = new StreamWriter(Console.OpenStandardError(), new UTF8Encoding(false)) { AutoFlush = true };
        Console.SetOut(stdout);
        Console.SetError(stderr);
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        // The input encoding is set as well, so command lines from the parent decode as UTF-8.
        Console.InputEncoding = System.Text.Encoding.UTF8;
    }

    /// <summary>
    /// デバイスのMixFormatを文字列にする。取得できない場合は "Unknown"を返す。
    /// </summary>
    static string SafeMix(MMDevice d)
    {
        // Any exception, for example from querying a disabled or unplugged device, becomes
        // "Unknown" so the device listing carries on.
        try { return AudioFormatHelper.FmtWaveFormat(d.AudioClient.MixFormat); }
        catch { return "Unknown"; }
    }

    /// <summary>
    /// 既定のキャプチャ/レンダーデバイスと全デバイスの名前・ID・状態・MixFormatをログに出力する。
    /// </summary>
    static void DumpDefaultDevices()
    {
        try
        {
            // Uses its own enumerator instead of the one Main creates later.
            var enumerator = new MMDeviceEnumerator();

            try
            {
                // Each default lookup has its own try, so a missing default capture device still
                // lets the render default and the full lists be logged.
                var defaultInput = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Console);
                AppLog.Info($"[DEV] 既定キャプチャ: Name='{defaultInput.FriendlyName}', ID='{defaultInput.ID}', State={defaultInput.State}, Mix={SafeMix(defaultInput)}");
            }
            catch (Exception ex)
            {
                AppLog.Warn($"[DEV] 既定キャプチャ取得失敗: {ex.GetType().Name}: {ex.Message}");
            }

            try
            {
                var defaultOutput = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console);
                AppLog.Info($"[DEV] 既定レンダー:  Name='{defaultOutput.FriendlyName}', ID='{defaultOutput.ID}', State={defaultOutput.State}, Mix={SafeMix(defaultOutput)}");
            }
            catch (Exception ex)
            {
                AppLog.Warn($"[DEV] 既定レンダー取得失敗: {ex.GetType().Name}: {ex.Message}");
            }

            // DeviceState.All includes inactive devices, so these lines are logged at debug level
            // and rely on SafeMix for format errors.
            foreach (var d in enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.All))
            {
                AppLog.Debug($"[DEV] Capture: Name='{d.FriendlyName}', ID='{d.ID}', State={d.State}, Mix={SafeMix(d)}");
            }

            foreach (var d in enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.All))
            {
                AppLog.Debug($"[DEV] Render : Name='{d.FriendlyName}', ID='{d.ID}', State={d.State}, Mix={SafeMix(d)}");
            }
        }
        catch (Exception ex)
        {
            AppLog.Warn($"[DEV] デバイス列挙で例外: {ex.GetType().Name}: {ex.Message}");
        }
    }

    // ネイティブDLL（lib フォルダ）の検索パスを追加する
    [DllImport("kernel32", SetLastError = true)]
    static extern bool SetDllDirectory(string lpPathName);

    /// <summary>
    /// 有効な入力/出力デバイスの一覧をJSONで標準出力に書き出す（--list-devices）。
    /// </summary>
    static void PrintDeviceListJson()
    {
        try
        {
            var enumerator = new MMDeviceEnumerator();
            var devices = new List<object>();
            string? defaultInputId = null;

            try
            {
                // If the lookup fails, defaultInputId stays null and no input device is marked
                // isDefault.
                defaultInputId = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Console)?.ID;
            }
            catch
            {
            }

            // Only active devices are listed. A device whose properties throw is left out without
            // any log.
            foreach (var d in enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active))
            {
                try
                {
                    devices.Add(new
                    {
                        id = d.ID,
                        name = d.FriendlyName,
                        type = "input",
                        isExternal = IsExternalDevice(d),
                        isDefault = d.ID == defaultInputId,
                    });
                }
                catch
                {
                }
            }

            string? defaultOutputId = null;
            try
            {
                defaultOutputId = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console)?.ID;
            }
            catch
            {
            }

            foreach (var d in enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active))
            {
                try
                {
                    devices.Add(new
                    {
                        id = d.ID,
                        name = d.FriendlyName,
                        type = "output",
                        isExternal = IsExternalDevice(d),
                        isDefault = d.ID == defaultOutputId,
                    });
                }
                catch
                {
                }
            }

            // volume is always null here, but the field is included so the JSON carries the same
            // keys as other messages.
            var result = new { type = "devices", data = devices.ToArray(), volume = (object?)null };
            Console.WriteLine(JsonSerializer.Serialize(result, new JsonSerializerOptions { Encoder = JavaScriptEncoder.Create(UnicodeRanges.All) }));
        }
        catch (Exception ex)
        {
            AppLog.Error("デバイス一覧取得失敗: " + ex.Message);
            // A failure creating the enumerator or listing devices exits with 1 and prints no
            // JSON.
            Environment.Exit(ExitArgsError);
        }
    }

    public static bool IsExternalDevice(MMDevice d)
    {
        // The check is a case-insensitive substring match on the friendly name. Example: "USB
        // Audio Device" and "Bluetooth Headset" count as external, while "Speakers" does not.
        if (d.FriendlyName.IndexOf("USB", StringComparison.OrdinalIgnoreCase) >= 0) return true;
        if (d.FriendlyName.IndexOf("Bluetooth", StringComparison.OrdinalIgnoreCase) >= 0) return true;
        return false;
    }
}
