/*
 * Lets a game object accept donated items of chosen kinds, and gives build/buy and debug menus a
 * way to pick which kinds it is reserved for. The valid DonatableType flags bound what the object
 * may take at all, and the selected flags narrow what it takes now. For each valid type the
 * component holds its own clone of a shared prototype definition, found once by reflection over
 * the loaded assemblies. ReserveFor changes the selection and raises OnReservationChanged, and
 * DonateInteraction moves picked inventory items into the object through a RunPostRoute override.
 * State is kept as world builder data, written on that system's save event and reloaded then
 * repaired by Fixup, and as a property stream read and written by ImportContent and ExportContent.
 */
#region Imports

using System;
using System.Reflection;
using System.Collections.Generic;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;

using Sims3.UI;
using Sims3.UI.ObjectPicker;

using Localization = Sims3.Gameplay.Utilities.Localization;

#endregion

/*
 * This component allows gameobjects to be donation recipients.
 */
namespace Sims3.Gameplay.ObjectComponents
{

	public class DonatableComponent : StaticObjectComponent
	{
		#region Localization

		const string kLocalizationKey = "Gameplay/ObjectComponents/DonatableComponent";

		static string LocalizeString(string name, params object[] parameters)
		{
			// Builds keys such as "Gameplay/ObjectComponents/DonatableComponent:Donate". Nested
			// definition classes declare their own LocalizeString, which hides this one inside
			// them.
			return Localization.LocalizeString(kLocalizationKey + ":" + name, parameters);
		}

		#endregion

		#region Constants

		/// <summary>
		/// Namespace under which LoadWorldBuilderData and SaveWorldBuilderData file every attribute
		/// of this component.
		/// </summary>
		const string kSystemName = "DonatableComponent";

		/// <summary>
		/// Property keys for this component's child block and its fields, shared by ImportContent
		/// and ExportContent, which must use the same values.
		/// </summary>
		const uint kDonatableComponent	= 1180515276;
		const uint kValidTypes			= 3268239840;
		const uint kSelectedType		= 124431674;
		const uint kDefinitions			= 3047791553;

		#endregion

		#region Types

		/// <summary>
		/// Bit flags, so one value can hold several kinds. The composites work out as RockGemMetal
		/// = 0xE, Insect = 0x270, Collectibles = 0x2FE and Any = 0x3FF, which covers every
		/// single-bit kind.
		/// </summary>
		[Flags]
		public enum DonatableType : uint
		{
			Nothing		= 0x0,
			Fish		= 0x1,
			Gem			= 0x2,
			Metal		= 0x4,
			Rock		= 0x8,
			RockGemMetal= Rock | Gem | Metal,
			Butterfly	= 0x10,
			Beetle		= 0x20,
			Critter		= 0x40,
			Insect		= Butterfly | Beetle | Critter | GlowBug,
			Relic		= 0x80,
			Decorative	= 0x100,
			GlowBug		= 0x200,
			Collectibles= Insect | RockGemMetal | Relic,
			Any			= Fish | Rock | RockGemMetal | Critter | Insect | Relic | Decorative | GlowBug,
		}

		#endregion

		#region Static fields

		// The prototypes for a donatable definition.
		static Dictionary<DonatableType, IDonatableDefinition> sDefinitionPrototypes;

		#endregion

		#region Fields

		// The definitions of the donatable types.
		Dictionary<DonatableType, IDonatableDefinition> mDefinitions;

		// Donation types that this object will accept.
		DonatableType mValidTypes;

		// The donation type this object is currently accepting.
		DonatableType mSelectedType;

		// Is this a multi-item donatable.
		bool mIsMultiItem;

		// A callback to get the number of selectable rows.
		NumberOfSpotsLeftCallback mNumberOfSpotsLeftCallback;

		// A callback for determining if the object is donatable.
		IsObjectDonatableCallback mIsObjectDonatableCallback;

		#endregion

		#region Properties

		public ICollection<IDonatableDefinition> Definitions
		{
			get
			{
				// A live view of the dictionary's values, so it reflects later changes made by
				// UpdateDefinitionsToDefault or UpdateDonatableDefinition.
				return mDefinitions.Values;
			}
		}

		public DonatableType ValidTypes
		{
			get
			{
				return mValidTypes;
			}
		}

		public DonatableType SelectedType
		{
			get
			{
				return mSelectedType;
			}
		}

