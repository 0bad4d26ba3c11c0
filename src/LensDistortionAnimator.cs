/*
 * Pulses the HDRP lens distortion override of a Volume profile from zero to maxIntensity and back
 * over one cycle, once or looping. Play restarts the clock and is invoked from OnEnable when
 * playOnEnable is set. Update advances time, maps it through a 0→1→0 triangle and intensityCurve,
 * writes the result, and restarts or stops at cycle end. CacheEffect finds the override on first
 * use for all of these.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

/// <summary>
/// LensDistortion を最大まで上げてから最小まで戻すアニメーションを再生するコンポーネント。
/// </summary>
[DisallowMultipleComponent]
public sealed class LensDistortionAnimator : MonoBehaviour
{
    [SerializeField] private Volume volume;
    [SerializeField] private bool playOnEnable = true;
    [SerializeField] private bool loop = true;
    [SerializeField] private bool useUnscaledTime = true;
    [SerializeField] private float cycleDuration = 1.5f;
    [SerializeField] private float maxIntensity = 1f;
    [SerializeField] private AnimationCurve intensityCurve;

    private UnityEngine.Rendering.HighDefinition.LensDistortion lensDistortion;
    private float elapsedTime;
    private bool isPlaying;

    private void Reset()
    {
        volume = GetComponent<Volume>();
        intensityCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    }

    private void Awake()
    {
        if (intensityCurve == null || intensityCurve.length == 0)
        {
            intensityCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        }

        CacheEffect();
    }

    private void OnEnable()
    {
        if (playOnEnable)
        {
            Play();
        }
    }

    private void Update()
    {
        if (!isPlaying || !CacheEffect())
        {
            return;
        }

        float deltaTime = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        elapsedTime += deltaTime;

        float duration = Mathf.Max(0.01f, cycleDuration);
        float normalizedTime = Mathf.Clamp01(elapsedTime / duration);
        float mirroredTime = 1f - Mathf.Abs(normalizedTime * 2f - 1f);

        // A negative maxIntensity, down to -1, reverses the sign of the distortion; values beyond
        // ±1 are clipped.
        float intensity = intensityCurve.Evaluate(mirroredTime) * Mathf.Clamp(maxIntensity, -1f, 1f);
        // Abs is taken because negative intensities are valid, so the override stays active for
        // them; only near-zero values switch it off.
        lensDistortion.active = Mathf.Abs(intensity) > 0.0001f;
        lensDistortion.intensity.Override(intensity);

        if (elapsedTime < duration)
        {
            return;
        }

        if (loop)
        {
            elapsedTime = 0f;
            return;
        }

        // Without loop, the pulse ends by zeroing intensity and deactivating the override through
        // Stop.
        Stop();
    }

    public void Play()
    {
        elapsedTime = 0f;
        isPlaying = true;

        if (CacheEffect())
        {
            lensDistortion.active = true;
            lensDistortion.intensity.Override(0f);
        }
    }

    public void Stop()
    {
        isPlaying = false;

        if (CacheEffect())
        {
            lensDistortion.intensity.Override(0f);
            lensDistortion.active = false;
        }
    }

    private bool CacheEffect()
    {
        if (lensDistortion != null)
        {
            return true;
        }

        if (volume == null || volume.profile == null)
        {
            return false;
        }

        // Returns false while the profile holds no LensDistortion, leaving the field null so later
        // calls try again.
        return volume.profile.TryGet(out lensDistortion);
    }
}
