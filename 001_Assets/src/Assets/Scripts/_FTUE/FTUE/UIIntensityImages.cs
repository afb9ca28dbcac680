/*
 * Lights the first N objects of m_levels as an intensity meter, starting from m_default.
 */
using UnityEngine;

public class UIIntensityImages : MonoBehaviour
{
    [Range(0f, 1f)]
    [SerializeField]
    private float m_default;

    [SerializeField]
    private GameObject[] m_levels;

    private void Awake()
    {
        SetIntensityNormalised(m_default);
    }

    public void SetIntensityNormalised(float intensity)
    {
        intensity = Mathf.Clamp01(intensity);
        // Splits 0..1 into Length+1 steps. With 4 levels, 0.5 gives floor(2.5)=2 active, and 1.0
        // gives 5, which is clamped to all 4.
        SetIntensity(Mathf.FloorToInt(intensity * (m_levels.Length + 1)));
    }

    public void SetIntensity(int intensity)
    {
        intensity = Mathf.Clamp(intensity, 0, m_levels.Length);

        for (var i = 0; i < m_levels.Length; i++)
        {
            m_levels[i].SetActive(i < intensity);
        }
    }
}
