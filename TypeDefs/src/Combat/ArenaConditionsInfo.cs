/*
 * Serializable record of arena conditions: a type string, a UID, an aim setting and a list of
 * effect values, with no behaviour.
 */
using TypeDefs.Utils;
using System.Collections.Generic;
using TypeDefs.Character;
using System;

namespace TypeDefs.Combat {
  [System.Serializable]
  public class ArenaConditionsInfo : Serializable<ArenaConditionsInfo> {
    public string type { get; set; }
    public string UID { get; set; }
    public EValsBase.AimType aim { get; set; }
    public List<EVals> effects { get; set; }
  }
}
