namespace Tutorial
{
    /// <summary>
    /// Display state of a chest slot.
    /// </summary>
    public enum ChestSlotState
    {
        LOCKED,
        IS_OPENING,
        CAN_CLAIM
    }

    public class Tutorial
    {
        /// <summary>
        /// Tutorial analytics steps, sent as ints through TutorialManager.SendAnalytics. The special
        /// moves page comes after the character profile (step 16).
        /// </summary>
        public enum TutorialState
        {
            SPECIAL_MOVES = 17
        }
    }
}
