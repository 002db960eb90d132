/*
 * Makes a Sim appear undead: adding the buff switches the Sim's object into the ghost state and
 * requests the ghost walk style, and loading a saved instance reapplies the ghost state. Removal
 * queues a hidden, top-priority interaction. It routes the Sim to a safe spot and plays the
 * wear-off effect, and its cleanup clears the ghost state and walk style. If the Sim is dying or
 * the interaction cannot be queued, the look is cleared at once and the Sim is reset. Sims that
 * are already ghosts never receive the buff.
 */
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffTheUndead : Buff
    {
        #region BuffInstanceTheUndead

        public class BuffInstanceTheUndead : BuffInstance
        {
            public BuffInstanceTheUndead()
            {
            }

            public BuffInstanceTheUndead(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceTheUndead(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override bool OnLoadFixup(Sim actor)
            {
                // Reapplies the same ghost state that OnAddition sets, so a loaded Sim looks
                // undead again. The base fixup then decides the return value.
                World.ObjectSetGhostState(actor.ObjectId, 1u, (uint)actor.SimDescription.AgeGenderSpecies);
                return base.OnLoadFixup(actor);
            }
        }

        #endregion

        #region RemoveUndeadBuff

        /// <summary>
        /// Queued only from OnRemoval, with the Sim as both actor and target.
        /// </summary>
        private sealed class RemoveUndeadBuff : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();


            protected override bool Run()
            {
                Vector3 position;
                Vector3 point;
                // If no safe spot is found, or routing to it fails, the Sim is placed at a safe
                // location directly instead of walking there.
                bool foundLocation = Actor.AttemptToFindSafeLocation(false, out position, out point);
                if (foundLocation)
                {
                    RoutingComponent routingComponent = Actor.RoutingComponent;
                    Route r = routingComponent.CreateRoute();
                    // Carry planning is turned off when the Sim's parent is a boat and on
                    // otherwise.
                    r.SetOption(Route.RouteOption.PlanForCarry, (Actor.Parent as IBoat == null));
                    r.PlanToPoint(position);
                    if (!Actor.DoRoute(r))
                    {
                        Actor.AttemptToPutInSafeLocation(true);
                    }

                }
                else
                {
                    Actor.AttemptToPutInSafeLocation(true);
                }

                // Children get a separate child-sized effect name here too.
                string vfxName = (Actor.SimDescription.Age != CASAgeGenderFlags.Child) ? "ep4PotionWearOff" : "ep4PotionWearOffChild";
                VisualEffect.FireOneShotEffect(vfxName, Actor, Sim.FXJoints.Spine0, VisualEffect.TransitionType.SoftTransition);
                return true;
            }

            public override void Cleanup()
            {
                // The ghost look is cleared here rather than inside Run, so it is removed when the
                // interaction is cleaned up, after the route and the effect.
                RemoveGhostWalkStyle(Actor);

                base.Cleanup();
            }

            #region RemoveUndeadBuffDefinition

            private sealed class Definition : InteractionDefinition<Sim, Sim, RemoveUndeadBuff>
            {
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    // Reuses the terrain Go Here name. Test below accepts every case, so the
                    // definition never refuses the interaction.
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Core/Terrain/GoHere:InteractionName", new object[0x0]);
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            #endregion
        }
        #endregion

        public BuffTheUndead(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceTheUndead(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }

         public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // A Sim that is already a ghost is refused before the base checks run.
            if (bm.Actor != null && bm.Actor.SimDescription.IsGhost)
            {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

         public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
         {
             Sim actor = bm.Actor;
             // RemoveGhostWalkStyle undoes this call by passing 0 in place of 1 with the same age,
             // gender and species value.
             SimIFace.World.ObjectSetGhostState(actor.ObjectId, 1u, (uint)actor.SimDescription.AgeGenderSpecies);
             actor.RequestWalkStyle(Sim.WalkStyle.GhostWalk);
         }

        /// <summary>
        /// Shared by the interaction's Cleanup and the fallback in OnRemoval, so both exit paths
        /// clear the same state.
        /// </summary>
        public static void RemoveGhostWalkStyle(Sim actor)
        {
            World.ObjectSetGhostState(actor.ObjectId, 0u, (uint)actor.SimDescription.AgeGenderSpecies);
            actor.UnrequestWalkStyle(Sim.WalkStyle.GhostWalk);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            Sim actor = bm.Actor;
            
            // MaxDeath priority with AddNext puts the interaction ahead of queued actions, and it
            // is marked Hidden.
            InteractionInstance removeUndeadBuff = RemoveUndeadBuff.Singleton.CreateInstance(actor, actor, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false);
            removeUndeadBuff.Hidden = true;
            // IsDying is tested first, so a dying Sim never has the interaction queued. In that
            // case, or when AddNext fails, the look is cleared directly and the Sim is reset.
            if (actor.IsDying() || !actor.InteractionQueue.AddNext(removeUndeadBuff))
            {
                RemoveGhostWalkStyle(actor);
                actor.SetObjectToReset();
            }
        }
    }
}
