/*
 * Serializable consumable record: its data, a list of resource costs and an integer league.
 */
using System.Collections.Generic;
using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.Consumables
{
    [System.Serializable]
    public class ConsumableInfo : Serializable<ConsumableInfo>
    {
        public ConsumableData data { get; set; }
        public List<Resource> cost { get; set; }
        public int league { get; set; }
    }
}
