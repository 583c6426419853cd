/*
 * Plain data holders describing an animation clip's frame range, looping, and timed function-call
 * events for FBX import.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NordeRen
{
    public class ImportFBXAnimClipData
    {
        public string name;
        public int start;
        public int end;
        public bool loop;
        public List<ImportFBXAnimEventData> events;
    }

    public class ImportFBXAnimEventData
    {
        public float time;
        public string functionName;
    }

}
