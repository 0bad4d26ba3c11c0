/*
 * Each time it is enabled, records the light's colour temperature and the time, then each frame
 * moves it toward TargetTemperature over Duration seconds.
 */
using UnityEngine;

public class OnEnableLerpLightTemperature : MonoBehaviour
{
    public float TargetTemperature = 5000;
    public float Duration = 3f;
    public Light Light;
    
    private float _startTemperature;
    private float _startTime;

    private void OnEnable()
    {
        _startTemperature = Light.colorTemperature;
        _startTime = Time.time;
    }

    private void Update()
    {
        if ( Mathf.Approximately(TargetTemperature, Light.colorTemperature) )
        {
            return;
        }
            
        // Lerp clamps its factor to 1, so after Duration the light sits on the target; a zero or
        // negative Duration jumps there at once.
        Light.colorTemperature = Mathf.Lerp(_startTemperature, TargetTemperature, Duration > 0f ? ( Time.time - _startTime ) / Duration : 1f);
    }    
}
