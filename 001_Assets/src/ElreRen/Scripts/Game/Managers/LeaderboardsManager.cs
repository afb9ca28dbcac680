using Facebook.Unity;
using UnityEngine;

namespace Demo
{
    public class LeaderboardsManager : ZalnoviaSingleton<LeaderboardsManager>
    {
    }
}
