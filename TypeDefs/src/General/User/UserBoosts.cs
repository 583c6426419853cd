/*
 * Holds a user's boosts, starting with an empty list.
 */
using System.Collections.Generic;

using TypeDefs.Boosts;
using TypeDefs.Utils;

namespace TypeDefs.General.User
{
	[System.Serializable]
	public class UserBoosts : Serializable<UserBoosts>
	{
		public List<BoostInfo> boosts;

		public UserBoosts()
		{
			boosts = new List<BoostInfo>();
		}
	}
}
