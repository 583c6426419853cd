using System;
using System.Collections.Generic;
using TypeDefs.Utils;

namespace TypeDefs.Character
{
    /// <summary>
    /// A computer-run character from config: which character at which level, its skin and the
    /// uids of its gears.
    /// </summary>
    [Serializable]
    public class NPCCharacter : Serializable<NPCCharacter>
    {
        public string characterUID { get; set; }
        public string name { get; set; }
        public int level { get; set; }
        public string characterSkin { get; set; }
        public List<string> gears { get; set; }
    }
}
