/*
 * Holds a fixed, ordered array of thirteen mood flavor names, running from Fair through negative
 * moods to Fulfilled.
 */
namespace Sims3.Gameplay.ActorSystems
{
    public static class MoodFlavorNames
    {
        #region Fields (1) 

        public static string[] Names = new string[] { "Fair", "Sad", "Depressed", "Tense", "Stressed", "Uncomfortable", "Miserable", "Angry", "Furious", "Happy", "VeryHappy", "Elated", "Fulfilled" };

        #endregion Fields 
    }
}
