/*
 * Publishes the most recently awakened follow target as a static instance, cleared when any
 * instance is destroyed.
 */
using UnityEngine;

public class RaceCarFollowTarget : MonoBehaviour
{
    public static RaceCarFollowTarget Instance;
    
    public static bool HasInstance => Instance != null;
    
    void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }
}
