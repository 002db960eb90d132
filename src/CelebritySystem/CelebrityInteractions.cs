using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Hud;
using ObjectPicker = Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.CelebritySystem
{
    /// <summary>
    /// This class is for having a sim use their contacts to try to sweep any
    /// scandal that may have happened under the rug of other people's lives.
    /// </summary>
    public class DeflectScandal : RabbitHole.RabbitHoleInteraction<Sim, RabbitHole>
    {
        #region Tunable Variables (some are used for more than one interaction)
        /// <summary>
        /// Time in sim minutes that the sim will be in the rabbit hole.
        /// </summary>
        [Tunable]
        [TunableComment("Time in sim minutes that the sim will be in the rabbit hole.")]
        private static float[] kSimMinutesInRabbitHole = { 10f, 60f };
        #region Celebrity level information
        /// <summary>
        /// Chance of success per celebrity level of the deflection target.
        /// </summary>
        [Tunable]
        [TunableComment("Amount that the legal fees cost for a sim to do this interaction.")]
        private static float[] kChanceOfSuccess = { 100, 75, 50, 40, 30, 10 };
        #endregion
        /// <summary>
        /// Failure cooldown min/max in sim minutes.
        /// </summary>
        [Tunable]
        [TunableComment("Failure cooldown min/max in sim minutes.")]
        public static float[] kCooldownRange = { 60, 60 };
        /// <summary>
        /// The STC string to affect on successful deflection.
        /// </summary>
        [Tunable]
        [TunableComment("The STC string to affect on successful deflection.")]
        public static CommodityTypes kSTCToChange = CommodityTypes.Steamed;
        /// <summary>
        /// Relationship hit with deflection target on success.
        /// </summary>
        [Tunable]
        [TunableComment("Relationship hit with deflection target on success.")]
        private static float kSTCChangeOnSuccess = -50;
        /// <summary>
        /// Relationship hit with deflection target on failure.
        /// </summary>
        [Tunable]
        [TunableComment("Relationship hit with deflection target on failure.")]
        private static float kSTCChangeOnFailure = -10;
        #endregion

        #region Configure Interaction
        /// <summary>
        /// This function sets up the masters and the stages for the rabbit hole.
        /// </summary>
        public override void ConfigureInteraction()
        {
            base.ConfigureInteraction();
            // The stage length is drawn once when the interaction is set up, in the range of the
            // two tunable entries, which should be given as min then max.
            TimedStage stage = new TimedStage(GetInteractionName(), 
                RandomUtil.GetFloat(kSimMinutesInRabbitHole[0], kSimMinutesInRabbitHole[1]), 
                false, true, true);
            Stages = new List<Stage>(new Stage[] { stage });
            ActiveStage = stage;
        }
        #endregion

        #region Main Methods
        /// <summary>
        /// This is the main functionality for this interaction,
        /// it will be overriden by any RabbitHoleInteraction based classes that wish to do some heavy lifting inside the rabbit hole.
        /// </summary>
        protected override bool InRabbitHole()
        {
            StartStages();
            BeginCommodityUpdates();
            bool succeeded = DoLoop(ExitReason.Default);
            // The chosen celebrity is needed only after the loop, so leaving early here must still
            // end the commodity updates begun above.
            if (SelectedObjects == null)
            {
                EndCommodityUpdates(false);
                return false;
            }
            SimDescription selectedSimDescription = SelectedObjects[0] as SimDescription;
            if (selectedSimDescription == null)
            {
                EndCommodityUpdates(false);
                return false;
            }
            // A celebrity without an instantiated sim cannot receive the buff or the relationship
            // change, so the attempt returns without an outcome.
            Sim selectedSim = selectedSimDescription.CreatedSim;
            if (selectedSim == null)
            {
                EndCommodityUpdates(false);
                return false;
            }
            if (succeeded)
            {
                Relationship relationship = Relationship.Get(Actor, selectedSim, true);
                // The chance is looked up by the target celebrity's level, not the actor's, so
                // deflecting onto a more famous sim is less likely to work. kChanceOfSuccess needs
                // an entry for every level a known celebrity can have.
                if (RandomUtil.RandomChance(kChanceOfSuccess[selectedSim.CelebrityManager.Level]))
                {
                    // On success the actor's name is cleared and the disgrace moves to the chosen
                    // sim, marked as a false accusation.
                    Actor.CelebrityManager.ClearName();
                    selectedSim.BuffManager.AddElement(BuffNames.PubliclyDisgraced, Origin.FromFalselyAccused);
                    selectedSim.CelebrityManager.IncrementFalselyAccused();
                    relationship.UpdateSTCAndLTR(Actor, selectedSim, kSTCToChange, kSTCChangeOnSuccess);
                    Actor.ShowTNSIfSelectable(TNSNames.DeflectScandalSuccess, Target, Actor, new object[] { Actor, selectedSim });
                }
                else
                {
                    relationship.UpdateSTCAndLTR(Actor, selectedSim, kSTCToChange, kSTCChangeOnFailure);
                    // The cooldown is set only on failure. This is what CanDeflectScandal in Test
                    // later checks before the interaction can be offered again.
                    Actor.CelebrityManager.SetDeflectScandalCooldown(RandomUtil.GetFloat(kCooldownRange[0], kCooldownRange[1]));
                    Actor.ShowTNSIfSelectable(TNSNames.DeflectScandalFailure, Target, Actor, new object[] { Actor, selectedSim });
                }
            }
            EndCommodityUpdates(succeeded);
            return succeeded;
        }
        #endregion

        #region Interaction Definition
        /// <summary>
        /// The singleton that creates this interaction.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new Definition();

        /// <summary>
        /// The interaction definition
        /// </summary>
        public sealed class Definition : InteractionDefinition<Sim, RabbitHole, DeflectScandal>
        {
            #region Interaction Definition Methods
            /// <summary>
            /// Displays the name of the interaction.
            /// </summary>
            protected override string GetInteractionName(Sim actor, RabbitHole target, InteractionObjectPair iop)
            {
                return CelebrityManager.LocalizeString(actor.IsFemale, "DeflectScandalInteractionName");
            }

            /// <summary>
            /// Used to test if this interaction is valid for a particular sim.
            /// </summary>
            /// <param name="a"></param>
            /// <param name="target"></param>
            /// <param name="isAutonomous"></param>
            /// <param name="greyedOutTooltipCallback"></param>
            /// <returns></returns>
            protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (!a.BuffManager.HasElement(BuffNames.PubliclyDisgraced))
                {
                    return false;
                }
                // The picker is built from the same known-celebrities list, so refusing an empty
                // list here means the picker always has at least one sim to offer.
                if (a.CelebrityManager.GetCelebritiesKnownInThisWorld().Count == 0)
                {
                    greyedOutTooltipCallback = CreateTooltipCallback(CelebrityManager.LocalizeString(a.IsFemale, "NoKnownCelebrities", new object[] { a }));
                    return false;
                }
                if (!a.CelebrityManager.CanDeflectScandal())
                {
                    greyedOutTooltipCallback = CreateTooltipCallback(CelebrityManager.LocalizeString(a.IsFemale, "DeflectScandalCooldownFailed", new object[] { a }));
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Populates the pie menu with what should be displayed for this interaction.
            /// </summary>
            /// <param name="parameters"></param>
            /// <param name="listObjs"></param>
            /// <param name="headers"></param>
            public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
            {
                listObjs = null;
                headers = null;
                // Only one celebrity can be picked, and InRabbitHole reads just the first selected
                // object.
                NumSelectableRows = 1;
                Sim actor = parameters.Actor as Sim;
                List<SimDescription> allCelebritiesKnown = actor.CelebrityManager.GetCelebritiesKnownInThisWorld();
                if (0 < allCelebritiesKnown.Count)
                {
                    SimPickerAdditionalTextColumn column;
                    column.HeaderTextId = "Ui/Caption/ObjectPicker:CelebrityLevel";
                    column.HeaderTooltipId = "Ui/Caption/ObjectPicker:CelebrityLevelTooltip";
                    column.Width = 120;
                    // The celebrity-level column reuses the cell text formatter from NameDrop so
                    // both pickers show levels the same way.
                    column.GetCellText = NameDrop.Definition.GetLocalizedCelebrityColumnCellText;
                    List<SimPickerAdditionalTextColumn> additionalColumns = new List<SimPickerAdditionalTextColumn>();
                    additionalColumns.Add(column);
                    PopulateSimPicker(ref parameters, out listObjs, out headers, allCelebritiesKnown, false, additionalColumns);
                }
            }
            #endregion
        }
        #endregion
    }

    public class SueForSlander : RabbitHole.RabbitHoleInteraction<Sim, RabbitHole>
    {
        #region Tunable Variables (some are used for more than one interaction)
        /// <summary>
        /// Time in sim minutes that the sim will be in the rabbit hole.
        /// </summary>
        [Tunable]
        [TunableComment("Time in sim minutes that the sim will be in the rabbit hole.")]
        private static float[] kSimMinutesInRabbitHole = { 60, 320 };
        /// <summary>
        /// List of traits that increase the chances of winning a case.
        /// </summary>
        [Tunable]
        [TunableComment("List of traits that increase the chances of winning a case.")]
        private static TraitNames[] kPositiveTraits = { TraitNames.Lucky, TraitNames.Charismatic };
        /// <summary>
        /// List of traits that decrease the chances of winning a case.
        /// </summary>
        [Tunable]
        [TunableComment("List of traits that decrease the chances of winning a case.")]
        private static TraitNames[] kNegativeTraits = { TraitNames.Unlucky, TraitNames.Loser };
        /// <summary>
        /// The absolute min and max chance after modifying the base chance.
        /// </summary>
        [Tunable]
        [TunableComment("The absolute min and max chance after modifying the base chance.")]
        private static float[] kChanceRange = { 25f, 75f };
        /// <summary>
        /// The base chance the sim will win the case.
        /// </summary>
        [Tunable]
        [TunableComment("The base chance the sim will win the case.")]
        private static float kBaseSuccessChance = 50;
        /// <summary>
        /// The kBaseSuccessChance will be modified by this value for each positive trait the sim has.
        /// </summary>
        [Tunable]
        [TunableComment("The kBaseSuccessChance will be modified by this value for each positive trait the sim has.")]
        private static float kPositiveModifier = 5;
        /// <summary>
        /// The kBaseSuccessChance will be modified by this value for each negative trait the sim has.
        /// </summary>
        [Tunable]
        [TunableComment("The kBaseSuccessChance will be modified by this value for each negative trait the sim has.")]
        private static float kNegativeModifier = -5;
        #region Celebrity level information
        /// <summary>
        /// The min legal costs per celebrity level.
        /// </summary>
        [Tunable]
        [TunableComment("The min legal costs per celebrity level.")]
        public static int[] kMinLegalFeesCost = { 50, 100, 200, 500, 1000, 2500 };
        /// <summary>
        /// The max legal costs per celebrity level.
        /// </summary>
        [Tunable]
        [TunableComment("The max legal costs per celebrity level.")]
        public static int[] kMaxLegalFeesCost = { 100, 200, 500, 1000, 2500, 10000 };
        /// <summary>
        /// The min settlement payout per celebrity level if the sim wins the case.
        /// </summary>
        [Tunable]
        [TunableComment("The min settlement payout per celebrity level if the sim wins the case.")]
        private static int[] kMinSettlementPayout = { 500, 1000, 2000, 5000, 10000, 25000 };
        /// <summary>
        /// The max settlement payout per celebrity level if the sim wins the case.
        /// </summary>
        [Tunable]
        [TunableComment("The max settlement payout per celebrity level if the sim wins the case.")]
        private static int[] kMaxSettlementPayout = { 1000, 2000, 5000, 10000, 25000, 100000 };
        // The cost of legal fees the sim has to pay per celebrity level, set by ResetInteractionCost.
        private static int[] mLegalFees = new int[6];
        #endregion
        #endregion

        #region Configure Interaction
        /// <summary>
        /// This function sets up the masters and the stages for the rabbit hole.
        /// </summary>
        public override void ConfigureInteraction()
        {
            base.ConfigureInteraction();
            TimedStage stage = new TimedStage(GetInteractionName(),
                RandomUtil.GetFloat(kSimMinutesInRabbitHole[0], kSimMinutesInRabbitHole[1]),
                false, true, true);
            Stages = new List<Stage>(new Stage[] { stage });
            ActiveStage = stage;
        }
        #endregion

        #region Main Methods
        /// <summary>
        /// This is the main functionality for this interaction,
        /// it will be overriden by any RabbitHoleInteraction based classes that wish to do some heavy lifting inside the rabbit hole.
        /// </summary>
        protected override bool InRabbitHole()
        {
            // Read before the rabbit-hole loop so the fee charged and the level used for the
            // payout are fixed at entry; the fee is also the amount shown in the interaction name
            // and checked in Test.
            uint celebrityLevel = Actor.CelebrityManager.Level;
            // mLegalFees holds one entry per celebrity level, so Level must stay below its length
            // of 6; the tunable fee and payout tables must have at least that many entries too.
            int costToSueForSlander = mLegalFees[celebrityLevel];
            StartStages();
            BeginCommodityUpdates();
            bool succeeded = DoLoop(ExitReason.Default);
            if (succeeded)
            {
                float chanceToWin = kBaseSuccessChance;
                foreach (TraitNames trait in kPositiveTraits)
                {
                    if (Actor.TraitManager.HasElement(trait))
                    {
                        chanceToWin += kPositiveModifier;
                    }
                }
                // A single bonus is given if the sim has either buff, so having both still adds
                // kPositiveModifier only once.
                if (Actor.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.CheeryCherry, BuffNames.LuckyLime }))
                {
                    chanceToWin += kPositiveModifier;
                }
                foreach (TraitNames trait in kNegativeTraits)
                {
                    if (Actor.TraitManager.HasElement(trait))
                    {
                        chanceToWin += kNegativeModifier;
                    }
                }
                // Clamping happens after every modifier is applied, so stacked traits cannot push
                // the odds past the tunable range. For example, Lucky, Charismatic and a lucky
                // buff give 50 + 15 = 65, which stays as is; Unlucky and Loser give 40, which is
                // also inside the 25 to 75 band.
                chanceToWin = Math.Max(kChanceRange[0], chanceToWin);
                chanceToWin = Math.Min(chanceToWin, kChanceRange[1]);
                if (RandomUtil.RandomChance(chanceToWin))
                {
                    int payout = RandomUtil.GetInt(kMinSettlementPayout[celebrityLevel], kMaxSettlementPayout[celebrityLevel]);
                    Actor.ModifyFunds(payout);
                    Actor.CelebrityManager.ClearName();
                    Actor.ShowTNSIfSelectable(TNSNames.SueForSlanderSuccess, Target, Actor, new object[] { Actor, payout, costToSueForSlander });
                    // Rerolling the fees only after a win means a sim who keeps losing faces the
                    // same fee each time, while a new case after a win may cost a different
                    // amount.
                    ResetInteractionCost();
                }
                else
                {
                    Actor.ShowTNSIfSelectable(TNSNames.SueForSlanderFailure, Target, Actor, new object[] { Actor, costToSueForSlander });
                }
                // The fee is charged whether the case is won or lost, and after any payout, so on
                // a win the net gain is payout minus fee. For example, at level 2 a payout of 3000
                // with a fee of 300 leaves the family 2700 richer.
                Actor.ModifyFunds(-costToSueForSlander);
            }
            EndCommodityUpdates(succeeded);
            return succeeded;
        }

        public static void ResetInteractionCost()
        {
            for (int i = 0; i < mLegalFees.Length; i++)
            {
                // Each level's fee is drawn separately from its own min/max pair, so the two
                // tunable fee arrays must have at least as many entries as mLegalFees.
                mLegalFees[i] = RandomUtil.GetInt(kMinLegalFeesCost[i], kMaxLegalFeesCost[i]);
            }
        }
        #endregion

        #region Interaction Definition
        /// <summary>
        /// The singleton that creates this interaction.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new Definition();

        /// <summary>
        /// The interaction definition
        /// </summary>
        public sealed class Definition : InteractionDefinition<Sim, RabbitHole, SueForSlander>
        {
            #region Interaction Definition Methods
            /// <summary>
            /// Displays the name of the interaction.
            /// </summary>
            protected override string GetInteractionName(Sim actor, RabbitHole target, InteractionObjectPair iop)
            {
                uint celebrityLevel = actor.CelebrityManager.Level;
                // The fee shown in the menu name is read straight from mLegalFees, so it only
                // matches what InRabbitHole later charges if ResetInteractionCost is not called in
                // between.
                return CelebrityManager.LocalizeString(actor.IsFemale, "SueForSlanderInteractionName", new object[] { mLegalFees[celebrityLevel] });
            }

            /// <summary>
            /// Used to test if this interaction is valid for a particular sim.
            /// </summary>
            /// <param name="a"></param>
            /// <param name="target"></param>
            /// <param name="isAutonomous"></param>
            /// <param name="greyedOutTooltipCallback"></param>
            /// <returns></returns>
            protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (!a.BuffManager.HasElement(BuffNames.PubliclyDisgraced))
                {
                    return false;
                }
                uint celebrityLevel = a.CelebrityManager.Level;
                // Until ResetInteractionCost has run, every mLegalFees entry is 0, so this check
                // always passes and the case costs nothing.
                if (a.FamilyFunds < mLegalFees[celebrityLevel])
                {
                    greyedOutTooltipCallback = CreateTooltipCallback(CelebrityManager.LocalizeString(a.IsFemale, "SueForSlanderNotEnoughMoney", new object[] { a }));
                    return false;
                }
                return true;
            }
            #endregion
        }
        #endregion
    }

    /// <summary>
    /// Interaction to set the celebrity level for the debug pie menu
    /// </summary>
    public sealed class SetCelebrityLevel : ImmediateInteraction<Sim, Sim>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        private sealed class Definition
            : ActorlessInteractionDefinition<Sim, Sim, SetCelebrityLevel>
        {
            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                return CelebrityManager.LocalizeDebugString(target.IsFemale, "SetCelebrityLevel");
            }

            public override string[] GetPath(bool isFemale)
            {
                return new string[] { CelebrityManager.GetLocalizedCelebritySystemDebugPieMenuPath() };
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // The debug actions appear only once the celebrity level table has loaded, because
                // Run reads it without checking for null.
                return CelebrityUtil.sCelebrityLevelData != null;
            }
        }

        protected override bool Run()
        {
            uint currentLevel = Target.CelebrityManager.Level;

            //Try to get the data for the current celebrity level
            CelebrityLevelStaticData currentLevelData;
            // If the current level has no static data, the dialog is never shown, because it needs
            // the goal points for that level.
            if (!CelebrityUtil.sCelebrityLevelData.TryGetValue(currentLevel, out currentLevelData))
            {
                return false;
            }

            string caption = CelebrityManager.LocalizeDebugString(this.Target.IsFemale, "SetCelebrityLevel");
            string description = CelebrityManager.LocalizeDebugString(this.Target.IsFemale, "LevelRange", new object[] { CelebrityManager.HighestLevel });
            description += ". ";
            description += CelebrityManager.LocalizeDebugString(this.Target.IsFemale, "CurrentLevelAndPoints", new object[]
            {
                currentLevel,
                Target.CelebrityManager.Points,
                currentLevelData.GoalPoints
            });

            string result = StringInputDialog.Show(caption, description, currentLevel.ToString(), true);
            if (string.IsNullOrEmpty(result))
            {
                return false;
            }

            // Text that does not parse becomes 0. If level 0 has data, invalid input will quietly
            // set the level to 0.
            uint newLevel = ParserFunctions.ParseUInt(result, 0u);

            //Try to get the data for the new celebrity level
            CelebrityLevelStaticData unusedData;
            // Only levels that exist in the static data table are accepted; anything else is
            // dropped without changing the level.
            if (!CelebrityUtil.sCelebrityLevelData.TryGetValue(newLevel, out unusedData))
            {
                return false;
            }

            Target.CelebrityManager.ForceSetLevel(newLevel);

            return true;
        }
    }


    public sealed class AddCelebrityPoints : ImmediateInteraction<Sim, Sim>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        private sealed class Definition
            : ActorlessInteractionDefinition<Sim, Sim, AddCelebrityPoints>
        {
            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                return CelebrityManager.LocalizeDebugString(target.IsFemale, "AddCelebrityPoints");
            }

            public override string[] GetPath(bool isFemale)
            {
                return new string[] { CelebrityManager.GetLocalizedCelebritySystemDebugPieMenuPath() };
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return CelebrityUtil.sCelebrityLevelData != null;
            }
        }

        protected override bool Run()
        {
            uint currentLevel = Target.CelebrityManager.Level;

            //Try to get the data for the current celebrity level
            CelebrityLevelStaticData currentLevelData;
            if (!CelebrityUtil.sCelebrityLevelData.TryGetValue(currentLevel, out currentLevelData))
            {
                return false;
            }

            string caption = CelebrityManager.LocalizeDebugString(this.Target.IsFemale, "AddCelebrityPoints");

            string description = CelebrityManager.LocalizeDebugString(this.Target.IsFemale, "CurrentLevelAndPoints",
                currentLevel,
                Target.CelebrityManager.Points,
                currentLevelData.GoalPoints
            );

            string result = StringInputDialog.Show(caption, description, "0", true);
            if (string.IsNullOrEmpty(result))
            {
                return false;
            }

            // Text that does not parse becomes 0 points, which adds nothing, and negative amounts
            // cannot be entered.
            uint numberOfPointsToAdd = ParserFunctions.ParseUInt(result, 0u);

            Target.CelebrityManager.AddPoints(numberOfPointsToAdd);

            return true;
        }
    }

    internal sealed class ForceToggleImpressed : ImmediateInteraction<Sim, Sim>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        private sealed class Definition
            : ImmediateInteractionDefinition<Sim, Sim, ForceToggleImpressed>
        {
            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                // The label shows the action that Run will take, based on whether the target has
                // already been impressed by the actor.
                string stringName = ((target.CelebrityManager.HasBeenImpressedBy(a.SimDescription)) ? "ForceImpressedOff" : "ForceImpressedOn");

                return CelebrityManager.LocalizeDebugString(target.IsFemale, stringName);
            }

            public override string[] GetPath(bool isFemale)
            {
                return new string[] { CelebrityManager.GetLocalizedCelebritySystemDebugPieMenuPath() };
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // A sim cannot be toggled as impressed by itself.
                return a != target;
            }
        }

        protected override bool Run()
        {
            if (Target.CelebrityManager.HasBeenImpressedBy(Actor.SimDescription))
            {
                Target.CelebrityManager.RemoveImpressedBy(Actor.SimDescription);
            }
            else
            {
                // The true flag is passed through as given; what it controls is decided inside
                // CelebrityManager.
                Target.CelebrityManager.AddImpressedBy(Actor.SimDescription, true);
            }

            return true;
        }
    }

}
