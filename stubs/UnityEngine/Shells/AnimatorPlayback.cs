// Stands in for Unity's animation playback: an Animator's state sets the serialized float fields its curves name, each frame, until the state's length.
using System;
using System.Reflection;

namespace UnityEngine
{
    public class AnimatorPlayback : MonoBehaviour
    {
        private Animator m_animator;
        private RuntimeAnimatorController.State m_state;
        private float m_time;

        internal void Play(Animator animator, RuntimeAnimatorController.State state)
        {
            m_animator = animator;
            m_state = state;
            m_time = 0f;
            Apply();
        }

        private void Update()
        {
            if (m_state == null || m_time >= m_state.length)
            {
                return;
            }
            m_time = Mathf.Min(m_time + Time.deltaTime * m_animator.speed, m_state.length);
            Apply();
        }

        private void Apply()
        {
            foreach (RuntimeAnimatorController.Curve curve in m_state.curves)
            {
                Transform target = string.IsNullOrEmpty(curve.path) ? transform : transform.Find(curve.path);
                Component component = target != null ? Array.Find(target.gameObject.GetComponents<Component>(), c => c.GetType().Name == curve.component) : null;
                FieldInfo field = component != null ? component.GetType().GetField(curve.field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
                if (field == null)
                {
                    continue;
                }
                if (field.FieldType == typeof(float))
                {
                    field.SetValue(component, curve.curve.Evaluate(m_time));
                }
            }
        }
    }
}
