/*
 * One entry of a character's level table: the level number, its modifiers and the resources needed
 * to upgrade.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Combat;
using TypeDefs.Resources;
using TypeDefs.Utils;
namespace TypeDefs.Character
{
    [Serializable]
    public class CharLevelInfo : Serializable<CharLevelInfo>
    {
        public int level;
        public Modifiers mfs;
        public List<Resource> upgradeCost;
        public CharLevelInfo()
        {
        }
    }
}
