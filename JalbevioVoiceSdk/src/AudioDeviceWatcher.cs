/*
 * Watches Windows audio endpoint notifications through NAudio's IMMNotificationClient and decides
 * when the current capture setup should be rebuilt. It compares each notification against values
 * fixed at construction: the mic and loopback settings, the IDs of the devices actually in use,
 * and whether those devices were external. Each condition is reported by passing an
 * InvalidOperationException to the callback, which describes the event rather than a failure of
 * the watcher. Reported conditions are loss or removal of an active device, an external device
 * becoming active while the setting is "external", a configured device appearing, and a change of
 * the Console-role default under "sysdefault".
 */
using System;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

internal sealed class AudioDeviceWatcher : IMMNotificationClient
{
    /// <summary>
    /// Receives every restart-worthy condition; the exception message carries the device ID that
    /// triggered it.
    /// </summary>
    private readonly Action<Exception> _onError;
    /// <summary>
    /// Mic setting: "external", "sysdefault", or any other text, which is matched as a
    /// case-insensitive substring of device IDs.
    /// </summary>
    private readonly string _configMic;
    private readonly string? _activeMicId;
    private readonly bool _isActiveMicExternal;
    private readonly string _configLoop;
    private readonly string? _activeLoopId;
    private readonly bool _isActiveLoopExternal;

    public AudioDeviceWatcher(Action<Exception> onError, string configMic, string? activeMicId, bool isActiveMicExternal, string configLoop, string? activeLoopId, bool isActiveLoopExternal)
    {
        _onError = onError;
        _configMic = configMic;
        _activeMicId = activeMicId;
        _isActiveMicExternal = isActiveMicExternal;
        _configLoop = configLoop;
        _activeLoopId = activeLoopId;
        _isActiveLoopExternal = isActiveLoopExternal;
    }

    /// <summary>
    /// Case-insensitive match against either active ID; a null active ID never equals a non-null
    /// deviceId.
    /// </summary>
    private bool IsActiveDevice(string deviceId)
    {
        return string.Equals(deviceId, _activeMicId, StringComparison.OrdinalIgnoreCase) ||
               string.Equals(deviceId, _activeLoopId, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Opens its own enumerator per call and treats a device as external when its friendly name
    /// contains "USB" or "Bluetooth", ignoring case; any failure, such as an ID that no longer
    /// resolves, yields false so a notification handler never throws from here.
    /// </summary>
    private bool CheckIsExternal(string deviceId)
    {
        try
        {
            using var en = new MMDeviceEnumerator();
            var dev = en.GetDevice(deviceId);
            string name = dev.FriendlyName;
            return name.IndexOf("USB", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   name.IndexOf("Bluetooth", StringComparison.OrdinalIgnoreCase) >= 0;
        }
        catch
        {
            return false;
        }
    }

    public void OnDeviceStateChanged(string deviceId, DeviceState newState)
    {
        // デバイスが明示的に外された/無効化されたとき: アクティブなデバイスなら
        if (newState == DeviceState.Disabled ||
            newState == DeviceState.NotPresent ||
            newState == DeviceState.Unplugged)
        {
            // Loss of an inactive device is ignored, and the method returns either way so lost
            // devices never reach the reconnection checks below.
            if (IsActiveDevice(deviceId))
            {
                _onError(new InvalidOperationException($"Active device lost. ID: {deviceId}, State: {newState}"));
            }
            return;
        }

        AppLog.Debug($"[DEV] 状態変化: id={deviceId}, state={newState}");
        // 外部がつながったとき、configが"external"ならば強制キャプチャに戻す
        if (newState == DeviceState.Active)
        {
            if (string.Equals(_configMic, "external"))
            {
                if (!_isActiveMicExternal)
                {
                    // Example: setting "external", active mic built in, a USB headset turns
                    // Active; its name contains "USB", so the headset's ID is reported.
                    if (CheckIsExternal(deviceId))
                    {
                        _onError(new InvalidOperationException("External mic connected. Returning to: " + deviceId));
                        return;
                    }
                }
            }
            else if (!string.Equals(_configMic, "sysdefault"))
            {
                // 指定デバイスが現れて、今いるデバイスが違う場合
                if (!_activeMicId!.Contains(_configMic, StringComparison.OrdinalIgnoreCase) &&
                    deviceId.Contains(_configMic, StringComparison.OrdinalIgnoreCase))
                {
                    _onError(new InvalidOperationException("Configured mic connected: " + deviceId));
                    return;
                }
            }

            // Same three-way rule as the mic, reached only when no mic condition returned first.
            if (string.Equals(_configLoop, "external", StringComparison.OrdinalIgnoreCase))
            {
                if (!_isActiveLoopExternal)
                {
                    if (CheckIsExternal(deviceId))
                    {
                        _onError(new InvalidOperationException("External speaker connected. Returning to: " + deviceId));
                        return;
                    }
                }
            }
            else if (!string.Equals(_configLoop, "sysdefault", StringComparison.OrdinalIgnoreCase))
            {
                if (!_activeLoopId!.Contains(_configLoop, StringComparison.OrdinalIgnoreCase) &&
                    deviceId.Contains(_configLoop, StringComparison.OrdinalIgnoreCase))
                {
                    _onError(new InvalidOperationException("Configured speaker connected: " + deviceId));
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Arrivals are ignored here; a new device is judged only once it reaches the Active state.
    /// </summary>
    public void OnDeviceAdded(string pwstrDeviceId)
    {
    }
    /// <summary>
    /// Removal of any device not in use is ignored.
    /// </summary>
    public void OnDeviceRemoved(string deviceId)
    {
        if (IsActiveDevice(deviceId))
        {
            _onError(new InvalidOperationException("Active device removed: " + deviceId));
            AppLog.Debug("[DEV] 削除: id=" + deviceId);
        }
    }

    // デフォルト変更時は、現在のコンテキスト(コンソールロール)が指し示す既定デバイスが、今アクティブなデバイスと異なるならリセット
    public void OnDefaultDeviceChanged(DataFlow flow, Role role, string? defaultDeviceId)
    {
        // Windows can raise one notification per role for a single change; reacting to Console
        // only limits this to one report.
        if (role != Role.Console) return; // 監視はコンソールロール限定

        if (flow == DataFlow.Capture && string.Equals(_configMic, "sysdefault"))
        {
            // Only meaningful under "sysdefault"; e.g. the default capture endpoint switches to
            // another mic whose ID differs from the active one, so a rebuild is requested.
            if (!string.Equals(defaultDeviceId, _activeMicId))
            {
                AppLog.Debug($"[DEV] 既定デバイス変更: flow={flow}, role={role}, id={defaultDeviceId}");
                _onError(new InvalidOperationException("System default Mic changed to: " + defaultDeviceId));
            }
        }
        else if (flow == DataFlow.Render && string.Equals(_configLoop, "sysdefault"))
        {
            if (!string.Equals(defaultDeviceId, _activeLoopId))
            {
                AppLog.Debug($"[DEV] 既定デバイス変更: flow={flow}, role={role}, id={defaultDeviceId}");
                _onError(new InvalidOperationException("System default Speaker changed to: " + defaultDeviceId));
            }
        }
    }

    public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
    {
        // Property changes are only logged and never trigger a rebuild.
        AppLog.Debug($"[DEV] プロパティ変更: id={pwstrDeviceId}, key={key}");
    }
}
