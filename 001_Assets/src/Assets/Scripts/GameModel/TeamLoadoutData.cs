using System;

namespace QuaroLia
{
    /// <summary>
    /// The cards a team races with: two drivers and the six car parts, each as guid and level.
    /// </summary>
    [Serializable]
    public class TeamLoadoutData
    {
        public CardIdentifier m_driver1Component = new CardIdentifier();
        public CardIdentifier m_driver2Component = new CardIdentifier();
        public CardIdentifier m_frontWingComponent = new CardIdentifier();
        public CardIdentifier m_rearWingComponent = new CardIdentifier();
        public CardIdentifier m_suspensionComponent = new CardIdentifier();
        public CardIdentifier m_brakesComponent = new CardIdentifier();
        public CardIdentifier m_engineComponent = new CardIdentifier();
        public CardIdentifier m_gearboxComponent = new CardIdentifier();
    }
}
