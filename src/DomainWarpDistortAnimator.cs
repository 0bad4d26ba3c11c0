/*
 * Animates the blendFactor of a DomainWarpDistort override away from a resting value toward a
 * target and back within each cycle, once or looping. OnEnable calls Play when playOnEnable is
 * set. Play and Stop both park the factor at the clamped inactive value, and Update blends between
 * the two ends using a curve-shaped triangle of elapsed time. CacheEffect supplies the override
 * lazily to every method that writes it.
 */
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// DomainWarpDistort の blendFactor を非アクティブ値から目標値へ変化させて戻すアニメーションを再生するコンポーネント。
/// </summary>
[DisallowMultipleComponent]
public sealed class DomainWarpDistortAnimator : MonoBehaviour
{
    [SerializeField] private Volume volume;
    [SerializeField] private bool playOnEnable = true;
    [SerializeField] private bool loop = true;
    [SerializeField] private bool useUnscaledTime = true;
    [SerializeField] private float cycleDuration = 1.5f;
    /// <summary>
    /// Both ends are clamped to 0..1 before use. With these defaults the factor moves from 1 down
    /// to 0 at mid-cycle.
    /// </summary>
    [SerializeField] private float inactiveBlendFactor = 1f;
    [SerializeField] private float targetBlendFactor;
    [SerializeField] private AnimationCurve blendFactorCurve;

    private DomainWarpDistort domainWarpDistort;
    private float elapsedTime;
    private bool isPlaying;

    private void Reset()
    {
        volume = GetComponent<Volume>();
        blendFactorCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    }

    private void Awake()
    {
        if (blendFactorCurve == null || blendFactorCurve.length == 0)
        {
            blendFactorCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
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
        // The curve reshapes the triangle position. Mathf.Lerp below clamps its t to 0..1, so
        // curve overshoot cannot pass either end.
        float curvedTime = blendFactorCurve.Evaluate(mirroredTime);

        // Example with defaults and curvedTime 0.5: Lerp(1, 0, 0.5) gives 0.5.
        float blendFactor = Mathf.Lerp(
            Mathf.Clamp01(inactiveBlendFactor),
            Mathf.Clamp01(targetBlendFactor),
            curvedTime);

        domainWarpDistort.blendFactor.Override(blendFactor);

        if (elapsedTime < duration)
        {
            return;
        }

        if (loop)
        {
            elapsedTime = 0f;
            return;
        }

        // A finished non-looping cycle returns the factor to the inactive value through Stop.
        Stop();
    }

    public void Play()
    {
        elapsedTime = 0f;
        isPlaying = true;

        if (CacheEffect())
        {
            domainWarpDistort.blendFactor.Override(Mathf.Clamp01(inactiveBlendFactor));
        }
    }

    public void Stop()
    {
        isPlaying = false;

        if (CacheEffect())
        {
            domainWarpDistort.blendFactor.Override(Mathf.Clamp01(inactiveBlendFactor));
        }
    }

    private bool CacheEffect()
    {
        if (domainWarpDistort != null)
        {
            return true;
        }

        if (volume == null || volume.profile == null)
        {
            return false;
        }

        return volume.profile.TryGet(out domainWarpDistort);
    }
}
