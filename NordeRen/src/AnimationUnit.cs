/*
 * Holds one turn result together with two hit point values and a flag for whether it concerns the
 * local player, all set by the constructor.
 */
using TypeDefs.Combat;
using UnityEngine;

namespace NordeRen
{
    public class AnimationUnit
    {
        public TurnResult turnResult;
        public int aimHP;
        public int offenderHP;

        public bool isMyPlayer;

        public AnimationUnit(TurnResult tRes, int aimHP, int offenderHP, bool isMyPlayer)
        {
            turnResult = tRes;
            this.aimHP = aimHP;
            this.offenderHP = offenderHP;
            this.isMyPlayer = isMyPlayer;
        }
    }
}
