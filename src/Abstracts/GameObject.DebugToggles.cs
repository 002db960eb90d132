/*
 * Adds debug and cheat interactions to every GameObject. Each interaction pairs a Run body with a
 * nested Definition that supplies its menu label, menu path and availability test, and a static
 * Singleton exposes it. The sculpture and footprint definitions expand one menu entry into many
 * through AddInteractions. Each generated Definition carries a parameter (a material, a footprint
 * hash, a push flag), and Run reads it back through InteractionDefinition. Most other entries flip
 * a single piece of state, while Clone holds its copy until placement succeeds and Haunt drives a
 * ghost animation with a looping sound.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.ObjectComponents;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.Abstracts
{
	public abstract partial class GameObject : ScriptObject
	{
		/// <summary>
		/// If the target has no SculptureComponent, a Sim target gets a separate sculpture object
		/// built from its captured mesh, while any other object gains the component itself and
		/// starts melting. If the target already has a SculptureComponent, the component is
		/// removed.
		/// </summary>
		private sealed class DEBUG_Sculpturify : ImmediateInteraction<Sim, GameObject>
		{
			/// <summary>
			/// The key is the class prefix, a colon and the name, so "Sculpturify" looks up
			/// "Gameplay/Abstracts/GameObject/DEBUG_Sculpturify:Sculpturify".
			/// </summary>
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/Abstracts/GameObject/DEBUG_Sculpturify:" + name, parameters);
			}

			protected override bool Run()
			{
				if (base.Target.SculptureComponent == null)
				{
					// The material comes from the Definition instance behind the chosen menu
					// entry, so the parameterless Singleton falls back to its Clay default.
					SculptureComponent.SculptureMaterial material = (this.InteractionDefinition as GameObject.DEBUG_Sculpturify.Definition).selectedMaterial;
					if (base.Target as Sim != null)
					{
						// The object is created out of world so its model, component and position
						// are all set before AddToWorld runs at the end of this branch.
						GameObject gameObject = GlobalFunctions.CreateObjectOutOfWorld("sculptureSim", ProductVersion.EP3, null, null) as GameObject;
						// One captured mesh key feeds both SetModel and the ModelGrab, so the
						// displayed model and the grab held by the component refer to the same
						// capture.
						ResourceKey modelKey = World.CaptureMeshForSculpture(base.Target.ObjectId);
						gameObject.SetModel(modelKey);
						ModelGrab modelGrab = new ModelGrab(modelKey);
						gameObject.AddComponent<SculptureComponent>(new object[0]);
						Sims3.Gameplay.Skills.SculptingSkill.SculptureQuality sculptureQuality = Sims3.Gameplay.Skills.SculptingSkill.SculptureQuality.Normal;
						// Quality is fixed at Normal and the numeric argument at 10f, and the
						// source Sim is passed as the subject; the non-Sim branch below passes
						// null instead.
						gameObject.SculptureComponent.SetSculptureInfo(this.Actor, material, 10f, sculptureQuality, base.Target as Sim);
						gameObject.SculptureComponent.SetModelGrab(modelGrab);
						gameObject.SetPosition(base.Target.Position);
						gameObject.AddToWorld();
					}
					else
					{
						base.Target.AddComponent<SculptureComponent>(new object[0]);
						base.Target.SculptureComponent.SetSculptureInfo(this.Actor, material, 10f, Sims3.Gameplay.Skills.SculptingSkill.SculptureQuality.Normal, null);
						base.Target.SculptureComponent.StartMelting();
					}
				}
				else
				{
					// This removes the component from the target itself, so a sculpture object
					// made earlier from a Sim is not affected by running this on that Sim.
					base.Target.RemoveComponent<SculptureComponent>();
				}
				return true;
			}

			private const string sLocalizationKey = "Gameplay/Abstracts/GameObject/DEBUG_Sculpturify";

			/// <summary>
			/// The Singleton has an empty MenuText and a null MenuPath; only the entries produced
			/// by its AddInteractions carry a material and a submenu.
			/// </summary>
			public static readonly InteractionDefinition Singleton = new GameObject.DEBUG_Sculpturify.Definition();

			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, GameObject, GameObject.DEBUG_Sculpturify>
			{
				public Definition()
				{
				}

				/// <summary>
				/// AddInteractions uses this constructor to stamp each entry with its material
				/// label, its material and the shared submenu path.
				/// </summary>
				public Definition(string menuText, SculptureComponent.SculptureMaterial material, string[] menuPath)
				{
					this.MenuText = menuText;
					this.MenuPath = menuPath;
					this.selectedMaterial = material;
				}

				/// <summary>
				/// For Sims the label is the material name held in MenuText, or the base name when
				/// MenuText is empty. For other objects the material is ignored, and the label
				/// reads Sculpturify or Unsculpturify from the current component state.
				/// </summary>
				protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
				{
					if (target as Sim != null)
					{
						if (string.IsNullOrEmpty(this.MenuText))
						{
							return base.GetInteractionName(actor, target, iop);
						}
						return this.MenuText;
					}
					else
					{
						if (target.SculptureComponent == null)
						{
							return GameObject.DEBUG_Sculpturify.LocalizeString("Sculpturify", new object[0]);
						}
						return GameObject.DEBUG_Sculpturify.LocalizeString("Unsculpturify", new object[0]);
					}
				}

				/// <summary>
				/// This returns the stored path, which is null for the Singleton and the single
				/// "Sculpturify…" submenu for generated entries.
				/// </summary>
				public override string[] GetPath(bool isFemale)
				{
					return this.MenuPath;
				}

				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				/// <summary>
				/// Adds one entry per enum value except None, Metal and Topiary, and every entry
				/// targets the same object. Only these generated entries are added to results.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
				{
					// The path array is built once before the loop, and every generated Definition
					// holds this same array.
					string[] menuPath = new string[]
					{
						GameObject.DEBUG_Sculpturify.LocalizeString("Sculpturify", new object[0]) + Localization.Ellipsis
					};
					foreach (SculptureComponent.SculptureMaterial material in Enum.GetValues(typeof(SculptureComponent.SculptureMaterial)))
					{
						switch (material)
						{
						case SculptureComponent.SculptureMaterial.None:
						case SculptureComponent.SculptureMaterial.Metal:
						case SculptureComponent.SculptureMaterial.Topiary:
							break;
						default:
						{
							InteractionObjectPair item = new InteractionObjectPair(new GameObject.DEBUG_Sculpturify.Definition(Sims3.Gameplay.Skills.SculptingSkill.GetLocalizedMaterialName(material), material, menuPath), target);
							results.Add(item);
							break;
						}
						}
					}
				}

				public string[] MenuPath;

				public string MenuText = string.Empty;

				public SculptureComponent.SculptureMaterial selectedMaterial = SculptureComponent.SculptureMaterial.Clay;
			}
		}

		/// <summary>
		/// Toggles line-of-sight visibility by reading the current state and writing its inverse.
		/// </summary>
		private sealed class DEBUG_ToggleLOSVisibility : ImmediateInteraction<IActor, IGameObject>
		{
			protected override bool Run()
			{
				// An invalid ObjectGuid skips the toggle, yet Run still reports true.
				if (base.Target.ObjectId != ObjectGuid.InvalidObjectGuid)
				{
					Sims3.SimIFace.Objects.SetVisibleForLOS(base.Target.ObjectId, !Sims3.SimIFace.Objects.IsVisibleForLOS(base.Target.ObjectId));
				}
				return true;
			}

			public static readonly InteractionDefinition Singleton = new GameObject.DEBUG_ToggleLOSVisibility.Definition();

			[DoesntRequireTuning]
			private sealed class Definition : GameObject.DebugInteractionDefinition<GameObject.DEBUG_ToggleLOSVisibility>
			{
				protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
				{
					return "Toggle LOS Visibility";
				}
			}
		}

		/// <summary>
		/// Fades the target out, polls the sim clock until half of kGlobalObjectFadeTime has
		/// elapsed in minutes, then fades it back in.
		/// </summary>
		private sealed class DEBUG_FadeTest : ImmediateInteraction<Sim, IGameObject>
		{
			protected override bool Run()
			{
				((GameObject)this.Target).FadeOut(false);
				DateAndTime t = SimClock.CurrentTime();
				// Elapsed time is measured in sim minutes from t; for example, a fade time of 2
				// would end the loop after 1 minute.
				while (SimClock.ElapsedTime(TimeUnit.Minutes, t, SimClock.CurrentTime()) < 0.5f * GameObject.kGlobalObjectFadeTime)
				{
					// The task sleeps 30 between clock checks instead of polling continuously.
					Simulator.Sleep(30u);
				}
				base.Target.FadeIn();
				return true;
			}

			public static readonly InteractionDefinition Singleton = new GameObject.DEBUG_FadeTest.Definition();

			[DoesntRequireTuning]
			private sealed class Definition : GameObject.DebugInteractionDefinition<GameObject.DEBUG_FadeTest>
			{
				protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
				{
					return "Fade";
				}
			}
		}

		private sealed class DEBUG_ToggleVisibility : ImmediateInteraction<IActor, IGameObject>
		{
			protected override bool Run()
			{
				// XOR flips only the Model bit and leaves every other hidden flag as it was, so a
				// set Model bit is cleared and a clear one is set.
				base.Target.SetHiddenFlags(base.Target.GetHiddenFlags() ^ HiddenFlags.Model);
				return true;
			}

			public static readonly InteractionDefinition Singleton = new GameObject.DEBUG_ToggleVisibility.Definition();

			[DoesntRequireTuning]
			private sealed class Definition : GameObject.DebugInteractionDefinition<GameObject.DEBUG_ToggleVisibility>
			{
				protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
				{
					return "Toggle Visibility";
				}
			}
		}

		private sealed partial class DEBUG_EnableDisableInteractions : ImmediateInteraction<Sim, GameObject>
		{
			/// <summary>
			/// Reset is checked first and removes the whole InteractionsDisabledComponent.
			/// Otherwise Disable chooses between disabling and enabling the configured
			/// EnableDisableType.
			/// </summary>
			protected override bool Run()
			{
				GameObject.DEBUG_EnableDisableInteractions.Definition definition = this.InteractionDefinition as GameObject.DEBUG_EnableDisableInteractions.Definition;
				if (definition.Reset)
				{
					base.Target.RemoveComponent<InteractionsDisabledComponent>();
				}
				else if (definition.Disable)
				{
					base.Target.DisableInteractions(definition.EnableDisableType);
				}
				else
				{
					base.Target.EnableInteractions(definition.EnableDisableType);
				}
				return true;
			}
		}

		/// <summary>
		/// Asks for a notification name as text, parses it into a TNSNames value and shows that
		/// notification from the actor about the target.
		/// </summary>
		private sealed class DEBUG_TestTNS : ImmediateInteraction<Sim, GameObject>
		{
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/Abstracts/GameObject/DEBUG_TestTNS:" + name, parameters);
			}

			protected override bool Run()
			{
				string text = StringInputDialog.Show(GameObject.DEBUG_TestTNS.LocalizeString("DialogTitle", new object[0]), GameObject.DEBUG_TestTNS.LocalizeString("DialogCaption", new object[0]), "", false);
				// Empty input ends the interaction with false and shows nothing.
				if (text == "")
				{
					return false;
				}
				TNSNames tNSNames;
				// Text that does not parse leaves the Invalid default, so no notification is shown
				// but Run still returns true.
				ParserFunctions.TryParseEnum<TNSNames>(text, out tNSNames, TNSNames.Invalid);
				if (tNSNames != TNSNames.Invalid)
				{
					// The second format argument is the Sim itself when the target is a Sim, and
					// otherwise the target's CatalogName string, which is why obj is typed object.
					object obj = this.Target as Sim;
					if (obj == null)
					{
						obj = this.Target.CatalogName;
					}
					// Both button callbacks are the empty TestCallback, and the actor's IsFemale
					// is passed both in the bool array and as its own argument.
					NotificationSystem.Show(tNSNames, this.Actor, this.Target, new StyledNotification.ButtonPressed(this.TestCallback), new StyledNotification.ButtonPressed(this.TestCallback), new bool[]
					{
						this.Actor.IsFemale
					}, this.Actor.IsFemale, null, new object[]
					{
						this.Actor,
						obj
					});
				}
				return true;
			}

			/// <summary>
			/// This is empty and serves as the no-op handler for both notification buttons.
			/// </summary>
			private void TestCallback()
			{
			}

			private const string sLocalizationKey = "Gameplay/Abstracts/GameObject/DEBUG_TestTNS";

			public static readonly InteractionDefinition Singleton = new GameObject.DEBUG_TestTNS.Definition();

			[DoesntRequireTuning]
			private sealed class Definition : ImmediateInteractionDefinition<Sim, GameObject, GameObject.DEBUG_TestTNS>
			{
				protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
				{
					return GameObject.DEBUG_TestTNS.LocalizeString("TestTNS", new object[0]);
				}

				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Flips the Charred flag on the target.
		/// </summary>
		private sealed class DEBUG_ToggleCharredState : ImmediateInteraction<IActor, IGameObject>
		{
			protected override bool Run()
			{
				base.Target.Charred = !base.Target.Charred;
				return true;
			}

			public static readonly InteractionDefinition Singleton = new GameObject.DEBUG_ToggleCharredState.Definition();

			[DoesntRequireTuning]
			private sealed class Definition : GameObject.DebugInteractionDefinition<GameObject.DEBUG_ToggleCharredState>
			{
				protected override string GetInteractionName(IActor actor, IGameObject target, InteractionObjectPair iop)
				{
					return GameObject.LocalizeString("ToggleCharredState", new object[0]);
				}

				protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Actors are excluded, so the entry appears only on non-actor objects.
					return !(target is IActor);
				}
			}
		}

		/// <summary>
		/// Flips the Scratched flag, with the same actor exclusion as the charred toggle.
		/// </summary>
		private sealed class DEBUG_ToggleScratchedState : ImmediateInteraction<IActor, IGameObject>
		{
			protected override bool Run()
			{
				base.Target.Scratched = !base.Target.Scratched;
				return true;
			}

			public static readonly InteractionDefinition Singleton = new GameObject.DEBUG_ToggleScratchedState.Definition();

			[DoesntRequireTuning]
			private sealed class Definition : GameObject.DebugInteractionDefinition<GameObject.DEBUG_ToggleScratchedState>
			{
				protected override string GetInteractionName(IActor actor, IGameObject target, InteractionObjectPair iop)
				{
					return GameObject.LocalizeString("ToggleScratchedState", new object[0]);
				}

				protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return !(target is IActor);
				}
			}
		}

		/// <summary>
		/// Adds an AdventureFXComponent when none exists and removes it otherwise. Run casts the
		/// target to GameObject for both operations.
		/// </summary>
		private sealed class DEBUG_ToggleAdventureFXComponent : ImmediateInteraction<IActor, IGameObject>
		{
			protected override bool Run()
			{
				if (base.Target.AdventureFXComponent == null)
				{
					bool flag = true;
					if (!AdventureFXComponent.CanObjectGetAdventureFXComponent((GameObject)this.Target))
					{
						// For objects that fail CanObjectGetAdventureFXComponent, the component is
						// added only if the player accepts this dialog.
						flag = AcceptCancelDialog.Show("This object is not setup to have an adventure component, are you sure you want to add one?");
					}
					if (flag)
					{
						((GameObject)this.Target).AddComponent<AdventureFXComponent>(new object[0]);
					}
				}
				else
				{
					((GameObject)this.Target).RemoveComponent<AdventureFXComponent>();
				}
				return true;
			}

			public static readonly InteractionDefinition Singleton = new GameObject.DEBUG_ToggleAdventureFXComponent.Definition();

			[DoesntRequireTuning]
			private sealed class Definition : GameObject.DebugInteractionDefinition<GameObject.DEBUG_ToggleAdventureFXComponent>
			{
				protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				/// <summary>
				/// The label reads the current component state, so one entry shows Add or Remove as
				/// appropriate.
				/// </summary>
				protected override string GetInteractionName(IActor actor, IGameObject target, InteractionObjectPair iop)
				{
					if (target.AdventureFXComponent == null)
					{
						return "Add AdventureFXComponent";
					}
					return "Remove AdventureFXComponent";
				}
			}
		}

		private sealed partial class DEBUG_RemoveDiscourageRegion : ImmediateInteraction<IActor, IGameObject>
		{
			/// <summary>
			/// Lists the entry under the cheats object path in a "MoTech..." submenu and hides it
			/// for actor targets.
			/// </summary>
			[DoesntRequireTuning]
			private sealed class Definition : GameObject.DebugInteractionDefinition<GameObject.DEBUG_RemoveDiscourageRegion>
			{
				protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
				{
					return "Remove Discourage Region";
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						Cheats.LocalizeString("ObjectPath", new object[0]),
						"MoTech..."
					};
				}

				protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return !(target is IActor);
				}
			}
		}

		/// <summary>
		/// Each generated entry carries one footprint hash and a push flag. Run disables the
		/// footprint if it is enabled and otherwise enables it, and its result is the result of
		/// that footprint call.
		/// </summary>
		private sealed class DEBUG_ToggleFootprint : ImmediateInteraction<Sim, GameObject>
		{
			protected override bool Run()
			{
				GameObject.DEBUG_ToggleFootprint.Definition definition = (GameObject.DEBUG_ToggleFootprint.Definition)this.InteractionDefinition;
				// The enabled check comes first, so push and non-push entries disable an enabled
				// footprint the same way; mPush only matters when enabling.
				if (base.Target.IsFootprintEnabled(definition.mFootprintNameHash))
				{
					return base.Target.DisableFootprint(definition.mFootprintNameHash);
				}
				if (definition.mPush)
				{
					return base.Target.EnableFootprintAndPushSims(definition.mFootprintNameHash, null, null);
				}
				return base.Target.EnableFootprint(definition.mFootprintNameHash);
			}

			public static readonly InteractionDefinition Singleton = new GameObject.DEBUG_ToggleFootprint.Definition();

			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, GameObject.DEBUG_ToggleFootprint>
			{
				public uint mFootprintNameHash;

				public bool mPush;

				public Definition()
				{
				}

				public Definition(uint footprintNameHash, bool push)
				{
					this.mFootprintNameHash = footprintNameHash;
					this.mPush = push;
				}

				protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
				{
					// The hash is converted back to readable text with ResourceUtils.UnHash for
					// the label.
					return "Toggle Footprint: " + ResourceUtils.UnHash(this.mFootprintNameHash);
				}

				/// <summary>
				/// Push and non-push entries go into sibling submenus, so each footprint is listed
				/// once in each.
				/// </summary>
				public override string[] GetPath(bool isFemale)
				{
					if (this.mPush)
					{
						return new string[]
						{
							Cheats.LocalizeString("ObjectPath", new object[0]),
							"MoTech...",
							"Footprint (Push)..."
						};
					}
					return new string[]
					{
						Cheats.LocalizeString("ObjectPath", new object[0]),
						"MoTech...",
						"Footprint..."
					};
				}

				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
				{
					// Each hash yields two entries, so an object with 3 footprints gives 6; an
					// empty array gives none.
					uint[] footprintNameHashes = target.GetFootprintNameHashes();
					foreach (uint footprintNameHash in footprintNameHashes)
					{
						results.Add(new InteractionObjectPair(new GameObject.DEBUG_ToggleFootprint.Definition(footprintNameHash, false), target));
						results.Add(new InteractionObjectPair(new GameObject.DEBUG_ToggleFootprint.Definition(footprintNameHash, true), target));
					}
				}
			}
		}

		/// <summary>
		/// Copies the target and places the copy. mClone owns the copy until placement succeeds and
		/// is cleared then; on any failure it stays set so Cleanup can destroy it.
		/// </summary>
		protected sealed class DEBUG_Clone : ImmediateInteraction<IActor, IGameObject>
		{
			private IGameObject mClone;

			protected override bool Run()
			{
				IGameObject objectToClone = base.Target;
				// A target implementing IOverrideHandToolCloneObject can supply a different object
				// to copy, and the start position and facing come from that object too.
				IOverrideHandToolCloneObject overrideCloneObject = base.Target as IOverrideHandToolCloneObject;
				if (overrideCloneObject != null)
				{
					objectToClone = overrideCloneObject.HandToolGetObjectForClone();
				}
				this.mClone = objectToClone.Clone();
				if (this.mClone == null)
				{
					return false;
				}
				Vector3 position = objectToClone.Position;
				Vector3 forward = objectToClone.ForwardVector;
				// In live mode the clone only enters the world if a nearby free spot is found.
				// Outside live mode it is added at the source location first and then handed to
				// the hand tool.
				if (GameStates.IsLiveState)
				{
					if (GlobalFunctions.FindGoodLocationNearby(this.mClone, ref position, ref forward, false))
					{
						this.mClone.SetPosition(position);
						this.mClone.SetForward(forward);
						this.mClone.AddToWorld();
						this.mClone = null;
						return true;
					}
				}
				else
				{
					this.mClone.SetPosition(position);
					this.mClone.SetForward(forward);
					this.mClone.AddToWorld();
					if (GlobalFunctions.PlaceWithHandTool(this.mClone))
					{
						SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
						// If Shift was held at the last mouse move, another clone interaction is
						// queued on the new copy, so successive copies can be placed in a chain.
						if ((sceneWindow.GetPreviousMouseMovePickArgs().mMouseEvent.Modifiers & Modifiers.kModifierShift) != 0)
						{
							Simulator.AddObject(new ImmediateInteractionTask(Sim.ActiveActor, GameObject.DEBUG_Clone.Singleton.CreateInstance(this.mClone, this.Actor, this.GetPriority(), this.Autonomous, this.CancellableByPlayer)));
						}
						// Clearing mClone here hands the placed copy to the world so that Cleanup
						// leaves it alone.
						this.mClone = null;
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Destroys any copy still held, meaning one that never got placed, before the base
			/// cleanup runs.
			/// </summary>
			public override void Cleanup()
			{
				if (this.mClone != null)
				{
					((IScriptObject)this.mClone).Destroy();
					this.mClone = null;
				}
				base.Cleanup();
			}

			public static readonly InteractionDefinition Singleton = new GameObject.DEBUG_Clone.Definition();

			[DoesntRequireTuning]
			private sealed class Definition : GameObject.DebugInteractionDefinition<GameObject.DEBUG_Clone>
			{
				protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
				{
					return Localization.LocalizeString("Gameplay/Abstracts/GameObject:Clone", new object[0]);
				}

				/// <summary>
				/// Rejects Sims and objects without a valid clone resource key. After that the
				/// entry is allowed in live mode, with testing cheats on, or when the target is
				/// ICanHasTombObjectComponent.
				/// </summary>
				protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target is Sim || target.GetResourceKeyForClone(false) == ResourceKey.kInvalidResourceKey)
					{
						return false;
					}
					if (GameStates.IsLiveState)
					{
						return true;
					}
					if (Cheats.sTestingCheatsEnabled)
					{
						return true;
					}
					return target is ICanHasTombObjectComponent;
				}
			}
		}

		/// <summary>
		/// Routes a ghost Sim to the target and plays a haunt animation with a looping sound on the
		/// object.
		/// </summary>
		private sealed class DEBUG_Haunt : Interaction<Sim, IGameObject>, IHauntInteraction
		{
			protected override bool Run()
			{
				// Routing must get within radius 1 of the target; if it fails, Run returns false
				// before StandardEntry.
				if (!this.Actor.RouteToObjectRadius(this.Target, 1f))
				{
					return false;
				}
				this.StandardEntry();
				this.AcquireStateMachine("Haunt");
				this.SetActor("x", this.Actor);
				this.SetActor("object", this.Target);
				// The first matching interface sets ObjectType, with IBedSingle and IAltar sharing
				// Bed and everything else using Generic.
				if (this.Target is IRockingChair)
				{
					this.SetParameter("ObjectType", HauntedObjectType.RockingChair);
				}
				else if (this.Target is IRockingRider)
				{
					this.SetParameter("ObjectType", HauntedObjectType.RockingRider);
				}
				else if (this.Target is IBedSingle || this.Target is IAltar)
				{
					this.SetParameter("ObjectType", HauntedObjectType.Bed);
				}
				else
				{
					this.SetParameter("ObjectType", HauntedObjectType.Generic);
				}
				// Animation events 1001 and 1002 start and stop the looping sound, and each
				// handler fires once.
				this.AddOneShotScriptEventHandler(1001u, new SacsEventHandler(this.EventCallbackStartSound));
				this.AddOneShotScriptEventHandler(1002u, new SacsEventHandler(this.EventCallbackStopSound));
				this.EnterState("x", "Enter");
				this.AnimateSim("HauntLoop");
				// The loop lasts a random float between 7 and 10, for example 8.3, before the Exit
				// animation plays.
				this.DoTimedLoop(RandomUtil.GetFloat(7f, 10f), ExitReason.Default, 30);
				this.AnimateSim("Exit");
				this.StandardExit();
				return true;
			}

			private void EventCallbackStartSound(StateMachineClient sender, IEvent evt)
			{
				// The sound started here is disposed and cleared by the stop callback, which
				// relies on this start having run first.
				this.mHauntLoop = new ObjectSound(this.Target.ObjectId, "ghost_haunt_obj_float_obj");
				this.mHauntLoop.StartLoop();
			}

			private void EventCallbackStopSound(StateMachineClient sender, IEvent evt)
			{
				this.mHauntLoop.Dispose();
				this.mHauntLoop = null;
			}

			/// <summary>
			/// Exposes the target as a GameObject for IHauntInteraction, which gives null when the
			/// target is not a GameObject.
			/// </summary>
			public GameObject ObjectBeingHaunted
			{
				get
				{
					return this.Target as GameObject;
				}
			}

			private ObjectSound mHauntLoop;

			public static readonly InteractionDefinition Singleton = new GameObject.DEBUG_Haunt.Definition();

			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, IGameObject, GameObject.DEBUG_Haunt>
			{
				/// <summary>
				/// Rocking riders are allowed only for child-or-younger actors, and the actor must
				/// be a ghost. INotHauntable targets pass only if they are IMaybeHauntable and
				/// CanHaunt returns true.
				/// </summary>
				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target is IRockingRider && !a.SimDescription.ChildOrBelow)
					{
						return false;
					}
					if (!a.SimDescription.IsGhost)
					{
						return false;
					}
					if (target is INotHauntable)
					{
						IMaybeHauntable maybeHauntable = target as IMaybeHauntable;
						if (maybeHauntable == null || !maybeHauntable.CanHaunt())
						{
							return false;
						}
					}
					return true;
				}

				protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
				{
					return "Haunt";
				}
			}
		}
	}
}
