// Stand-in for the cloud recognizer client library com.amivoice.wrp and its server, which no registry serves
// and which can't be reached from here. It sends nothing over the network: the audio is recognized on this
// machine by Debian's pocketsphinx (libpocketsphinx3 + pocketsphinx-en-us, English), called through P/Invoke.
using System.Runtime.InteropServices;
using System.Text.Json;

namespace com.amivoice.wrp
{
    public interface WrpListener
    {
        void utteranceStarted(int startTime);
        void utteranceEnded(int endTime);
        void resultCreated();
        void resultUpdated(string result);
        void resultFinalized(string result);
        void eventNotified(int eventId, string eventMessage);
        void TRACE(string message);
    }

    public class Wrp
    {
        private const string ModelDir = "/usr/share/pocketsphinx/model/en-us";
        private const int SamplesPerMillisecond = 16;

        private WrpListener? _listener;
        private string _authorization = "";
        private string _lastMessage = "";
        private IntPtr _decoder = IntPtr.Zero;
        private bool _inSession;
        private bool _inUtterance;
        private long _samples;
        private int _utteranceStart;
        private string _lastHypothesis = "";

        public static Wrp construct() => new Wrp();

        // 英語モデルのpocketsphinxには意味を持たない設定（拡張情報・プロファイルワード・サーバ・コーデック・文法・プロキシ）
        public void setExtension(string extension) { }
        public void setProfileWords(string profileWords) { }
        public void setServerURL(string serverURL) { }
        public void setCodec(string codec) { }
        public void setGrammarFileNames(string grammarFileNames) { }
        public void setProxyServerName(string proxyServerName) { }

        public void setListener(WrpListener listener) => _listener = listener;
        public void setAuthorization(string authorization) => _authorization = authorization ?? "";
        public string getLastMessage() => _lastMessage;

        public bool connect()
        {
            if (_decoder != IntPtr.Zero) return true;
            try
            {
                string[] argv = { "-hmm", ModelDir + "/en-us", "-lm", ModelDir + "/en-us.lm.bin", "-dict", ModelDir + "/cmudict-en-us.dict", "-logfn", "/dev/null" };
                IntPtr config = Native.cmd_ln_parse_r(IntPtr.Zero, Native.ps_args(), argv.Length, argv, 1);
                _decoder = config == IntPtr.Zero ? IntPtr.Zero : Native.ps_init(config);
                if (_decoder == IntPtr.Zero)
                {
                    _lastMessage = "音声認識デコーダを作成できません: " + ModelDir;
                    return false;
                }
                return true;
            }
            catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
            {
                _lastMessage = "音声認識ライブラリを読み込めません: " + ex.Message;
                return false;
            }
        }

        public bool feedDataResume()
        {
            if (_decoder == IntPtr.Zero) return Fail("接続されていません");
            if (_authorization.Length == 0) return Fail("認証キーが指定されていません");
            if (_inSession) return Fail("既に音声データの送信中です");
            if (Native.ps_start_utt(_decoder) < 0) return Fail("音声認識を開始できません");
            _inSession = true;
            _inUtterance = false;
            _samples = 0;
            return true;
        }

        public bool feedData(byte[] data, int offset, int length)
        {
            if (!_inSession) return Fail("音声データの送信が開始されていません");
            var pcm = new short[length / 2];
            Buffer.BlockCopy(data, offset, pcm, 0, pcm.Length * 2);
            if (Native.ps_process_raw(_decoder, pcm, pcm.Length, 0, 0) < 0) return Fail("音声データを処理できません");
            _samples += pcm.Length;
            bool inSpeech = Native.ps_get_in_speech(_decoder) != 0;
            if (inSpeech && !_inUtterance)
            {
                _inUtterance = true;
                _utteranceStart = Now();
                _lastHypothesis = "";
                _listener?.utteranceStarted(_utteranceStart);
            }
            else if (inSpeech)
            {
                string hypothesis = Hypothesis();
                if (hypothesis.Length > 0 && hypothesis != _lastHypothesis)
                {
                    _lastHypothesis = hypothesis;
                    _listener?.resultUpdated(JsonSerializer.Serialize(new { results = new[] { new { text = hypothesis } }, text = hypothesis }));
                }
            }
            else if (_inUtterance)
            {
                FinishUtterance();
                Native.ps_start_utt(_decoder);
            }
            return true;
        }

        public bool feedDataPause()
        {
            if (!_inSession) return Fail("音声データの送信が開始されていません");
            if (_inUtterance)
            {
                FinishUtterance();
            }
            else
            {
                Native.ps_end_utt(_decoder);
            }
            _inSession = false;
            return true;
        }

        public bool disconnect()
        {
            if (_decoder == IntPtr.Zero) return Fail("接続されていません");
            if (_inSession) feedDataPause();
            Native.ps_free(_decoder);
            _decoder = IntPtr.Zero;
            return true;
        }

        private void FinishUtterance()
        {
            Native.ps_end_utt(_decoder);
            int end = Now();
            string text = Hypothesis();
            _inUtterance = false;
            _listener?.utteranceEnded(end);
            _listener?.resultCreated();
            _listener?.resultFinalized(JsonSerializer.Serialize(new { results = new[] { new { starttime = _utteranceStart, endtime = end, text } }, text }));
        }

        private int Now() => (int)(_samples / SamplesPerMillisecond);

        private string Hypothesis() => Marshal.PtrToStringUTF8(Native.ps_get_hyp(_decoder, out _)) ?? "";

        private bool Fail(string message)
        {
            _lastMessage = message;
            return false;
        }

        private static class Native
        {
            [DllImport("libsphinxbase.so.3")]
            public static extern IntPtr cmd_ln_parse_r(IntPtr inoutCmdln, IntPtr defn, int argc, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] argv, int strict);
            [DllImport("libpocketsphinx.so.3")]
            public static extern IntPtr ps_args();
            [DllImport("libpocketsphinx.so.3")]
            public static extern IntPtr ps_init(IntPtr config);
            [DllImport("libpocketsphinx.so.3")]
            public static extern int ps_start_utt(IntPtr ps);
            [DllImport("libpocketsphinx.so.3")]
            public static extern int ps_process_raw(IntPtr ps, short[] data, nint nSamples, int noSearch, int fullUtt);
            [DllImport("libpocketsphinx.so.3")]
            public static extern byte ps_get_in_speech(IntPtr ps);
            [DllImport("libpocketsphinx.so.3")]
            public static extern IntPtr ps_get_hyp(IntPtr ps, out int outBestScore);
            [DllImport("libpocketsphinx.so.3")]
            public static extern int ps_end_utt(IntPtr ps);
            [DllImport("libpocketsphinx.so.3")]
            public static extern int ps_free(IntPtr ps);
        }
    }
}
