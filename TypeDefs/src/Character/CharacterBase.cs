using System;
using System.Collections.Generic;
using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.Character
{
    /// <summary>
    /// Identity, level, experience and base stats of a character, with its allowed move types and
    /// owned skins.
    /// </summary>
    [Serializable]
    public class CharacterBase : Serializable<CharacterBase>
    {
        public string uid;
        public string name;
        public int level;
        public Modifiers mfs;
        public List<SMInfo.SMType> sms;
        public Resource experience;
        /// <summary>
        /// Never null: callers add bought skins to it directly.
        /// </summary>
        public List<string> skins;

        public CharacterBase(string uid, string name, int level, Modifiers mfs, List<SMInfo.SMType> sms, Resource experience, List<string> skins)
        {
            this.uid = uid;
            this.name = name;
            this.level = level;
            this.mfs = mfs;
            this.sms = sms;
            this.experience = experience;
            this.skins = skins == null ? new List<string>() : skins;
        }
    }
}