		public bool IsReserved
		{
			get
			{
				// True for any non-empty selection, including the "anything" case where the
				// selection equals ValidTypes.
				return mSelectedType != DonatableType.Nothing;
			}
		}

		public bool IsMultiItem
		{
			get
			{
				return mIsMultiItem;
			}
		}

		public int NumberOfSelectablePickerRows
		{
			get
			{
				// An installed spots-left callback takes priority. Without one, a multi-item
				// component reports -1 and a single-item one reports 1. The value is handed to the
				// donation picker as its selectable row count.
				if (mNumberOfSpotsLeftCallback != null)
				{
					return mNumberOfSpotsLeftCallback();
				}
				return (mIsMultiItem == true) ? -1 : 1;
			}
		}

		#endregion

		#region Events

		public delegate void OnReservationChangedHandler();
		/// <summary>
		/// Raised only by ReserveFor.Run, after the selection has actually changed.
		/// </summary>
		public event OnReservationChangedHandler OnReservationChanged;

		#endregion

		#region Constructors

		DonatableComponent()
			: base()
		{}

		public DonatableComponent(GameObject obj, DonatableType donationType, DonatableType selectedType, bool isMultiItem) :
			base(obj)
		{
			mValidTypes = donationType;
			mSelectedType = selectedType;
			mIsMultiItem = isMultiItem;
			// Fills mDefinitions with prototype clones for each valid type. This must run before
			// any lookup, since the other members assume the dictionary exists.
			UpdateDefinitionsToDefault();
		}

		/// <summary>
		/// Chains into the four-argument constructor with the selection set to all valid types and
		/// isMultiItem false, so a new component starts out reserved for anything.
		/// </summary>
		public DonatableComponent(GameObject obj, DonatableType donationType) :
			this(obj, donationType, false)
		{}

		public DonatableComponent(GameObject obj, DonatableType donationType, bool isMultiItem) :
			this(obj, donationType, donationType, isMultiItem)
		{}
		#endregion

		public override void OnStartup()
		{
			// Hooks the world builder save event so this object's reservation is written whenever
			// that data is saved. Dispose must remove the handler, or the static event would keep
			// calling into a disposed component.
			WorldBuilderData.SaveWorldBuilderData += SaveWorldBuilderData;
			base.OnStartup();
		}

		public override void Dispose()
		{
			WorldBuilderData.SaveWorldBuilderData -= SaveWorldBuilderData;
			base.Dispose();
		}

		/// <summary>
		/// Repairs state after loading world builder data. A selection containing Decorative forces
		/// Decorative into the valid set. If a specific reservation is selected, its stored
		/// definition is marked non-default. If the selection equals ValidTypes, the definitions
		/// are reset from the prototypes.
		/// </summary>
		void Fixup()
		{
			if ((mSelectedType & DonatableType.Decorative) == DonatableType.Decorative)
			{
				mValidTypes |= DonatableType.Decorative;
			}

			if (mSelectedType != mValidTypes)
			{
				IDonatableDefinition definition;
				if (mDefinitions.TryGetValue(mSelectedType, out definition))
				{
					((DonatableDefinition)definition).Fixup();
				}
			}
			else
			{
				UpdateDefinitionsToDefault();
			}
		}

		public void SetIsObjectDonatableCallback(IsObjectDonatableCallback callback)
		{
			mIsObjectDonatableCallback = callback;
		}

		public void SetNumberOfSpotsLeftCallback(NumberOfSpotsLeftCallback callback)
		{
			mNumberOfSpotsLeftCallback = callback;
		}

		public static void LoadAllWorldBuilderData()
		{
			GameObject obj;
			// Visits each object that has saved attributes under kSystemName. Ids that no longer
			// resolve to an object, or whose object has no donatable component, are skipped.
			foreach (ObjectGuid objId in WorldBuilderData.GetAllAttributes(kSystemName).Keys)
			{
				obj = objId.ObjectFromId<GameObject>();
				if ((obj != null) && (obj.Donatable != null))
				{
					obj.Donatable.LoadWorldBuilderData();
				}
			}
		}

		void LoadWorldBuilderData()
		{
			// Each Get writes through a ref into the field. The three fields are read together so
			// that Fixup sees a consistent valid/selected/definitions triple.
			WorldBuilderData.Get(kSystemName, Owner.ObjectId, "mValidTypes", ref mValidTypes);
			WorldBuilderData.Get(kSystemName, Owner.ObjectId, "mSelectedType", ref mSelectedType);
			WorldBuilderData.Get(kSystemName, Owner.ObjectId, "mDefinitions", ref mDefinitions);

			Fixup();
		}

