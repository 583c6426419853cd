namespace NordeRen
{
    /// <summary>
    /// A tutorial task and the analytics step it sends through TutorialManager.SendAnalytics.
    /// </summary>
    public class TutorialTask
    {
        /// <summary>
        /// Consumables set before the second fight: after the PVP click (step 25) and before the
        /// second combat (step 27).
        /// </summary>
        public static readonly TutorialTask TUTORIAL_TASK_FIGHT_CONSUMABLES_PARTS = new TutorialTask(26);

        private readonly int _step;

        private TutorialTask(int step)
        {
            _step = step;
        }

        public int Get()
        {
            return _step;
        }
    }
}
