/*
 * Gives game objects an optional player-chosen name and adds interactions that open a naming
 * dialog. The name lives in mName, where a leading newline means the name is hidden but kept. Name
 * returns it without that marker, and Enabled reads or switches it. GiveName is added to the
 * object, and to its inventory if the object is an item. The actorless variant is offered only in
 * build/buy when the component is set up for build/buy naming only. The raw mName, marker
 * included, is written to and read from a child property stream under its own keys.
 */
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
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ObjectComponents
{
	public class NameComponent : StaticObjectComponent
	{
		/// <summary>
		/// Sim-driven rename. It is offered only on the actor's home lot and only while naming is
		/// enabled on the target.
		/// </summary>
		public sealed class GiveName : ImmediateInteraction<Sim, IGameObject>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ImmediateInteractionDefinition<Sim, IGameObject, NameComponent.GiveName>, IObjectInventoryInteraction
			{
				protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
				{
					if (target.NameComponent.Name == null)
					{
						return NameComponent.LocalizeString("InteractionName", new object[]
						{
							target.GetLocalizedName()
						});
					}
					return NameComponent.LocalizeString("Rename", new object[]
					{
						target.GetLocalizedName()
					});
				}

				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Sim sim = target as Sim;
					// A pet may only name another pet sim.
					if (a.IsPet)
					{
						if (sim == null || !sim.IsPet)
						{
							return false;
						}
					}
					if (target.GetOwnerLot() != a.LotHome)
					{
						return false;
					}
					if (!target.NameComponent.CustomNameTest())
					{
						return false;
					}
					// A magic gnome that has a sculpture component cannot be named.
					if (target is IMagicGnome && target.SculptureComponent != null)
					{
						return false;
					}
					if (target.NameComponent != null && target.NameComponent.Enabled)
					{
						if (target is ITerrarium)
						{
							ITerrarium terrarium = target as ITerrarium;
							// This test also changes state: each time it runs on a nanite
							// terrarium, it sets the terrarium's default name source to a random
							// robot given name.
							if (terrarium.IsNaniteTerrarium)
							{
								target.NameComponent.mRandomNameGenerator = SimUtils.GetRandomUnlocalizedRobotGivenName(RandomUtil.CoinFlip());
							}
						}
						// Vehicles can be named only by a vehicle enthusiast or by a sim with a
						// game-object relationship to this vehicle. Any other enabled target
						// passes.
						if (target is Vehicle)
						{
							if (a.TraitManager.HasElement(TraitNames.VehicleEnthusiast))
							{
								return true;
							}
							List<GameObjectRelationship> gameObjectRelationships = a.SimDescription.GameObjectRelationships;
							if (gameObjectRelationships != null)
							{
								foreach (GameObjectRelationship current in gameObjectRelationships)
								{
									if (current.GameObjectDescription.GameObject == target)
									{
										return true;
									}
								}
							}
						}
						else
						{
							return true;
						}
					}
					return false;
				}
			}

			public static readonly InteractionDefinition Singleton = new NameComponent.GiveName.Definition();

			protected override bool Run()
			{
				// The old name is kept so the minor-pet naming event fires only when the dialog
				// actually changed the name.
				string name = this.Target.NameComponent.Name;
				this.Target.NameComponent.SetNameViaDialog();
				MinorPet minorPet = this.Target as MinorPet;
				if (minorPet != null)
				{
					string name2 = this.Target.NameComponent.Name;
					if (name2 != name)
					{
						EventTracker.SendEvent(new MinorPetEvent(EventTypeId.kNameMinorPet, this.Actor, minorPet, minorPet.Data.MinorPetType));
					}
				}
				return true;
			}

			protected override bool RunFromInventory()
			{
				return this.Run();
			}
		}

		/// <summary>
		/// Same dialog without an actor sim. Its test always passes, and OnStartup never adds it;
		/// only AddBuildBuyInteractions offers it.
		/// </summary>
		private sealed class GiveNameActorless : ImmediateInteraction<Sim, IGameObject>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, NameComponent.GiveNameActorless>, IObjectInventoryInteraction
			{
				protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
				{
					if (target.NameComponent.Name == null)
					{
						return NameComponent.LocalizeString("InteractionName", new object[]
						{
							target.GetLocalizedName()
						});
					}
					return NameComponent.LocalizeString("Rename", new object[]
					{
						target.GetLocalizedName()
					});
				}

				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new NameComponent.GiveNameActorless.Definition();

			protected override bool Run()
			{
				this.Target.NameComponent.SetNameViaDialog();
				return true;
			}

			protected override bool RunFromInventory()
			{
				return this.Run();
			}
		}

		private const string sLocalizationKey = "Gameplay/ObjectComponents/NameComponent";

		private const uint kNameComponentkey = 113502713u;

		private const uint kNameKey = 113502757u;

		private string mName;

		private bool mIsBuildBuyNameOnly;

		/// <summary>
		/// Localization key for a random default name. When set, it replaces GetDefaultName and
		/// raises the dialog limit to 36 characters.
		/// </summary>
		private string mRandomNameGenerator;

		public override Type BaseType
		{
			get
			{
				return typeof(NameComponent);
			}
		}

		public virtual int DefaultMaxLength
		{
			get
			{
				return 24;
			}
		}

		/// <summary>
		/// Hides the disabled marker. For example, "\nRex" gives "Rex", while null, "" and "\n" all
		/// give null.
		/// </summary>
		public string Name
		{
			get
			{
				if (string.IsNullOrEmpty(this.mName) || this.mName == "\n")
				{
					return null;
				}
				if (this.mName[0] == '\n')
				{
					return this.mName.Substring(1);
				}
				return this.mName;
			}
		}

		public bool Enabled
		{
			get
			{
				// Null or empty counts as enabled, so a component that was never named can still
				// be named.
				if (string.IsNullOrEmpty(this.mName))
				{
					return true;
				}
				if (this.mName[0] == '\n')
				{
					return false;
				}
				return true;
			}
			set
			{
				// Enabling strips the marker ("\nRex" becomes "Rex", and "\n" becomes null).
				// Disabling adds it ("Rex" becomes "\nRex", and null becomes "\n"). A value
				// already in the wanted state is left unchanged.
				if (value)
				{
					if (!string.IsNullOrEmpty(this.mName))
					{
						if (this.mName == "\n")
						{
							this.mName = null;
							return;
						}
						if (this.mName[0] == '\n')
						{
							this.mName = this.mName.Substring(1);
							return;
						}
					}
				}
				else
				{
					if (string.IsNullOrEmpty(this.mName))
					{
						this.mName = "\n";
						return;
					}
					if (this.mName[0] != '\n')
					{
						this.mName = '\n' + this.mName;
						return;
					}
				}
			}
		}

		public NameComponent()
		{
		}

		public NameComponent(GameObject o) : base(o)
		{
		}

		public NameComponent(GameObject o, bool isBuildBuyNameOnly) : base(o)
		{
			this.mIsBuildBuyNameOnly = isBuildBuyNameOnly;
		}

		public NameComponent(GameObject o, string randomNameGenerator) : base(o)
		{
			this.mRandomNameGenerator = randomNameGenerator;
		}

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/ObjectComponents/NameComponent:" + name, parameters);
		}

		public override void OnStartup()
		{
			// In build/buy-only mode, no sim interactions are added, and naming is reached through
			// AddBuildBuyInteractions instead.
			if (!this.mIsBuildBuyNameOnly)
			{
				this.Owner.AddInteraction(NameComponent.GiveName.Singleton);
				if (this.Owner.IsItem)
				{
					this.Owner.AddInventoryInteraction(NameComponent.GiveName.Singleton);
				}
			}
			base.OnStartup();
		}

		public override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
		{
			if (this.mIsBuildBuyNameOnly)
			{
				buildBuyInteractions.Add(NameComponent.GiveNameActorless.Singleton);
			}
			base.AddBuildBuyInteractions(buildBuyInteractions);
		}

		/// <summary>
		/// Stores the value exactly as given, so a leading newline here also disables the name.
		/// </summary>
		public void SetName(string newName)
		{
			this.mName = newName;
		}

		public void SetNameViaDialog()
		{
			this.SetNameViaDialog(StringInputDialog.Validation.None);
		}

		public void SetNameViaDialog(StringInputDialog.Validation validation)
		{
			int defaultMaxLength = this.DefaultMaxLength;
			if (!string.IsNullOrEmpty(this.mRandomNameGenerator))
			{
				defaultMaxLength = 36;
			}
			this.SetNameViaDialog(validation, defaultMaxLength);
		}

		public void SetNameViaDialog(StringInputDialog.Validation validation, int maxLength)
		{
			string dialogTitle = NameComponent.LocalizeString("NameDialogTitle", new object[]
			{
				this.Owner.GetLocalizedName()
			});
			string dialogMessage = NameComponent.LocalizeString("NameDialogMessage", new object[]
			{
				this.Owner.CatalogName
			});
			string defaultText;
			if (string.IsNullOrEmpty(this.mRandomNameGenerator))
			{
				defaultText = this.GetDefaultName();
			}
			else
			{
				defaultText = Localization.LocalizeString(this.mRandomNameGenerator, new object[0]);
			}
			string text = StringInputDialog.Show(dialogTitle, dialogMessage, defaultText, maxLength, validation);
			// An empty dialog result keeps the current name. Any other text replaces mName and
			// also drops a disabled marker.
			if (text != string.Empty)
			{
				this.mName = text;
			}
		}

		protected virtual string GetDefaultName()
		{
			return SimUtils.GetRandomGivenName(RandomUtil.CoinFlip(), GameUtils.GetCurrentWorld());
		}

		protected virtual bool CustomNameTest()
		{
			return true;
		}

		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			// An unset name writes no child at all. On import, the missing child then leaves mName
			// as it was.
			if (this.mName == null)
			{
				return true;
			}
			IPropertyStreamWriter propertyStreamWriter = writer.CreateChild(kNameComponentkey);
			propertyStreamWriter.WriteString(kNameKey, this.mName);
			writer.CommitChild();
			return true;
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			IPropertyStreamReader child = reader.GetChild(kNameComponentkey);
			if (child != null)
			{
				child.ReadString(kNameKey, out this.mName, null);
			}
			return true;
		}
	}
}