		void SaveWorldBuilderData()
		{
			// Saves the same three attributes LoadWorldBuilderData reads back. The trailing
			// argument passes Any, the current mValidTypes and null alongside each value.
			WorldBuilderData.Set(kSystemName, Owner.ObjectId, "mValidTypes", mValidTypes, DonatableType.Any);
			WorldBuilderData.Set(kSystemName, Owner.ObjectId, "mSelectedType", mSelectedType, mValidTypes);
			WorldBuilderData.Set(kSystemName, Owner.ObjectId, "mDefinitions", mDefinitions, null);
		}

		/// <summary>
		/// Fills the shared prototype table once. It scans assemblies marked with TunableAttribute
		/// and creates, through its parameterless constructor, each concrete non-generic type
		/// implementing IDonatable. Each instance's definition is kept only if its product version
		/// is installed. Entries are keyed by definition Type, so a later type with the same Type
		/// replaces an earlier one.
		/// </summary>
		static void CreatePrototypes()
		{
			sDefinitionPrototypes = new Dictionary<DonatableType, IDonatableDefinition>();

			// Iterate through all of the types inside the game and collect the donatable definitions.
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly assembly in assemblies)
			{
				if (assembly.IsDefined(typeof(TunableAttribute), true))
				{
					Type[] types = assembly.GetTypes();
					foreach (Type type in types)
					{
						// Ignore any abstract classes.
						if (typeof(IDonatable).IsAssignableFrom(type) && !type.ContainsGenericParameters && !type.IsAbstract)
						{
							// Create an instance of the donatable and add its definition to our data structures.
							IDonatable instance = Activator.CreateInstance(type) as IDonatable;
							IDonatableDefinition def = instance.GetDonatableDefinition();

							if ((def != null) && (GameUtils.IsInstalled(def.ProductVersion)))
							{
								sDefinitionPrototypes[def.Type] = def;
							}
						}
					}
				}
			}
		}

		public bool IsCurrentDefinition(IDonatableDefinition def)
		{
			// Requires every bit of def.Type to be selected and the stored definition to match by
			// DonatableDefinition.Equals (mAny and mValue). The dictionary indexer throws when no
			// definition is stored for def.Type.
			return ((def.Type & SelectedType) == def.Type) && mDefinitions[def.Type].Equals(def);
		}

		public bool IsObjectDonatable(IGameObject obj)
		{
			return IsObjectDonatable(obj, null);
		}

		public bool IsObjectDonatable(IGameObject obj, object customData)
		{
			// The type check runs first. The optional callback can only narrow the result and
			// never widens it.
			return IsObjectOfDonatableType(obj) &&
				((mIsObjectDonatableCallback == null) || (mIsObjectDonatableCallback(obj)));
		}

		public bool IsObjectOfDonatableType(IGameObject obj)
		{
			foreach (IDonatableDefinition definition in mDefinitions.Values)
			{
				// A definition takes part only when its whole Type lies within the selection. With
				// a selection of Nothing, no non-empty type passes, so nothing is donatable.
				if (((definition.Type & SelectedType) == definition.Type) && (definition.IsObjectDonatable(obj)))
				{
					return true;
				}
			}
			return false;
		}

		public string GetTooltipText()
		{
			// On a residential lot, an unreserved object or one reserved for anything shows no
			// tooltip at all.
			if (Owner.LotCurrent != null && Owner.LotCurrent.IsResidentialLot)
			{
				if (mSelectedType == mValidTypes || mSelectedType == 0)
				{
					return string.Empty;
				}
			}

			if (mSelectedType == 0)
			{
				return string.Empty;
			}

			string text = string.Empty;
			// The "reserved for anything" wording is used only when the selection covers several
			// kinds. If ValidTypes is just Decorative, a selection equal to it still lists the
			// Decorative text. For example, on a community lot that gives "AwaitingDonation " plus
			// that definition's Text and a newline.
			if ((mSelectedType == mValidTypes) && (MathUtils.CountBits((uint)mSelectedType) > 1))
			{
				text = LocalizeString("ReservedForAnything");
			}
			else
			{
				text = LocalizeString("AwaitingDonation") + " ";
				foreach (IDonatableDefinition definition in mDefinitions.Values)
				{
					if ((definition.Type & mSelectedType) == definition.Type)
					{
						text += definition.Text + "\n";
					}
				}
			}
			return text;
		}

