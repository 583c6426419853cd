/*
 * Bundles an operation code, its byte-keyed parameter dictionary and the response callback into
 * one record, filled by the constructor and read through public fields.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NordeRen
{
    public class LastBuyInfo
	{
		public TypeDefs.Codes.OperationCode opCode;
		public Dictionary<byte, object> parametrs;
		public PhotonOperations.OnOpResponse callback;

		public LastBuyInfo(TypeDefs.Codes.OperationCode opCode, Dictionary<byte, object> parameters, PhotonOperations.OnOpResponse callback)
		{
			this.opCode = opCode;
			parametrs = parameters;
			this.callback = callback;
		}
	}
}
