/*
 * Social interaction for playing catch that carries a ball object from its definition into each
 * instance. The Definition holds the ball and an optional name override; ConfigureInteraction
 * copies the ball onto the instance and localizes the override, which GetInteractionName then
 * prefers over the base name. Run records whether the base social succeeded, and Cleanup uses that
 * flag to release the ball from the actor and clear its players when it did not.
 */
using System;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Skills;
using Sims3.UI.CAS;
using Sims3.Gameplay.Services;
using Sims3.UI.Hud;
using Sims3.Gameplay;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Skills
{
    public class PlayCatchSocialInteraction : SocialInteractionA
    {
        [DoesntRequireTuning]
        public class Definition : SocialInteractionA.Definition
        {
            //--------------------------------------------------------------------------------------
            public Definition()
            {
            }
            //--------------------------------------------------------------------------------------
            public Definition(String text, String path, 
                IPlayCatchObject ball, string socialNameOverride)
                : base(text, new string[] { path },
                    null, false)
            {
                // Wraps the single path in a one-element array for the base definition and keeps
                // the ball and override for every instance built from it.
                this.Ball = ball;
                this.mSocialNameOverride = socialNameOverride;
            }
            //--------------------------------------------------------------------------------------
            protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
            {
                // Builds this class rather than the base social type so the ball-aware Cleanup and
                // naming apply.
                var instance = new PlayCatchSocialInteraction();
                instance.Init(ref parameters);
                return instance;
            }
            public IPlayCatchObject Ball;
            /// <summary>
            /// Passed through Localization.LocalizeString in ConfigureInteraction before use.
            /// </summary>
            public string mSocialNameOverride = "";
            //--------------------------------------------------------------------------------------
            protected override string GetInteractionName(Sim s, Sim target, InteractionObjectPair interaction)
            {
                return "TEMP PLAY CATCH";
            }
        }
        //--------------------------------------------------------------------------------------
        public override string GetInteractionName()
        {
            // Falls back to the base social's name when the localized override is the empty
            // string.
            if (mSocialNameOverride != "")
            {
                return mSocialNameOverride;
            }

            return base.GetInteractionName();
        }

        public string mSocialNameOverride = "";
        //--------------------------------------------------------------------------------------
        public override void Cleanup()
        {
            // The base cleanup runs first. mSuccess stays false both when Run returned false and
            // when Run never ran, so in either case the actor is taken off the ball's use list if
            // it is on it and the ball's players are cleared.
            base.Cleanup();

            if (mSuccess == false)
            {
                var dd = InteractionDefinition as Definition;
                if (dd != null)
                if (dd.Ball != null)
                {
                    if ((dd.Ball as IGameObject).IsActorUsingMe(Actor))
                    {
                        (dd.Ball as IGameObject).RemoveFromUseList(Actor);
                    }
                    dd.Ball.RemovePlayers();
                }
            }
        }
        //--------------------------------------------------------------------------------------
        public PlayCatchSocialInteraction()
        {
        }
        //--------------------------------------------------------------------------------------
        protected override bool Run()
        {
            // Kept for Cleanup, which releases the ball only on failure.
            mSuccess = base.Run();
            return mSuccess;
        }

        public IPlayCatchObject Ball;
        bool mSuccess;
        //--------------------------------------------------------------------------------------
        public override void ConfigureInteraction()
        {
            // Reads Ball and the override from the definition, so it depends on the instance
            // having been built from a PlayCatchSocialInteraction.Definition.
            base.ConfigureInteraction();
            var dd = InteractionDefinition as Definition;
            this.Ball = dd.Ball;
            mSocialNameOverride = Localization.LocalizeString(dd.mSocialNameOverride);
        }
    }
}
