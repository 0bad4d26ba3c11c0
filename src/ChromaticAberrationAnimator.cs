/*
 * Pulses the HDRP chromatic aberration override of a Volume profile from zero up to a peak and
 * back over one cycle. OnEnable calls Play when playOnEnable is set. Update then advances the
 * clock, writes the curve-shaped intensity, and at cycle end either restarts or calls Stop. Each
 * access to the effect goes through CacheEffect first.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

/// <summary>
/// 色収差を最大まで上げてから最小まで戻すアニメーションを再生するコンポーネント。
/// </summary>
[DisallowMultipleComponent]
public sealed class ChromaticAberrationAnimator : MonoBehaviour
{
    [SerializeField] private Volume volume;
    [SerializeField] private bool playOnEnable = true;
    [SerializeField] private bool loop = true;
    [SerializeField] private bool useUnscaledTime = true;
    [SerializeField] private float cycleDuration = 1.5f;
    [SerializeField] private float maxIntensity = 1f;
    [SerializeField] private AnimationCurve intensityCurve;

    /// <summary>
    /// Filled by CacheEffect on its first successful lookup and kept afterwards.
    /// </summary>
    private UnityEngine.Rendering.HighDefinition.ChromaticAberration chromaticAberration;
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
        // When the profile lacks the override, each frame retries the lookup and does nothing
        // else.
        if (!isPlaying || !CacheEffect())
        {
            return;
        }

        float deltaTime = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        elapsedTime += deltaTime;

        // The 0.01 s floor keeps a zero or negative cycleDuration from becoming the divisor.
        float duration = Mathf.Max(0.01f, cycleDuration);
        float normalizedTime = Mathf.Clamp01(elapsedTime / duration);
        // Folds 0..1 into a 0→1→0 triangle. With duration 1.5, elapsed 0.375 gives 0.25 and then
        // 0.5, elapsed 0.75 gives 1, and elapsed 1.5 gives 0.
        float mirroredTime = 1f - Mathf.Abs(normalizedTime * 2f - 1f);

        float intensity = intensityCurve.Evaluate(mirroredTime) * Mathf.Clamp01(maxIntensity);
        // The override is switched off whenever the pulse is effectively zero.
        chromaticAberration.active = intensity > 0.0001f;
        chromaticAberration.intensity.Override(intensity);

        if (elapsedTime < duration)
        {
            return;
        }

        if (loop)
        {
            elapsedTime = 0f;
            return;
        }

        Stop();
    }

    public void Play()
    {
        elapsedTime = 0f;
        isPlaying = true;

        if (CacheEffect())
        {
            chromaticAberration.active = true;
            chromaticAberration.intensity.Override(0f);
        }
    }

    public void Stop()
    {
        isPlaying = false;

        if (CacheEffect())
        {
            chromaticAberration.intensity.Override(0f);
            chromaticAberration.active = false;
        }
    }

    private bool CacheEffect()
    {
        if (chromaticAberration != null)
        {
            return true;
        }

        if (volume == null || volume.profile == null)
        {
            return false;
        }

        return volume.profile.TryGet(out chromaticAberration);
    }
}
