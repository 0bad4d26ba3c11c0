/*
 * Animates a TransitionBlur volume override so its strength rises and falls once per cycle along a
 * curve. Play resets the clock, Update advances it each frame and writes both the enabled flag and
 * the strength into the profile's override, and Stop zeroes and disables it. The override is
 * looked up lazily and cached, so Update skips frames while no volume or profile holds one.
 */
using UnityEngine;
using UnityEngine.Rendering;

[DisallowMultipleComponent]
public sealed class TransitionBlurAnimator : MonoBehaviour
{
    [SerializeField]
    private Volume volume = null!;

    [SerializeField]
    private AnimationCurve strengthCurve = null!;

    [SerializeField]
    private bool playOnEnable = true;

    [SerializeField]
    private bool loop = true;

    [SerializeField]
    private bool useUnscaledTime = true;

    [SerializeField]
    private float cycleDuration = 1.5f;

    [SerializeField]
    private float maxStrength = 1f;

    private TransitionBlur? transitionBlur;
    private float elapsedTime;
    private bool isPlaying;

    private void Reset()
    {
        volume = GetComponent<Volume>()!;
        strengthCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    }

    private void Awake()
    {
        // A curve with no keys would give no useful shape, so a default ease is used.
        if (strengthCurve == null || strengthCurve.length == 0)
        {
            strengthCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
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

        // The floor keeps a zero or negative cycleDuration from dividing by zero.
        float duration = Mathf.Max(0.01f, cycleDuration);
        float normalizedTime = Mathf.Clamp01(elapsedTime / duration);
        // Triangle wave: normalized 0 gives 0, 0.25 gives 0.5, 0.5 gives 1 and 1 gives 0, so the
        // curve plays forward then back each cycle.
        float curveTime = 1f - Mathf.Abs((normalizedTime * 2f) - 1f);
        float strength = strengthCurve.Evaluate(curveTime) * Mathf.Clamp01(maxStrength);

        // The effect is switched off near zero strength, at both ends of a cycle.
        transitionBlur!.enabled.Override(strength > 0.0001f);
        transitionBlur.strength.Override(strength);

        if (elapsedTime < duration)
        {
            return;
        }

        if (loop)
        {
            // Restarting at zero drops any time overshooting the duration.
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
            transitionBlur!.enabled.Override(true);
            transitionBlur.strength.Override(0f);
        }
    }

    public void Stop()
    {
        isPlaying = false;

        if (CacheEffect())
        {
            transitionBlur!.strength.Override(0f);
            transitionBlur.enabled.Override(false);
        }
    }

    private bool CacheEffect()
    {
        if (transitionBlur != null)
        {
            return true;
        }

        if (volume == null || volume.profile == null)
        {
            return false;
        }

        // A failed lookup leaves the field null, so later calls retry it.
        return volume.profile.TryGet(out transitionBlur);
    }
}
