using UnityEngine;

/// <summary> 
/// UI with a single boolean parameter in an attached animator to control whether it's visible or not
/// </summary>
public class UIAnimatorToggle : MonoBehaviour
{
    /// <summary> Cached animator attached to this gameobject</summary>
    private Animator m_animator;
    
    /// <summary> Name of the boolean parameter to alter in the animator</summary>
    [SerializeField] private string m_animatorParameter = "On";

    /// <summary> If this UI is currently visible</summary>
    public bool IsVisible {
        get;
        protected set;
    }

    /// <summary> Private cache of animator component</summary>
    private Animator Animator {
        // Fetched on first use, so Show and Hide work even before any lifecycle method has run.
        get {
            if (m_animator == null) {
                m_animator = GetComponent<Animator>();
            }
            return m_animator;
        }
    }

    /// <summary> Toggles between hidden and visible</summary>
    public void Toggle() {
        if (IsVisible) {
            Hide();
        } else {
            Show();
        }
    }

    /// <summary> Consumable of UnityEvent to toggle visibility</summary>
    public void SetActive(bool isActive) {
        // Takes a bool so a UnityEvent can drive visibility directly.
        if (isActive) {
            Show();
        }
        else {
            Hide();
        }
    }
    
    /// <summary> Sets this ui to visible</summary>
    public void Show() {
        // Acts only on a change, so repeated Show calls do not set the parameter again.
        if (IsVisible == false) {

            // Check that the animator is enabled, hidden ui, has been disabled by script
            if (Animator != null && Animator.isActiveAndEnabled) {
                Animator.SetBool(m_animatorParameter, true);
            }

            IsVisible = true;
        }
    }

    /// <summary> Sets this ui to hidden</summary>
    public void Hide() {
        if (IsVisible == true) {

            // Check that the animator is enabled, hidden ui, has been disabled by script
            if (Animator != null && Animator.isActiveAndEnabled) {
                Animator.SetBool(m_animatorParameter, false);
            }
            IsVisible = false;
        }
    }
}
