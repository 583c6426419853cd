/*
 * Task tracks progress through a Resource whose count moves toward maxCount. It sets done once
 * count reaches maxCount and hands out its reward list once after that.
 */
using System.Collections.Generic;
using TypeDefs.Resources;
using TypeDefs.Utils;

namespace TypeDefs.Activities
{

    [System.Serializable]
    public class Task : Serializable<Task>
    {
        public string uid { get; set; }
        public Resource progress { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public List<Resource> reward {get; set;}
        public bool done { get; set; }

        /// <summary>
        /// update progress. -delta = progress.amount - delta
        /// </summary>
        public bool UpdateProgress(int delta)
        {
            // Nothing in this class clears done, so once it is set every later update is refused
            // with false.
            if (done)
                return false;
            if (delta == 0)
                return false;

            // A negative delta lowers the count; with count 8, maxCount 10 and delta 3, the count
            // becomes 11 and the task completes.
            progress.count += delta;

            if (progress.count >= progress.maxCount)
                done = true;

            return true;
        }

        public bool SetProgress(int newProgress)
		{
            if (done)
                return false;

            // Returns true whenever the task was not done, even if the value is unchanged.
            progress.count = newProgress;

            if (progress.count >= progress.maxCount)
                done = true;

            return true;
        }


        /// <summary>
        /// returns reward and set it's own to null
        /// </summary>
        public List<Resource> GetReward()
        {
            // Before done, this returns null and keeps the list. After done, the first call
            // returns the list and sets reward to null, so every later call returns null.
            if (done)
            {
                List<Resource> r = reward;
                reward = null;
                return r;
            }
            return null;
        }

        public override string ToString()
        {
            return string.Format("Task [{0}, progress: {1} / {2}, reward: {3}]", uid, progress.count, progress.maxCount, reward);
        }
    }
}
