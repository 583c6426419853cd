/*
 * Snapshot of a player for matchmaking: user id, league, name and chosen character, built either
 * directly or from a UserProfile.
 */
using TypeDefs.Utils;

namespace TypeDefs.General.Matchmaking
{
	[System.Serializable]
	public class PlayerInfo : Serializable<PlayerInfo>
	{
		public long userID;
		public int league;
		public string name;
		public TypeDefs.Character.Character character;

		public PlayerInfo(long userID, int league, string name, TypeDefs.Character.Character character)
		{
			this.userID = userID;
			this.league = league;
			this.name = name;
			this.character = character;
		}

		public PlayerInfo(UserProfile profile, TypeDefs.Character.Character character)
		{
			userID = profile.ID;
			league = profile.LeagueUID;
			name = profile.Name;
			this.character = character;
		}

		/// <summary>
		/// character must be non-null, since its UID goes into the text.
		/// </summary>
		public override string ToString()
		{
			return string.Format("PlayerInfo: userID: {0}, league: {1}, name: {2}, character: {3}", userID, league, name, character.UID);
		}
	}
}
