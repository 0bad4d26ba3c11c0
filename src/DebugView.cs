/*
 * Builds an on-screen readout each frame comparing a PlayableDirector's timeline with audio
 * playback. Update refills one StringBuilder with the timeline's time, duration, state and update
 * mode. It then asks TryGetActiveAudioClip for the audio clip under the playhead and the sample
 * that playback should be at. An assigned AudioSource adds its actual time and sample for
 * comparison, and a last line shows DSP time and an estimated output buffer length.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class DebugView : MonoBehaviour
{
    [SerializeField] private TMP_Text _text;
    [SerializeField] private AudioSource _audioSource;
    [SerializeField] private PlayableDirector _timeline;
    private readonly StringBuilder _builder = new();

    private void Update()
    {
        // The AudioSource is optional, so only these two references stop the readout; when either
        // is missing the text keeps its last value.
        if ( _text == null || _timeline == null )
        {
            return;
        }

        var timelineTime = _timeline.time;
        
        _builder.Clear();
        _builder.Append("Timeline: ");
        AppendSeconds(timelineTime);
        _builder.Append(" / ");
        AppendSeconds(_timeline.duration);
        _builder.Append(" | ");
        _builder.Append(_timeline.state);
        _builder.Append(" | ");
        _builder.Append(_timeline.timeUpdateMode);

        if ( TryGetActiveAudioClip(timelineTime, out var clipInfo) )
        {
            _builder.AppendLine();
            _builder.Append("Timeline audio: ");
            _builder.Append(clipInfo.TrackName);
            _builder.Append(" / ");
            _builder.Append(clipInfo.ClipName);
            _builder.AppendLine();
            _builder.Append("Clip local: ");
            AppendSeconds(clipInfo.LocalTime);
            _builder.Append(" | timeline start: ");
            AppendSeconds(clipInfo.TimelineStart);
            _builder.Append(" | expected sample: ");
            _builder.Append(clipInfo.SamplePosition);
            _builder.Append(" / ");
            _builder.Append(clipInfo.SampleCount);
        }
        else
        {
            _builder.AppendLine();
            _builder.Append("Timeline audio: none active at playhead");
        }

        if ( _audioSource != null )
        {
            _builder.AppendLine();
            _builder.Append("AudioSource: playing ");
            _builder.Append(_audioSource.isPlaying);
            _builder.Append(" | time ");
            AppendSeconds(_audioSource.time);
            _builder.Append(" | samples ");
            _builder.Append(_audioSource.timeSamples);
            _builder.Append(" | clip ");
            _builder.Append(_audioSource.clip != null ? _audioSource.clip.name : "<none>");
        }

        AudioSettings.GetDSPBufferSize(out var dspBufferSize, out var dspBufferCount);
        // Samples queued across all DSP buffers, converted to milliseconds: 1024 samples times 4
        // buffers at 48000 Hz gives 4096 / 48000 * 1000, about 85.3 ms.
        var dspBufferMilliseconds = ( double )( dspBufferSize * dspBufferCount ) / AudioSettings.outputSampleRate * 1000.0;
        _builder.AppendLine();
        _builder.Append("DSP: ");
        AppendSeconds(AudioSettings.dspTime);
        _builder.Append(" | buffer approx: ");
        _builder.Append(dspBufferMilliseconds.ToString("0.0"));
        _builder.Append(" ms");

        _text.text = _builder.ToString();
    }

    private bool TryGetActiveAudioClip(double timelineTime, out TimelineAudioClipInfo clipInfo)
    {
        // Set first because an out parameter must be assigned on every path, including the early
        // false returns.
        clipInfo = default;

        if ( _timeline.playableAsset is not TimelineAsset timelineAsset )
        {
            return false;
        }

        // Only the first matching clip is reported, in track order then clip order, so overlapping
        // audio on later tracks never appears.
        foreach ( var outputTrack in timelineAsset.GetOutputTracks() )
        {
            // Tracks bound to nothing, or to something other than an AudioSource, pass the
            // following binding check and are still searched.
            if ( outputTrack is not AudioTrack audioTrack || audioTrack.muted )
            {
                continue;
            }

            // If an AudioSource is wired as the debug view source, ignore unrelated audio tracks.
            if (
                _audioSource != null
                && _timeline.GetGenericBinding(audioTrack) is AudioSource boundAudioSource
                && boundAudioSource != _audioSource
            )
            {
                continue;
            }

            foreach ( var timelineClip in audioTrack.GetClips() )
            {
                // Both ends are inclusive, so at the exact boundary between two back-to-back clips
                // on one track the one listed first wins.
                if ( timelineTime < timelineClip.start || timelineTime > timelineClip.end )
                {
                    continue;
                }

                if ( timelineClip.asset is not AudioPlayableAsset audioAsset || audioAsset.clip == null )
                {
                    continue;
                }

                var audioClip = audioAsset.clip;
                // Maps timeline time into the source audio: with clipIn 2 s, start 10 s, playhead
                // 13 s and timeScale 1, local time is 2 + 3 * 1 = 5 s.
                var localTime = timelineClip.clipIn + ( timelineTime - timelineClip.start ) * timelineClip.timeScale;

                // A looping clip wraps, so 5 s into a 4 s clip reads as 1 s; the length check
                // keeps the modulo away from zero, which would give NaN.
                if ( audioAsset.loop && audioClip.length > 0f )
                {
                    localTime %= audioClip.length;
                }
                else
                {
                    localTime = Clamp(localTime, 0.0, audioClip.length);
                }

                // Seconds times sample rate, rounded and kept within the clip: 1.5 s at 48000 Hz
                // gives sample 72000.
                var samplePosition = Mathf.Clamp(
                    Mathf.RoundToInt(( float )( localTime * audioClip.frequency )),
                    0,
                    audioClip.samples);

                clipInfo = new TimelineAudioClipInfo(
                    audioTrack.name,
                    timelineClip.displayName,
                    localTime,
                    timelineClip.start,
                    samplePosition,
                    audioClip.samples);
                return true;
            }
        }

        return false;
    }

    private void AppendSeconds(double seconds)
    {
        _builder.Append(seconds.ToString("0.000"));
        _builder.Append('s');
    }

    /// <summary>
    /// Works on doubles so clip times are not narrowed to float before clamping.
    /// </summary>
    private static double Clamp(double value, double min, double max)
    {
        if ( value < min )
        {
            return min;
        }

        return value > max ? max : value;
    }

    private readonly struct TimelineAudioClipInfo
    {
        public readonly string TrackName;
        public readonly string ClipName;
        public readonly double LocalTime;
        public readonly double TimelineStart;
        public readonly int SamplePosition;
        public readonly int SampleCount;

        public TimelineAudioClipInfo(
            string trackName,
            string clipName,
            double localTime,
            double timelineStart,
            int samplePosition,
            int sampleCount)
        {
            TrackName = trackName;
            ClipName = clipName;
            LocalTime = localTime;
            TimelineStart = timelineStart;
            SamplePosition = samplePosition;
            SampleCount = sampleCount;
        }
    }
}
