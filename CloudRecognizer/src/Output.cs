/*
 * Holds plain result records for recognizer output and a sample provider that mixes interleaved
 * multichannel float audio down to one mono channel at the source's sample rate.
 */
using NAudio.Wave;
using System;
using System.Text.Json;
using System.Text.Encodings.Web;
using NAudio.CoreAudioApi;

// Vosk出力用のクラス
class VoskResult
{
    public string text { get; set; }
}

class VoskPartialResult
{
    public string partial { get; set; }
}

// その他の出力用のクラス
class Output
{
    public string type { get; set; }
    public string data { get; set; }
    public double? volume { get; set; }
}

// マルチチャンネルからモノラルに変換するISampleProviderの実装
class MultiChannelToMonoSampleProvider : ISampleProvider
{
    private readonly ISampleProvider _source;
    private readonly int _channels;
    public WaveFormat WaveFormat { get; }
    /// <summary>
    /// Scratch buffer reused across reads; it only grows, so allocation happens only when a larger
    /// count arrives.
    /// </summary>
    private float[] _sourceBuffer = Array.Empty<float>();

    public MultiChannelToMonoSampleProvider(ISampleProvider source)
    {
        _source = source;
        _channels = source.WaveFormat.Channels;
        WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(source.WaveFormat.SampleRate, 1);
    }

    public int Read(float[] buffer, int offset, int count)
    {
        // Count is in mono frames, so for 2 channels a request for 512 samples reads 1024
        // interleaved source samples.
        int requiredSourceSamples = count * _channels;
        if (_sourceBuffer.Length < requiredSourceSamples)
        {
            _sourceBuffer = new float[requiredSourceSamples];
        }

        int sourceSamplesRead = _source.Read(_sourceBuffer, 0, requiredSourceSamples);
        // Integer division drops any trailing partial frame, and a zero-sample source read returns
        // 0.
        int framesRead = sourceSamplesRead / _channels;

        for (int n = 0; n < framesRead; n++)
        {
            float sum = 0;
            for (int ch = 0; ch < _channels; ch++)
            {
                sum += _sourceBuffer[n * _channels + ch];
            }
            // Averaging, for example 0.2 and 0.6 giving 0.4, keeps the mix within the input range.
            buffer[offset + n] = sum / _channels;
        }

        return framesRead;
    }
}
