/*
 * Provides a limited-use inventory spray that gives the MosquitoDefense buff. Each can counts its
 * own uses in mTimesUsed, and RepellentUsed reports when the last use has been reached so that the
 * caller destroys the can. SpraySelf plays the spray animation on the acting Sim. SpraySim lets
 * the actor pick another Sim on the lot and pushes SpraySimSocial, which runs a paired animation
 * with SpraySocialB as the target's side and buffs the target. When started on a can in the world,
 * both interactions first run PutInInventory and then follow the inventory path.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Controllers;
using Sims3.UI.ObjectPicker;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Objects.Electronics;

namespace Sims3.Gameplay.Objects.Misc
{
	public class MosquitoRepellent : GameObject
	{
        /// <summary>
        /// Prefix that LocalizeString joins to each short key name.
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3/Gameplay/Objects/MosquitoRepellent:";

        [
            Tunable,
            TunableComment("Maximun number of uses.  Integer.  GPE default 10")
        ]
        private static int kMaxNumberUses = 10;

        /// <summary>
        /// Incremented only by RepellentUsed, and the tooltip shows kMaxNumberUses minus this value
        /// as the uses left.
        /// </summary>
        public int mTimesUsed;

		public static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
		}

		public override void OnStartup()
		{
			this.AddComponent<ItemComponent>(new object[]
            {
                Sims3.Gameplay.ObjectComponents.ItemComponent.SimInventoryItem
            });
			// Since cans never stack, each can is its own inventory entry with its own count.
			AddFlags(GameObject.FlagField.DoesNotStack);
			AddInteraction(PutInInventory.Singleton);
			// Both sprays are offered on the can in the world and in the inventory, so Run handles
			// the world case and RunFromInventory the inventory case.
			AddInteraction(SpraySelf.Singleton);
			AddInteraction(SpraySim.Singleton);
			AddInventoryInteraction(SpraySelf.Singleton);
			AddInventoryInteraction(SpraySim.Singleton);
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		public override Sims3.UI.Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
			// Example: with a maximum of 10 and 3 uses made, the tooltip is given 7.
			return new SimpleTextTooltip(LocalizeString(false, "RepellentTooltip", new object[]
            {
                kMaxNumberUses - mTimesUsed
            }));
		}

		public bool RepellentUsed()
		{
			// Example with a maximum of 10: calls 1 through 9 return true, and the tenth returns
			// false. Callers call this after the spray, so on false they notify and destroy the
			// can.
			this.mTimesUsed++;
			if (this.mTimesUsed >= MosquitoRepellent.kMaxNumberUses)
			{
				return false;
			}
            return true;

		}

		private sealed class SpraySelf : Interaction<Sim, MosquitoRepellent>
		{
            private sealed class Definition : InteractionDefinition<Sim, MosquitoRepellent, MosquitoRepellent.SpraySelf>
            {
                protected override bool Test(Sim a, MosquitoRepellent target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Spraying oneself has no conditions.
                    return true;
                }
            }
            public static readonly InteractionDefinition Singleton = new SpraySelf.Definition();

			protected override bool Run()
			{
				// From the world, the can is first put into the actor's inventory. If that fails
				// the spray is abandoned, and otherwise it continues as the inventory version.
				InteractionInstance interactionInstance = InteractionUtil.CreateInstance(base.GetInteractionParameters(), PutInInventory.Singleton, Target);
				if (!interactionInstance.RunInteraction())
				{
					return false;
				}
                return this.RunFromInventory();
			}

			protected override bool RunFromInventory()
			{
				base.StandardEntry();
				// The "sprayself" state machine uses the actor as "x" and the can as "repellent",
				// and the buff is added only after the animation exits.
				base.EnterStateMachine("sprayself", "Enter", new string[]
                {
                    "x"
                });
				base.SetActor("repellent", Target);
				base.BeginCommodityUpdates();
				base.AnimateSim("spraySelf");
				base.EndCommodityUpdates(true);
				base.AnimateSim("Exit");
				this.Actor.BuffManager.AddElement(BuffNames.MosquitoDefense, Origin.FromMosquitoRepellant);
				base.StandardExit();
				// The use is counted after StandardExit. On the last use the actor gets a
				// notification and the can is destroyed.
				if (!this.Target.RepellentUsed())
				{
					this.Actor.ShowTNSIfSelectable(TNSNames.MosquitoRepellentUsed, this.Actor);
					this.DestroyObject(this.Target);
				}
                return true;
			}

			public override void Cleanup()
			{
				// Only after StandardEntry, and only for a can that still exists in an inventory,
				// it is unparented to the out-of-world position before base cleanup.
				if (this.Target != null && !this.Target.HasBeenDestroyed && base.StandardEntryCalled && this.Target.InInventory)
				{
					this.Target.UnParent(Vector3.OutOfWorld, Vector3.UnitX);
				}
				base.Cleanup();
			}
		}

		private sealed class SpraySim : Interaction<Sim, MosquitoRepellent>
		{
            private sealed class Definition : InteractionDefinition<Sim, MosquitoRepellent, MosquitoRepellent.SpraySim>
            {
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    // Offers one tab of every Sim on the actor's current lot except the actor and
                    // toddlers or younger, one row per Sim with thumbnail and full name, and one
                    // selectable row.
                    NumSelectableRows = 1;
                    List<Sim> list = new List<Sim>();
                    Sim sim = parameters.Actor as Sim;
                    using (List<Sim>.Enumerator enumerator = sim.LotCurrent.GetSims().GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            Sim current = enumerator.Current;
                            if (current != sim && !current.SimDescription.ToddlerOrBelow)
                            {
                                list.Add(current);
                            }
                        }
                    }
                    headers = new List<HeaderInfo>();
                    listObjs = new List<TabInfo>();
                    headers.Add(new HeaderInfo("Ui/Caption/ObjectPicker:Sim", "Ui/Tooltip/ObjectPicker:FullName", 230));
                    TabInfo tabInfo = new TabInfo("all", Localization.LocalizeString("Ui/Caption/ObjectPicker:All", new object[0]), new List<RowInfo>());
                    foreach (Sim sim2 in list)
                    {
                        RowInfo rowInfo = new RowInfo(sim2, new List<ColumnInfo>());
                        ThumbnailKey thumbnailKey = sim2.GetThumbnailKey();
                        rowInfo.ColumnInfo.Add(new ThumbAndTextColumn(thumbnailKey, sim2.SimDescription.FullName));
                        tabInfo.RowInfo.Add(rowInfo);
                    }
                    listObjs.Add(tabInfo);
                }
                protected override bool Test(Sim a, MosquitoRepellent target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Uses the same filter as the picker: the interaction is available as soon as
                    // one such Sim exists, and otherwise it is greyed out with the
                    // NoValidSimsOnLot tooltip.
                    using (List<Sim>.Enumerator enumerator = a.LotCurrent.GetSims().GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            Sim current = enumerator.Current;
                            if (current != a && !current.SimDescription.ToddlerOrBelow)
                            {
                                return true;
                            }
                        }
                    }
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "NoValidSimsOnLot", new object[0]));
                    return false;
                }
            }
            public static readonly InteractionDefinition Singleton = new SpraySim.Definition();
			protected override bool Run()
			{
				// Same world-to-inventory step as SpraySelf.Run.
				InteractionInstance interactionInstance = InteractionUtil.CreateInstance(base.GetInteractionParameters(), PutInInventory.Singleton, Target);
				if (!interactionInstance.RunInteraction())
				{
					return false;
				}
				return this.RunFromInventory();
			}

			protected override bool RunFromInventory()
			{
				// The Sim chosen in the picker. With none chosen, the interaction fails.
				Sim sim = GetSelectedObject() as Sim;
				if (sim == null)
				{
					return false;
				}
                // Builds the social with the chosen Sim, hands it the can and pushes it as a
                // continuation, because the social's own target is a Sim and not the can.
                SpraySimSocial spraySimSocial = SpraySimSocial.Singleton.CreateInstance(sim, this.Actor, this.Actor.InheritedPriority(), false, true) as SpraySimSocial;
				spraySimSocial.mMosquitoRepellent = this.Target;
				this.Actor.InteractionQueue.PushAsContinuation(spraySimSocial, true);
				return true;
			}
		}

		[DoesntRequireTuning]
		public class SpraySimSocial : SocialInteraction
		{
            [DoesntRequireTuning]
            public class Definition : SocialInteraction.SocialInteractionDefinition<MosquitoRepellent.SpraySimSocial>
            {
                protected override bool Test(Sim actor, Sim target, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "SpraySimSocial", new object[0]);
                }
            }

			public static readonly SpraySimSocial.Definition Singleton = new SpraySimSocial.Definition();
            /// <summary>
            /// Assigned by SpraySim before the social is pushed.
            /// </summary>
            public MosquitoRepellent mMosquitoRepellent;
            protected override bool Run()
			{
				if (!base.SafeToSync())
				{
					return false;
				}
				// Creates a two-person jig out of the world for the pair, then starts the target's
				// SpraySocialB side under a localized name. If that fails, nothing is animated.
				this.SocialJig = (GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson") as SocialJigTwoPerson);
				if (!base.BeginSocialInteraction(new SpraySocialB.SpraySocialBDefinition(LocalizeString(this.Target.IsFemale, "SpraySimSocialB", new object[0])), true, false))
				{
					return false;
				}

				base.StandardEntry();
				base.EnterStateMachine("spraysim", "Enter", new string[]
                {
                    "x",
                    "y"
                });
				// Both Sims are registered as users of the can for the animation, and Cleanup
				// removes them again.
				if (this.mMosquitoRepellent != null)
				{
					this.mMosquitoRepellent.AddToUseList(this.Actor);
					this.mMosquitoRepellent.AddToUseList(this.Target);
					base.SetActor("repellent", this.mMosquitoRepellent);
				}
				base.BeginCommodityUpdates();
				base.AnimateJoinSims("Spray");
				base.AnimateJoinSims("Exit");
				// The linked side is finished and synced before the use is counted, so the can is
				// destroyed only after the joint animation.
				base.FinishLinkedInteraction(true);
				base.EndCommodityUpdates(true);
				base.StandardExit();
				
				base.WaitForSyncComplete();
				if (!this.mMosquitoRepellent.RepellentUsed())
				{
					this.Actor.ShowTNSIfSelectable(TNSNames.MosquitoRepellentUsed);
					this.DestroyObject(this.mMosquitoRepellent);
				}
				// The target gets the buff even on the can's last use.
				this.Target.BuffManager.AddElement(BuffNames.MosquitoDefense, Origin.FromMosquitoRepellant);
				return true;
			}

			public override void Cleanup()
			{
				// Whenever the can still exists, it is detached and both Sims are taken off its
				// use list, however the interaction ended.
				if (this.mMosquitoRepellent != null && !this.mMosquitoRepellent.HasBeenDestroyed)
				{
					this.mMosquitoRepellent.UnParent(Vector3.OutOfWorld, Vector3.UnitX);
					this.mMosquitoRepellent.RemoveFromUseList(this.Actor);
					this.mMosquitoRepellent.RemoveFromUseList(this.Target);
				}
				base.Cleanup();
			}
		}

		private sealed class SpraySocialB : SocialInteractionB
		{
			public sealed class SpraySocialBDefinition : SocialInteractionB.Definition
			{
                /// <summary>
                /// Constructor used by SpraySimSocial to give the target's side its localized name,
                /// and CreateInstance always yields an initialized SpraySocialB.
                /// </summary>
                public SpraySocialBDefinition(string name) : base(null, name, false) { }

				public SpraySocialBDefinition()
				{
				}

                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					InteractionInstance interactionInstance = new SpraySocialB();
					interactionInstance.Init(ref parameters);
					return interactionInstance;
				}
			}
		}
	}
}
