/*
 * Serializable effect definition: base effect values plus the effects to spawn with it. The copy
 * constructor shares the source's spawnEffects list and leaves tip unset.
 */
using System.Collections.Generic;
using TypeDefs.Utils;
using TypeDefs.Character;

namespace TypeDefs.Combat {
  [System.Serializable]
  public class EInfo : Serializable<EInfo> {
    [System.NonSerialized]
    public string tip;
    public EValsBase eValsBase { get; set; }
    public List<EValsBase> spawnEffects { get; set; } = new List<EValsBase>();

    public EInfo() { }

    public EInfo(EInfo eInfo) {
      eValsBase = eInfo.eValsBase;
      spawnEffects = eInfo.spawnEffects;
    }

    public override string ToString() {
      return string.Format("EffectInfo: {0} {1}", eValsBase.eUID, spawnEffects.Count);
    }
  }
}
