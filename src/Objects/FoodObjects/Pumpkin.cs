/*
 * Lets a Sim carve a pumpkin ingredient into a carved pumpkin object. At home the Carve
 * interaction offers one entry per design. It places an invisible CarvePumpkinJig on the pumpkin's
 * spot, or, if that fails, moves the pumpkin into inventory and places the jig near the Sim. The
 * Sim then routes to the jig, the carved object is created there with the chosen design and the
 * raw pumpkin's quality, and further carving is handed to it. Cleanup destroys the raw pumpkin
 * only once that object exists.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Objects.FoodObjects
{
	public class Pumpkin : Ingredient, ICustomCarryable, IHasRouteRadius, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, ICarryableHasProductVersion
	{
		/// <summary>
		/// Carries the design, the jig and the raw pumpkin's quality into the creation of the
		/// carved pumpkin.
		/// </summary>
		public class CarvedPumpkinInitParameters : Simulator.ObjectInitParameters
		{
			public CarvePumpkinJig CarvingJig;

			public CarvedPumpkinType PumpkinType = CarvedPumpkinType.None;

			public Quality OriginalPumpkinQuality = Quality.Neutral;

			private CarvedPumpkinInitParameters()
			{
			}

			public CarvedPumpkinInitParameters(CarvedPumpkinType pumpkinType, CarvePumpkinJig jig, Quality quality)
			{
				PumpkinType = pumpkinType;
				CarvingJig = jig;
				OriginalPumpkinQuality = quality;
			}
		}

		/// <summary>
		/// mCarveJig is created lazily and shared by both placement attempts, and
		/// mSuccessfullyCreatedCarvedPumpkin decides what Cleanup does.
		/// </summary>
		private sealed class Carve : Interaction<Sim, Pumpkin>
		{
			private sealed class Definition : InteractionDefinition<Sim, Pumpkin, Carve>
			{
				public CarvedPumpkinType PumpkinType = CarvedPumpkinType.None;

				public Definition()
				{
				}

				public Definition(CarvedPumpkinType pumpkinType)
				{
					PumpkinType = pumpkinType;
				}

				/// <summary>
				/// Typed definitions sit under a submenu named by the CarvePathName string, while a
				/// None definition has no path and shows at top level under that same name.
				/// </summary>
				public override string[] GetPath(bool isFemale)
				{
					if (PumpkinType == CarvedPumpkinType.None)
					{
						return new string[0];
					}
					return new string[1] { Pumpkin.LocalizeString(isFemale, "CarvePathName") };
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Pumpkin target, List<InteractionObjectPair> results)
				{
					if (actor.IsAtHome)
					{
						// Enum.GetValues returns all six values, so skipping None yields five menu
						// entries, one per design.
						CarvedPumpkinType[] values = (CarvedPumpkinType[])Enum.GetValues(typeof(CarvedPumpkinType));
						foreach (CarvedPumpkinType carvedPumpkinType in values)
						{
							if (carvedPumpkinType != CarvedPumpkinType.None)
							{
								results.Add(new InteractionObjectPair(new Definition(carvedPumpkinType), target));
							}
						}
					}
					else
					{
						results.Add(new InteractionObjectPair(new Definition(CarvedPumpkinType.None), target));
					}
				}

				protected override string GetInteractionName(Sim actor, Pumpkin target, InteractionObjectPair iop)
				{
					if (PumpkinType == CarvedPumpkinType.None)
					{
						return Pumpkin.LocalizeString(actor.IsFemale, "CarvePathName");
					}
					// For example, Ghost gives the key CarveGhost, looked up as
					// Gameplay/Objects/FoodObjects/Pumpkin:CarveGhost.
					return Pumpkin.LocalizeString(actor.IsFemale, "Carve" + PumpkinType);
				}

				protected override bool Test(Sim a, Pumpkin target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.IsSeed)
					{
						return false;
					}
					if (!a.IsAtHome)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Pumpkin.LocalizeString(a.IsFemale, "CannotCarveAwayFromHomeTooltip"));
						return false;
					}
					// A user pick must name a design, but an autonomous run with None passes and
					// gets a random design in RouteToJigAndCreateCarvedPumpkin.
					if (!isAutonomous && PumpkinType == CarvedPumpkinType.None)
					{
						return false;
					}
					return true;
				}
			}

			/// <summary>
			/// Registered on the pumpkin both in the world and in inventory; it holds None, and
			/// AddInteractions expands it into the typed entries.
			/// </summary>
			public static readonly InteractionDefinition Singleton = new Definition();

			private CarvePumpkinJig mCarveJig;

			private bool mSuccessfullyCreatedCarvedPumpkin;

			protected override bool RunFromInventory()
			{
				if (!TryPlaceJigSomewhere())
				{
					return false;
				}
				base.Actor.Inventory.SetInUse(base.Target);
				return RouteToJigAndCreateCarvedPumpkin();
			}

			/// <summary>
			/// Try to move the carving jig somewhere close to the sim.
			/// </summary>
			private bool TryPlaceJigSomewhere()
			{
				if (CreateJig())
				{
					Vector3 position = base.Actor.Position;
					// The search starts at the Sim's position facing away from where the Sim
					// faces, and the distance passed is the negated gap between the jig's route
					// slot and its pumpkin slot.
					Vector3 forwardVector = -base.Actor.ForwardVector;
					Vector3 vector = mCarveJig.GetPositionOfSlot((Slot)824351308u) - mCarveJig.GetPositionOfSlot((Slot)2820733094u);
					float maximumDistance = vector.Length();
					if (GlobalFunctions.FindGoodLocationNearby(mCarveJig, ref position, ref forwardVector, -1f * maximumDistance, GlobalFunctions.FindGoodLocationStrategies.All, FindGoodLocationBooleans.DetectOverfill | FindGoodLocationBooleans.CheckAboveFloor))
					{
						mCarveJig.SetPosition(position);
						mCarveJig.SetForward(forwardVector);
						// The jig enters the world fully transparent and is faded in only after
						// the carved pumpkin has been created.
						mCarveJig.SetOpacity(0f, 0f);
						mCarveJig.AddToWorld();
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Create a carving jig.
			/// </summary>
			private bool CreateJig()
			{
				// Returns the existing jig if one was already made, so a failed on-pumpkin
				// placement leaves a jig that TryPlaceJigSomewhere reuses instead of creating a
				// second.
				if (mCarveJig != null)
				{
					return true;
				}
				mCarveJig = GlobalFunctions.CreateObjectOutOfWorld("pumpkinCarvingNewspaper", ProductVersion.EP8) as CarvePumpkinJig;
				if (mCarveJig != null)
				{
					// These references exempt the Sim and the pumpkin from the jig's intersection
					// check while it is being placed.
					mCarveJig.SimCarving = base.Actor;
					mCarveJig.PumpkinToCarve = base.Target;
					return true;
				}
				return false;
			}

			/// <summary>
			/// Try to place the jig on the pumpkin.
			/// </summary>
			private bool TryPlaceJigOnPumpkin()
			{
				if (CreateJig())
				{
					Vector3 position = base.Target.Position;
					Vector3 forwardVector = base.Target.ForwardVector;
					FindGoodLocationBooleans validityFlags = FindGoodLocationBooleans.CheckBoundingBox;
					// SamePosition with a distance of zero accepts only the pumpkin's own spot and
					// facing, checked against the jig's bounding box.
					if (GlobalFunctions.FindGoodLocationNearby(mCarveJig, ref position, ref forwardVector, 0f, GlobalFunctions.FindGoodLocationStrategies.SamePosition, validityFlags))
					{
						mCarveJig.SetPosition(position);
						mCarveJig.SetForward(forwardVector);
						mCarveJig.SetOpacity(0f, 0f);
						mCarveJig.AddToWorld();
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Route the Sim to the carving jig, and create a carved pumpkin at it.
			/// </summary>
			private bool RouteToJigAndCreateCarvedPumpkin()
			{
				Slot slotNameHash = (Slot)(base.Actor.SimDescription.TeenOrAbove ? 824351308 : 824351309);
				if (!base.Actor.RouteToSlot(mCarveJig, slotNameHash, false, mCarveJig.ObjectId))
				{
					return false;
				}
				Definition definition = base.InteractionDefinition as Definition;
				if (definition == null)
				{
					return false;
				}
				CarvedPumpkinType carvedPumpkinType = definition.PumpkinType;
				if (carvedPumpkinType == CarvedPumpkinType.None)
				{
					// An autonomous None run gets its design from a random value cast to
					// CarvedPumpkinType.
					carvedPumpkinType = (CarvedPumpkinType)RandomUtil.GetInt(4);
				}
				CarvedPumpkinInitParameters objectInitParameters = new CarvedPumpkinInitParameters(carvedPumpkinType, mCarveJig, base.Target.GetQuality());
				ICarvedPumpkin carvedPumpkin = GlobalFunctions.CreateObjectOutOfWorld("pumpkinCarving", ProductVersion.EP8, null, objectInitParameters) as ICarvedPumpkin;
				if (carvedPumpkin == null)
				{
					return false;
				}
				carvedPumpkin.ParentToSlot(mCarveJig, (Slot)2820733094u);
				carvedPumpkin.SetOpacity(0f, 0f);
				carvedPumpkin.AddToWorld();
				carvedPumpkin.FadeIn();

				// Clearing these ends the jig's intersection exemption for the Sim and the raw
				// pumpkin.
				mCarveJig.PumpkinToCarve = null;
				mCarveJig.SimCarving = null;
				mCarveJig.FadeIn();

				// Set before the follow-up is pushed, so even if that push fails, Cleanup still
				// destroys the raw pumpkin and leaves the jig with the carved one.
				mSuccessfullyCreatedCarvedPumpkin = true;

				return carvedPumpkin.TryPushContinueCarving(base.Actor, this);
			}

			protected override bool Run()
			{
				// If placement fails, the pumpkin goes into inventory and the jig is placed near
				// the Sim, the same path RunFromInventory takes.
				if (!TryPlaceJigOnPumpkin())
				{
					ICustomCarryable pumpkin = base.Target;
					if (!CarrySystem.PickUp(base.Actor, pumpkin))
					{
						return false;
					}
					base.Target.FadeOut(false, false, 0f);
					if (!CarrySystem.PutInSimInventory(base.Actor))
					{
						CarrySystem.PutDownOnFloor(base.Actor);
						base.Target.FadeIn(false, 0f);
						return false;
					}
					base.Target.RemoveFromWorld();
					base.Actor.Inventory.SetInUse(base.Target);
					// Removed after the pumpkin has left the world and been marked in use, before
					// the second placement attempt.
					base.Actor.RemoveExitReason(ExitReason.ObjectStateChanged);
					if (!TryPlaceJigSomewhere())
					{
						return false;
					}
				}
				return RouteToJigAndCreateCarvedPumpkin();
			}

			public override void Cleanup()
			{
				// On success the carved pumpkin replaces the raw one. Otherwise the raw pumpkin is
				// released for use again, and any jig, placed or not, is destroyed.
				if (mSuccessfullyCreatedCarvedPumpkin)
				{
					base.Target.Destroy();
				}
				else
				{
					if (base.Actor.Inventory.Contains(base.Target))
					{
						base.Actor.Inventory.SetNotInUse(base.Target);
					}
					if (mCarveJig != null)
					{
						mCarveJig.Destroy();
						mCarveJig = null;
					}
				}
				base.Cleanup();
			}
		}

		public enum CarvedPumpkinType
		{
			None = -1,
			Traditional = 0,
			Silly = 1,
			Evil = 2,
			Ghost = 3,
			Cat = 4
		}

		public const string kKey = "Pumpkin";

		public const string kMedatorName = "Pumpkin";

		private static readonly string sLocalizationKey = "Gameplay/Objects/FoodObjects/Pumpkin:";

		private const uint kFootprintHash = 223674777u;

		private const int kNumCarvedPumpkinTypes = 5;

		public override bool IsEdible
		{
			get
			{
				return false;
			}
		}

		public ProductVersion CarryProductVersion
		{
			get
			{
				return ProductVersion.BaseGame;
			}
		}

		public string CustomCarryGraphName
		{
			get
			{
				return "GenericSwipe";
			}
		}

		public string CustomCarryGraphObjectName
		{
			get
			{
				return "object";
			}
		}

		public static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
		}

		public Pumpkin()
		{
		}

		public override void OnCreation()
		{
			base.OnCreation();
		}

		public override void OnStartup()
		{
			base.OnStartup();
			AddInteraction(Carve.Singleton);
			AddInventoryInteraction(Carve.Singleton);
		}

		protected override uint GetFootprintHash()
		{
			return 223674777u;
		}

		/// <summary>
		/// Putting the held pumpkin down starts a PutInInventory interaction for the actor at its
		/// inherited priority and passes on the failure callback.
		/// </summary>
		public InteractionInstance PutDownHeldObject(Sim actor, Callback onFailureCallback)
		{
			return PutInInventory.Singleton.CreateInstanceWithCallbacks(this, actor, actor.InheritedPriority(), false, true, null, null, onFailureCallback);
		}
	}
}
