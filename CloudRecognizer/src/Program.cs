/*
 * Captures a microphone and a loopback (speaker output) stream, mixes them to 16 kHz mono and
 * streams the result to the Amivoice recognizer, writing every notice, result and debug message to
 * standard output as one JSON object per line. Main takes its settings from the arguments and the
 * first stdin line, builds the capture chain in the local InitBuffers, then starts two threads. A
 * monitor thread mixes 8192-byte blocks and feeds them to the recognizer, and a command thread
 * reads stop, pause, resume and device_changed from stdin. Recognizer callbacks share the static
 * volume and duration fields with the monitor thread and the usage timer, and the exit code tells
 * the caller how the process ended.
 */
using System.Runtime.InteropServices;
using NAudio.CoreAudioApi.Interfaces;
using System.Text;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using com.amivoice.wrp;

using NAudio.CoreAudioApi;
using System.Text.Json;

using System.Text.Encodings.Web;
using System.Text.Unicode;

/// <summary>
/// Amivoice 音声認識プロセス
/// 
/// マイクとループバック(スピーカー出力)の音声を混合し、Amivoiceへ送信して認識結果をJSONで標準出力へ返す。
/// </summary>
class Program : WrpListener
{
    /// <summary>
    /// 音声データの音量値
    /// </summary>
    private static double currentVolume = 0;

    /// <summary>
    /// スレッド処理を終了するためのトリガ
    /// </summary>
    private static CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

    /// <summary>
    /// 音声取込を一時停止中かどうか
    /// </summary>
    private static bool isPaused = false;

    /// <summary>
    /// 送信バイト数の閾値
    /// </summary>
    private static readonly int threshold = 8192;

    /// <summary>
    /// バッファの最大容量（256MB）
    /// </summary>
    private const long MaxBufferBytes = 256 * 1024 * 1024; 

    /// <summary>
    /// 発話区間の合算(ミリ秒)
    /// </summary>
    private static long totalDurationMillis = 0;

    /// <summary>
    /// JSON出力用のフォーマットをオブジェクトに割り当てる。
    /// </summary>
    private static readonly JsonSerializerOptions jsonSerializerOptions
    = new JsonSerializerOptions
    {
        // 全言語列を非エスケープ表示
        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
    };

    /// <summary>
    /// 使用時間を10分毎に報告するタイマー
    /// </summary>
    private static Timer? usageReportTimer;

    /// <summary>
    /// 出力用の型を与えて、JSON文字列へ変更する。
    /// </summary>
    /// <param name="output">型</param>
    /// <returns>JSON文字列</returns>
    private static string Serialize(Output output)
    {
        return System.Text.Json.JsonSerializer.Serialize(output, jsonSerializerOptions);
    }

    /// <summary>
    /// Counts consecutive mixed blocks (2048 samples, about 128 ms each at 16 kHz) whose volume is
    /// at or below 0.0005. ProcessAudioData uses it to log long silence only every 50 blocks and to
    /// log once when sound returns.
    /// </summary>
    private static int _zeroVolStreak = 0; // 音量がゼロ扱いだった連続回数

    private static void DebugLog(string msg)
    {
        // Debug lines use the same one-object-per-line JSON shape as all other output, with type
        // "debug" and the latest volume attached, so the reader can filter them by type. Any
        // failure while serializing or writing is swallowed, so logging from audio or callback
        // threads cannot end the process.
        try
        {
            Output output = new Output
            {
                type = "debug",
                data = msg,
                volume = currentVolume
            };

            Console.WriteLine(Serialize(output));
        }
        catch
        {
            // ログ出力失敗は無視（メイン処理を止めない）
        }
    }
        
    /// <summary>
    /// バッファサイズの計算
    /// </summary>
    /// <param name="fmt"></param>
    /// <param name="seconds"></param>
    /// <returns></returns>
    private static int SafeBufferLength(WaveFormat fmt, int seconds = 1800)
    {
        // Sizes the buffer for the given seconds in the capture's native format and caps it at 256
        // MB. Example: 48 kHz stereo float is 384,000 bytes per second, so 1800 s would need
        // 691,200,000 bytes and the result is capped at 268,435,456. 16 kHz mono float (64,000
        // bytes per second) gives 115,200,000, which is below the cap. The long product cannot
        // overflow before the cap is applied, and the cap keeps the int cast in range.
        long est = (long)seconds * fmt.AverageBytesPerSecond;
        return (int)Math.Min(est, MaxBufferBytes); // 上限でキャップ
    }

    /// <summary>
    /// バッファサイズよりも少ないときには音声データを流す。
    /// 音がなくとも流すことを試みる。
    /// </summary>
    /// <param name="provider"></param>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private static void onDataAvailable(BufferedWaveProvider provider, object? sender, WaveInEventArgs e)
    {
        // Handler for each capture's DataAvailable event, writing into that capture's own buffered
        // provider. A non-empty block is copied as is and nothing else happens.
        if (e.BytesRecorded > 0)
        {
            provider.AddSamples(e.Buffer, 0, e.BytesRecorded);
            return;
        }

        // 無音・0バイト観測ログ
        DebugLog($"onDataAvailable: BytesRecorded==0 / provider.BufferedBytes={provider.BufferedBytes}");

        // バッファが閾値未満なら無音を投入する
        if (provider.BufferedBytes < threshold)
        {
            // The monitor thread mixes only when both buffers hold at least 8192 bytes, so a
            // source that keeps reporting zero bytes would also hold back the other one. Topping
            // this buffer up with 8192 zero bytes lets mixing continue, and all-zero bytes are
            // silence in both 16-bit PCM and 32-bit float. Once the buffer already holds 8192
            // bytes or more nothing is injected, so repeated empty events do not keep growing it.
            var silence = new byte[threshold];
            provider.AddSamples(silence, 0, silence.Length);

            DebugLog($"onDataAvailable: BufferedBytes<{threshold}, injected silence {silence.Length} bytes");    
        }
    }

    /// <summary>
    /// USB/Bluetooth のデバイスなら外部デバイスとみなす
    /// </summary>
    /// <param name="d"></param>
    /// <returns></returns>
    private static bool IsExternalDevice(MMDevice d)
    {
        // The only test is a case-insensitive substring check on the display name: a name
        // containing "usb" or "BLUETOOTH" counts as external. A device whose name contains neither
        // word is treated as built-in, whatever its real connection.
        if (d.FriendlyName.IndexOf("USB", StringComparison.OrdinalIgnoreCase) >= 0) return true;
        if (d.FriendlyName.IndexOf("Bluetooth", StringComparison.OrdinalIgnoreCase) >= 0) return true;
        return false;
    }


    /// <summary>
    /// TypeScript側からコールするために利用。入出力のリスト情報をJSONで標準出力へ返す。
    /// - 入力(マイク) / 出力(スピーカー) の種類のデバイスを標準出力へ返す。
    /// - 各デバイスの内容：ID、表示名、種類(input/output)、外部デバイスかどうか、既定デバイスかどうか
    /// </summary>
    private static void PrintDeviceListJson()
    {
        // The whole list is built before printing, so the caller gets a single JSON line of type
        // "devices". Its data lists active capture endpoints first (flow "input"), then active
        // render endpoints (flow "output").
        try
        {
            var de = new MMDeviceEnumerator();
            var list = new List<object>();

            // 入力（マイク）
            string? capDefId = null;
            // If the default capture endpoint cannot be read, the exception is swallowed and the
            // ID stays null, so no input device is marked as default. The same holds for outputs
            // below.
            try { capDefId = de.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Console)?.ID; } catch { }
            foreach (var d in de.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active))
            {
                // A device whose properties cannot be read is skipped rather than aborting the
                // whole list.
                try
                {
                    list.Add(new
                    {
                        id = d.ID,
                        name = d.FriendlyName,
                        flow = "input",
                        isExternal = IsExternalDevice(d),
                        isDefault = d.ID == capDefId
                    });
                }
                catch { }
            }

