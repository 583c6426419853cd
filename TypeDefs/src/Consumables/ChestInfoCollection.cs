/*
 * Indexes chest definitions by league and then by chest type, and keeps one timer per chest type
 * plus a list of base weights. The full constructor creates the empty league index, which
 * AddChestInfoLeague then fills. After the parameterless constructor the index is null, so league
 * lookups return null and adding fails. ChestInfoData and ChestInfoLeague carry the raw
 * configuration that feeds these calls.
 */
using System;
using System.Collections.Generic;

using TypeDefs.Utils;

namespace TypeDefs.Consumables
{
	[Serializable]
	public class ChestInfoCollection : Serializable<ChestInfoCollection>
	{
		/// <summary>
		/// The outer key is the league id; the inner key is the chest type cast to int.
		/// </summary>
		private Dictionary<int, Dictionary<int, ChestInfo>> _info;
		private Dictionary<int, ChestTypeIntPair> _timersInfo;
		private List<ChestTypeIntPair> _baseWeights;

		public ChestInfo.ChestType FreeChestType { get; private set; }

		public ChestInfoCollection()
		{

		}

		public ChestInfoCollection(List<ChestTypeIntPair> baseWeights, List<ChestTypeIntPair> timersInfo, ChestInfo.ChestType freeChestType)
		{
			this._info = new Dictionary<int, Dictionary<int, ChestInfo>>();
			this._baseWeights = baseWeights;
			_timersInfo = new Dictionary<int, ChestTypeIntPair>();
			// When several timers share a chest type, only the first is kept.
			foreach (ChestTypeIntPair pair in timersInfo)
			{
				int t = (int)pair.chestType;
				if (!_timersInfo.ContainsKey(t))
				{
					_timersInfo.Add(t, pair);
				}
			}
			FreeChestType = freeChestType;
		}

		public ChestTypeIntPair GetTimerForType(ChestInfo.ChestType type)
		{
			if (_timersInfo == null)
				return null;
			int key = (int)type;
			if (_timersInfo.ContainsKey(key))
			{
				return _timersInfo[key];
			}
			return null;
		}

		/// <summary>
		/// Returns the stored inner dictionary itself, so changes to it alter the collection;
		/// GetChestsLeague behaves the same.
		/// </summary>
		public Dictionary<int, ChestInfo> GetInfoLeague(int leagueID)
		{
			if (_info == null)
				return null;
			if (_info.ContainsKey(leagueID))
			{
				return _info[leagueID];
			}
			return null;
		}

		public ChestInfo GetInfoLeagueType(int leagueNum, ChestInfo.ChestType type)
		{
			if (_info == null)
			{
				return null;
			}
			int t = (int)type;
			if (_info.ContainsKey(leagueNum))
			{
				if (_info[leagueNum].ContainsKey(t))
				{
					return _info[leagueNum][t];
				}
			}
			return null;
		}

		public Dictionary<int, ChestInfo> GetChestsLeague(int leagueID)
		{
			if (_info == null)
				return null;
			if (_info.ContainsKey(leagueID))
			{
				return _info[leagueID];
			}
			return null;
		}

		/// <summary>
		/// Rejects a league that is already present. Within the league, the first chest of each
		/// type wins and later duplicates are dropped.
		/// </summary>
		public bool AddChestInfoLeague(ChestInfoLeague cil)
		{
			if (_info == null)
				return false;
			if (_info.ContainsKey(cil.leagueID))
			{
				return false;
			}
			else
			{
				Dictionary<int, ChestInfo> chests = new Dictionary<int, ChestInfo>();

				foreach (ChestInfo chestInfo in cil.chests)
				{
					int t = (int)chestInfo.type;
					if (!chests.ContainsKey(t))
					{
						chests.Add(t, chestInfo);
					}
				}

				_info.Add(cil.leagueID, chests);
				return true;
			}
		}

		/// <summary>
		/// Returns null for a missing or empty list. Otherwise returns new pairs built from each
		/// non-null entry, so callers can change them without touching the stored weights.
		/// </summary>
		public List<ChestTypeIntPair> CloneBaseWeights()
		{
			if (_baseWeights == null || _baseWeights.Count == 0)
			{
				return null;
			}

			List<ChestTypeIntPair> cloned = new List<ChestTypeIntPair>(_baseWeights.Count);

			for (int i = 0; i < _baseWeights.Count; i++)
			{
				if (_baseWeights[i] != null)
				{
					cloned.Add(new ChestTypeIntPair(_baseWeights[i]));
				}
			}
			return cloned;
		}
	}

	[Serializable]
	public class ChestInfoData
	{
		public int chestSlots { get; set; }
		public ChestInfo.ChestType freeChestType { get; set; }
		public List<ChestTypeIntPair> baseCycle { get; set; }
		public List<ChestTypeIntPair> timers { get; set; }
		public List<ChestInfoLeague> chestsByLeague { get; set; }
		public List<int> characterCycle { get; set; }
	}

	[Serializable]
	public class ChestTypeIntPair
	{
		public ChestInfo.ChestType chestType { get; set; }
		public int data { get; set; }

		public ChestTypeIntPair()
		{
		}

		public ChestTypeIntPair(ChestInfo.ChestType type, int intData)
		{
			this.chestType = type;
			this.data = intData;
		}

		/// <summary>
		/// Copies both fields; CloneBaseWeights uses this.
		/// </summary>
		public ChestTypeIntPair(ChestTypeIntPair other)
		{
			chestType = other.chestType;
			data = other.data;
		}
	}

	public class ChestInfoLeague
	{
		public int leagueID { get; set; }
		public List<ChestInfo> chests { get; set; }
	}
}
