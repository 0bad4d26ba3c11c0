/*
 * Drives the intensity of a DirectionalGlitch override in a Volume profile through a rise-and-fall
 * pulse, once or looping. Play resets the clock and is called from OnEnable when playOnEnable is
 * set. Update adds frame time, maps it to a 0→1→0 triangle, shapes it with intensityCurve and
 * writes it, then restarts or stops at cycle end. Only intensity is written here; the override's
 * active flag is never changed.
 */
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// DirectionalGlitch を最大まで上げてから最小まで戻すアニメーションを再生するコンポーネント。
/// </summary>
[DisallowMultipleComponent]
public sealed class DirectionalGlitchAnimator : MonoBehaviour
{
    [SerializeField] private Volume volume;
    [SerializeField] private bool playOnEnable = true;
    [SerializeField] private bool loop = true;
    [SerializeField] private bool useUnscaledTime = true;
    [SerializeField] private float cycleDuration = 1.5f;
    [SerializeField] private float maxIntensity = 1f;
    [SerializeField] private AnimationCurve intensityCurve;

    /// <summary>
    /// Looked up lazily by CacheEffect and reused once found.
    /// </summary>
    private DirectionalGlitch directionalGlitch;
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

        // With useUnscaledTime the pulse keeps running while Time.timeScale is 0.
        float deltaTime = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        elapsedTime += deltaTime;

        float duration = Mathf.Max(0.01f, cycleDuration);
        float normalizedTime = Mathf.Clamp01(elapsedTime / duration);
        float mirroredTime = 1f - Mathf.Abs(normalizedTime * 2f - 1f);

        // maxIntensity may be negative here, down to -1, which inverts the pulse; values beyond ±1
        // are clipped.
        float intensity = intensityCurve.Evaluate(mirroredTime) * Mathf.Clamp(maxIntensity, -1f, 1f);
        directionalGlitch.intensity.Override(intensity);

        if (elapsedTime < duration)
        {
            return;
        }

        if (loop)
        {
            // Resetting to zero drops the time past the cycle end, so each loop starts exactly
            // from the beginning.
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
            directionalGlitch.intensity.Override(0f);
        }
    }

    public void Stop()
    {
        isPlaying = false;

        if (CacheEffect())
        {
            directionalGlitch.intensity.Override(0f);
        }
    }

    private bool CacheEffect()
    {
        if (directionalGlitch != null)
        {
            return true;
        }

        if (volume == null || volume.profile == null)
        {
            return false;
        }

        return volume.profile.TryGet(out directionalGlitch);
    }
}
