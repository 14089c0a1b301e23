/// <summary>
/// ホットスタンバイ待機中の通知（Outputと同じ小文字のプロパティ名）
/// </summary>
internal sealed class StandbyMessage
{
    /// <summary>
    /// Defaults to empty, so an unset value is an empty string, not null.
    /// </summary>
    public string type { get; set; } = "";
    public string data { get; set; } = "";
}
