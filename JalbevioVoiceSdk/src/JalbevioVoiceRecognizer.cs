/*
 * Wraps one XCWrapper speech recognizer for the lifetime of the process and turns its callbacks
 * into AppLog output. The constructor runs every setup step in a fixed order: Initialize,
 * listener, license data from assembly metadata, recognizer load, grammar, segmenter, filler
 * handling, then recognition mode. If either the load or the grammar step fails, it disposes
 * itself and throws. After that the caller brackets audio with StartFeeding and StopFeeding and
 * pushes PCM through Feed. Partial and accepted results are reduced to plain text and logged
 * together with the volume that the supplied delegate reports at that moment.
 */
using System;
using System.Linq;
using System.Reflection;
using JALBEVIO;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.Wave;

internal sealed class JalbevioVoiceRecognizer : IDisposable, IXCWrapperListener
{
    /// <summary>
    /// The one wrapper instance. Every public method delegates to it, and Dispose is the only place
    /// it is torn down.
    /// </summary>
    private readonly XCWrapper _xc;
    /// <summary>
    /// Called inside the result callbacks, not at construction, so each logged result carries
    /// whatever volume the caller's delegate returns when the engine reports it.
    /// </summary>
    private readonly Func<double> _getVolume;

    public JalbevioVoiceRecognizer(string licenseFileName, string resourceFileName, string segmenterBin, Func<double> getVolume)
    {
        _getVolume = getVolume;
        _xc = new XCWrapper();

        _xc.Initialize(true, "", "");
        _xc.SetListener(this);

        // サービスID/パスワードはアセンブリのメタデータから取得する
        var clientId = GetAssemblyMetadata("JalbevioVoiceServiceId");
        var password = GetAssemblyMetadata("JalbevioVoiceServicePassword");
        // Only whether both values are non-empty is logged, never the values. A missing attribute
        // yields "", which reports "なし".
        AppLog.Debug($"[AMIVOICE] Service ID/Password 埋め込み: {(clientId.Length > 0 && password.Length > 0 ? "あり" : "なし(開発用ライセンスのみ動作)")}");

        var setLicenseError = _xc.SetLicenseData(clientId, password, licenseFileName, null);
        // Only the length of the returned string is logged, and a null result logs as 0.
        AppLog.Debug($"[AMIVOICE] ライセンス設定結果: (長さ={setLicenseError?.Length ?? 0}文字)");

        if (!_xc.LoadRecognizer(resourceFileName))
        {
            // 呼び出し側は破棄できるオブジェクトを受け取らないので、ここで終了処理する
            Dispose();
            throw new InvalidOperationException($"認識エンジンの読み込みに失敗しました: {resourceFileName}");
        }

        AppLog.Debug($"[AMIVOICE] 認識エンジン読み込み完了: {resourceFileName}");
        AppLog.Debug($"[AMIVOICE] OperationMode = {_xc.GetOperationMode()}");

        // This failure path matches the load failure: it disposes first and then throws, so a
        // half-built instance is never handed back.
        if (!_xc.SetGrammars("-"))
        {
            Dispose();
            throw new InvalidOperationException("ディクテーショングラマの設定に失敗しました");
        }

        _xc.SetSegmenterType("G5");
        _xc.SetSegmenterProperties($"resourceFileName={segmenterBin} volumeMode=1");

        // A failure here is only a warning, and construction carries on.
        if (!_xc.SetKeepFillerToken(0))
        {
            AppLog.Warn("[AMIVOICE] SetKeepFillerToken(0) に失敗しました。フィラー単語が%付きで結果に残る可能性があります。");
        }

        // Recognition mode is switched on last, after segmenter and filler settings are in place.
        // The log line below reads the settings back to confirm what the wrapper accepted.
        _xc.SetMode(XCWrapper.MODE.Recognition);
        AppLog.Debug("[AMIVOICE] Segmenter = " + _xc.GetSegmenterType() + ", SegmenterProperties = " + _xc.GetSegmenterProperties());
    }

    /// <summary>
    /// FeedDataResume で認識エンジンへの音声データ供給を開始（再開）する。失敗時はエラーログを出して false を返す。
    /// </summary>
    public bool StartFeeding()
    {
        // Returns the wrapper's result unchanged. Program treats false as a start failure but
        // ignores it on resume.
        var ok = _xc.FeedDataResume(true, XCWrapper.AUDIO_FORMAT.LSB, 1);
        if (!ok)
        {
            AppLog.Error("[AMIVOICE] FeedDataResume に失敗しました");
        }
        return ok;
    }

