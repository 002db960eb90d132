/*
 * Indoor recycle bin that can be emptied only when the lot also has an outdoor recycle bin or a
 * waste chute to take the trash; emptying reuses the indoor trashcan's EmptyTrash interaction. It
 * supplies four route-entry slots and a freak-out position just behind the bin. Debug actions set
 * the used trash units to 1 or 0.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Miscellaneous
{
    internal class RecycleBinIndoor : RecycleBin, IHasCustomFreakOutPosition
    {
        #region Localization

        private const string sLocalizationKey = "Gameplay/Objects/Miscellaneous/RecycleBinIndoor";

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        #endregion

        #region RecycleBin

        /// <summary>
        /// Emptying needs trash present (TrashUnitsUsed above 0) and a destination on the lot; an
        /// outdoor recycle bin is checked first, then a waste chute. With neither, the greyed-out
        /// tooltip explains why. With a destination but no trash, it returns false and sets no
        /// tooltip.
        /// </summary>
        public override bool CanBeEmptiedNowBySim(Sim s, bool isAutonomous,
                                                  ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (LotCurrent.CountObjects<RecycleBinOutdoor>() > 0)
            {
                return (TrashUnitsUsed > 0);
            }
            uint num = LotCurrent.CountObjects<WasteChute>();
            if (num > 0)
            {
                return (TrashUnitsUsed > 0);
            }
            greyedOutTooltipCallback =
                    delegate
                    {
                        return LocalizeString("RecycleGreyedOutTooltip", new object[0]);
                    };
            return false;
        }

        public override void OnStartup()
        {
            // Registers EmptyTrash before the base startup runs.
            AddInteraction(TrashcanIndoor.EmptyTrash.Singleton);
            base.OnStartup();
        }

        #endregion

        #region IEnterable implementation

        /// <summary>
        /// A new array is built on every read, so callers never share one instance.
        /// </summary>
        public override Slot[] RouteEnterSlots
        {
            get
            {
                return new Slot[]
                {
                (Slot)0x31229A4Cu,
                (Slot)0x31229A4Du,
                (Slot)0x31229A4Eu,
                (Slot)0x31229A4Fu
                };
            }
        }
        #endregion

        #region Debug

        private class DEBUG_MakeFull : ImmediateInteraction<Sim, RecycleBinIndoor>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // Setting the used units to 1 is enough for CanBeEmptiedNowBySim to pass when a
                // destination exists on the lot.
                Target.TrashUnitsUsed = 1;
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, RecycleBinIndoor, DEBUG_MakeFull>
            {
                protected override string GetInteractionName(Sim a, RecycleBinIndoor target,
                                                             InteractionObjectPair interaction)
                {
                    return "DEBUG - Make Full";
                }

                protected override bool Test(Sim a, RecycleBinIndoor target, bool isAutonomous,
                                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        private class DEBUG_MakeEmpty : ImmediateInteraction<Sim, RecycleBinIndoor>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Target.TrashUnitsUsed = 0;
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, RecycleBinIndoor, DEBUG_MakeEmpty>
            {
                protected override string GetInteractionName(Sim a, RecycleBinIndoor target,
                                                             InteractionObjectPair interaction)
                {
                    return "DEBUG - Make Empty";
                }

                protected override bool Test(Sim a, RecycleBinIndoor target, bool isAutonomous,
                                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        protected override void AddDebugInteractions(System.Collections.Generic.List<InteractionDefinition> debugInteractions)
        {
            // Base debug actions come first, followed by the two fill-level actions.
            base.AddDebugInteractions(debugInteractions);

            debugInteractions.Add(DEBUG_MakeFull.Singleton);
            debugInteractions.Add(DEBUG_MakeEmpty.Singleton);
        }

        #endregion

        /// <summary>
        /// Returns the point 0.27 units behind the bin, against its forward vector; for example, a
        /// bin at (2,0,3) facing (0,0,1) gives (2,0,2.73).
        /// </summary>
        public Vector3 GetFreakOutPosition()
        {
            Vector3 position = this.Position;
            Vector3 forward = this.ForwardVector;
            Vector3 so = position - (forward * 0.27f);
            return so;
        }
    }
}
