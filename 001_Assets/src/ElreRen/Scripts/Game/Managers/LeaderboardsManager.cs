/*
 * Declares an empty leaderboards manager deriving from ZalnoviaSingleton.
 */
using UnityEngine;

namespace Demo
{
    public class LeaderboardsManager : ZalnoviaSingleton<LeaderboardsManager>
    {
    }
}
