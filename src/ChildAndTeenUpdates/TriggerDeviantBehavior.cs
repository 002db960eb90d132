/*
 * Debug menu interactions that change the trouble points of a Sim who can be punished. One
 * interaction adds points through deviant behaviors and the other removes them through absolving
 * actions. Each class has a single Singleton definition, and its AddInteractions turns that
 * definition into one menu entry per record in the Punishment static data, plus a final None
 * entry. Run reads the type stored on the chosen entry and calls the matching Punishment apply
 * method. The None entry instead asks the player for an amount and passes it to
 * ApplyTroublePointsToSim, negated for the absolving side.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay;

namespace Sims3.Gameplay.ChildAndTeenUpdates
{
    /// <summary>
    /// Runs at once as a debug action. Both actor and target are Sims, but every effect is applied
    /// to Target.
    /// </summary>
    public sealed class TriggerDeviantBehavior : ImmediateInteraction<Sim, Sim>
    {
        /// <summary>
        /// Each instance stands for one menu entry. The parameterless Singleton only acts as the
        /// source that AddInteractions expands into the per-behavior entries.
        /// </summary>
        [DoesntRequireTuning]
        sealed class Definition : ActorlessInteractionDefinition<Sim, Sim, TriggerDeviantBehavior>
        {
            /// <summary>
            /// Selects which deviant behavior Run applies. The value None selects the free-amount
            /// path instead.
            /// </summary>
            internal Punishment.DeviantBehaviorType mType;
            /// <summary>
            /// In this class the value is only shown in the entry name. Run passes just the type,
            /// so Punishment works out the points actually applied.
            /// </summary>
            internal float mTroublePoints;

            internal Definition() { }

            internal Definition
            (
                Punishment.DeviantBehaviorType type,
                float points
            )
            {
                mType = type;
                mTroublePoints = points;
            }

            /// <summary>
            /// Typed entries show the behavior name and its point value. The None entry shows a
            /// generic add-points label.
            /// </summary>
            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                Punishment.DeviantBehaviorType type = mType;
                if (type != Punishment.DeviantBehaviorType.None)
                {
                    return Punishment.LocalizeDebugString(target.IsFemale, "TriggerDeviantBehavior", new object[] { mType.ToString(), mTroublePoints });
                }
                return Punishment.LocalizeDebugString(target.IsFemale, "AddTroublePoints", new object[0]);
            }


            /// <summary>
            /// Places every entry in a submenu under the shared Punishment debug pie path. The
            /// ellipsis marks the submenu level.
            /// </summary>
            public override string[] GetPath(bool isFemale)
            {
                return new string[]
                {
                    Punishment.GetLocalizedDebugPieMenuPath(isFemale),
                    Punishment.LocalizeDebugString(isFemale, "TriggerDeviantBehaviorPath", new object[0]) + Localization.Ellipsis
                };
            }

            /// <summary>
            /// If the static data has not loaded, the entries are hidden without a tooltip. A Sim
            /// who cannot be punished sees them greyed out with an explanation.
            /// </summary>
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (Punishment.sDeviantBehaviorStaticData == null)
                {
                    return false;
                }
                if (!target.CanBePunished)
                {
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Punishment.LocalizeDebugString(target.IsFemale, "CantBePunishedTooltip", new object[0]));
                    return false;
                }
                return true;
            }

            protected override void AddInteractions
            (
                InteractionObjectPair iop,
                Sim actor,
                Sim target,
                List<InteractionObjectPair> results
            )
            {
                // Without static data no entries are added at all, which matches the check in
                // Test.
                if (Punishment.sDeviantBehaviorStaticData != null)
                {
						foreach (Punishment.DeviantBehavior behavior in Punishment.sDeviantBehaviorStaticData)
						{
							// Entries keep the order of the static data, and each one captures
							// that record's type and points.
							Definition interaction = new Definition(behavior.Type, behavior.TroublePointsAdded);
							results.Add(new InteractionObjectPair(interaction, target));
						}
						// Added last, so the free-amount entry always sits after the named
						// behaviors.
						Definition interaction2 = new Definition(Punishment.DeviantBehaviorType.None, 0f);
						results.Add(new InteractionObjectPair(interaction2, target));
                    
                }
            }
        }

        /// <summary>
        /// Looks up the clicked entry through InteractionDefinition, because every entry shares
        /// this Run.
        /// </summary>
        protected override bool Run()
        {
            Definition def = InteractionDefinition as Definition;
            Punishment.DeviantBehaviorType type = def.mType;
            if (type == Punishment.DeviantBehaviorType.None)
            {
                string text = Punishment.LocalizeDebugString(Target.IsFemale, "AddTroublePointsTitle", new object[0]);
                string text2 = Punishment.LocalizeDebugString(Target.IsFemale, "AddTroublePointsText", new object[0]);
                // The dialog opens with "0" already filled in. A cancelled or empty reply returns
                // false and changes nothing.
                string @string = StringInputDialog.Show(text, text2, "0", true);
                if (string.IsNullOrEmpty(@string))
                {
                    return false;
                }
                // Text that does not parse falls back to 0, so typing "abc" still calls
                // ApplyTroublePointsToSim with 0 points.
                float points = ParserFunctions.ParseFloat(@string, 0f);
                return Punishment.ApplyTroublePointsToSim(Target, points);
            }
            return Punishment.ApplyDeviantBehaviorToSim(Target, def.mType);
        }

        public static readonly InteractionDefinition Singleton = new Definition();
    }

    /// <summary>
    /// Mirrors TriggerDeviantBehavior but removes trouble points through absolving actions.
    /// </summary>
    public sealed class TriggerAbsolvingAction : ImmediateInteraction<Sim, Sim>
    {
        [DoesntRequireTuning]
        sealed class Definition : ActorlessInteractionDefinition<Sim, Sim, TriggerAbsolvingAction>
        {
            /// <summary>
            /// Selects which absolving action Run applies. The value None selects the free-amount
            /// path instead.
            /// </summary>
            internal Punishment.AbsolvingActionType mType;
            /// <summary>
            /// Only used for display here, holding the TroublePointsRemoved value of the record.
            /// </summary>
            internal float mTroublePoints;

            internal Definition() { }

            internal Definition
            (
                Punishment.AbsolvingActionType type,
                float points
            )
            {
                mType = type;
                mTroublePoints = points;
            }

            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                Punishment.AbsolvingActionType type = mType;
                if (type != Punishment.AbsolvingActionType.None)
                {
                    return Punishment.LocalizeDebugString(target.IsFemale, "TriggerAbsolvingAction", new object[] { mType.ToString(), mTroublePoints });
                }
                return Punishment.LocalizeDebugString(target.IsFemale, "RemoveTroublePoints", new object[0]);
            }


            public override string[] GetPath(bool isFemale)
            {
                return new string[]
                {
                    Punishment.GetLocalizedDebugPieMenuPath(isFemale),
                    Punishment.LocalizeDebugString(isFemale, "TriggerAbsolvingActionPath", new object[0]) + Localization.Ellipsis
                };
            }

            /// <summary>
            /// Uses the same visibility and greying rules as the deviant side, but checks the
            /// absolving static data.
            /// </summary>
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (Punishment.sAbsolvingActionStaticData == null)
                {
                    return false;
                }
                if (!target.CanBePunished)
                {
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Punishment.LocalizeDebugString(target.IsFemale, "CantBePunishedTooltip", new object[0]));
                    return false;
                }
                return true;
            }

            protected override void AddInteractions
            (
                InteractionObjectPair iop,
                Sim actor,
                Sim target,
                List<InteractionObjectPair> results
            )
            {
                if (Punishment.sAbsolvingActionStaticData != null)
                {
						foreach (Punishment.AbsolvingAction action in Punishment.sAbsolvingActionStaticData)
						{
							Definition interaction = new Definition(action.Type, action.TroublePointsRemoved);
							results.Add(new InteractionObjectPair(interaction, target));
						}
						// The trailing None entry lets the player remove any amount they choose.
						Definition interaction2 = new Definition(Punishment.AbsolvingActionType.None, 0f);
						results.Add(new InteractionObjectPair(interaction2, target));
                    
                }
            }
        }

        protected override bool Run()
        {
            Definition def = InteractionDefinition as Definition;
            Punishment.AbsolvingActionType type = def.mType;
            if (type == Punishment.AbsolvingActionType.None)
            {
                string text = Punishment.LocalizeDebugString(Target.IsFemale, "RemoveTroublePointsTitle", new object[0]);
                string text2 = Punishment.LocalizeDebugString(Target.IsFemale, "RemoveTroublePointsText", new object[0]);
                string @string = StringInputDialog.Show(text, text2, "0", true);
                if (string.IsNullOrEmpty(@string))
                {
                    return false;
                }
                float points = ParserFunctions.ParseFloat(@string, 0f);
                // The amount typed is positive, and negating it makes the shared method subtract.
                // Entering 5 applies -5.
                return Punishment.ApplyTroublePointsToSim(Target, -points);
            }
            return Punishment.ApplyAbsolvingActionToSim(Target, def.mType);
        }
        public static readonly InteractionDefinition Singleton = new Definition();
    }
}
