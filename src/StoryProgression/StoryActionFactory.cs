/*
 * Turns keys into story actions: subclasses list their keys and build a new action on each call;
 * ShouldRegister defaults to true.
 */
namespace Sims3.Gameplay.StoryProgression
{
    public abstract class StoryActionFactory
    {
        public abstract string[] GetActionKeys();

        public abstract StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning);

        public virtual bool ShouldRegister
        {
            get
            {
                return true;
            }
        }
    }
}