		public IDonatableDefinition GetCurrentDefinition(DonatableType donatableType)
		{
			IDonatableDefinition definition;
			// Returns null when no definition is stored for the exact type key.
			mDefinitions.TryGetValue(donatableType, out definition);
			return definition;
		}

		/// <summary>
		/// Builds prototypes lazily on first use, then overwrites only the entries whose prototype
		/// key lies wholly inside mValidTypes. Entries for other types are left as they are. Clone
		/// gives the component its own copy, so edits such as a typed minimum value do not change
		/// the shared prototype.
		/// </summary>
		public void UpdateDefinitionsToDefault()
		{
			if (sDefinitionPrototypes == null)
			{
				CreatePrototypes();
			}

			if (mDefinitions == null)
			{
				mDefinitions = new Dictionary<DonatableType, IDonatableDefinition>();
			}

			foreach (KeyValuePair<DonatableType, IDonatableDefinition> prototype in sDefinitionPrototypes)
			{
				if ((mValidTypes & prototype.Key) == prototype.Key)
				{
					mDefinitions[prototype.Key] = (IDonatableDefinition)prototype.Value.Clone();
				}
			}
		}

		public void UpdateDonatableDefinition(IDonatableDefinition definition)
		{
			// Storing a definition also narrows the selection to exactly that definition's type.
			mDefinitions[definition.Type] = definition;
			UpdateSelectedType(definition.Type);
		}

		public void UpdateSelectedType(DonatableType selectedType)
		{
			mSelectedType = selectedType;
		}

		#region Overrides

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			// When the child block is missing, the current state stays unchanged and the method
			// still returns true.
			IPropertyStreamReader childReader = reader.GetChild(kDonatableComponent);
			if (childReader != null)
			{
				uint temp;
				// If the keys are absent, the defaults mean all types are valid and none is
				// selected.
				childReader.ReadUint32(kValidTypes, out temp, (uint)(DonatableType.Any));
				mValidTypes = (DonatableType)temp;

				childReader.ReadUint32(kSelectedType, out temp, (uint)(DonatableType.Nothing));
				mSelectedType = (DonatableType)temp;

				int count;
				IPropertyStreamReader keyValuePairReader = childReader.GetChild(kDefinitions);
				keyValuePairReader.ReadInt32(0, out count, 0);
				// The count covers entry pairs, and each pair uses two child indices. The key is
				// read at the even index, and the post-decrement inside the call moves to the odd
				// index for the definition. With 2 entries, count starts at 4: it reads the key at
				// 4 and the definition at 3, then the key at 2 and the definition at 1, which
				// matches the indices ExportContent writes.
				count *= 2;
				for (; count > 0; count--)
				{
					keyValuePairReader.ReadUint32((uint)count--, out temp, (uint)(DonatableType.Nothing));

					IDonatableDefinition definition;
					// A definition is imported only into an entry the component already holds.
					// Keys for types it has no definition for are read and skipped.
					if (mDefinitions.TryGetValue((DonatableType)temp, out definition))
					{
						definition.Import(keyValuePairReader.GetChild((uint)count));
					}
				}
			}

