// Stand-in for the engine's Gameflow: the base of the game's top-level script task, with the game speeds the clock runs at.
namespace Sims3.SimIFace
{
    public delegate void GameSpeedChangedCallback(Gameflow.GameSpeed newSpeed, bool locked);

    public abstract class Gameflow : Task
    {
        public enum GameSpeed
        {
            Pause = 0,
            Paused = 0,
            kPaused = 0,
            Normal = 1,
            kNormal = 1,
            NormalSpeed = 1,
            Speed1 = 1,
            Double = 2,
            Speed2 = 2,
            Fast = 2,
            Triple = 3,
            Speed3 = 3,
            Ultra = 3,
            Skip = 4,
            Speed4 = 4,
            SkipToEndOfInteraction = 4
        }

        public enum SetGameSpeedContext
        {
            Gameplay,
            GameStates,
            User
        }

        public static Gameflow sSingleton;

        public override ScriptExecuteType ExecuteType
        {
            get { return ScriptExecuteType.Threaded; }
        }

        public virtual bool IsSaveDisabled(out string tnsKey)
        {
            tnsKey = null;
            return false;
        }

        // The engine side of a speed change: pause the clock or run it at the speed's level.
        public static void SetGameSpeed(GameSpeed speed, SetGameSpeedContext context)
        {
            if (speed == GameSpeed.Pause)
            {
                GameUtils.Pause();
                return;
            }
            GameUtils.Unpause();
            GameUtils.SetGameTimeSpeedLevel((int)speed);
        }
    }
}
