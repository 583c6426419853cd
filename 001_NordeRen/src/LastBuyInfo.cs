using UnityEngine;
using System.Collections.Generic;

namespace NordeRen
{
    /// <summary>
    /// Keeps the last purchase request so it can be sent again with the same operation, parameters
    /// and callback.
    /// </summary>
    public class LastBuyInfo
	{
		public TypeDefs.Codes.OperationCode opCode;
		public Dictionary<byte, object> parametrs;
		public PhotonOperations.OnOpResponse callback;

		public LastBuyInfo(TypeDefs.Codes.OperationCode o, Dictionary<byte, object> p, PhotonOperations.OnOpResponse c)
		{
			opCode = o;
			parametrs = p;
			callback = c;
		}
	}
}
