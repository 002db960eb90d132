/*
 * Has a stray pet find the nearest gnome of its own kind, show a dislike thought balloon with the
 * target's thumbnail, walk up to it and play a randomly chosen hiss, bark or pee animation. The
 * definition lets only strays run it.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.PetSystems
{
    sealed class ReactToStrayGnome : Interaction<Sim, IStrayGnome>
    {
        protected override bool Run()
        {
            ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(Target.GetThumbnailKey());
            balloonData.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
            balloonData.Duration = ThoughtBalloonDuration.Medium;
            balloonData.LowAxis = ThoughtBalloonAxis.kDislike;

            // The search is for the closest gnome of the actor's kind, which may differ from
            // Target; the balloon still shows Target's thumbnail.
            IStrayGnome closestObject = null;

            if (Actor.IsCat)
            {
                closestObject = GlobalFunctions.GetClosestObject<IStrayCatGnome>(Actor, false, true);
            }
            else
            {
                // Actor must be a dog if they are a stray
                closestObject = GlobalFunctions.GetClosestObject<IStrayDogGnome>(Actor, false, true);
            }

            // The balloon is shown on every path. When no gnome is found, or routing to within 0.5
            // to 2 units fails, the run returns false.
            if (closestObject == null)
            {
                Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
                return false;
            }

            if (!Actor.RouteToObjectRadialRange(closestObject, .5f, 2f))
            {
                Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
                return false;
            }

            Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
            string animName = string.Empty;
            // One coin flip chooses between two reactions per species. Cats pee or hiss; dogs and
            // little dogs bark, or pee with a female or male clip.
            bool coinFlip = RandomUtil.CoinFlip();

            // A species not listed leaves animName empty.
            switch (Actor.SimDescription.Species)
            {
                case CASAgeGenderFlags.Cat:
                    animName = (coinFlip) ? "ac_pee_x" : "ac_HissAt_x";
                    break;

                case CASAgeGenderFlags.LittleDog:
                    if (coinFlip == false)
                    {
                        animName = "al_barkAt_x";
                    }
                    else if (Actor.IsFemale)
                    {
                        animName = "al_pee_female_x";
                    }
                    else
                    {
                        animName = "al_pee_male_x";
                    }
                    break;

                case CASAgeGenderFlags.Dog:
                    if (coinFlip == false)
                    {
                        animName = "ad_barkAt_x";
                    }
                    else if (Actor.IsFemale)
                    {
                        animName = "ad_pee_female_x";
                    }
                    else
                    {
                        animName = "ad_pee_male_x";
                    }
                    break;
            }

            Actor.RouteTurnToFace(closestObject.Position);
            Actor.PlaySoloAnimation(animName, true, ProductVersion.EP5);
            return true;
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        private sealed class Definition : InteractionDefinition<Sim, IStrayGnome, ReactToStrayGnome>
        {
            protected override bool Test(Sim a, IStrayGnome target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Only Sims flagged as strays pass.
                return a.IsStray;
            }

            protected override string GetInteractionName(Sim actor, IStrayGnome target, InteractionObjectPair iop)
            {
                return Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim/StrayPets:ReactToStrayGnomeInteractionName");
            }
        }
    }
}
