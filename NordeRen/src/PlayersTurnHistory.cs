/*
 * Holds one player's row in the turn history. A defense result or InitEmpty sets the row's name
 * and team colours, and every result, offense or defense, appends a HistoryTurnResult entry that
 * plays its own popup.
 */
using TypeDefs.Combat;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
	public class PlayersTurnHistory : MonoBehaviour
	{
		public GameObject historyTurnPrefab;
		public Transform resultContainer;
		public Text nameText;
		public Image shadowImage;
		public Image nameBckgndImage;
		public Color shadowMyTeamColor;
		public Color shadowEnemyTeamColor;
		public Color myTeamColor;
		public Color enemyTeamColor;

		public void UpdateDefenseOffense(string name, bool isMyTeammate, bool isOffense, PlayerTurnResult.ResultType result, Transform startPosition, Transform parentTransform)
		{
			// Only defense entries restyle the row; offense entries are added under the existing
			// name.
			if(!isOffense)
			{
				InitNewContainerInfo(name, isMyTeammate);
			}

			var go = Instantiate(historyTurnPrefab, resultContainer, false);

			if(go == null)
			{
				GameLogger.Log("History Turn Element is NULL", GameLogger.LogLevel.ERROR);
				return;
			}

			var turn = go.GetComponent<HistoryTurnResult>();
			turn.Init(result, isMyTeammate, isOffense, startPosition, parentTransform);
		}

		public void InitEmpty(string name, bool isMyTeammate)
		{
			InitNewContainerInfo(name, isMyTeammate);
	    }

		private void InitNewContainerInfo(string name, bool isMyTeammate)
		{
			nameText.text = name;
			nameText.color = isMyTeammate ? myTeamColor : enemyTeamColor;

			var color = isMyTeammate ? shadowMyTeamColor : shadowEnemyTeamColor;
			// The name background uses the team shadow colour at half opacity, while the row's own
			// Image gets that colour unchanged.
			color.a = 0.5f;

			nameBckgndImage.color = color;

			GetComponent<Image>().color = isMyTeammate ? shadowMyTeamColor : shadowEnemyTeamColor;
	    }
	}
}
