/*
 * Runs one trick-or-treat visit as a chain of states. PutOnCostume dresses the sim, GoToLot takes
 * it to the target lot, AskForTreat has it socialize with an awake teen or older of that lot's
 * household, and GoBackHome sends it home before the situation exits. PutOnCostume and AskForTreat
 * move on whatever their interaction's result, while a failed trip or nobody to ask skips straight
 * to going home. The TrickOrTreat lot interaction and SendNPCTrickOrTreaters both start visits,
 * and the static helpers pick treats and costumes from the tunable lists.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Situations
{
    // A sim in costume goes to a lot, asks whoever of its household is there for a treat and
    // goes home. Children out trick-or-treating with a teen or older are not sent home by curfew.
    public class TrickOrTreatSituation : RootSituation
    {
        /// <summary>
        /// LocalizeString joins this prefix to each name with a colon, so "GetIntoCostume" becomes
        /// "Gameplay/Situation/TrickorTreat:GetIntoCostume".
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Situation/TrickorTreat";
        /// <summary>
        /// The costume is stored as a special outfit under this name; DressInCostume removes the
        /// old outfit of this name before adding the new one.
        /// </summary>
        public const string kCostumeOutfitName = "TrickOrTreatCostume";

        [Tunable, TunableComment("Hour of the fall holiday at which NPC trick-or-treaters come to the active household")]
        public static float kNPCTrickOrTreatStartTime = 18f;
        [Tunable, TunableComment("Most NPC trick-or-treaters sent to the active household at once")]
        public static int kNumberOfNPCTrickOrTreaters = 3;
        [Tunable, TunableComment("Outfit resource names of the costumes a trick-or-treater can wear")]
        public static string[] kCostumeOutfits = new string[0];
        [Tunable, TunableComment("Chance (0 to 1) that a treat is a special object rather than candy")]
        public static float kChanceOfSpecialTreat = 0.05f;
        [Tunable, TunableComment("Instance names of the special objects a treat can be")]
        public static string[] kSpecialTreats = new string[0];

        /// <summary>
        /// Reset to the invalid handle as soon as SendNPCTrickOrTreaters runs.
        /// </summary>
        public static AlarmHandle NPCTrickOrTreatAlarm = AlarmHandle.kInvalidHandle;

        private Sim mTrickOrTreater;
        /// <summary>
        /// Fixed at creation and only exposed through AdultPresent.
        /// </summary>
        private bool mAdultPresent;

        private TrickOrTreatSituation()
        {
        }

        public TrickOrTreatSituation(Lot lot, Sim trickOrTreater, bool adultPresent)
            : base(lot)
        {
            mTrickOrTreater = trickOrTreater;
            mAdultPresent = adultPresent;
            // The sim takes the situation's role before the first state starts; CleanUp removes it
            // again.
            trickOrTreater.AssignRole(this);
            SetState(new PutOnCostume(this));
        }

        public bool AdultPresent
        {
            get { return mAdultPresent; }
        }

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        // Sent by the fall holiday's alarm: NPC children and teens of other households come to the
        // active household's home.
        public static void SendNPCTrickOrTreaters()
        {
            NPCTrickOrTreatAlarm = AlarmHandle.kInvalidHandle;
            Household active = Household.ActiveHousehold;
            Lot home = (active != null) ? active.LotHome : null;
            if (home == null)
            {
                return;
            }
            int sent = 0;
            // Walks a copy of the lot manager's actors in their order and stops once the cap is
            // reached. With the default of 3 the fourth match is never looked at, and a cap of 0
            // sends nobody.
            foreach (Sim sim in new List<Sim>(LotManager.Actors))
            {
                if (sent >= kNumberOfNPCTrickOrTreaters)
                {
                    break;
                }
                SimDescription desc = sim.SimDescription;
                // Skips the active household, any selectable sim, non-humans, sims outside child
                // to teen and sims already trick-or-treating, so no sim is sent twice.
                if (sim.Household == active || sim.IsSelectable || !sim.IsHuman || !desc.ChildOrAbove || !desc.TeenOrBelow || sim.GetSituationOfType<TrickOrTreatSituation>() != null)
                {
                    continue;
                }
                // The new situation is not stored here, because its constructor assigns the role
                // and starts the first state. desc.Teen becomes AdultPresent, so teens are marked
                // true and children false.
                new TrickOrTreatSituation(home, sim, desc.Teen);
                sent++;
            }
        }

        // A treat for the sim who asked: candy, now and then a special object.
        public static IGameObject GetTrickOrTreatItem()
        {
            // A special object is tried only when the list is not empty and the chance roll hits,
            // about 1 in 20 at the default of 0.05. If creating the chosen object fails, the treat
            // falls back to candy.
            if (kSpecialTreats.Length > 0 && RandomUtil.RandomChance01(kChanceOfSpecialTreat))
            {
                IGameObject special = GlobalFunctions.CreateObjectOutOfWorld(RandomUtil.GetRandomObjectFromList(kSpecialTreats));
                if (special != null)
                {
                    return special;
                }
            }
            return GlobalFunctions.CreateObjectOutOfWorld("Candy");
        }

        public static bool DressInCostume(Sim sim, int costumeIndex)
        {
            // With no costumes configured, nothing changes and false is returned.
            if (kCostumeOutfits.Length == 0)
            {
                return false;
            }
            // An index outside the list, such as the -1 that GetIntoCostume passes by default, is
            // replaced by a random one drawn with Length - 1 as the bound.
            if (costumeIndex < 0 || costumeIndex >= kCostumeOutfits.Length)
            {
                costumeIndex = RandomUtil.GetInt(kCostumeOutfits.Length - 1);
            }
            SimDescription desc = sim.SimDescription;
            // The previous costume of the same name is removed first so the new one replaces it.
            // The index returned by AddSpecialOutfit then selects the costume within the Special
            // category.
            desc.RemoveSpecialOutfit(kCostumeOutfitName);
            int index = desc.AddSpecialOutfit(new SimOutfit(ResourceKey.CreateOutfitKey(kCostumeOutfits[costumeIndex], 0u)), kCostumeOutfitName);
            return sim.SwitchToOutfitWithSpin(OutfitCategories.Special, index);
        }

        protected override void OnParticipantDeleted(Sim participant)
        {
            // Only losing the trick-or-treater ends the visit; the giver going away does not.
            if (participant == mTrickOrTreater)
            {
                Exit();
            }
        }

        protected override void CleanUp()
        {
            if (mTrickOrTreater != null)
            {
                mTrickOrTreater.RemoveRole(this);
            }
            base.CleanUp();
        }

        public class PutOnCostume : ChildSituation<TrickOrTreatSituation>
        {
            private PutOnCostume()
            {
            }

            public PutOnCostume(TrickOrTreatSituation parent)
                : base(parent)
            {
            }

            public override void Init(TrickOrTreatSituation parent)
            {
                // The sim is both actor and target of the costume interaction. Dressed or not, the
                // visit goes on to GoToLot.
                ForceSituationSpecificInteraction(parent.mTrickOrTreater, parent.mTrickOrTreater, GetIntoCostume.Singleton, null, OnDressed, OnDressed);
            }

            private void OnDressed(Sim actor, float x)
            {
                Parent.SetState(new GoToLot(Parent));
            }
        }

        public class GoToLot : ChildSituation<TrickOrTreatSituation>
        {
            private GoToLot()
            {
            }

            public GoToLot(TrickOrTreatSituation parent)
                : base(parent)
            {
            }

            public override void Init(TrickOrTreatSituation parent)
            {
                // A sim already on the target lot asks at once. Otherwise it visits the lot, asks
                // on arrival and goes home if the visit fails.
                if (parent.mTrickOrTreater.LotCurrent == Lot)
                {
                    parent.SetState(new AskForTreat(parent));
                    return;
                }
                ForceSituationSpecificInteraction(Lot, parent.mTrickOrTreater, VisitLot.Singleton, null, OnArrived, OnFailed);
            }

            private void OnArrived(Sim actor, float x)
            {
                Parent.SetState(new AskForTreat(Parent));
            }

            private void OnFailed(Sim actor, float x)
            {
                Parent.SetState(new GoBackHome(Parent));
            }
        }

        public class AskForTreat : ChildSituation<TrickOrTreatSituation>
        {
            private AskForTreat()
            {
            }

            public AskForTreat(TrickOrTreatSituation parent)
                : base(parent)
            {
            }

            public override void Init(TrickOrTreatSituation parent)
            {
                Sim giver = null;
                Household household = Lot.Household;
                if (household != null)
                {
                    // The giver is the first household member, in household order, who is on this
                    // lot, teen or older and awake. With no household or no such sim, the visit
                    // ends by going home.
                    foreach (Sim sim in household.Sims)
                    {
                        if (sim.LotCurrent == Lot && sim.SimDescription.TeenOrAbove && !sim.IsSleeping)
                        {
                            giver = sim;
                            break;
                        }
                    }
                }
                if (giver == null)
                {
                    parent.SetState(new GoBackHome(parent));
                    return;
                }
                // The trick-or-treater runs the Trick Or Treat social on the giver, and the sim
                // goes home when it ends, whatever the result.
                SocialInteractionA.Definition social = new SocialInteractionA.Definition("Trick Or Treat", new string[0], null, false);
                ForceSituationSpecificInteraction(parent.mTrickOrTreater, giver, social, null, OnDone, OnDone);
            }

            private void OnDone(Sim actor, float x)
            {
                Parent.SetState(new GoBackHome(Parent));
            }
        }

        public class GoBackHome : ChildSituation<TrickOrTreatSituation>
        {
            private GoBackHome()
            {
            }

            public GoBackHome(TrickOrTreatSituation parent)
                : base(parent)
            {
            }

            public override void Init(TrickOrTreatSituation parent)
            {
                Sim sim = parent.mTrickOrTreater;
                // A sim with no home lot, or one already at home, exits here. Otherwise it exits
                // once the GoHome interaction finishes, whether it arrived or not.
                if (sim.LotHome == null || sim.LotCurrent == sim.LotHome)
                {
                    Exit();
                    return;
                }
                ForceSituationSpecificInteraction(sim.LotHome, sim, GoHome.Singleton, null, OnHome, OnHome);
            }

            private void OnHome(Sim actor, float x)
            {
                Exit();
            }
        }

        // Puts the sim in one of the costumes, chosen at random.
        public class GetIntoCostume : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// -1 makes DressInCostume pick a random costume; ChangeIntoSpecificCostume overwrites
            /// the value before running.
            /// </summary>
            protected int mCostumeIndex = -1;

            public class Definition : InteractionDefinition<Sim, Sim, GetIntoCostume>
            {
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("GetIntoCostume");
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a == target && a.IsHuman;
                }
            }

            protected override bool Run()
            {
                return DressInCostume(Actor, mCostumeIndex);
            }
        }

        // Puts the sim in the costume a situation asked for.
        public class ChangeIntoSpecificCostume : GetIntoCostume
        {
            public sealed class ForceDefinition : InteractionDefinition<Sim, Sim, ChangeIntoSpecificCostume>
            {
                public int CostumeIndex;

                public ForceDefinition(int costumeIndex)
                {
                    CostumeIndex = costumeIndex;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("GetIntoCostume");
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a == target && a.IsHuman;
                }
            }

            protected override bool Run()
            {
                ForceDefinition definition = InteractionDefinition as ForceDefinition;
                // The index from ForceDefinition is copied into the field that GetIntoCostume.Run
                // passes on. Any other definition leaves -1, a random costume, and an out-of-range
                // index is made random as well.
                mCostumeIndex = (definition != null) ? definition.CostumeIndex : -1;
                return base.Run();
            }
        }

        // Offered on other residential lots: the sim goes there in costume for a treat.
        public class TrickOrTreat : Interaction<Sim, Lot>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Lot, TrickOrTreat>
            {
                protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
                {
                    return LocalizeString("TrickOrTreat");
                }

                protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered to a human child or older only while it is not already
                    // trick-or-treating. The lot must be residential, not the world lot, not the
                    // actor's home, and must have a household.
                    return a.IsHuman && a.SimDescription.ChildOrAbove && !target.IsWorldLot && target.IsResidentialLot && target != a.LotHome && target.Household != null && a.GetSituationOfType<TrickOrTreatSituation>() == null;
                }
            }

            protected override bool Run()
            {
                // Run returns as soon as the situation starts, and its states handle the costume,
                // trip, treat and return. A teen or older counts as having an adult present.
                new TrickOrTreatSituation(Target, Actor, Actor.SimDescription.TeenOrAbove);
                return true;
            }
        }
    }
}
