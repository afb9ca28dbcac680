/*
 * Creatable rules asset whose rank-to-score lookup forwards to its exported Data.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "F1/Game Rules")]
public class F1GameRulesData : ExportableScriptableObject<QuaroLia.GameRules>
{
	public int GetScoreForRank (int rank)
	{
		return Data.GetScoreForRank(rank);
	}
}
