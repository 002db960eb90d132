/*
 * Turns a sim into a university mascot for the life of a role. StartRole runs the base role first,
 * then changes the created sim's motives and autonomy, attaches a reaction broadcaster, sets a
 * walk style and a conversation topic, and registers the sim with UniversityMascot. The
 * broadcaster gets ApplySchoolPrideBuff and RemoveSchoolPrideBuff as its two callbacks. EndRole
 * undoes those steps before the base role ends, and only then sends the sim home.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using static Sims3.Gameplay.Actors.Sim;

namespace Sims3.Gameplay.Academics
{
    public class UniversityMascotRole : Role
    {
        [TunableComment("The reaction broadcaster for applying the SchoolPride buff when near the mascot.")]
        [Tunable]
        private static ReactionBroadcasterParams kMascotBroadcasterParams = new ReactionBroadcasterParams();

        private ReactionBroadcaster mMascotReactionBroadcaster;

        private UniversityMascotRole()
            : base()
        {
        }

        public UniversityMascotRole(RoleData data, SimDescription s, IRoleGiver roleGiver)
            : base(data, s, roleGiver)
        {
        }

        protected override void StartRole()
        {
            base.StartRole();
            // With no instantiated sim, the role starts with none of the mascot setup, and
            // EndRole's matching check skips the teardown.
            if (this.mSim != null && this.mSim.CreatedSim != null)
            {
                Sim sim = this.mSim.CreatedSim;
                sim.Autonomy.Motives.MaxEverything();
                // Motives are maxed first and then frozen, so every motive but BeUniversityMascot
                // stays at its maximum.
                sim.Autonomy.Motives.FreezeDecayEverythingExcept(new CommodityKind[] {
                    CommodityKind.BeUniversityMascot
                });
                // The one motive left decaying starts at its minimum.
                sim.Autonomy.Motives.SetValue(CommodityKind.BeUniversityMascot, sim.Motives.GetMin(CommodityKind.BeUniversityMascot));
                sim.Autonomy.AllowedToRunMetaAutonomy = false;
                // Kept in a field so EndRole can end this broadcast.
                this.mMascotReactionBroadcaster = new ReactionBroadcaster(sim, kMascotBroadcasterParams, new ReactionBroadcaster.BroadcastCallback(this.ApplySchoolPrideBuff), new ReactionBroadcaster.BroadcastCallback(this.RemoveSchoolPrideBuff));
                sim.RequestWalkStyle(Sim.WalkStyle.MascotWalk);
                // This topic string must match the one removed in EndRole.
                ActiveTopic.AddToSim(sim, "University Mascot");
                UniversityMascot.AddActiveMascot(sim);
            }
        }

        public void ApplySchoolPrideBuff(Sim s, ReactionBroadcaster rb)
        {
            if (s != null && s.BuffManager != null)
            {
                s.BuffManager.AddElement(BuffNames.SchoolPride, Origin.FromUniversityMascot);
            }
        }

        public void RemoveSchoolPrideBuff(Sim s, ReactionBroadcaster rb)
        {
            if (s != null && s.BuffManager != null)
            {
                s.BuffManager.RemoveElement(BuffNames.SchoolPride);
            }
        }

        protected override void EndRole()
        {
            if(this.mSim != null && this.mSim.CreatedSim != null)
            {
                Sim sim = this.mSim.CreatedSim;
                // Reverses the decay freeze from StartRole.
                sim.Autonomy.Motives.RestoreDecays();
                sim.Autonomy.AllowedToRunMetaAutonomy = true;
                if(this.mMascotReactionBroadcaster != null)
                {
                    this.mMascotReactionBroadcaster.EndBroadcast();
                    // Clearing the field keeps a second EndRole from ending the same broadcast
                    // twice.
                    this.mMascotReactionBroadcaster = null;
                }
                sim.UnrequestWalkStyle(Sim.WalkStyle.MascotWalk);
                ActiveTopic.RemoveTopicFromSim(sim, "University Mascot");
                UniversityMascot.RemoveActiveMascot(sim);
            }

            base.EndRole();

            // The sim is sent home only after base.EndRole has run, and only if a created sim
            // still exists.
            if (this.mSim != null && this.mSim.CreatedSim != null)
            {
                Sim sim = this.mSim.CreatedSim;
                Sim.MakeSimGoHome(sim, false);
            }
        }

        public override string TooltipTitleKey
        {
            get
            {
                return "Gameplay/Roles/UniversityMascotRole:RoleName";
            }
        }
    }
}