			return true;
		}

		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			IPropertyStreamWriter childWriter = writer.CreateChild(kDonatableComponent);
			if (childWriter != null)
			{
				childWriter.WriteUint32(kValidTypes, (uint)mValidTypes);
				childWriter.WriteUint32(kSelectedType, (uint)mSelectedType);

				IPropertyStreamWriter keyValuePairWriter = childWriter.CreateChild(kDefinitions);
				keyValuePairWriter.WriteInt32(0, mDefinitions.Count);

				// Indices start at 1. Each entry takes an odd index for its definition child and
				// the next even index for its type key, so entry n uses 2n-1 and 2n.
				int index = 1;
				foreach (KeyValuePair<DonatableType, IDonatableDefinition> kvp in mDefinitions)
				{
					kvp.Value.Export(keyValuePairWriter.CreateChild((uint)index++));
					// Each definition child is committed before the key is written beside it.
					keyValuePairWriter.CommitChild();
					keyValuePairWriter.WriteUint32((uint)index++, (uint)kvp.Key);
				}

				childWriter.CommitChild();
			}

			writer.CommitChild();

			return true;
		}

		public override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
		{
			// The same ReserveFor menu is offered in build/buy mode and as a debug interaction.
			buildBuyInteractions.Add(ReserveFor.Singleton);
		}

		public override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
			debugInteractions.Add(ReserveFor.Singleton);
		}

		public override Type BaseType
		{
			get
			{
				return typeof(DonatableComponent);
			}
		}

		#endregion

		#region Interactions

		private sealed class ReserveFor : ImmediateInteraction<IActor, GameObject>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Sets the reservation in one of three ways, then raises OnReservationChanged. A
			/// specific definition goes through CustomAction first. If that returns false, for
			/// example when a value prompt is cancelled, the interaction fails with no change and
			/// no event.
			/// </summary>
			protected override bool Run()
			{
				Definition definition = InteractionDefinition as Definition;
				if (definition.SetAnything)
				{
					// Reset before selecting everything, so any custom values chosen earlier are
					// replaced by fresh prototype clones.
					Target.Donatable.UpdateDefinitionsToDefault();
					Target.Donatable.UpdateSelectedType(Target.Donatable.ValidTypes);
				}
				else if (definition.SetNothing)
				{
					Target.Donatable.UpdateSelectedType(DonatableType.Nothing);
				}
				else
				{
					// The definition shown in the menu gets the one currently stored for its type,
					// so it can compare against the previous choice.
					if (!definition.DonatableDefinition.CustomAction(Target.Donatable.GetCurrentDefinition(definition.DonatableDefinition.Type)))
					{
						return false;
					}

					Target.Donatable.UpdateDonatableDefinition(definition.DonatableDefinition);
				}

				if (Target.Donatable.OnReservationChanged != null)
				{
					Target.Donatable.OnReservationChanged();
				}

				return true;
			}

			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<IActor, GameObject, ReserveFor>
			{
				IDonatableDefinition mDonatableDefinition;
				bool mHasMultipleDefinitions;
				bool mSetAnything;
				bool mSetNothing;

				/// <summary>
				/// Exactly one mode is set on each menu entry: a specific definition, Anything, or
				/// Nothing. The public parameterless constructor creates the Singleton template
				/// with none of them set.
				/// </summary>
				public IDonatableDefinition DonatableDefinition
				{
					get
					{
						return mDonatableDefinition;
					}
				}
				public bool SetAnything
				{
					get
					{
						return mSetAnything;
					}
				}
				public bool SetNothing
				{
					get
					{
						return mSetNothing;
					}
				}

				public Definition()
				{}

				Definition(IDonatableDefinition donatableDefinition, bool hasMultipleDefinitions)
				{
					mDonatableDefinition = donatableDefinition;
					mHasMultipleDefinitions = hasMultipleDefinitions;
				}

				Definition(bool setAnything, bool setNothing)
				{
					mSetAnything = setAnything;
					mSetNothing = setNothing;
				}

				protected override string GetInteractionName(IActor a, GameObject target, InteractionObjectPair interaction)
				{
					string localizedString;
					bool bold = false;

					if (mSetAnything)
					{
						localizedString = LocalizeString("Anything");
						// The current choice is wrapped in asterisks. For example, "Nothing" is
						// shown as "*Nothing*" while the selection is Nothing.
						bold = (target.Donatable.SelectedType == target.Donatable.ValidTypes);
					}
					else if (mSetNothing)
					{
						localizedString = LocalizeString("Nothing");
						bold = (target.Donatable.SelectedType == DonatableType.Nothing);
					}
					else
					{
						localizedString = mDonatableDefinition.Name;
						// The stored prototype clone from GetDonatableDefinition has mAny false,
						// while the menu item from GetAllDefinedItems has mAny true. The
						// decorative entry is therefore bold only after ReserveFor has stored that
						// item.
						bold = target.Donatable.IsCurrentDefinition(mDonatableDefinition);
					}

					if(bold)
					{
						return "*" + localizedString + "*";
					}
					return localizedString;
				}

				public override String[] GetPath(bool isFemale)
				{
					if (mSetAnything || mSetNothing)
					{
						return new String[] {
							LocalizeString("ReserveFor")
						};
					}
					else
					{
						// With several definitions, an extra level sorted by type is inserted
						// under ReserveFor. For a decorative item with an empty Path, this gives
						// ["ReserveFor", localized "TypeDecorative" + "..."], and the definition's
						// own path follows from the offset.
						int offset = mHasMultipleDefinitions ? 2 : 1;
						String[] path = new String[mDonatableDefinition.Path.Length + offset];
						path[0] = LocalizeString("ReserveFor");

						if (mHasMultipleDefinitions)
						{
							path[1] = LocalizeString("Type" + mDonatableDefinition.Type.ToString()) + "...";
						}

						mDonatableDefinition.Path.CopyTo(path, offset);
						return path;
					}
				}

				protected override void AddInteractions(
					InteractionObjectPair iop,
					IActor actor,
					GameObject target,
					List<InteractionObjectPair> results)
				{
					// Adds one menu entry for each item of each stored definition. The Anything
					// and Nothing entries appear only when the component holds more than one
					// definition.
					bool hasMultipleDefinitions = (target.Donatable.Definitions.Count > 1);
					foreach (IDonatableDefinition definition in target.Donatable.Definitions)
					{
						foreach (IDonatableDefinition item in definition.GetAllDefinedItems())
						{
							results.Add(new InteractionObjectPair(new Definition(item, hasMultipleDefinitions), target));
						}
					}

					if (hasMultipleDefinitions == true)
					{
						results.Add(new InteractionObjectPair(new Definition(true, false), target));
						results.Add(new InteractionObjectPair(new Definition(false, true), target));
					}
				}

				protected override bool Test(
					IActor a,
					GameObject target,
					bool isAutonomous,
					ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Always offered. Which entries appear is decided by AddInteractions.
					return true;
				}
			}
		}

		public abstract class DonateInteraction<TTarget> : Interaction<Sim, TTarget>
			where TTarget : GameObject
		{
			/// <summary>
			/// Called once for each object taken from the inventory. Returning false puts that
			/// object back into the Sim's inventory.
			/// </summary>
			protected abstract bool RunPostRoute(IGameObject obj);

			protected virtual bool RouteToObject()
			{
				return true;
			}

			protected virtual void RunPostRoute()
			{
				return;
			}

			/// <summary>
			/// Picked items are marked in use during the route so they cannot be used elsewhere,
			/// and are released if routing fails. Items still in the inventory after the route are
			/// removed by force and handed one by one to RunPostRoute. The interaction succeeds if
			/// at least one item is accepted.
			/// </summary>
			protected sealed override bool Run()
			{
				bool result = false;
				if ((SelectedObjects != null) && (SelectedObjects.Count > 0))
				{
					foreach (object obj in SelectedObjects)
					{
						Actor.Inventory.SetInUse((obj as IGameObject));
					}

					if (!RouteToObject())
					{
						foreach (object obj in SelectedObjects)
						{
							Actor.Inventory.SetNotInUse((obj as IGameObject));
						}

						return false;
					}

					List<IGameObject> successObjs = new List<IGameObject>();
					IGameObject igo;
					foreach (object obj in SelectedObjects)
					{
						igo = obj as IGameObject;
						// Items that left the inventory during the route are skipped, not donated.
						if (Actor.Inventory.Contains(igo))
						{
							Actor.Inventory.RemoveByForce(igo);
							successObjs.Add(igo);
						}
					}

					StandardEntry();
					BeginCommodityUpdates();

					// The parameterless hook runs once, before any per-object call.
					RunPostRoute();
					foreach (object obj in successObjs)
					{
						if (!RunPostRoute(obj as IGameObject))
						{
							Actor.Inventory.TryToAdd(obj as IGameObject);
						}
						else
						{
							result = true;
						}
					}

					EndCommodityUpdates(result);
					StandardExit();
				}

				return result;
			}

			protected class Definition<TInteraction> : InteractionDefinition<Sim, TTarget, TInteraction>
				where TInteraction : InteractionInstance, new()
			{
				protected override string GetInteractionName(Sim actor, TTarget target, InteractionObjectPair iop)
				{
					// The name depends on the target's location: a tomb room gives "PlaceItem", a
					// community lot gives "Donate", and any other lot gives "Add".
					if (TombRoomManager.IsObjectInATombRoom(target))
					{
						return LocalizeString("PlaceItem");
					}
					else if (target.LotCurrent.IsCommunityLot)
					{
						return LocalizeString("Donate");
					}
					else
					{
						return LocalizeString("Add");
					}
				}

				protected override bool Test(Sim actor, TTarget target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Hidden while the target is unreserved, and otherwise shown only if the Sim
					// carries at least one item that passes the component's IsObjectDonatable.
					if (target.Donatable.SelectedType == DonatableType.Nothing)
					{
						return false;
					}

					return actor.Inventory.Find<IGameObject>(new ItemTestFunction(target.Donatable.IsObjectDonatable)) != null;
				}

				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
				{
					DonatableComponent d = (parameters.Target as GameObject).Donatable;
					// The row limit comes from the component, so the spots-left callback or the
					// multi-item flag decides how many items can be picked at once.
					NumSelectableRows = d.NumberOfSelectablePickerRows;
					List<GameObject> validInventoryItems = ((IGameObject)parameters.Actor).Inventory.FindAll<GameObject>(true, new ItemTestFunction(d.IsObjectDonatable));

					List<ColumnInfo> columns;

					headers = new List<HeaderInfo>();
					listObjs = new List<TabInfo>();

					string headerName = kLocalizationKey + ":Item";
					string headerValue = kLocalizationKey + ":Value";
					headers.Add(new HeaderInfo(headerName, headerName, 250));
					headers.Add(new HeaderInfo(headerValue, headerValue));

					// Every donatable inventory item goes on a single tab named after the
					// interaction, with its thumbnail, name and value.
					listObjs.Add(new TabInfo("all", GetInteractionName(ref parameters), new List<RowInfo>()));

					foreach (GameObject obj in validInventoryItems)
					{
						columns = new List<ColumnInfo>();
						columns.Add(new ThumbAndTextColumn(obj.GetThumbnailKey(), obj.GetObjectPickerUiName()));
						columns.Add(new MoneyColumn(obj.Value));
						listObjs[0].RowInfo.Add(new RowInfo(obj, columns));
					}
				}
			}
		}

		#endregion

		#region Donatable Definitions

		/// <summary>
		/// Base for per-type definitions. mAny and mValue decide equality, and mValue also serves
		/// as the flag for whether a minimum value is still to be asked for.
		/// </summary>
		[Persistable(true)]
		public abstract class DonatableDefinition : IDonatableDefinition, ICloneable
		{
			#region Constants

			/// <summary>
			/// Property keys for a definition's fields, used by Import and Export under the child
			/// index the component assigns.
			/// </summary>
			const uint kIsDefaultDefinition				= 3201071247;
			const uint kAny								= 1067198629;
			const uint kValue							= 686646236;

			#endregion

			#region Properties

			public abstract DonatableType Type { get; }
			public abstract string Name { get; }
			/// <summary>
			/// Encoded in mValue: int.MinValue means a value is still to be specified. Setting true
			/// stores that marker, and setting false stores 0. Once CustomAction stores a typed
			/// number such as 250, the getter returns false.
			/// </summary>
			public                 bool SpecifiesValue
			{
				protected set
				{
					if(value == true)
					{
						mValue = int.MinValue;
					}
					else
					{
						mValue = 0;
					}
				}

				get
				{
					return mValue == int.MinValue;
				}
			}

			public virtual string[] Path
			{
				get
				{
					return new string[0];
				}
			}
			public virtual string Text
			{
				get
				{
					return Name;
				}
			}

			public abstract ICollection<IDonatableDefinition> GetAllDefinedItems();

			#endregion

			#region Fields

			protected bool mIsDefaultDefinition;
			protected bool mAny;
			protected int mValue;

			#endregion

			#region Constructors

			/// <summary>
			/// Definitions built without an argument count as default definitions. Fixup clears
			/// that flag.
			/// </summary>
			protected DonatableDefinition()
				:
				this(true)
			{}

			protected DonatableDefinition(bool isDefaultDefinition)
			{
				mIsDefaultDefinition = isDefaultDefinition;
			}
			#endregion

			#region ICloneable methods

			public object Clone()
			{
				// MemberwiseClone copies the fields shallowly, which is enough for the value-type
				// fields declared here.
				return MemberwiseClone();
			}


			#endregion

			/// <summary>
			/// Asks for a minimum value only while one is still to be specified. Entering "250"
			/// stores 250 and returns true. Definitions without a pending value accept the
			/// reservation at once.
			/// </summary>
			public virtual bool CustomAction(IDonatableDefinition previousDefinition)
			{
				if (SpecifiesValue)
				{
					// An empty, cancelled or non-numeric entry keeps the current reservation.
					string s = StringInputDialog.Show(LocalizeString("ReserveFor"), LocalizeString("MinimumValueDialogText"), "0", true);
					if (string.IsNullOrEmpty(s))
					{
						return false;
					}

					int value;
					if (!int.TryParse(s, out value))
					{
						return false;
					}

					mValue = value;
				}
				return true;
			}

			public override int GetHashCode()
			{
				// Uses the same two fields as Equals, so equal definitions get equal hashes.
				// Neither method looks at Type or mIsDefaultDefinition.
				return (mAny == true ? 1 : 2) ^ mValue;
			}

			public override bool Equals(object obj)
			{
				DonatableDefinition otherDefinition = obj as DonatableDefinition;
				return (otherDefinition != null) && mAny == otherDefinition.mAny && mValue == otherDefinition.mValue;
			}

			public void Fixup()
			{
				mIsDefaultDefinition = false;
			}

			#region Overrides

			public abstract bool IsObjectDonatable(IGameObject obj);

			#endregion

			#region ISerializable Members

			public virtual bool Import(IPropertyStreamReader reader)
			{
				// Missing keys fall back to non-default, mAny true and int.MinValue, so a
				// definition read without a value still asks for one.
				reader.ReadBool(kIsDefaultDefinition, out mIsDefaultDefinition, false);
				reader.ReadBool(kAny, out mAny, true);
				reader.ReadInt32(kValue, out mValue, int.MinValue);

				return true;
			}

			public virtual bool Export(IPropertyStreamWriter writer)
			{
				writer.WriteBool(kIsDefaultDefinition, mIsDefaultDefinition);
				writer.WriteBool(kAny, mAny);
				writer.WriteInt32(kValue, mValue);

				return true;
			}

			#endregion

			#region IDonatableDefinition implementation

			public virtual ProductVersion ProductVersion
			{
				get
				{
					// CreatePrototypes uses this to drop definitions whose product is not
					// installed. Subclasses override it to tie themselves to other content.
					return ProductVersion.BaseGame;
				}
			}

			#endregion
		}

		/// <summary>
		/// Serves as both the IDonatable that CreatePrototypes finds by reflection and the
		/// Decorative definition it produces.
		/// </summary>
		public class DecorativeObjectsDonatableDefinition : DonatableDefinition, IDonatable
		{
			const string kLocalizationKey = "Gameplay/ObjectComponents/DonatableComponent/Definitions/Decorative";

			public override DonatableType Type
			{
				get
				{
					return DonatableType.Decorative;
				}
			}
			public DecorativeObjectsDonatableDefinition()
			{}

			/// <summary>
			/// Produces the "any decorative object" menu item. It sets mAny true, which makes it
			/// differ from the prototype under Equals.
			/// </summary>
			private DecorativeObjectsDonatableDefinition(bool any)
				: base()
			{
				mAny = true;
			}

			static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString(kLocalizationKey + ":" + name, parameters);
			}

			public override String Name
			{
				get
				{
					return LocalizeString("Any");
				}
			}

			public override ICollection<IDonatableDefinition> GetAllDefinedItems()
			{
				ICollection<IDonatableDefinition> allDefinitions = new List<IDonatableDefinition>();
				// Only one item is defined, so Decorative contributes a single menu entry.
				allDefinitions.Add(new DecorativeObjectsDonatableDefinition(true));
				return allDefinitions;
			}

			public IDonatableDefinition GetDonatableDefinition()
			{
				// The prototype has mAny false and mValue 0, so SpecifiesValue is false and
				// choosing it never opens a prompt.
				return new DecorativeObjectsDonatableDefinition();
			}

			public override bool IsObjectDonatable(IGameObject obj)
			{
				// In build/buy-like game states, every object counts as donatable.
				if (GameStates.IsBuildBuyLikeState)
				{
					return true;
				}

				if (obj is Vehicle ||
					obj is MinorPet ||
					obj is IFestivalTicket)
				{
					return false;
				}

				GameObject gameObj = obj as GameObject;
				if (gameObj != null && gameObj.IsWallObject)
				{
					return false;
				}

				// Apart from vehicles, minor pets, festival tickets and wall objects, the result
				// depends on whether the object allows live dragging.
				return obj.IsLiveDraggingEnabled();
			}
		}

		#endregion

		#region Delegates
		/// <summary>
		/// An extra filter applied after the type check. It can only reject objects that the
		/// definitions accept.
		/// </summary>
		public delegate bool IsObjectDonatableCallback(IGameObject obj);

		/// <summary>
		/// When installed, its return value replaces the default picker row count given by
		/// NumberOfSelectablePickerRows.
		/// </summary>
		public delegate int NumberOfSpotsLeftCallback();
		#endregion
	}
}
