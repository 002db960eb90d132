/*
 * Marks the music-enjoying state on the Sim's audio. The audio parameter is switched on when the
 * buff is added and off when it is removed, so the audio flag tracks the buff's lifetime. The two
 * public properties expose the extra mood amounts for upgraded players and for favourite music to
 * other code.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;

using Sims3.Gameplay.UI;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffEnjoyingMusic : Buff
    {
        [Tunable, TunableComment("The broadcasters for Stereo and other sound producing objects will increment this amount of mood gain (over and above the stereo's mood score) when they are upgraded etc. Positive int. Initial GPE value 10.")]
        private static int kIncreasedMoodScore = 10;
        [Tunable, TunableComment("The broadcasters for Stereo and other sound producing objects will increment this amount of mood gain (over and above the stereo's mood score) when they are playing the sim's favourite music. Positive int. Initial GPE value 12.")]
        private static int kFavoriteMusicMoodScore = 12;

        public static int IncreasedMoodScore
        { get { return kIncreasedMoodScore; } }
        public static int FavoriteMusicMoodScore
        { get { return kFavoriteMusicMoodScore; } }

        public BuffEnjoyingMusic(BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Must stay paired with the false update in OnRemoval, or the audio state outlives the
            // buff.
            bm.Actor.UpdateJazzParameter("EnjoyingMusic", true);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bm.Actor.UpdateJazzParameter("EnjoyingMusic", false);
        }
    }
}