            // 出力（ループバック＝スピーカー相当）
            string? rndDefId = null;
            try { rndDefId = de.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console)?.ID; } catch { }
            foreach (var d in de.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active))
            {
                try
                {
                    list.Add(new
                    {
                        id = d.ID,
                        name = d.FriendlyName,
                        flow = "output",
                        isExternal = IsExternalDevice(d),
                        isDefault = d.ID == rndDefId
                    });
                }
                catch { }
            }

            // volume is serialized as null here, because a device listing carries no audio level.
            var payload = new { type = "devices", data = list.ToArray(), volume = (object?)null };
            var json = System.Text.Json.JsonSerializer.Serialize(payload, jsonSerializerOptions);
            // 標準出力に出すのはこの1行だけにしておくと、既存のTSパーサが楽です
            Console.WriteLine(json);
        }
        catch (Exception ex)
        {
            // 失敗時はデバッグログのみ出力する
            DebugLog("デバイス一覧取得失敗: " + ex.Message);
            // On failure only a debug line is printed, so the caller sees no "devices" line at
            // all. The method still returns normally, and Main then returns without starting
            // recognition.
            return;
        }
    }

    /// <summary>
    /// メイクとループバックに割り当てるデバイスを指定する。
    /// </summary>
    /// <param name="en"></param>
    /// <param name="flow"></param>
    /// <param name="idOrSpecial"></param>
    /// <returns></returns>
    private static MMDevice ResolveDevice(MMDeviceEnumerator en, DataFlow flow, string idOrSpecial)
    {
        // 1) 省略/対応なし → 既定
        if (string.IsNullOrEmpty(idOrSpecial)
            || string.Equals(idOrSpecial, "sysdefault", StringComparison.OrdinalIgnoreCase)
            || string.Equals(idOrSpecial, "default", StringComparison.OrdinalIgnoreCase))
        {
            // Resolution order: an empty value, "sysdefault" or "default" (any case) returns the
            // console-role default endpoint for the flow. Next, "external" picks an external
            // device. Otherwise the code tries an exact ID match, then a substring match on ID or
            // display name, and finally the default again. The default lookups can throw when the
            // flow has no endpoint, which InitBuffers catches.
            return en.GetDefaultAudioEndpoint(flow, Role.Console);
        }


        // 2) "external" エイリアス → 外部デバイス優先で探す
        if (String.Equals(idOrSpecial, "external", StringComparison.OrdinalIgnoreCase))
        {
            // まず外部を特定
            foreach (var d in en.EnumerateAudioEndPoints(flow, DeviceState.Active))
            {
                // The first active device whose name passes IsExternalDevice wins, so with two USB
                // microphones the enumeration order decides.
                if (IsExternalDevice(d)) return d;
            }
            // 無ければ最初の有効デバイス
            foreach (var d in en.EnumerateAudioEndPoints(flow, DeviceState.Active))
            {
                // With no external device present, the first active endpoint is returned, which
                // need not be the system default.
                return d;
            }

            // 最後の砦
            return en.GetDefaultAudioEndpoint(flow, Role.Console);
        }


        // 3) 完全ID一致
        foreach (var d in en.EnumerateAudioEndPoints(flow, DeviceState.Active))
        {
            // IDs are compared case-insensitively. This pass runs before the looser substring
            // pass, so a full ID is matched to its own device before any partial match is tried.
            if (String.Equals(d.ID, idOrSpecial, StringComparison.OrdinalIgnoreCase))
            {
                return d;
            }
        }


        // 4) 表示名の部分一致（任意：UIが name を送ってきた時の救済）
        foreach (var d in en.EnumerateAudioEndPoints(flow, DeviceState.Active))
        {
            // The substring fallback is case-insensitive on ID or display name. A value such as
            // "headset" returns the first active device whose name contains it, and when several
            // match, the enumeration order decides.
            if (d.ID.Contains(idOrSpecial, StringComparison.OrdinalIgnoreCase)
                || d.FriendlyName.Contains(idOrSpecial, StringComparison.OrdinalIgnoreCase))
            {
                return d;
            }
        }

        // When nothing matched, the default endpoint is used instead of failing, so a stale or
        // unknown ID still yields a device.
        return en.GetDefaultAudioEndpoint(flow, Role.Console);
    }

    /// <summary>
    /// メイン処理
    /// </summary>
    /// <param name="args">引数パラメータ</param>
    public static void Main(string[] args)
    {
        // Everything in Main runs inside one try. An exception that escapes, including one from
        // the second capture attempt, is written as an "error" line with its full text and ends
        // the process with exit code 1.
        try
        {
            // 標準出力の設定
            var stdout = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(encoderShouldEmitUTF8Identifier: false))
            {
                AutoFlush = true // ★ここがポイント
            };

            // Both streams are UTF-8 without a byte-order mark and flush on every write. Each JSON
            // line therefore reaches the reading process immediately, and the first line does not
            // begin with BOM bytes.
            var stderr = new StreamWriter(Console.OpenStandardError(), new UTF8Encoding(encoderShouldEmitUTF8Identifier: false))
            {
                AutoFlush = true // ★ここがポイント
            };
            Console.SetOut(stdout);
            Console.SetError(stderr);

            // Input is read as UTF-8 too, so the profile-words line and the commands from stdin
            // keep non-ASCII characters.
            Console.OutputEncoding = Encoding.UTF8;
            Console.InputEncoding = Encoding.UTF8;


            // --list-devices as the first argument only prints the device list and returns,
            // skipping recognition entirely. The other arguments are ignored in that mode.
            if (args.Length > 0 && args[0] == "--list-devices")
            {
                PrintDeviceListJson();
                return;
            }

            Output output;
            string outputJson;
            // Two start notices are written before any argument is checked. A second "started"
            // line without data follows later, after the recognizer is configured and before it
            // connects.
            output = new Output
            {
                type = "started",
                data = "!!!Amivoice process started."
            };
            outputJson = Serialize(output);
            Console.WriteLine(outputJson);


            output = new Output
            {
                type = "info",
                data = "Amivoice process started."
            };
            outputJson = Serialize(output);
            Console.WriteLine(outputJson);

            
            // デバイス情報 "deviceId|deviceId" をパース
            string inputDeviceId = "";
            string outputDeviceId = "";
            // The missing-argument checks are informational and cumulative: with three arguments,
            // six "info" lines are printed for args[3] through args[8], and processing continues
            // with defaults. Only a missing tenantId stops the process later.
            if (args.Length < 1)
            {
                output = new Output
                {
                    type = "info",
                    data = "args[0] (outputPath) is missing."
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);
            }
            if (args.Length < 2)
            {
                output = new Output
                {
                    type = "info",
                    data = "args[1] (outputFileName prefix) is missing."
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);
            }
            if (args.Length < 3)
            {
                output = new Output
                {
                    type = "info",
                    data = "args[2] (isRestart) is missing."
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);
            }
            if (args.Length < 4)
            {
                output = new Output
                {
                    type = "info",
                    data = "args[3] (proxy) is missing."
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);
            }
            if (args.Length < 5)
            {
                output = new Output
                {
                    type = "info",
                    data = "args[4] (grammarFileNames) is missing."
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);
            }
            if (args.Length < 6)
            {
                output = new Output
                {
                    type = "info",
                    data = "args[5] (tenantId) is missing."
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);
            }
            if (args.Length < 7)
            {
                output = new Output
                {
                    type = "info",
                    data = "args[6] (authorization) is missing."
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);
            }
            if (args.Length < 8)
            {
                output = new Output
                {
                    type = "info",
                    data = "args[7] (saveAudio) is missing."
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);
            }
            if (args.Length < 9)
            {
                output = new Output
                {
                    type = "info",
                    data = "args[8] (inputDeviceId|outputDeviceId) is missing."
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);
            }

            // --- デバイス情報の取得 "deviceId|deviceId" をパース ---
            string[] parts = (args.Length > 8 ? (args[8]).Split('|', 2, StringSplitOptions.None) : ["", ""]);
            // args[8] is split on the first '|' only. "micId|spkId" gives "micId" and "spkId",
            // "micId" alone leaves the output ID empty, and "a|b|c" gives "a" and "b|c". An empty
            // part later resolves to the default device.
            if (parts.Length >= 1) inputDeviceId = parts[0];
            if (parts.Length >= 2) outputDeviceId = parts[1];


            DebugLog($"deviceSpec: inputDeviceId='{inputDeviceId}', outputDeviceId='{outputDeviceId}'");
            // The argument dump prints only the length of args[6], never its value.
            DebugLog(
                $"argsDump: len={args.Length}, " +
                $"outputPath='{(args.Length > 0 ? args[0] : "")}', " +
                $"prefix='{(args.Length > 1 ? args[1] : "")}', " +
                $"isRestart='{(args.Length > 2 ? args[2] : "")}', proxy='{(args.Length > 3 ? args[3] : "")}', " +
                $"grammar='{(args.Length > 4 ? args[4] : "")}', tenantId='{(args.Length > 5 ? args[5] : "")}', " +
                $"authorizationLen={(args.Length > 6 && args[6] != null ? args[6].Length : 0)}, " +
                $"saveAudio='{(args.Length > 7 ? args[7] : "")}'"
            );

            // 音声データを保存するファイル名
            string audioFileName = "audio.wav";
            // Without an output folder, the WAV file lands in the current directory as
            // "audio.wav", or with the prefix or timestamp added below.
            string audioFilePath = audioFileName;

            // args[2]とargs[3]の処理を共通化
            string isRestart = "";
            string proxy = "";
            bool save = false;

            if (args.Length > 2 && !string.IsNullOrEmpty(args[2]))
            {
                isRestart = args[2];
            }
            if (args.Length > 3 && !string.IsNullOrEmpty(args[3]))
            {
                proxy = args[3];
            }

            // args[7]の処理を共通化
            if (args.Length > 7 && !string.IsNullOrEmpty(args[7]))
            {                
                // saveAudio is compared case-insensitively with "true". Any other value, such as
                // "yes" or "1", leaves saving off.
                save = ((args[7]).ToLower() == "true");                
            }

            // 音声データを保存するファイル名
            if (args.Length > 1 && !string.IsNullOrEmpty(args[1]))
            {
                // isRestart must be exactly "true" (case-sensitive). On a restart the args[1]
                // prefix is replaced by a local yyyyMMddHHmmss timestamp, so each restart writes a
                // separately named file. The renaming applies only when args[1] is non-empty.
                if (isRestart.Equals("true"))
                {
                    // 再起動時はファイル名に再起動時のときなのか明確にする
                    audioFileName = DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + audioFileName;
                }
                else
                {
                    // 音声認識開始時にセッションを特定するためにファイル名にprefixを付与
                    audioFileName = args[1] + "_" + audioFileName;
                }
            }

            // 音声データを保存するフォルダ名
            if (args.Length > 0 && !string.IsNullOrEmpty(args[0]))
            {
                // 再開のときは新たなフォルダを作成しない
                if (!isRestart.Equals("true"))
                {
                    // The folder is created only on a first start. A restart that saves audio
                    // relies on the folder made by the earlier run.
                    System.IO.Directory.CreateDirectory(args[0]);
                }
                audioFilePath = System.IO.Path.Join(args[0], audioFileName);
            }

            DebugLog($"recordingTarget: path='{audioFilePath}', isRestart='{isRestart}', saveAudio={save}");

            // Amivoice 音声認識接続先と音声フォーマット
            string serverURL = "wss://acp-api.amivoice.com/v1/nolog/";
            // The codec name passed to the recognizer must describe what the monitor thread sends,
            // which is 16 kHz mono 16-bit PCM blocks from the mixer chain and
            // ConvertFloat32ToInt16.
            string codec = "16K";
            
            // -a-generalは一般会話・音声認識モデルが使用される。
            string grammarFileNames = "-a-general";
            
            // 引数で指定があれば文法ファイル名を上書きする。
            if (args.Length > 4 && !string.IsNullOrEmpty(args[4]))
            {
                // A non-empty args[4] replaces the default grammar name as given, without checking
                // it.
                grammarFileNames = args[4];
            }

            // 認証キー(args[6])を設定する。
            string auth = "";
            if (args.Length > 6 && !string.IsNullOrEmpty(args[6]))
            {
                auth = args[6];
            }

            
            // 認識結果自動変換クラスのインスタンスを作成。wrpのイベントハンドラーを登録。
            Program listener = new Program();
            
            // AmivoiceのSDK。初期化を実施
            Wrp wrp = Wrp.construct();

            
            // TenantIDは必須なので厳格にチェックする。
            if (args.Length < 6)
            {
                // tenantId is the only argument whose absence ends the process, with exit code 2,
                // before anything is read from stdin or sent to the server.
                output = new Output
                {
                    type = "error",
                    data = "Mandatory argument args[5] (tenantId) is missing."
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);
                Environment.Exit(2);
            }

            // The first stdin line is consumed here as profile words before the command thread
            // starts, so it is never taken as a command. An empty line is accepted and passed on,
            // and end of input exits with code 4.
            string? profileWords = Console.ReadLine();
            if (profileWords == null)
            {
                output = new Output
                {
                    type = "error",
                    data = "Failed to read profileWords from stdin. The input stream may have been closed."
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);
                Environment.Exit(4);
            }


            DebugLog($"stdin.profileWords: length={profileWords.Length}");

            // tenantIdを課金キーとして設定する
            string tenantId = args[5];
            // tenantId becomes the billing_key inside the client_info object of the extension JSON
            // that is handed to the recognizer.
            string extension = "{\"client_info\":{\"billing_key\":\"" + tenantId + "\"}}";


            output = new Output
            {
                type = "info",
                data = "tenantId:" + tenantId
            };
            outputJson = Serialize(output);
            Console.WriteLine(outputJson);


            output = new Output
            {
                type = "info",
                data = "grammarFileNames:" + grammarFileNames
            };
            outputJson = Serialize(output);
            Console.WriteLine(outputJson);

            // The configuration log shows only the authorization length, never the key.
            DebugLog($"wrp.config: serverURL='{serverURL}', codec='{codec}', grammar='{grammarFileNames}', proxy='{proxy}', authLen={auth.Length}");

            // ここではAmivoiceのサーバ等へ接続
            wrp.setExtension(extension);

            // AmivoiceのAuthorizationにはサービス利用開始通知メールに記載される認証キーを入力する。

            // プロファイルワードを設定
            // ここでプロファイルワードを取り込む方法
            // ■形態素辞書
            // 単語の横に半角スペースで区切って、品詞を入力する。
            // 例：アクセラレータ カ名詞サ変

            // Amivoice品詞分類
            // https://docs.amivoice.com/display/AP/%E5%93%81%E8%A9%9E%E5%88%86%E9%A1%9E

            // ■フレーズ辞書
            // 読み方 単語
            // 「読み方 単語」を改行区切り（キー ペア）で入力する。
            // 語は改行したり、タブやスペース区切りは不可
            // 例：
            // あみぼいす Amivoice

            // Amivoice動作品詞の指定
            // https://docs.amivoice.com/display/AP/%E5%8B%95%E4%BD%9C%E5%93%81%E8%A9%9E%E3%81%AE%E6%8C%87%E5%AE%9A
            wrp.setProfileWords(profileWords); 


            // The listener is this Program instance, so recognition callbacks arrive through the
            // methods in the events region. They write to standard output alongside the monitor
            // and command threads.
            wrp.setListener(listener); // Amivoiceのイベントハンドラー登録
            wrp.setServerURL(serverURL); // Amivoiceのサーバ指定
            wrp.setCodec(codec); // 音声フォーマット
            wrp.setGrammarFileNames(grammarFileNames); // 文法ファイル名
            wrp.setAuthorization(auth);


            // プロキシ経由の場合はプロキシサーバを設定する。
            if (!"".Equals(proxy))
            {
                // The proxy is set only when args[3] was non-empty. An empty value leaves the
                // recognizer's proxy setting untouched.
                wrp.setProxyServerName(proxy);
            }

            output = new Output
            {
                type = "info",
                data = "started"
            };
            outputJson = Serialize(output);
            Console.WriteLine(outputJson);

            output = new Output
            {
                type = "started"
            };
            outputJson = Serialize(output);
            Console.WriteLine(outputJson);

            // 接続
            DebugLog("wrp.connect: start");
            // A failed connection prints the last message twice, once as "info" and once as
            // "error", plus a fixed failure notice and an "error" line naming the server, then
            // exits with code 3. No audio capture has been started yet.
            if (!wrp.connect())
            {
                string last = wrp.getLastMessage();

                output = new Output
                {
                    type = "info",
                    data = "Amivoiceとの接続失敗"
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);

                output = new Output
                {
                    type = "info",
                    data = string.IsNullOrEmpty(last) ? "wrp.connect() failed (no message)" : last
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);
                output = new Output
                {
                    type = "error",
                    data = wrp.getLastMessage()
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);

                output = new Output
                {
                    type = "error",
                    data = "WebSocket 音声認識サーバ " + serverURL + " への接続に失敗しました。"
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);
                DebugLog("wrp.connect: failed, last='" + last + "'");
                // エラーが発生した場合は処理中断
                Environment.Exit(3);
            }
            // The usage timer starts only after a successful connection. ReportUsage then runs
            // every 10 minutes on a thread-pool thread and prints only once finalized speech has
            // been counted.
            DebugLog("wrp.connect: success");

            // 使用時間を10分毎に報告するタイマーを設定
            usageReportTimer = new Timer(ReportUsage, null, TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(10));


            // 実際に初期化に成功したデバイスIDを保持
            string actualMicId = "";

            // 実際に初期化に成功したデバイスIDを保持
            string actualLoopId = "";

            // 外部接続かどうか
            bool isMicResolvedDeviceExternal = false;
            // These four locals are assigned inside InitBuffers, which captures them. By the time
            // AudioDeviceWatcher is constructed below, they already hold the resolved device IDs
            // and external flags.
            bool isLoopResolvedDeviceExternal = false;

            var enumerator = new MMDeviceEnumerator();
            // The first attempt uses WASAPI for the microphone. The flag turns true only after the
            // waveIn retry has succeeded.
            bool waveInFallback = false;
            (IWaveIn micWaveIn, IWaveIn loopbackWaveIn, 
                BufferedWaveProvider micBufferedWaveProvider, BufferedWaveProvider loopbackBufferedWaveProvider, 
                MixingWaveProvider32 mixer
                ) = 
                (null!, null!, null!, null!, null!);
            // The tuple is pre-filled with null! so the variables are definitely assigned. Every
            // path that continues past this block overwrites them with a successful InitBuffers
            // result, because a second failure throws on to Main's outer catch.
            try
            {
                (micWaveIn, loopbackWaveIn, micBufferedWaveProvider, loopbackBufferedWaveProvider, mixer) = 
                    InitBuffers(waveInFallback);
            }
            catch (Exception ex)
            {
                // InitBuffers has already disposed whatever it created, so the retry starts from
                // nothing. Only the microphone changes, to WaveInEvent on the default device. The
                // loopback is created with WASAPI loopback capture in both attempts.
                output = new Output
                {
                    type = "warn",
                    data = $"[AUDIO] WASAPIでの録音開始に失敗しました: {ex.GetType().Name}: {ex.Message}"
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);

                output = new Output
                {
                    type = "info",
                    data = "[AUDIO] 旧実装(waveIn)へフォールバックします: マイクは既定デバイス固定・デバイス変更検知は無効になります"
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);

                // waveIn版で録音を再開する
                (micWaveIn, loopbackWaveIn, micBufferedWaveProvider, loopbackBufferedWaveProvider, mixer) = 
                    InitBuffers(true);


                // The flag is set only after the retry returns. It changes only the microphone ID
                // given to the device watcher and the notice below.
                waveInFallback = true;
                output = new Output
                {
                    type = "info",
                    data = "[AUDIO] waveInフォールバックで録音を開始しました"
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);
            }

            DebugLog("recording: mic+loopback started");

            // デバイス変更を受けたらエラー通知して終了する
            Action<Exception> onDeviceEvent = exception =>
            {
                // 監視・コマンド・デバイス通知の各スレッドは自分の出力用変数を使う
                Output output; string outputJson;
                // Run by AudioDeviceWatcher when it reports a device change. It prints the
                // exception message and a fixed "DeviceChanged" error, writes a final usage report
                // and stops the timer. It then exits with code 7, the same code used by the
                // device_changed command and by a failed feedData.
                output = new Output
                {
                    type = "error",
                    data = exception.Message
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);

                output = new Output
                {
                    type = "error",
                    data = "DeviceChanged"
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);

                DebugLog("device.event.error: " + exception.GetType().Name + ": " + exception.Message);


                ReportUsage(null);
                usageReportTimer?.Dispose();

                Environment.Exit(7);
            };

            // In fallback mode the watcher is told "sysdefault" as the requested microphone,
            // matching the WaveInEvent that always records the default device. The loopback
            // request is passed unchanged.
            if (waveInFallback)
            {
                output = new Output
                {
                    type = "info",
                    data = "[AUDIO] waveInフォールバック中もデバイス変更を監視します(検知時は再起動しWASAPIから再試行)"
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);
            }

            // デバイス変更イベントを受けるハンドラを登録
            enumerator.RegisterEndpointNotificationCallback(

                new AudioDeviceWatcher(
                    onDeviceEvent,
                    waveInFallback ? "sysdefault" : inputDeviceId,
                    actualMicId,
                    isMicResolvedDeviceExternal,
                    outputDeviceId,
                    actualLoopId,
                    isLoopResolvedDeviceExternal)
            );

            // 実際に使われている既定デバイスをログ出し
            try
            {
                // The capture default is read with the Console role and the render default with
                // the Multimedia role. This is only logged and does not change which devices are
                // recorded.
                var defCap = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Console);
                var defRnd = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                DebugLog($"defaultDevices: capture='{defCap?.FriendlyName}', render='{defRnd?.FriendlyName}'");
            }
            catch (Exception ex)
            {
                DebugLog("defaultDevices: fetchFailed: " + ex.Message);
            }


            WaveFileWriter? writer = null;
            if (save)
            {
                // The file uses the recognizer's format, 16 kHz 16-bit mono, because it receives
                // the same converted blocks that are fed to the server. That includes blocks
                // skipped for a nearly full buffer.
                writer = new WaveFileWriter(audioFilePath, new WaveFormat(16000, 16, 1));
                
                DebugLog("WaveFileWriter created: path='" + audioFilePath + "'");                
            }
            else
            {
                DebugLog("WaveFileWriter skipped: saveAudio=false");
            }

            // --- 認識開始 ---
            if (!wrp.feedDataResume())
            {
                // A failure to start feeding is reported but does not stop the process. The
                // monitor thread still starts, and a later failed feedData is what exits with code
                // 7.
                output = new Output
                {
                    type = "info",
                    data = wrp.getLastMessage()
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);

                output = new Output
                {
                    type = "info",
                    data = "WebSocket 音声認識サーバへの音声データの送信の開始に失敗しました。"
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);

                DebugLog("wrp.feedDataResume: failed, last='" + wrp.getLastMessage() + "'");
            }
            else 
            {
                DebugLog("wrp.feedDataResume: success");
            }

        // 音声データを常時監視してfeedDataするためのスレッド
        var bufferMonitorThread = new Thread(() =>
        {
            // The loop runs until the token is cancelled. Each pass sleeps about 10 ms while
            // recording or 100 ms while paused, and loopTick counts passes in both states. A
            // modulus of 100 therefore logs about once a second while recording, and 200 about
            // every 20 seconds while paused. An unhandled exception here ends the process with
            // exit code 5.
            Output output; string outputJson;
            try
            {
                long loopTick = 0;

                while (!cancellationTokenSource.Token.IsCancellationRequested)
                {


                    // 監視ループの「生存」と歩留まりを低頻度で出力(毎回は出さない = 10ms * 100 ≒ 1秒に1回)
                    loopTick++;
                    // isPaused is set by the command thread. While it is true nothing is read from
                    // the buffers, which keep whatever they held when recording stopped.
                    if (isPaused)
                    {
                        if ((loopTick % 200) == 0)
                        {
                            // 録音一時停止中
                            DebugLog("bufferMonitor: paused");                         
                        }
                        Thread.Sleep(100);
                    }
                    else
                    {
                        int microphoneBytes = micBufferedWaveProvider.BufferedBytes;

                        // バイトバッファサイズ
                        int loopbackBytes = loopbackBufferedWaveProvider.BufferedBytes;

                        if ((loopTick % 100) == 0)
                        {
                            // 記録バッファのサイズ
                            double micUsage = microphoneBytes / (double)micBufferedWaveProvider.BufferLength;
                            double loopUsage = loopbackBytes / (double)loopbackBufferedWaveProvider.BufferLength;
                            DebugLog($"bufferMonitor: micBytes={microphoneBytes}, lbBytes={loopbackBytes}, micUsage={micUsage:F3}, lbUsage={loopUsage:F3}");
                        }

                        
                        // Both buffers must hold at least 8192 bytes of their native format before
                        // a block is mixed, so neither stream runs ahead of the other. The silence
                        // padding in onDataAvailable keeps a source that reports empty blocks from
                        // stalling this check.
                        if (microphoneBytes >= threshold && loopbackBytes >= threshold)
                        {
                            // 閾値(8192バイト)分のデータをミキサーから取り出して送信する。
                            byte[] buffer = new byte[threshold];
                            // mixer.Read pulls through the 16 kHz mono float conversions, so 8192
                            // output bytes are 2048 float samples, about 128 ms of audio. The
                            // buffered providers do not pad with ReadFully false, so a
                            // non-positive count skips the block and the loop retries after 10 ms.
                            int read = mixer.Read(buffer, 0, threshold);
                            if (read <= 0)
                            {
                                DebugLog($"mixer.Read returned {read}");
                                Thread.Sleep(10);
                                continue;
                            }

                            // Converting to 16-bit PCM halves the block: 8192 float bytes become
                            // 4096 bytes, still 2048 samples.
                            byte[] b = ConvertFloat32ToInt16(buffer, read);

                            // 音量を計算する
                            ProcessAudioData(b);

                            // 音声データをファイルへ保存
                            if (writer != null)
                            {
                                // Flushing after every block keeps the file on disk current up to
                                // the last block written, including when the process later ends
                                // through Environment.Exit.
                                writer.Write(b, 0, b.Length);
                                writer.Flush();
                            }

                            // 録音バッファの使用状態の確認
                            double micBufferUsage = micBufferedWaveProvider.BufferedBytes / (double)micBufferedWaveProvider.BufferLength;

                            // 録音バッファが100%に近い状態だと音声認識に失敗するので、音声認識へ送信しない。
                            if (micBufferUsage < 0.9)
                            {
                                // 音声データをAmivoiceへ送信
                                if (!wrp.feedData(b, 0, b.Length))
                                {
                                    // A failed feed prints the last message and exits with code 7
                                    // at once. The WAV file keeps what the earlier flushes wrote.
                                    string last = wrp.getLastMessage();

                                    output = new Output
                                    {
                                        type = "info",
                                        data = wrp.getLastMessage()
                                    };
                                    outputJson = Serialize(output);
                                    Console.WriteLine(outputJson);

                                    output = new Output
                                    {
                                        type = "info",
                                        data = "WebSocket 音声認識サーバへの音声データの送信に失敗しました。再起動を試みます。"
                                    };
                                    outputJson = Serialize(output);
                                    Console.WriteLine(outputJson);

                                    DebugLog($"wrp.feedData: failed, len={b.Length}, last='{last}'");
                                    // スクリプト側でも受け取れるように、エラーで終了させる必要あり
                                    Environment.Exit(7);
                                }
                                else
                                {
                                    // 多すぎるので、間引く。
                                    if ((loopTick % 200) == 0)
                                    {
                                        // A success line is logged on every 200th pass only, about
                                        // every 2 seconds while recording.
                                        DebugLog($"wrp.feedData: ok, sent={b.Length} bytes, micUsage={micBufferUsage:F3}");
                                    }
                                }
                            }
                            else
                            {
                                // 多すぎるので、間引く。
                                if ((loopTick % 200) == 0)
                                {
                                    // Skipped blocks have already been written to the file and
                                    // measured for volume, but they never reach the recognizer.
                                    // Only the microphone buffer is checked. Example: a buffer
                                    // capped at 268,435,456 bytes starts skipping from about
                                    // 241,591,910 buffered bytes.
                                    DebugLog($"skip feedData: micBufferUsage high={micBufferUsage:F3}");
                                }
                            }

                        }
                        else
                        {
                            // Passes below the threshold are normal right after start or resume
                            // while the buffers fill. They are logged about once a second.
                            if ((loopTick % 100) == 0)
                            {
                                DebugLog($"underThreshold: mic={microphoneBytes}, loopback={loopbackBytes}, need>={threshold}");
                            }
                        }
                        

                        // 処理軽減のために10ms待機
                        try {
                            Thread.Sleep(10);
                        } catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                output = new Output
                {
                    type = "error",
                    data = "Unhandled exception in bufferMonitorThread: " + ex.ToString()
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);
                DebugLog("bufferMonitorThread: exception: " + ex.Message);
                Environment.Exit(5);
            }
        });

            bufferMonitorThread.Start();

            // 音声取込停止コマンドを標準入力で受け付けるスレッド
            var commandThread = new Thread(() =>
            {
                // Reads the remaining stdin lines as case-insensitive commands. End of input is
                // handled like stop but without the notice, so closing the pipe also ends
                // recognition through the normal shutdown in Main. An exception here exits with
                // code 6.
                Output output; string outputJson;
                try
                {
                    while (true)
                    {
                        string? consoleReadLine = Console.ReadLine();
                        if (consoleReadLine == null)
                        {
                            DebugLog("stdin closed: command listener exit");
                            cancellationTokenSource.Cancel();
                            break;
                        }

                        if (consoleReadLine.ToLower() == "stop")
                        {
                            // The main thread then pauses feeding, which finalizes the last
                            // utterance, reports usage, disconnects, closes the WAV file and
                            // exits with code 0.
                            cancellationTokenSource.Cancel();

                            output = new Output
                            {
                                type = "info",
                                data = "文字起こし終了"
                            };
                            outputJson = Serialize(output);
                            Console.WriteLine(outputJson);

                            DebugLog("command: stop -> cancel");
                            // After stop the loop ends, so later stdin lines are no longer read.
                            break;
                        }
                        else if (consoleReadLine.ToLower() == "pause")
                        {
                            // isPaused is set before the captures stop, so the monitor thread
                            // stops reading first. Buffered audio is kept and mixed after resume.
                            // The recognizer connection and its feed stay open while nothing is
                            // sent.
                            isPaused = true;
                            micWaveIn.StopRecording();
                            loopbackWaveIn.StopRecording();
                            output = new Output
                            {
                                type = "info",
                                data = "録音が一時停止されました"
                            };
                            outputJson = Serialize(output);
                            Console.WriteLine(outputJson);

                            DebugLog("command: pause -> recording stopped");

                        }
                        else if (consoleReadLine.ToLower() == "resume")
                        {
                            // 録音中のStartRecordingは例外になるので、一時停止中のときだけ再開する
                            if (isPaused)
                            {
                                isPaused = false;
                                micWaveIn.StartRecording();
                                loopbackWaveIn.StartRecording();
                            }
                            // The notice is printed even when recording was not paused, so a
                            // repeated resume reports success without restarting anything.
                            output = new Output
                            {
                                type = "info",
                                data = "録音が再開されました"
                            };
                            outputJson = Serialize(output);
                            Console.WriteLine(outputJson);

                            DebugLog("command: resume -> recording started");


                        }
                        // TS側が拾えるようにデバイス変更情報も用意しておく
                        else if (consoleReadLine.ToLower() == "device_changed")
                        {
                            // Exits at once with code 7, the same code as a change detected by the
                            // watcher, without going through the shutdown sequence in Main.
                            DebugLog("command: device_changed (Exit Code 7) ");
                            // TS側が拾えるようにデバイス変更情報も用意しておく
                            Environment.Exit(7);
                        }
                        else
                        {
                            // Unknown lines are only logged, so a mistyped command does not stop
                            // the process.
                            DebugLog("command: unknown '" + consoleReadLine + "'");
                        }
                    }
                }
                catch (Exception ex)
                {
                    output = new Output
                    {
                        type = "error",
                        data = "Unhandled exception in command listener thread: " + ex.ToString()
                    };
                    outputJson = Serialize(output);
                    Console.WriteLine(outputJson);
                    DebugLog("commandThread: exception: " + ex.Message);                    
                    Environment.Exit(6);
                }
            });

            // As a background thread it cannot keep the process alive while blocked in ReadLine.
            // Main waits on the token and never joins this thread.
            commandThread.IsBackground = true;
            commandThread.Start();


            // 停止要求が来るまで待機
            cancellationTokenSource.Token.WaitHandle.WaitOne();

            // バッファ監視スレッドが終了するのを待機
            bufferMonitorThread.Join();

            // --- Amivoice終了処理 --- 音声認識終了
            bool feedPaused = wrp.feedDataPause();

            // 最後の発話の確定結果まで含めて使用時間を報告する
            ReportUsage(null);
            // Disposing the timer stops further 10-minute reports now that the final duration line
            // has been written.
            usageReportTimer?.Dispose();
            // If pausing the feed fails, the last message is printed and the process exits with
            // code 1, before disconnecting, stopping capture or closing the WAV file.
            if (!feedPaused)
            {
                output = new Output
                {
                    type = "info",
                    data = wrp.getLastMessage()
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);

                output = new Output
                {
                    type = "info",
                    data = "WebSocket 音声認識サーバへの音声データの送信に失敗しました!"
                };
                outputJson = Serialize(output);
                Console.WriteLine(outputJson);

                DebugLog("wrp.feedDataPause: failed, last='" + wrp.getLastMessage() + "'");

                Environment.Exit(1);
            }

            // Amivoice 常時接続を解除
            wrp.disconnect();
            // Recording stops only after the disconnect. The monitor thread has already exited, so
            // anything captured from here on is never read.
            DebugLog("wrp.disconnect: done");

            // 音声録音を終了
            micWaveIn.StopRecording();
            loopbackWaveIn.StopRecording();
            DebugLog("recording stopped: mic+loopback");
            // Disposing the writer finalizes the WAV file. This is the only path in Main that
            // closes it.
            writer?.Dispose();

            if (writer != null)
            {
                DebugLog("WaveFileWriter disposed");
            }

            // バッファ、音声入力を初期化する。
            (IWaveIn micWaveIn, IWaveIn loopbackWaveIn, BufferedWaveProvider micBufferedWaveProvider, BufferedWaveProvider loopbackBufferedWaveProvider, MixingWaveProvider32 mixer) 
                InitBuffers(bool waveInFallback)
            {
                // Builds the whole capture chain. It creates a microphone capture (WASAPI on the
                // resolved device, or WaveInEvent on the default device in fallback) and a WASAPI
                // loopback capture, each with its own BufferedWaveProvider filled by
                // onDataAvailable, plus a mixer over both after conversion to 16 kHz mono float.
                // Recording starts only after every handler is attached. On any exception both
                // captures are disposed and the exception is rethrown.
                IWaveIn? micWaveIn = null;
                IWaveIn? loopbackWaveIn = null;
                try { 

                    // --- マイク(外部マイク)入力の録音設定 ---
                    // 録音時の設定(マイク)
                    if (waveInFallback)
                    {
                        // The fallback microphone asks for 16 kHz mono float directly, so
                        // ConvertTo16kMonoFloat later needs neither a downmix nor resampling for
                        // it.
                        Output output = new Output
                        {
                            type = "info",
                            data = "[AUDIO] waveInフォールバックでマイクを初期化します（既定デバイス固定）"
                        };
                        string outputJson = Serialize(output);
                        Console.WriteLine(outputJson);

                        // 旧実装: 常に既定デバイス
                        micWaveIn = new WaveInEvent
                        {
                            WaveFormat = NAudio.Wave.WaveFormat.CreateIeeeFloatWaveFormat(16000, 1)
                        };

                        // 録音失敗時にイベントハンドラを設定する
                        micWaveIn.RecordingStopped += (s, e) =>
                        {
                            if (e.Exception != null)
                            {
                                Output output = new Output
                                {
                                    type = "warn",
                                    data = $"[AUDIO] waveInマイクが停止しました: {e.Exception.Message}"
                                };

                                string outputJson = Serialize(output);
                                Console.WriteLine(outputJson);
                            }
                        };

                        // 既定デバイスのIDを取得する
                        try
                        {
                            var defForId = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Console);
                            // The fallback records the current default device ID, which
                            // AudioDeviceWatcher receives as the mic in use. If the lookup
                            // fails, the marker "wavein-default" is stored instead.
                            actualMicId = defForId.ID;
                            isMicResolvedDeviceExternal = IsExternalDevice(defForId);
                        }
                        catch (Exception ex)
                        {
                            DebugLog("waveInFallback: default mic id fetch failed: " + ex.Message);
                            actualMicId = "wavein-default";
                            isMicResolvedDeviceExternal = false;
                        }                    
                    }
                    else
                    {
                        // --- マイク(外部マイク)入力の録音設定 ---
                        // 録音時の設定(マイク)
                        try
                        {
                            // 明示してから作る
                            var dev = ResolveDevice(enumerator, DataFlow.Capture, inputDeviceId);
                            // If resolving or opening the chosen device throws, the catch records
                            // from the default capture device instead. actualMicId keeps the
                            // resolved ID when only the WasapiCapture constructor failed, and
                            // stays empty when resolving itself failed.
                            isMicResolvedDeviceExternal = IsExternalDevice(dev);
                            actualMicId = dev.ID;
                            micWaveIn = new WasapiCapture(dev);
                        }
                        catch (Exception ex)
                        {
                            DebugLog("Failed to initialize mic WasapiCapture with specified device. Error: " + ex.Message);
                            micWaveIn = new WasapiCapture();
                        }

                        // Wasapi初期化のログは出してよい（1回のみ）
                        {
                            // A WASAPI capture uses a format taken from the device, so the channel
                            // count and rate vary. This line reports them once, and
                            // ConvertTo16kMonoFloat adapts them before mixing.
                            Output output = new Output
                            {
                                type = "info",
                                data = $"[AUDIO] マイク初期化(WASAPI): Ch={micWaveIn!.WaveFormat.Channels}, Rate={micWaveIn.WaveFormat.SampleRate}Hz"
                            };
                            string outputJson = Serialize(output);
                            Console.WriteLine(outputJson);
                        }


                        // ① 録音失敗時にイベントハンドラを設定する
                        micWaveIn.RecordingStopped += (s, e) =>
                        {
                            // Only a stop that carries an exception is reported. The stops issued
                            // by pause and shutdown carry none and stay silent. The process keeps
                            // running, with no further data arriving from this capture.
                            if (e.Exception != null)
                            {
                                Output output = new Output
                                {
                                    type = "warn",
                                    data = $"[AUDIO] マイクキャプチャが停止しました: {e.Exception.GetType().Name}: {e.Exception.Message}"
                                };

                                string outputJson = Serialize(output);
                                Console.WriteLine(outputJson);
                            }
                        };
                    }

                    // 同質なバッファを使って混合
                    var micBufferedWaveProvider = new BufferedWaveProvider(micWaveIn!.WaveFormat)
                    {
                        BufferLength = SafeBufferLength(micWaveIn.WaveFormat, 1800),
                        ReadFully = false
                    };

                    // Each capture writes into its own buffer in its native format. The buffer
                    // holds 1800 seconds sized from that format, capped at 256 MB.
                    micWaveIn.DataAvailable += (s, e) => onDataAvailable(micBufferedWaveProvider, s, e);

                    // --- ループバック(システム音声)入力の録音設定 ---
                    // Windows OS、ゲーム、会議などから出力されている音声を拾う。
                    try
                    {
                        // 明示してから作る
                        var dev = ResolveDevice(enumerator, DataFlow.Render, outputDeviceId);
                        // ここに外部接続用のデバイスかどうかを判定する。
                        isLoopResolvedDeviceExternal = IsExternalDevice(dev);
                        actualLoopId = dev.ID;
                        // Loopback capture records what the chosen render device plays. A failure
                        // falls back to the default render device, and actualLoopId is set as for
                        // the microphone.
                        loopbackWaveIn = new WasapiLoopbackCapture(dev);
                    }
                    catch (Exception ex)
                    {
                        DebugLog("Failed to initialize loopback WasapiCapture with specified device. Error: " + ex.Message);
                        loopbackWaveIn = new WasapiLoopbackCapture();
                    }
                    {
                        Output output = new Output
                        {
                            type = "info",
                            data = $"[AUDIO] ループバック初期化: Ch={loopbackWaveIn!.WaveFormat.Channels}, Rate={loopbackWaveIn.WaveFormat.SampleRate}Hz"
                        };
                        string outputJson = Serialize(output);
                        Console.WriteLine(outputJson);
                    }


                    // ② 録音失敗時のイベントハンドラを設定する
                    loopbackWaveIn.RecordingStopped += (s, e) =>
                    {
                        if (e.Exception != null)
                        {
                            Output output = new Output
                            {
                                type = "warn",
                                data = $"[AUDIO] ループバックキャプチャが停止しました: {e.Exception.GetType().Name}: {e.Exception.Message}"
                            };

                            string outputJson = Serialize(output);
                            Console.WriteLine(outputJson);
                        }
                    };

                    // 同質なバッファを使って混合
                    var loopbackBufferedWaveProvider = new BufferedWaveProvider(loopbackWaveIn!.WaveFormat)
                    {
                        BufferLength = SafeBufferLength(loopbackWaveIn.WaveFormat, 1800),
                        ReadFully = false
                    };

                    loopbackWaveIn.DataAvailable += (s, e) => onDataAvailable(loopbackBufferedWaveProvider, s, e);

                    // The mixer's Read adds the two converted 16 kHz mono streams sample by
                    // sample, so the combined value can exceed the ±1.0 range of either input.
                    var mixer = new MixingWaveProvider32();
                    // MixingWaveProvider32は32 float PCMをサポートし、入力データ形式は同じフォーマットである必要があります
                    // マイク、ループバックともに16kHzモノラルへ変換してから混合します
                    mixer.AddInputStream(ConvertTo16kMonoFloat(micBufferedWaveProvider));
                    mixer.AddInputStream(ConvertTo16kMonoFloat(loopbackBufferedWaveProvider));

                    // 録音開始
                    micWaveIn!.StartRecording();
                    // Capture starts only after the DataAvailable and RecordingStopped handlers
                    // are attached, so no early block or stop event is missed.
                    loopbackWaveIn.StartRecording();

                    return (micWaveIn, loopbackWaveIn, 
                        micBufferedWaveProvider, loopbackBufferedWaveProvider, 
                        mixer
                        );
                }
                catch
                {
                    // 途中失敗時の後片付け（主に Wasapi 側）
                    try { micWaveIn?.Dispose(); } catch { }
                    // Each capture is disposed if it was created, ignoring dispose errors. throw;
                    // then rethrows the original exception to Main's fallback or outer catch.
                    try { loopbackWaveIn?.Dispose(); } catch { }
                    throw;
                }
            }
        }
        catch (Exception ex)
        {
            Output output = new Output
            {
                type = "error",
                data = ex.ToString()
            };
            string outputJson = Serialize(output);
            Console.WriteLine(outputJson);
            DebugLog("fatal: " + ex.Message);
            Environment.Exit(1);
        }

        // Reached only when the try block completes after a normal stop. This closing notice is
        // the last line before exit code 0.
        Output output2 = new Output
        {
            type = "info",
            data = "Amivoice終了"
        };
        Console.WriteLine(Serialize(output2));

        Environment.Exit(0);
    }

        /// <summary>
        /// 送信する音声データから音量を計算する。
        /// 無音が続く場合は間引いてログを出す。
        /// </summary>
        private static void ProcessAudioData(byte[] pcm)
        {
            // Stores the RMS of the mixed 16-bit block in currentVolume, which is attached to
            // debug, partial and result lines. It reflects microphone and loopback together.
            currentVolume = CalculateRMSVolume(pcm);

            // 微小値では実務上の無音状態と変わらないので、その程度は一つにまとめて テキスト側のログを抑制する。

            if (currentVolume <= 0.0005) // 閾値は環境に応じて調整
            {
                // With blocks of about 128 ms, the streak is logged every 50 blocks, roughly every
                // 6.4 seconds of near-silence. The recovery line appears only after a streak of at
                // least 50.
                ++_zeroVolStreak;
                if ((_zeroVolStreak % 50) == 0)
                {
                    // まだほとんどゼロ（大部分のゼロ=無音が発生している）
                    DebugLog($"volume.zero.streak={_zeroVolStreak}");
                }
            }
            else
            {
                // 無音が続いた後に音を観測したら一度だけ出す
                if (_zeroVolStreak >= 50)
                {
                    DebugLog($"volume.recovered after zero.streak={_zeroVolStreak}, vol={currentVolume:F6}");
                }
                _zeroVolStreak = 0;
            }
        }

    /// <summary>
    /// 録音データの音量値を計算
    /// </summary>
    /// <param name="pcm"></param>
    /// <returns></returns>
    private static double CalculateRMSVolume(byte[] pcm)
        => AudioFormatHelper.CalcRmsVolume(pcm, pcm.Length);

    /// <summary>
    /// 入力フォーマットを16kHzのモノラル（1ch）のWaveProviderに変更する。
    /// ミキサーに投入する前にフォーマットを統一するために使用している。
    /// </summary>
    /// <param name="provider"></param>
    /// <returns></returns>
    private static IWaveProvider ConvertTo16kMonoFloat(IWaveProvider provider)
    {
        // ToSampleProvider turns PCM or float input into float samples. Channels are mixed to mono
        // first and the rate is converted afterwards, so the resampler handles a single channel.
        // Example: a 48 kHz stereo loopback becomes 48 kHz mono, then 16 kHz mono with a third of
        // the samples.
        var sampleProvider = provider.ToSampleProvider();
        if (sampleProvider.WaveFormat.Channels > 1)
        {
            // Only sources with more than two channels are announced; stereo is downmixed
            // silently.
            if (sampleProvider.WaveFormat.Channels > 2)
            {
                Output output = new Output
                {
                    type = "info",
                    data = $"[AUDIO] {sampleProvider.WaveFormat.Channels}chソースをモノラルへダウンミックスします"
                };
                string outputJson = Serialize(output);
                Console.WriteLine(outputJson);                
            }

            sampleProvider = new MultiChannelToMonoSampleProvider(sampleProvider);
        }
        if (sampleProvider.WaveFormat.SampleRate != 16000)
        {
            sampleProvider = new WdlResamplingSampleProvider(sampleProvider, 16000);
        }
        // ToWaveProvider presents the samples as IEEE float again, the single format both mixer
        // inputs share.
        return sampleProvider.ToWaveProvider();
    }

    /// <summary>
    /// Float32 を Int16 PCM に変換する。範囲外の値はクリップする。
    /// </summary>
    private static byte[] ConvertFloat32ToInt16(byte[] input, int length)
    {
        // Each 4-byte float becomes a 2-byte sample: 8192 bytes give 4096. A length of 8190 would
        // give 4094, dropping the trailing partial sample.
        byte[] buffer16 = new byte[length / 4 * 2]; // Float32 = 4バイト
        AudioFormatHelper.Float32ToInt16(input, length, buffer16);
        return buffer16;
    }

