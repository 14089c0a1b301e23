using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;

/// <summary>
/// 標準出力へ1行1JSON（Output形式: type/data/volume）でログを出す。
/// </summary>
internal static class AppLog
{
    // 全言語列を非エスケープ表示（PrintDeviceListJsonと同じ設定）
    private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
    {
        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
    };

    public static string Serialize(object value) => JsonSerializer.Serialize(value, Options);

    /// <summary>
    /// The null-forgiving operator only silences the nullable warning: Stopped, and Started given
    /// null, still put null into data.
    /// </summary>
    private static void Write(string type, string? data, double? volume = null)
        => Console.WriteLine(Serialize(new Output { type = type, data = data!, volume = volume }));

    public static void Debug(string message) => Write("debug", message);
    public static void Info(string message) => Write("info", message);
    public static void Warn(string message) => Write("warn", message);
    public static void Error(string message) => Write("error", message);
    public static void Started(string? message) => Write("started", message);
    public static void Stopped() => Write("stopped", null);
    public static void Partial(string text, double volume) => Write("partial", text, volume);
    public static void Result(string text, double volume) => Write("result", text, volume);
}
