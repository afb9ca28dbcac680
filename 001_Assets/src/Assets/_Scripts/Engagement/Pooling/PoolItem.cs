/*
 * Component on a pooled object that sends itself back to the game's PoolManager, either on demand
 * or once a scheduled time passes.
 */
using UnityEngine;

public class PoolItem : MonoBehaviour
{
    public enum PoolType
    {
        None = -1,
        CoinFX,
        FuelFX,
        StuntFX,
    }

    /// <summary>
    /// Its integer value indexes PoolManager's pool array, so None (-1) is rejected there.
    /// </summary>
    public PoolType m_type = PoolType.None;

    bool m_autoReturn;
    float m_returnTime;

    void Update()
    {
        if(m_autoReturn && Time.time > m_returnTime)
        {
            Return();
        }
    }

    public void Return()
    {
        PoolManager pool = Game.PoolManager;
        pool.ReturnItem(this);
    }

    public void ReturnAfter(float duration)
    {
        m_autoReturn = true;
        m_returnTime = Time.time + duration;
    }

    public void Reset()
    {
        m_autoReturn = false;
    }
}
