/*
 * Makes a 2D light pulse on a sine wave. Each frame the light's intensity moves between 0.1 and
 * 0.4 for background rays, or between 0.6 and 1 for the others. m_Offset shifts the phase, so rays
 * with different offsets do not pulse together.
 */
using JALVONEX.Misc;

using UnityEngine;
using UnityEngine.Experimental.Rendering.LWRP;

public class GodrayAnimator : MonoBehaviour
{
    // PRIVATE
    // STATICS
    private float m_CycleTimeVariation = 1f;
    private static float m_MinIntensityBG = 0.1f;
    private static float m_MaxIntensityBG = 0.4f;

    private static float m_MinIntensityMG = 0.6f;
    private static float m_MaxIntensityMG = 1f;

    private static float m_CycleTime = 3f;
    //-----------

    // PRIVATE
    // INSTANCE
    private Light2D m_Light2D;
    public bool m_IsBackground;
    public float m_Offset;
    //-----------
    
    // MONOBEHAVIOUR
    // UNITY
    private void Start()
    {
        m_Light2D = GetComponent<Light2D>();
        m_CycleTime += UnityEngine.Random.Range(-m_CycleTimeVariation, m_CycleTimeVariation);
    }

    private void Update()
    {
        // Maps sin into the range 0 to 1. One full pulse takes 2π seconds, about 6.3 s.
        float factor = (Mathf.Sin(Time.time + m_Offset) * 0.5f + 0.5f);
        if(m_IsBackground)
        {
            m_Light2D.intensity = Mathf.Lerp(m_MinIntensityBG, m_MaxIntensityBG, factor);
        }
        else
        {
            m_Light2D.intensity = Mathf.Lerp(m_MinIntensityMG, m_MaxIntensityMG, factor);
        }
    }
    //------------
}
