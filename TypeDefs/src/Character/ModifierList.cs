/*
 * Wraps a list of Modifier objects. The parameterless constructor starts with an empty list, while
 * the other keeps the passed list as the same reference.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using TypeDefs.Utils;

namespace TypeDefs.Character
{
    [System.Serializable]
    public class ModifierList : Serializable<ModifierList>
    {
        public List<Modifier> collection { get; set; }

        public ModifierList()
        {
            collection = new List<Modifier>();
        }

        public ModifierList(List<Modifier> collection)
        {
            this.collection = collection;
        }
    }
}
