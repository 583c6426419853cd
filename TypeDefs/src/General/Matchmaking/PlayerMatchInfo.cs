/*
 * Pairs a player id with the team it belongs to in a match.
 */
using TypeDefs.Utils;

namespace TypeDefs.General.Matchmaking
{
	[System.Serializable]
	public class PlayerMatchInfo : Serializable<PlayerMatchInfo>
	{
		public int teamID;
		public int playerID;
	}
}
