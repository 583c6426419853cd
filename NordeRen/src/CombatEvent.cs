/*
 * Carries an event code, the raw parameter dictionary keyed by byte, and typed fields that callers
 * fill as needed. FillInTheField uses the byte value of an EventParameterCode as the key. When
 * that key is present, it deserializes the stored byte array into the referenced field through
 * Serializable<T>.FromByteArray.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.Character.Specials;
using TypeDefs.Codes;
using TypeDefs.Combat;
using TypeDefs.Combat.Effects;
using TypeDefs.Combat.Logic;
using TypeDefs.Utils;

namespace NordeRen
{
    public class CombatEvent
    {
        public EventCode eventCode;
        public Dictionary<byte, object> parameters;

        public int ccID;
        public CombatCharacter cc;
        public CombatStateInfo cState;
        public SelectOpponentInfo selectInfo;
        public UseMove useMove;
        public EffectAffect effectAffect;
        public SMBase smBase;
        public Effect effect;
        public TurnResult turnResult;
        public CombatResult combatResult;

        public CombatEvent(EventCode e, Dictionary<byte, object> p)
        {
            eventCode = e;
            parameters = p;
        }

        public void FillInTheField<T>(EventParameterCode code, ref T field) where T : Serializable<T>
        {
            // When the dictionary is null or the key is absent, the field is left untouched, so
            // the caller's previous value stays in place.
            if (parameters == null) return;
            byte key = (byte)code;
            if (parameters != null && parameters.ContainsKey(key))
            {
                // The stored value must be a byte array; any other type makes this cast throw.
                field = Serializable<T>.FromByteArray((byte[])parameters[key]);
            }
        }
    }
}