    public void Feed(byte[] pcm, int count)
    {
        // Passes the first count bytes of pcm straight to the wrapper, without checking or copying
        // them.
        _xc.FeedData(pcm, count);
    }

    /// <summary>
    /// SDK内部に滞留中のデータ量（秒）のベストエフォート推定。16kHz/16bit mono = 32000バイト = 1秒。
    /// GetBufferedDataByteCount の失敗時は 0 を返す。
    /// </summary>
    public double BufferedSeconds()
    {
        // Example: 64000 buffered bytes / 32000.0 = 2.0 seconds. Any exception from the wrapper is
        // swallowed and reported as 0.
        try { return _xc.GetBufferedDataByteCount() / 32000.0; } catch { return 0; }
    }

    public bool StopFeeding()
    {
        // Unlike StartFeeding, the wrapper's result is returned without any logging.
        return _xc.FeedDataPause(false, true);
    }

    /// <summary>
    /// AssemblyMetadataAttribute から指定キーの文字列を取得する（存在しなければ空文字）。
    /// </summary>
    private static string GetAssemblyMetadata(string key)
    {
        // Looks only at attributes on this class's own assembly. The first attribute with a
        // matching key wins, and a missing key or a null Value both give "".
        return typeof(JalbevioVoiceRecognizer).Assembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute), false)
            .Cast<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == key)?.Value ?? "";
    }

    /// <summary>
    /// 認識結果文字列の先頭要素から表記部分を取り出す（区切り記号を除去）。
    /// </summary>
    private static string ParseWrittenText(string result)
    {
        var pieces = result.Split('\u0001');
        if (pieces.Length == 0)
        {
            return "";
        }

        return pieces[0].Replace("|", "").Replace("<->", "");
    }

    /// <summary>
    /// Partial hypotheses go to AppLog.Partial. Text that is empty after parsing is dropped, so
    /// nothing is logged for it.
    /// </summary>
    void IXCWrapperListener.ResultUpdated(string result)
    {
        var text = ParseWrittenText(result);
        if (!string.IsNullOrEmpty(text))
        {
            AppLog.Partial(text, _getVolume());
        }
    }

    /// <summary>
    /// Final results take the same parsing and empty check as partial ones, but are logged through
    /// AppLog.Result.
    /// </summary>
    void IXCWrapperListener.ResultAccepted(string result)
    {
        var text = ParseWrittenText(result);
        if (!string.IsNullOrEmpty(text))
        {
            AppLog.Result(text, _getVolume());
        }
    }

    void IXCWrapperListener.EventNotified(JALBEVIO.XCWrapper.RESULT_STATE id, string message)
    {
        // Only LicenseError is logged at error level. Every other event id is logged at debug
        // level, together with its message.
        if (id == JALBEVIO.XCWrapper.RESULT_STATE.LicenseError)
        {
            AppLog.Error($"[AMIVOICE] ライセンスエラー: {message}");
        }
        else
        {
            AppLog.Debug($"[AMIVOICE] イベント通知: {id} {message}");
        }
    }

    /// <summary>
    /// The remaining listener callbacks do nothing. They exist because the interface requires them.
    /// </summary>
    void IXCWrapperListener.Paused(int errorCode) { }
    void IXCWrapperListener.ResultCreated() { }
    void IXCWrapperListener.ResultRejected(string reason) { }
    void IXCWrapperListener.Resumed() { }
    void IXCWrapperListener.UtteranceEnded(long endTime) { }
    void IXCWrapperListener.UtteranceStarted(long startTime) { }
    void IXCWrapperListener.UtteranceTooLong() { }
    void IXCWrapperListener.UtteranceTooLoud() { }

    public void Dispose()
    {
        // Each teardown step sits in its own try so that one failure does not skip the rest. This
        // also lets Dispose run from the constructor's failure paths, where feeding never started.
        try
        {
            // Feeding is paused only when the wrapper reports itself active. After that come
            // unload, listener removal and Terminate, in that order.
            if (_xc.IsActive())
            {
                _xc.FeedDataPause(true, true);
            }
        }
        catch { }

        try { _xc.UnloadRecognizer(); } catch { }
        try { _xc.SetListener(null); } catch { }
        try { _xc.Terminate(); } catch { }
    }
}
