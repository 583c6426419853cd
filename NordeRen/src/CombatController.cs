/*
 * Singleton combat controller that wires up its two required sibling components and handles server
 * replies to combat requests. Init fetches the visuals and state components and initializes the
 * state component. The turn handler only logs the whole reply. The special and consumable handlers
 * read a boolean result from the reply parameters and log success or an error; they ignore replies
 * flagged as errors or lacking that parameter.
 */
using UnityEngine;




using ExitGames.Client.Photon;
using TypeDefs.Consumables;

namespace NordeRen {
	/// <summary>
	/// RequireComponent keeps both components on the object, so the GetComponent lookups in Init
	/// have something to find.
	/// </summary>
	[RequireComponent(typeof(CombatVisualsCTR))]
	[RequireComponent(typeof(CombatStateCTR))]
	public class CombatController : AMonoSingleton<CombatController>
    {
        public CombatStateCTR CombatState { get; set; }

        public CombatVisualsCTR CombatVisuals { get; set; }
        #region Init
        protected override void Init()
        {
            base.Init();

			CombatVisuals = GetComponent<CombatVisualsCTR>();
			CombatState = GetComponent<CombatStateCTR>();
            CombatState.Init();
        }
		#endregion
        #region Response - RPC callback

		public void OnTurnResponse(OperationResponse response, bool error)
		{
            GameLogger.Log("On Turn Response! " + response.ToStringFull(), GameLogger.LogLevel.VERBOSE);
		}


		public void OnUseSpecialResponse(OperationResponse response, bool error)
		{
			if (error) return;
			
			// The success flag is stored under the BoolData parameter code, cast to the byte key
			// that the Parameters dictionary uses.
			byte useErrorCode = (byte)TypeDefs.Codes.ResponseParameterCode.BoolData;

			if (response.Parameters.ContainsKey(useErrorCode))
			{
				bool result = (bool)response.Parameters[useErrorCode];
				if (result)
				{
					GameLogger.Log("Success use Special!", GameLogger.LogLevel.VERBOSE);
				}
				else
				{
					GameLogger.Log("Error! Use specials!", GameLogger.LogLevel.ERROR);
				}
			}
		}

		public void OnUseConsumableResponse(OperationResponse response, bool error)
		{
			if (error) return;

			GameLogger.Log("Use consumable response!", GameLogger.LogLevel.VERBOSE);

			// Same lookup as the special handler: a missing key logs nothing beyond the line
			// above, and false logs an error.
			byte useErrorCode = (byte)TypeDefs.Codes.ResponseParameterCode.BoolData;

			if (response.Parameters.ContainsKey(useErrorCode))
			{
				bool result = (bool)response.Parameters[useErrorCode];
				if (result)
				{
					GameLogger.Log("Success use consumable!", GameLogger.LogLevel.VERBOSE);
				}
				else
				{
					GameLogger.Log("Error! Use consumable!", GameLogger.LogLevel.ERROR);
				}
			}
		}
		#endregion
	}

}
