/*
 * Forwards animation events from this object to the level-up popup, whose methods do the work.
 */
using UnityEngine;

public class LevelUpPopupAnimatorEventsProxy : MonoBehaviour 
{
    [SerializeField] UILevelUpPopup     m_levelupPopup = default;
    
    public void AnimateStatBars()
    {
        m_levelupPopup.AnimateStatBars();
    }

    public void AnimationFinish()
    {
        m_levelupPopup.AnimationFinish();
    }
}
