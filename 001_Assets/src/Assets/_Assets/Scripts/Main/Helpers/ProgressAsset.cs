/*
 * Counts steps toward a configured total and reports progress to listeners as a fraction from 0 to
 * 1. NextStep stops at m_steps, raising OnValueChanged and, on reaching the end, OnComplete. Reset
 * rewinds to zero without notifying anyone.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "F1/Progress Asset")]
public class ProgressAsset : ScriptableObject
{
    [SerializeField] private string m_description;
    [SerializeField] private int m_steps = 0;

    private int m_currentStep = 0;

    public Action<float> OnValueChanged;
    public Action OnComplete;


    // Getters
    public int Steps { get { return m_steps; } }
    /// <summary>
    /// With m_steps at 0, 0f/0f gives NaN.
    /// </summary>
    public float Progress { get { return (float)m_currentStep / (float)m_steps; } }

    // Functions
    public void NextStep()
    {
        m_currentStep = Math.Min(m_currentStep + 1, m_steps);
        OnValueChanged?.Invoke(Progress);

        if (m_currentStep >= m_steps)
        {
            OnComplete?.Invoke();
        }
    }

    public void Reset()
    {
        m_currentStep = 0;
    }
} 
