// Stand-in for Windows Core Audio (the NAudio.Wasapi / NAudio.WinMM types the programs call), used off Windows.
// Devices are WAV files in the folder named by the environment variable AUDIO_DEVICES_DIR:
// capture/*.wav are microphones, render/*.wav speakers (captured as loopback). A capture plays its
// file in real time, then silence; adding or removing files raises the device notifications.
using System.Diagnostics;
using System.Runtime.InteropServices;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace NAudio.CoreAudioApi
{
    public enum DataFlow { Render, Capture, All }

    public enum Role { Console, Multimedia, Communications }

    [Flags]
    public enum DeviceState { Active = 1, Disabled = 2, NotPresent = 4, Unplugged = 8, All = 15 }

    public struct PropertyKey
    {
        public Guid formatId;
        public int propertyId;
    }

    public class AudioClient
    {
        private readonly string _path;
        internal AudioClient(string path) => _path = path;

        public WaveFormat MixFormat
        {
            get
            {
                using var reader = new WaveFileReader(_path);
                return reader.WaveFormat;
            }
        }
    }

    public class MMDevice
    {
        internal MMDevice(string id, string path)
        {
            ID = id;
            FilePath = path;
            AudioClient = new AudioClient(path);
        }

        internal string FilePath { get; }
        public string ID { get; }
        /// <summary>
        /// The name here is the file name without extension, whereas Windows takes it from the
        /// device's property store.
        /// </summary>
        public string FriendlyName => Path.GetFileNameWithoutExtension(FilePath);
        public DeviceState State => File.Exists(FilePath) ? DeviceState.Active : DeviceState.NotPresent;
        public AudioClient AudioClient { get; }
    }

    public class MMDeviceEnumerator : IDisposable
    {
        private readonly List<IMMNotificationClient> _clients = new();
        private Timer? _poll;
        private Dictionary<DataFlow, List<string>> _seen = new();

        private static List<MMDevice> Devices(DataFlow flow)
        {
            if (flow == DataFlow.All) return Devices(DataFlow.Render).Concat(Devices(DataFlow.Capture)).ToList();
            string folder = flow == DataFlow.Capture ? "capture" : "render";
            string dir = Path.Join(Environment.GetEnvironmentVariable("AUDIO_DEVICES_DIR") ?? "", folder);
            if (!Directory.Exists(dir)) return new List<MMDevice>();
            return Directory.GetFiles(dir, "*.wav")
                .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal)
                .Select(f => new MMDevice(folder + "/" + Path.GetFileNameWithoutExtension(f), f))
                .ToList();
        }

        private static List<string> Ids(DataFlow flow) => Devices(flow).Select(d => d.ID).ToList();

        public IEnumerable<MMDevice> EnumerateAudioEndPoints(DataFlow dataFlow, DeviceState dwStateMask)
            => (dwStateMask & DeviceState.Active) != 0 ? Devices(dataFlow) : new List<MMDevice>();

        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role)
            => Devices(dataFlow).FirstOrDefault() ?? throw new COMException("Element not found.", unchecked((int)0x80070490));

        public MMDevice GetDevice(string id)
            => Devices(DataFlow.All).FirstOrDefault(d => d.ID == id) ?? throw new COMException("Element not found.", unchecked((int)0x80070490));

        public int RegisterEndpointNotificationCallback(IMMNotificationClient client)
        {
            lock (_clients)
            {
                _clients.Add(client);
                if (_poll == null)
                {
                    _seen = new() { [DataFlow.Capture] = Ids(DataFlow.Capture), [DataFlow.Render] = Ids(DataFlow.Render) };
                    // This stub finds changes by polling the folder every 200 ms instead of having
                    // Windows push them, so callbacks arrive late on a timer thread, and
                    // OnPropertyValueChanged is never raised.
                    _poll = new Timer(Poll, null, 200, Timeout.Infinite);
                }
            }
            return 0;
        }

        public int UnregisterEndpointNotificationCallback(IMMNotificationClient client)
        {
            lock (_clients)
            {
                _clients.Remove(client);
                if (_clients.Count == 0)
                {
                    _poll?.Dispose();
                    _poll = null;
                }
            }
            return 0;
        }

        // Compares the folder with the last look and tells every registered client what changed.
        private void Poll(object? state)
        {
            IMMNotificationClient[] clients;
            lock (_clients) clients = _clients.ToArray();
            foreach (var flow in new[] { DataFlow.Capture, DataFlow.Render })
            {
                var before = _seen[flow];
                var now = Ids(flow);
                _seen[flow] = now;
                foreach (var id in before.Except(now))
                {
                    Notify(clients, c => c.OnDeviceStateChanged(id, DeviceState.NotPresent));
                    Notify(clients, c => c.OnDeviceRemoved(id));
                }
                foreach (var id in now.Except(before))
                {
                    Notify(clients, c => c.OnDeviceAdded(id));
                    Notify(clients, c => c.OnDeviceStateChanged(id, DeviceState.Active));
                }
                if (before.FirstOrDefault() != now.FirstOrDefault())
                {
                    foreach (var role in new[] { Role.Console, Role.Multimedia, Role.Communications })
                    {
                        Notify(clients, c => c.OnDefaultDeviceChanged(flow, role, now.FirstOrDefault()!));
                    }
                }
            }
            lock (_clients) _poll?.Change(200, Timeout.Infinite);
        }

        private static void Notify(IMMNotificationClient[] clients, Action<IMMNotificationClient> call)
        {
            foreach (var c in clients)
            {
                try { call(c); } catch { }
            }
        }

        public void Dispose()
        {
            lock (_clients)
            {
                _clients.Clear();
                _poll?.Dispose();
                _poll = null;
            }
        }
    }

    public class WasapiCapture : NAudio.Wave.FileCapture
    {
        public WasapiCapture() : this(new MMDeviceEnumerator().GetDefaultAudioEndpoint(DataFlow.Capture, Role.Console)) { }

        public WasapiCapture(MMDevice captureDevice)
        {
            using var reader = new WaveFileReader(captureDevice.FilePath);
            WaveFormat = reader.WaveFormat;
            Data = new byte[reader.Length];
            reader.ReadExactly(Data);
        }
    }

    public class WasapiLoopbackCapture : WasapiCapture
    {
        public WasapiLoopbackCapture() : base(new MMDeviceEnumerator().GetDefaultAudioEndpoint(DataFlow.Render, Role.Console)) { }

        public WasapiLoopbackCapture(MMDevice captureDevice) : base(captureDevice) { }
    }
}

