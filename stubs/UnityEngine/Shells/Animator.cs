// Stands in for Unity's engine API: Animator, AnimatorStateInfo and RuntimeAnimatorController; hasBoundPlayables is false and parameters are only kept; a controller's state entered by a trigger plays its curves on serialized fields.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : ScriptableObject
    {
        [Serializable]
        public class Curve
        {
            public string path = string.Empty;
            public string component;
            public string field;
            public AnimationCurve curve;
        }

        [Serializable]
        public class State
        {
            public string name;
            public string trigger;
            public float length;
            public Curve[] curves = new Curve[0];
        }

        public State[] states = new State[0];
    }

    public struct AnimatorStateInfo
    {
        internal string m_name;

        public bool loop { get { return false; } }
        public float normalizedTime { get { return 0f; } }

        public bool IsName(string name)
        {
            return m_name != null && m_name == name;
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();
        private readonly HashSet<string> m_triggers = new HashSet<string>();
        private string m_stateName;

        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;
        public bool keepAnimatorControllerStateOnDisable;

        public bool hasBoundPlayables { get { return false; } }
        public int layerCount { get { return 0; } }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { m_name = m_stateName };
        }

        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration)
        {
            m_stateName = stateName;
        }

        public void SetTrigger(string name)
        {
            m_triggers.Add(name);
            RuntimeAnimatorController.State state = runtimeAnimatorController != null ? Array.Find(runtimeAnimatorController.states, s => s.trigger == name) : null;
            if (state != null)
            {
                m_triggers.Remove(name);
                m_stateName = state.name;
                AnimatorPlayback playback = GetComponent<AnimatorPlayback>() ?? gameObject.AddComponent<AnimatorPlayback>();
                playback.Play(this, state);
            }
        }

        public void ResetTrigger(string name) { m_triggers.Remove(name); }
        public void SetBool(string name, bool value) { m_parameters[name] = value; }
        public void SetFloat(string name, float value) { m_parameters[name] = value; }
        public void SetInteger(string name, int value) { m_parameters[name] = value; }

        public bool GetBool(string name)
        {
            return m_parameters.TryGetValue(name, out object value) && value is bool b && b;
        }
    }
}