// 使用時間を確認するために使用
private static void ReportUsage(object? state)
{
    // Called by the timer every 10 minutes, and directly on shutdown and on a device change.
    // Seconds are truncated, so 125,900 ms of finalized speech prints "125". Nothing is printed
    // until some speech has been finalized.
    if (totalDurationMillis > 0)
    {
        long usedSeconds = totalDurationMillis / 1000;
        Output output = new Output
        {
            type = "duration",
            data = usedSeconds.ToString()
        };
        string outputJson = Program.Serialize(output);
        Console.WriteLine(outputJson);

        DebugLog($"usage.seconds={usedSeconds}");
    }
    else
    {
        DebugLog("usage.seconds=0 (no finalized results yet)");
    }
}

#region "events"

    /// <summary>
    /// Amivoiceの発話開始のイベント
    /// </summary>
    /// <param name="startTime"></param>
    public void utteranceStarted(int startTime) 
    {
        // Called by the recognizer through the listener registered in Main; the start position is
        // only logged.
        DebugLog($"wrp.utteranceStarted: start={startTime}");
    }

    /// <summary>
    /// Amivoiceの発話終了のイベント
    /// </summary>
    /// <param name="endTime"></param>
    public void utteranceEnded(int endTime) 
    {        
        // Only logged. Usage is counted from the times in the finalized result, not from this
        // event.
        DebugLog($"wrp.utteranceEnded: end={endTime}");
    }

    /// <summary>
    /// Amivoiceの結果発生のイベント
    /// </summary>
    public void resultCreated() 
    {
        DebugLog("wrp.resultCreated");        
    }

    /// <summary>
    /// Amivoiceの結果更新のイベント
    /// 認識された音声データをパースして音声テキストをPartialで渡す。
    /// </summary>
    /// <param name="result"></param>
    public void resultUpdated(string result) 
    {
        // Interim text goes out as a "partial" line carrying the volume of the most recent block.
        // A result without a usable text field is only logged.
        var text = ExtractText(result);
        if (text != null)
        {
            Output output = new Output
            {
                type = "partial",
                data = text,
                volume = currentVolume
            };
            string outputJson = Serialize(output);
            Console.WriteLine(outputJson); 
        }else
        {
            DebugLog("wrp.resultUpdated: text==null (no partial text)");
        }
    }
    
    /// <summary>
    /// Amivoiceの結果確定のイベント
    /// 
    /// 発話区間の時間を使用時間として合算し、確定した音声テキストを渡す。
    /// </summary>
    /// <param name="result"></param>
    public void resultFinalized(string result)
    {

        // 発話区間時間の生成
        try
        {

            // Only the first element of results is used for timing: endtime minus starttime,
            // floored at zero, is added to the usage total. Example: starttime 1200 and endtime
            // 3450 add 2250 ms. A result without results, or whose first entry lacks either time,
            // adds nothing.
            using var jsondoc = JsonDocument.Parse(result);
            var root = jsondoc.RootElement;

            if (root.TryGetProperty("results", out var results) && results.GetArrayLength() > 0)
            {
                var first = results[0];
                if (first.TryGetProperty("starttime", out var stEl)
                    && first.TryGetProperty("endtime", out var etEl))
                {
                    long st = stEl.GetInt64();
                    long et = etEl.GetInt64();
                    long dur = Math.Max(0, et - st);
                    totalDurationMillis += dur;

                    DebugLog($"wrp.finalized: st={st}, et={et}, dur={dur}, totalMs={totalDurationMillis}");
                }
            }
        }
        catch (JsonException ex)
        {
            
            // A parse failure is reported but does not stop the text from being sent, because
            // ExtractText scans the raw string rather than the parsed document.
            Output output = new Output
            {
                type = "error",
                data = "JSON parse error in resultFinalized: " + ex.Message
            };
            string outputJson = Serialize(output);
            Console.WriteLine(outputJson); 

            DebugLog("wrp.finalized: JSON parse error: " + ex.Message);
        }

        // The final text goes out as a "result" line whether or not its timing was counted.
        var text = ExtractText(result);
        if (text != null)
        {
            Output output = new Output
            {
                type = "result",
                data = text,
                volume = currentVolume
            };
            string outputJson = Serialize(output);
            Console.WriteLine(outputJson); 
        }
        else
        {
            DebugLog("wrp.finalized: text==null (no final text)");
        }
    }

    /// <summary>
    /// Amivoiceからの通知(成功・接続・エラーなど)を処理する
    /// </summary>
    /// <param name="eventId"></param>
    /// <param name="eventMessage"></param>
    public void eventNotified(int eventId, string eventMessage) {
        // The event ID is logged both as a character and as its number.
        DebugLog($"wrp.eventNotified: id={(char)eventId}({eventId}), msg='{eventMessage}'");
    }

    /// <summary>
    /// AmivoiceからのTRACE(経過観察) の処理
    /// </summary>
    /// <param name="message"></param>
    public void TRACE(string message) 
    {
        // Trace messages from the recognizer are passed through as debug lines.
        DebugLog("wrp.TRACE: " + message);        
    }


    /// <summary>
    /// Amivoice認識のテキストを文字列操作で解析して取り出す。
    /// 最後の "text" 項目の値をJSONエスケープを解除して返す。
    /// </summary>
    /// <param name="result"></param>
    /// <returns></returns>
    private string? ExtractText(string result) {
        // 最後の "text":"<CONTENT>" を見つける
        int textPosition = result.LastIndexOf(",\"text\":\"");
        // Scans the raw result string instead of parsing JSON. It starts after the last occurrence
        // of the nine characters ,"text":" (comma, quoted key and opening quote), so a text field
        // with no comma before it is not found. Returns null when no such field exists.
        if (textPosition == -1) return null;
        
        // 開始引用符（"）の直後までスキップ
        textPosition += 9;
        
        // 終了引用符（"）が来たら止める。
        int contentLen = result.Length;
        // The collected text is built here one decoded character at a time.
        StringBuilder contentBuff = new StringBuilder();
        // Characters are read until the closing quote. A value of 0 marks the end of the input, so
        // a string that ends without a closing quote returns the text collected so far instead of
        // null.
        for (int chContent = (textPosition < contentLen) ? result[textPosition++] : 0   /* dummy for fors */;
             chContent != 0; // 0 is EOF
             chContent = (textPosition < contentLen) ? result[textPosition++] : 0)
        {
            // 終了引用符は認識完了を意味する
            if (chContent == '\"') break;    
            
            if (chContent =='\\') { // エスケープシーケンスはエスケープした文字１つを読み取る
                /* \ */ chContent = (textPosition < contentLen) ? result[textPosition++] : 0;
                if (chContent == 0) return null;

                switch (chContent)
                {                            
                    case '\"':
                    case '\\':
                    case '/': contentBuff.Append((char)chContent); break;
                    case 'b': /* back space */ break;
                    case 'f': /* form field */ break;
                    case 'n': /* new line */ break;
                    case 'r': /* carriage ret */ break;
                    case 't': /* horz. tab */ break;
                    case 'u': /* non-ascii */ 
                        {
                            // \uHHHH で UTF-16 のコード単位を表す仕様。
                        // 4桁の16進数コードで持ち込まれる
                        int chHEX1 = (textPosition < contentLen) ? result[textPosition++] : 0;
                        // Each hex digit becomes its value: '0' to '9' subtract '0', 'A' to 'F'
                        // subtract 55 ('A' minus 10) and 'a' to 'f' subtract 87, so 'C' (67)
                        // becomes 12. A non-hex character, or a digit missing at the end of the
                        // string, makes the whole result null.
                        int chHEX2 = (textPosition < contentLen) ? result[textPosition++] : 0;
                        int chHEX3 = (textPosition < contentLen) ? result[textPosition++] : 0;
                        int chHEX4 = (textPosition < contentLen) ? result[textPosition++] : 0;
                        
                        // char to hex
                        if ('0' <= chHEX1 && chHEX1 <= '9') chHEX1 -= '0';
                        else if ('A' <= chHEX1 && chHEX1 <= 'F') chHEX1 -= 'A' - 10;
                        else if ('a' <= chHEX1 && chHEX1 <= 'f') chHEX1 -= 'a' - 10;
                        else chHEX1 = -1;
                            
                        if ('0' <= chHEX2 && chHEX2 <= '9') chHEX2 -= '0';
                        else if ('A' <= chHEX2 && chHEX2 <= 'F') chHEX2 -= 'A' - 10;
                        else if ('a' <= chHEX2 && chHEX2 <= 'f') chHEX2 -= 'a' - 10;
                        else chHEX2 = -1;
                            
                        if ('0' <= chHEX3 && chHEX3 <= '9') chHEX3 -= '0';
                        else if ('A' <= chHEX3 && chHEX3 <= 'F') chHEX3 -= 'A' - 10;
                        else if ('a' <= chHEX3 && chHEX3 <= 'f') chHEX3 -= 'a' - 10;
                        else chHEX3 = -1;
                            
                        if ('0' <= chHEX4 && chHEX4 <= '9') chHEX4 -= '0';
                        else if ('A' <= chHEX4 && chHEX4 <= 'F') chHEX4 -= 'A' - 10;
                        else if ('a' <= chHEX4 && chHEX4 <= 'f') chHEX4 -= 'a' - 10;
                        else chHEX4 = -1;
                            
                        if (chHEX1 == -1 || chHEX2 == -1 || chHEX3 == -1 || chHEX4 == -1) return null;

                        // to C# UTF-16

                        contentBuff.Append((char)((chHEX1 << 12) | (chHEX2 << 8) | (chHEX3 << 4) | (chHEX4)));

                            break;
                        }

                        default: return null;
                    }
                    // continue skips the plain append below, because the escaped character has
                    // already been handled.
                    continue;
                }

                // Any other character, including raw non-ASCII text, is copied as is.
                contentBuff.Append((char)chContent);
            }

            // result from text
            return contentBuff.ToString();
        }
        #endregion
}