namespace NAudio.CoreAudioApi.Interfaces
{
    public interface IMMNotificationClient
    {
        void OnDeviceStateChanged(string deviceId, DeviceState newState);
        void OnDeviceAdded(string pwstrDeviceId);
        void OnDeviceRemoved(string deviceId);
        void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId);
        void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key);
    }
}

namespace NAudio.Wave
{
    using NAudio.CoreAudioApi;

    /// <summary>
    /// Plays Data in real time through DataAvailable from a background thread, then silence.
    /// </summary>
    public abstract class FileCapture : IWaveIn
    {
        private const int ChunkMilliseconds = 20;
        private Thread? _thread;
        private volatile bool _stop;
        private int _position;

        protected byte[] Data = Array.Empty<byte>();

        public virtual WaveFormat WaveFormat { get; set; } = new WaveFormat(8000, 16, 1);
        public CaptureState CaptureState { get; private set; } = CaptureState.Stopped;
        public event EventHandler<WaveInEventArgs>? DataAvailable;
        public event EventHandler<StoppedEventArgs>? RecordingStopped;

        protected virtual void Open() { }

        public void StartRecording()
        {
            if (CaptureState != CaptureState.Stopped) throw new InvalidOperationException("Previous recording still in progress");
            Open();
            _stop = false;
            CaptureState = CaptureState.Capturing;
            _thread = new Thread(Run) { IsBackground = true };
            _thread.Start();
        }

        public void StopRecording()
        {
            if (CaptureState == CaptureState.Stopped) return;
            CaptureState = CaptureState.Stopping;
            _stop = true;
            // This stub waits for the capture thread to end, so RecordingStopped has already fired
            // when the call returns, except when it is called from the capture thread itself;
            // NAudio's StopRecording only signals the stop.
            if (_thread != Thread.CurrentThread) _thread?.Join();
        }

        private void Run()
        {
            Exception? error = null;
            try
            {
                int chunk = Math.Max(WaveFormat.BlockAlign, WaveFormat.AverageBytesPerSecond * ChunkMilliseconds / 1000 / WaveFormat.BlockAlign * WaveFormat.BlockAlign);
                var buffer = new byte[chunk];
                var clock = Stopwatch.StartNew();
                for (long n = 1; !_stop; n++)
                {
                    int fromFile = Math.Clamp(Data.Length - _position, 0, chunk);
                    Array.Copy(Data, _position, buffer, 0, fromFile);
                    Array.Clear(buffer, fromFile, chunk - fromFile);
                    _position += fromFile;
                    DataAvailable?.Invoke(this, new WaveInEventArgs(buffer, chunk));
                    long wait = n * ChunkMilliseconds - clock.ElapsedMilliseconds;
                    if (wait > 0) Thread.Sleep((int)wait);
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            CaptureState = CaptureState.Stopped;
            RecordingStopped?.Invoke(this, new StoppedEventArgs(error));
        }

        public void Dispose() => StopRecording();
    }

    /// <summary>
    /// Records the default capture device converted to the WaveFormat the caller set.
    /// </summary>
    public class WaveInEvent : FileCapture
    {
        protected override void Open()
        {
            // The converted data is kept after the first start, so a WaveFormat set later is not
            // applied, whereas NAudio opens the device with the current WaveFormat on each
            // StartRecording.
            if (Data.Length > 0) return;
            var device = new MMDeviceEnumerator().GetDefaultAudioEndpoint(DataFlow.Capture, Role.Console);
            using var reader = new WaveFileReader(device.FilePath);
            ISampleProvider samples = reader.ToSampleProvider();
            if (samples.WaveFormat.Channels == 2 && WaveFormat.Channels == 1) samples = new StereoToMonoSampleProvider(samples);
            if (samples.WaveFormat.Channels != WaveFormat.Channels) throw new NotSupportedException("Channel conversion " + samples.WaveFormat.Channels + " -> " + WaveFormat.Channels);
            if (samples.WaveFormat.SampleRate != WaveFormat.SampleRate) samples = new WdlResamplingSampleProvider(samples, WaveFormat.SampleRate);
            IWaveProvider converted = WaveFormat.Encoding == WaveFormatEncoding.IeeeFloat ? samples.ToWaveProvider() : samples.ToWaveProvider16();
            using var memory = new MemoryStream();
            var block = new byte[converted.WaveFormat.AverageBytesPerSecond];
            int read;
            while ((read = converted.Read(block, 0, block.Length)) > 0) memory.Write(block, 0, read);
            Data = memory.ToArray();
        }
    }
}
