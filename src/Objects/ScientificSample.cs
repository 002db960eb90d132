/*
 * Defines the science sample inventory item, which records what it was taken from (a sim's DNA, an
 * insect, a fish, a plant or a mineral) as a persistable subject and offers two research station
 * interactions on it. ResearchSample runs a centrifuge session with a timed stage and a Science
 * skill stage, then consumes the sample. CloneFromSample runs a longer experiment that rolls for
 * success and epic results and either places a copy of the subject in the station or, for DNA,
 * produces a baby clone. Both interactions route to the sample, pull it into the inventory, pick a
 * station on the lot, spawn decorative vial copies for the tray from animation events and release
 * everything in Cleanup. Subjects export their own fields after a shared type byte, which lets
 * ImportContent rebuild the right subclass, and the sample's material, catalog text, stacking and
 * price all follow from its sample type.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Insect;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using static Sims3.Gameplay.Objects.Gardening.ForbiddenFruitTree;

namespace Sims3.Gameplay.Objects
{
	/// <summary>
	/// An instance carries either a subject, when made through CreateAndAddToInventory, or only a
	/// type override, as with the tray vials made by CreateClonesForInteraction. Most behaviour
	/// goes through GetSampleType and GetMaterialName, which resolve between these two sources.
	/// </summary>
	public class ScientificSample : GameObject, ISuctionable, IDataDrivenObject
	{
		/// <summary>
		/// Carries creation data into OnCreation through Simulator.GetObjectInitParameters. Each
		/// public constructor fills only one of the two fields and leaves the other null or
		/// SampleType.Invalid.
		/// </summary>
		public sealed class ScientificSampleInitParameters : Simulator.ObjectInitParameters
		{
			private ScientificSample.SampleSubject mSubject;
			private ScientificSample.SampleType mTypeOverride;
			private ScientificSampleInitParameters()
			{
			}
			public ScientificSampleInitParameters(ScientificSample.SampleSubject subject)
			{
				this.mSubject = subject;
			}
			public ScientificSampleInitParameters(ScientificSample.SampleType typeOverride)
			{
				this.mTypeOverride = typeOverride;
			}
			public ScientificSample.SampleSubject Subject
			{
				get
				{
					return this.mSubject;
				}
			}
			public ScientificSample.SampleType TypeOverride
			{
				get
				{
					return this.mTypeOverride;
				}
			}
		}
		/// <summary>
		/// Base of the five subject kinds. Each subclass's Export writes the shared type byte under
		/// kExportGuidSubjectType before its own fields, and Import reads it back to choose that
		/// subclass's CreateFromImport. Each MaterialState matches the sMaterialStates entry for
		/// its type, so a subject and a type override of the same kind give the same colour.
		/// </summary>
		[Persistable]
		public abstract class SampleSubject
		{
			protected const uint kExportGuidSubjectType = 245598157u;
			public abstract ScientificSample.SampleType TypeOfSample
			{
				get;
			}
			public abstract string MaterialState
			{
				get;
			}
			public abstract string GetSubjectString();
			public abstract bool Export(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer);
			public abstract bool IsValid();
			/// <summary>
			/// Reads the type byte that every Export writes (the key equals kExportGuidSubjectType)
			/// and passes the rest of the stream to the matching subclass. Invalid, or any byte
			/// outside the five types, leaves the result null, and so does a DNA subject whose sim
			/// can no longer be found.
			/// </summary>
			public static ScientificSample.SampleSubject Import(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
			{
				byte b;
				reader.ReadByte(245598157u, out b, 0);
				ScientificSample.SampleType sampleType = (ScientificSample.SampleType)b;
				ScientificSample.SampleSubject result = null;
				switch (sampleType)
				{
				case ScientificSample.SampleType.Dna:
					result = ScientificSample.DnaSampleSubject.CreateFromImport(resKeyTable, objIdTable, reader);
					break;
				case ScientificSample.SampleType.Insect:
					result = ScientificSample.InsectSampleSubject.CreateFromImport(resKeyTable, objIdTable, reader);
					break;
				case ScientificSample.SampleType.Mineral:
					result = ScientificSample.MineralSampleSubject.CreateFromImport(resKeyTable, objIdTable, reader);
					break;
				case ScientificSample.SampleType.Fish:
					result = ScientificSample.FishSampleSubject.CreateFromImport(resKeyTable, objIdTable, reader);
					break;
				case ScientificSample.SampleType.Plant:
					result = ScientificSample.PlantSampleSubject.CreateFromImport(resKeyTable, objIdTable, reader);
					break;
				}
				return result;
			}
		}
		/// <summary>
		/// Subject taken from a rock, gem or metal. It also keeps whether the source was smelted
		/// and which gem cut it had, so CreateClonedMineral can smelt or cut the copy in the same
		/// way.
		/// </summary>
		[Persistable]
		public sealed class MineralSampleSubject : ScientificSample.SampleSubject
		{
			private const uint kExportGuidMineralType = 245598740u;
			private const uint kExportGuidCutName = 245775438u;
			private const uint kExportGuidIsSmelted = 245775442u;
			private RockGemMetal mSubject;
			private string mCutName;
			private bool mIsSmelted;
			public MineralSampleSubject()
			{
			}
			public MineralSampleSubject(RockGemMetal subject, bool isSmelted, string cutType)
			{
				this.mSubject = subject;
				this.mIsSmelted = isSmelted;
				this.mCutName = cutType;
			}
			public override ScientificSample.SampleType TypeOfSample
			{
				get
				{
					return ScientificSample.SampleType.Mineral;
				}
			}
			public override string MaterialState
			{
				get
				{
					return "lilac";
				}
			}
			public RockGemMetal Subject
			{
				get
				{
					return this.mSubject;
				}
			}
			public string CutName
			{
				get
				{
					return this.mCutName;
				}
			}
			public bool IsSmelted
			{
				get
				{
					return this.mIsSmelted;
				}
			}
			/// <summary>
			/// Rebuilds the subject from the keys Export writes. Missing keys fall back to type 0,
			/// an empty cut name and unsmelted. The stored ulong is cast straight back to
			/// RockGemMetal.
			/// </summary>
			public static ScientificSample.MineralSampleSubject CreateFromImport(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
			{
				ulong num;
				reader.ReadUint64(245598740u, out num, 0uL);
				bool isSmelted;
				string cutType;
				reader.ReadString(245775438u, out cutType, string.Empty);
				reader.ReadBool(245775442u, out isSmelted, false);
				return new ScientificSample.MineralSampleSubject((RockGemMetal)num, isSmelted, cutType);
			}
			public override bool Export(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
			{
				writer.WriteByte(245598157u, (byte)this.TypeOfSample);
				writer.WriteUint64(245598740u, (ulong)this.mSubject);
				writer.WriteString(245775438u, this.mCutName);
				writer.WriteBool(245775442u, this.mIsSmelted);
				return true;
			}
			public override string GetSubjectString()
			{
				// Indexes sData directly, so the mineral must be present in it; IsValid checks
				// that same key.
				return RockGemMetalBase.sData[this.mSubject].GetLocalizedName();
			}
			public override bool IsValid()
			{
				return RockGemMetalBase.sData.ContainsKey(this.mSubject);
			}
		}
		/// <summary>
		/// Subject taken from a plant or its harvest, in one of two forms: the ingredient form
		/// (seed flag plus ingredient name, with NonIngredientKey empty) or the non-ingredient form
		/// (key set, ingredient name empty). Export, CreateFromImport, IsValid and
		/// CreateClonedPlant all branch on whether NonIngredientKey is empty.
		/// </summary>
		[Persistable]
		public sealed class PlantSampleSubject : ScientificSample.SampleSubject
		{
			private const uint kExportGuidIsSeed = 245601927u;
			private const uint kExportGuidIngredientString = 245601931u;
			private const uint kExportGuidNonIngredientString = 245601934u;
			private const uint kExportGuidPlantNameString = 245601938u;
			private bool mIsSeed;
			private string mIngredientName;
			private PlantDefinition mPlantDef;
			private string mNonIngredientKey;
			public PlantSampleSubject()
			{
			}
			/// <summary>
			/// Ingredient form; the key is set to an empty string so that the form checks elsewhere
			/// take the ingredient branch.
			/// </summary>
			public PlantSampleSubject(bool isSeed, PlantDefinition plantDef, string ingredientName)
			{
				this.mIsSeed = isSeed;
				this.mPlantDef = plantDef;
				this.mIngredientName = ingredientName;
				this.mNonIngredientKey = string.Empty;
			}
			/// <summary>
			/// Non-ingredient form; the ingredient name is emptied and mIsSeed keeps its default of
			/// false.
			/// </summary>
			public PlantSampleSubject(string nonIngredientKey, PlantDefinition plantDef)
			{
				this.mNonIngredientKey = nonIngredientKey;
				this.mIngredientName = string.Empty;
				this.mPlantDef = plantDef;
			}
			public override ScientificSample.SampleType TypeOfSample
			{
				get
				{
					return ScientificSample.SampleType.Plant;
				}
			}
			public override string MaterialState
			{
				get
				{
					return "green";
				}
			}
			public bool IsSeed
			{
				get
				{
					return this.mIsSeed;
				}
			}
			public string IngredientName
			{
				get
				{
					return this.mIngredientName;
				}
			}
			public PlantDefinition PlantDef
			{
				get
				{
					return this.mPlantDef;
				}
			}
			public string NonIngredientKey
			{
				get
				{
					return this.mNonIngredientKey;
				}
			}
			/// <summary>
			/// Reads the key and the plant name first. An empty key selects the ingredient form,
			/// and only then are the seed flag and ingredient name read, mirroring Export, which
			/// writes those two only for that form. The plant definition is found again by its
			/// stored name rather than being stored itself.
			/// </summary>
			public static ScientificSample.PlantSampleSubject CreateFromImport(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
			{
				string text = string.Empty;
				string b = string.Empty;
				reader.ReadString(245601934u, out text, string.Empty);
				reader.ReadString(245601938u, out b, string.Empty);
				PlantDefinition plantDef = PlantDefinition.GetPlantDefinition(b);
				if (string.IsNullOrEmpty(text))
				{
					bool isSeed = false;
					string ingredientName = string.Empty;
					reader.ReadBool(245601927u, out isSeed, false);
					reader.ReadString(245601931u, out ingredientName, string.Empty);
					return new ScientificSample.PlantSampleSubject(isSeed, plantDef, ingredientName);
				}
				return new ScientificSample.PlantSampleSubject(text, plantDef);
			}
			public override bool Export(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
			{
				writer.WriteByte(245598157u, (byte)this.TypeOfSample);
				writer.WriteString(245601934u, this.mNonIngredientKey);
				// The definition is saved by PlantName, which CreateFromImport resolves again with
				// GetPlantDefinition.
				writer.WriteString(245601938u, this.mPlantDef.PlantName);
				if (string.IsNullOrEmpty(this.mNonIngredientKey))
				{
					writer.WriteBool(245601927u, this.mIsSeed);
					writer.WriteString(245601931u, this.mIngredientName);
				}
				return true;
			}
			/// <summary>
			/// Takes the first name available, in this order: the localized seed name when this is
			/// a seed with a definition, the ingredient's display name, the localized plant name,
			/// then the non-ingredient's localized name. When all of these come out empty it falls
			/// back to the Lettuce ingredient's name.
			/// </summary>
			public override string GetSubjectString()
			{
				string text = string.Empty;
				if (this.mIsSeed && this.mPlantDef != null)
				{
					text = Localization.LocalizeString(this.mPlantDef.LocalizationKeySeedName, new object[0]);
				}
				else if (!string.IsNullOrEmpty(this.mIngredientName) && IngredientData.NameToDataMap.ContainsKey(this.mIngredientName))
				{
					text = IngredientData.NameToDataMap[this.mIngredientName].Name;
				}
				else if (this.mPlantDef != null)
				{
					text = Localization.LocalizeString(this.mPlantDef.LocalizationKeyPlantName, new object[0]);
				}
				else if (PlantableNonIngredientData.NameToDataMap.ContainsKey(this.mNonIngredientKey))
				{
					text = Localization.LocalizeString(PlantableNonIngredientData.NameToDataMap[this.mNonIngredientKey].LocalizationKey, new object[0]);
				}
				if (string.IsNullOrEmpty(text))
				{
					text = IngredientData.NameToDataMap["Lettuce"].Name;
				}
				return text;
			}
			public override bool IsValid()
			{
				// Valid when the ingredient name is a key in the ingredient map or the
				// non-ingredient key is a key in its own map, so each form is checked against its
				// own table.
				return IngredientData.NameToDataMap.ContainsKey(this.mIngredientName) || PlantableNonIngredientData.NameToDataMap.ContainsKey(this.mNonIngredientKey);
			}
		}
		/// <summary>
		/// Subject taken from a fish. The FishType is stored as a ulong in Export and cast back to
		/// the enum in CreateFromImport.
		/// </summary>
		[Persistable]
		public sealed class FishSampleSubject : ScientificSample.SampleSubject
		{
			private const uint kExportGuidFishType = 245602442u;
			private FishType mSubject;
			public override ScientificSample.SampleType TypeOfSample
			{
				get
				{
					return ScientificSample.SampleType.Fish;
				}
			}
			public override string MaterialState
			{
				get
				{
					return "teal";
				}
			}
			public FishType Subject
			{
				get
				{
					return this.mSubject;
				}
			}
			public FishSampleSubject()
			{
			}
			public FishSampleSubject(FishType subject)
			{
				this.mSubject = subject;
			}
			public static ScientificSample.FishSampleSubject CreateFromImport(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
			{
				ulong num;
				reader.ReadUint64(245602442u, out num, 0uL);
				return new ScientificSample.FishSampleSubject((FishType)num);
			}
			public override bool Export(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
			{
				writer.WriteByte(245598157u, (byte)this.TypeOfSample);
				writer.WriteUint64(245602442u, (ulong)this.mSubject);
				return true;
			}
			public override string GetSubjectString()
			{
				// Looks up sFishData by the stored type; IsValid checks that same key.
				return Localization.LocalizeString(Fish.sFishData[this.mSubject].StringKeyName, new object[0]);
			}
			public override bool IsValid()
			{
				return Fish.sFishData.ContainsKey(this.mSubject);
			}
		}
		/// <summary>
		/// Subject taken from an insect, stored and restored through a ulong cast in the same way
		/// as the fish subject.
		/// </summary>
		[Persistable]
		public sealed class InsectSampleSubject : ScientificSample.SampleSubject
		{
			private const uint kExportGuidInsectType = 245602611u;
			private InsectType mSubject;
			public override ScientificSample.SampleType TypeOfSample
			{
				get
				{
					return ScientificSample.SampleType.Insect;
				}
			}
			public override string MaterialState
			{
				get
				{
					return "tan";
				}
			}
			public InsectType Subject
			{
				get
				{
					return this.mSubject;
				}
			}
			public InsectSampleSubject()
			{
			}
			public InsectSampleSubject(InsectType subject)
			{
				this.mSubject = subject;
			}
			public static ScientificSample.InsectSampleSubject CreateFromImport(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
			{
				ulong num;
				reader.ReadUint64(245602611u, out num, 0uL);
				return new ScientificSample.InsectSampleSubject((InsectType)num);
			}
			public override bool Export(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
			{
				writer.WriteByte(245598157u, (byte)this.TypeOfSample);
				writer.WriteUint64(245602611u, (ulong)this.mSubject);
				return true;
			}
			public override string GetSubjectString()
			{
				// Indexes InsectData.sData directly; IsValid checks that same key.
				return InsectData.sData[this.mSubject].GetLocalizedName();
			}
			public override bool IsValid()
			{
				return InsectData.sData.ContainsKey(this.mSubject);
			}
		}
		/// <summary>
		/// DNA subject that keeps only the SimDescriptionId. Subject resolves the sim again with
		/// SimDescription.Find on every read, so once the sim is no longer found Subject is null,
		/// GetSubjectString returns an empty string and IsValid is false.
		/// </summary>
		[Persistable]
		public sealed class DnaSampleSubject : ScientificSample.SampleSubject
		{
			private const uint kExportGuidSubjectDescription = 245602819u;
			private ulong mSubject;
			public override ScientificSample.SampleType TypeOfSample
			{
				get
				{
					return ScientificSample.SampleType.Dna;
				}
			}
			public override string MaterialState
			{
				get
				{
					return "pink";
				}
			}
			public SimDescription Subject
			{
				get
				{
					return SimDescription.Find(this.mSubject);
				}
			}
			public DnaSampleSubject()
			{
			}
			public DnaSampleSubject(SimDescription subject)
			{
				this.mSubject = subject.SimDescriptionId;
			}
			/// <summary>
			/// Returns null instead of a subject when the exported id no longer resolves.
			/// SampleSubject.Import passes that null on, and ImportContent then reports a failed
			/// import.
			/// </summary>
			public static ScientificSample.DnaSampleSubject CreateFromImport(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
			{
				ulong id;
				reader.ReadUint64(245602819u, out id, 0uL);
				SimDescription simDescription = SimDescription.Find(id);
				if (simDescription != null)
				{
					return new ScientificSample.DnaSampleSubject(simDescription);
				}
				return null;
			}
			public override bool Export(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
			{
				writer.WriteByte(245598157u, (byte)this.TypeOfSample);
				writer.WriteUint64(245602819u, this.mSubject);
				return true;
			}
			public override string GetSubjectString()
			{
				SimDescription simDescription = SimDescription.Find(this.mSubject);
				if (simDescription != null)
				{
					return simDescription.FullName;
				}
				return "";
			}
			public override bool IsValid()
			{
				SimDescription simDescription = SimDescription.Find(this.mSubject);
				return simDescription != null;
			}
		}
		/// <summary>
		/// Stored as a byte in exports. The values are Invalid 0, Dna 1, Insect 2, Fish 3, Plant 4
		/// and Mineral 5. GetMaterialName subtracts Dna to index sMaterialStates, so the order here
		/// and the order of that array have to stay aligned.
		/// </summary>
		public enum SampleType : byte
		{
			Invalid,
			Dna,
			Insect,
			Fish,
			Plant,
			Mineral
		}
		/// <summary>
		/// Clone experiment. Run carries the target into the inventory, RunFromInventory prepares
		/// the station and tray and loops PerformExperiment, and the outcome methods then create an
		/// object or a baby. mReplacementObject is whatever is handed to the actor (or the clone
		/// baby), and mSlottableObject is an extra display object shown in the station's slot.
		/// </summary>
		public sealed class CloneFromSample : Interaction<Sim, ScientificSample>, IOutfitChangeInteraction, IInteractionInstance
		{
			private const string sLocalizationKey = "Gameplay/Objects/HobbiesSkills/ScienceResearchStation";
			[Tunable, TunableComment("Range:  0 - 10  Description:  The level required in the Science Skill in order to use this interaction")]
			private static int kMinScienceSkillLevel = 10;
			/// <summary>
			/// With kSuccessChance 0.6 and both epic chances at 0.15, a completed loop gives epic
			/// success 0.6 × 0.15 = 0.09, plain success 0.51, epic failure 0.4 × 0.15 = 0.06 and
			/// plain failure 0.34.
			/// </summary>
			[Tunable]
			[TunableComment("Range: 0 - 1  Description:  The chance that this interaction will be a success")]
			private static float kSuccessChance = 0.6f;
			[TunableComment("Range: 0 - 1  Description:  The chance that a success will become an epic success")]
			[Tunable]
			private static float kEpicSuccessChance = 0.15f;
			[TunableComment("Range: 0 - 1  Description:  The chance that a failure will become an epic failure")]
			[Tunable]
			private static float kEpicFailureChance = 0.15f;
			/// <summary>
			/// Compared against the loop lifetime in LoopDel. Once it is exceeded, the interaction
			/// exits with Finished.
			/// </summary>
			[TunableComment("Description:  How long the interaction will continue looping before finishing up")]
			[Tunable]
			private static float kLoopTimeInMinutes = 120f;
			/// <summary>
			/// SetupCloneTraitsFromArray draws from this list for a plain human success;
			/// kBadCloneTraitNames serves the plain failure.
			/// </summary>
			[TunableComment("Description:  A list of Good traits which will be used for clones created by a successful clone interaction"), Tunable]
			private static TraitNames[] kGoodCloneTraitNames = new TraitNames[]
			{
				TraitNames.Artistic,
				TraitNames.Attractive,
				TraitNames.Flirty,
				TraitNames.Good
			};
			[TunableComment("Description:  A list of Bad traits which will be used for clones created by a failed clone interaction"), Tunable]
			private static TraitNames[] kBadCloneTraitNames = new TraitNames[]
			{
				TraitNames.Evil,
				TraitNames.CouchPotato,
				TraitNames.Coward,
				TraitNames.Childish
			};
			/// <summary>
			/// Tray vial copies. RunFromInventory creates them, OnPlaceTargetOnTray slots them, and
			/// DeleteVialsInCentrifuge or Cleanup destroys them.
			/// </summary>
			private List<ScientificSample> mVialsToUse;
			/// <summary>
			/// For DNA this holds the clone sim, and it is set back to null once the baby is
			/// carried; for objects it is moved into the actor's inventory by OnRemoveTargetOnTray.
			/// </summary>
			private GameObject mReplacementObject;
			/// <summary>
			/// Fish bag or terrarium shown in slot 6. OnRemoveTargetOnTray and Cleanup destroy it
			/// only when it is a different object from mReplacementObject.
			/// </summary>
			private GameObject mSlottableObject;
			private IResearchStation mResearchStation;
			private Sim mCloneSim;
			private VisualEffect mBabySpawnVfx;
			private Sim.SwitchOutfitHelper mSwitchOutfitHelper;
			public static readonly InteractionDefinition Singleton = new ScientificSample.CloneFromSample.Definition();
			public IResearchStation ResearchStation
			{
				get
				{
					return this.mResearchStation;
				}
				set
				{
					this.mResearchStation = value;
				}
			}
			/// <summary>
			/// The setter disposes the previous helper when a different one is assigned, and
			/// Cleanup assigns null so that the last helper is disposed.
			/// </summary>
			public Sim.SwitchOutfitHelper SwitchOutfitHelper
			{
				get
				{
					return this.mSwitchOutfitHelper;
				}
				set
				{
					if (this.mSwitchOutfitHelper == value)
					{
						return;
					}
					if (this.mSwitchOutfitHelper != null)
					{
						this.mSwitchOutfitHelper.Dispose();
					}
					this.mSwitchOutfitHelper = value;
				}
			}
			public static int MinScienceSkillLevel
			{
				get
				{
					return ScientificSample.CloneFromSample.kMinScienceSkillLevel;
				}
			}
			/// <summary>
			/// All three helpers prefix the name with the station's string table key and a colon;
			/// for example "CloneName" becomes that key followed by ":CloneName".
			/// </summary>
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/Objects/HobbiesSkills/ScienceResearchStation:" + name, parameters);
			}
			public static string LocalizeString(bool isFemale, string name, params object[] parameters)
			{
				return Localization.LocalizeString(isFemale, "Gameplay/Objects/HobbiesSkills/ScienceResearchStation:" + name, parameters);
			}
			public static string GetLocalizationKey(string name)
			{
				return "Gameplay/Objects/HobbiesSkills/ScienceResearchStation:" + name;
			}
			/// <summary>
			/// Routes to within 0.7 of the sample, plays the swipe and fades the sample before
			/// moving it into the inventory. If the inventory refuses it, the opacity is restored
			/// so the sample is not left invisible in the world.
			/// </summary>
			protected override bool Run()
			{
				if (!base.Actor.RouteToObjectRadiusAndCheckInUse(base.Target, 0.7f))
				{
					return false;
				}
				base.Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);
				base.Target.FadeOut(true);
				if (!base.Actor.Inventory.TryToAdd(base.Target))
				{
					base.Target.SetOpacity(1f, 0f);
					base.Actor.AddExitReason(ExitReason.FailedToStart);
					return false;
				}
				// Clears any ObjectStateChanged exit reason so that it does not stop the
				// experiment that follows.
				base.Actor.RemoveExitReason(ExitReason.ObjectStateChanged);
				return this.RunFromInventory();
			}
			/// <summary>
			/// A station assigned through ResearchStation is used as is. Otherwise both lot
			/// searches must find something, and the chosen station is the first entry of the
			/// unfiltered list.
			/// </summary>
			protected override bool RunFromInventory()
			{
				if (this.mResearchStation == null)
				{
					IResearchStation[] objects = Queries.GetObjects<IResearchStation>(base.Actor.LotCurrent);
					List<IResearchStation> objects2 = base.Actor.LotCurrent.GetObjects<IResearchStation>((IResearchStation p) => !p.Repairable.Broken);
					if (objects.Length < 1)
					{
						base.Actor.AddExitReason(ExitReason.FailedToStart);
						return false;
					}
					if (objects2.Count < 1)
					{
						base.Actor.AddExitReason(ExitReason.FailedToStart);
						return false;
					}
					this.mResearchStation = objects[0];
				}
				if (!base.Actor.RouteToSlotAndCheckInUse(this.mResearchStation, Slot.RoutingSlot_0))
				{
					return false;
				}
				// The station footprint pushes other sims out of the way while the actor works;
				// Cleanup disables it again.
				GameObject gameObject = this.mResearchStation as GameObject;
				if (gameObject != null)
				{
					gameObject.EnableFootprintAndPushSims(ScientificSample.kScienceStationFootprintHash, base.Actor);
				}
				// The vials are created before StandardEntry, so if the interaction aborts later,
				// Cleanup still finds them in mVialsToUse.
				this.mVialsToUse = new List<ScientificSample>();
				base.Target.SetGeometryState(ScientificSample.kGeoStateInUse);
				base.Target.CreateClonesForInteraction(this.mVialsToUse, base.Actor);
				this.StandardEntry();
				base.BeginCommodityUpdates();
				// An AntiTV sim gets its AntiTV buff added in a paused state for the session;
				// Cleanup unpauses it.
				if (base.Actor.TraitManager.HasElement(TraitNames.AntiTV))
				{
					base.Actor.BuffManager.AddElementPaused(BuffNames.AntiTV, Origin.FromScienceEquipment);
				}
				base.EnterStateMachine("ScienceStation", "EnterScienceStation", "x");
				// One-shot handlers for animation events from the ScienceStation state machine:
				// placing and removing tray objects, starting and stopping the lasers, and the
				// clone spawn effect.
				base.AddOneShotScriptEventHandler(101u, new SacsEventHandler(this.OnPlaceTargetOnTray));
				base.AddOneShotScriptEventHandler(102u, new SacsEventHandler(this.OnRemoveTargetOnTray));
				base.AddOneShotScriptEventHandler(111u, new SacsEventHandler(this.OnStartStationLaser));
				base.AddOneShotScriptEventHandler(222u, new SacsEventHandler(this.OnStopStationLaser));
				base.AddOneShotScriptEventHandler(524u, new SacsEventHandler(this.OnCloneSpawn));
				base.SetActor("researchStation", this.mResearchStation);
				// The sample leaves the inventory here. Because StandardEntry has already run,
				// Cleanup destroys it afterwards.
				base.Actor.Inventory.TryToRemove(base.Target);
				base.AnimateSim("PerformExperiment");
				// LoopDel ends the loop after the configured time. The returned flag becomes the
				// succeeded argument of the outcome methods, and a false flag takes the failure
				// branch in both of them.
				bool flag = base.DoLoop((ExitReason)(-5655073), new InteractionInstance.InsideLoopFunction(this.LoopDel), this.mCurrentStateMachine);
				// ScientificSampleType goes through GetSampleType, so a DNA sample leads to a baby
				// and every other type leads to an object.
				if (base.Target.ScientificSampleType == ScientificSample.SampleType.Dna)
				{
					this.DetermineHumanOutcome(flag);
				}
				else
				{
					this.DetermineObjectOutcome(flag);
				}
				base.EndCommodityUpdates(flag);
				this.StandardExit();
				// A clone baby exists only after a DNA epic success, success or plain failure. The
				// player names it after StandardExit. When the clone's household differs from the
				// actor's, the actor is told to put down any carried child and a social worker
				// request is made for the clone.
				if (this.mCloneSim != null)
				{
					if (this.mCloneSim.Household != base.Actor.Household)
					{
						this.mCloneSim.SimDescription.FirstName = StringInputDialog.Show(Localization.LocalizeString("Gameplay/Objects/RabbitHoles/ScienceLab:NameCloneTitle", new object[0]), Localization.LocalizeString("Gameplay/Objects/RabbitHoles/ScienceLab:NameCloneDesc", new object[0]), string.Empty, CASBasics.GetMaxNameLength(), StringInputDialog.Validation.CAS);
						CarryingChildPosture carryingChildPosture = base.Actor.Posture as CarryingChildPosture;
						if (carryingChildPosture != null)
						{
							base.Actor.InteractionQueue.AddNext(PutDownChild.Singleton.CreateInstance(carryingChildPosture.Child, base.Actor, new InteractionPriority(InteractionPriorityLevel.High), base.Autonomous, false));
						}
						SocialWorkerChildAbuse.Instance.MakeServiceRequest(base.Actor.LotCurrent, true, this.mCloneSim.ObjectId, true);
					}
					else
					{
						this.mCloneSim.SimDescription.FirstName = StringInputDialog.Show(Localization.LocalizeString("Gameplay/Objects/RabbitHoles/ScienceLab:NameCloneTitle", new object[0]), Localization.LocalizeString("Gameplay/Objects/RabbitHoles/ScienceLab:NameCloneDesc", new object[0]), string.Empty, CASBasics.GetMaxNameLength(), StringInputDialog.Validation.CAS);
						// The last name comes from the DNA donor when the subject is DNA, and from
						// the actor otherwise.
						ScientificSample.DnaSampleSubject dnaSampleSubject = base.Target.Subject as ScientificSample.DnaSampleSubject;
						if (dnaSampleSubject != null)
						{
							this.mCloneSim.SimDescription.LastName = dnaSampleSubject.Subject.LastName;
						}
						else
						{
							this.mCloneSim.SimDescription.LastName = base.Actor.LastName;
						}
					}
					// Ends the child interaction that CreateBaby started with
					// StartObjectInteractionWithChild.
					ChildUtils.FinishObjectInteractionWithChild(this, this.mCloneSim);
				}
				return flag;
			}
			/// <summary>
			/// Builds the clone baby from the DNA donor. A plant sim donor goes through
			/// CreateConedPlantSimBaby with an outcome cast from RandomUtil.GetInt(2). Any other
			/// donor yields a descendant with the donor as both parents, baby age and the donor's
			/// gender, added to the actor's household with every visible trait stripped, so that
			/// the caller's trait setup starts from none.
			/// </summary>
			private void CreateBaby()
			{
				ScientificSample.DnaSampleSubject dnaSampleSubject = base.Target.Subject as ScientificSample.DnaSampleSubject;
				if (dnaSampleSubject != null)
				{
					if (dnaSampleSubject.Subject.IsPlantSim)
					{
						this.mCloneSim = this.CreateConedPlantSimBaby(dnaSampleSubject, (ScientificSample.CloneFromSample.CloneOutcome)RandomUtil.GetInt(2));
					}
					else
					{
						SimDescription newSimDescription = Genetics.MakeDescendant(dnaSampleSubject.Subject, dnaSampleSubject.Subject, CASAgeGenderFlags.Baby, dnaSampleSubject.Subject.Gender, 100f, RandomGen.NewRandom(), false, true, false);
						newSimDescription.WasCasCreated = false;
						base.Actor.Household.Add(newSimDescription);
						// The traits are copied into a list first, because removing elements from
						// TraitManager.List while enumerating it would invalidate the enumerator.
						List<Trait> list = new List<Trait>();
						foreach (Trait current in newSimDescription.TraitManager.List)
						{
							if (current.IsVisible)
							{
								list.Add(current);
							}
						}
						foreach (Trait current2 in list)
						{
							newSimDescription.TraitManager.RemoveElement(current2.Guid);
						}
						this.mCloneSim = newSimDescription.Instantiate(Vector3.Zero);
						this.mCloneSim.GreetSimOnLot(base.Actor.LotCurrent);
					}
					// A doll is delivered only when the actor is selectable and the clone has
					// joined the same household.
					if (base.Actor.IsSelectable && this.mCloneSim.Household == base.Actor.Household)
					{
						OccultImaginaryFriend.DeliverDollToHousehold(new List<Sim>(new Sim[]
						{
							this.mCloneSim
						}));
					}
					// Wipes the genealogy so the clone has no recorded parents.
					this.mCloneSim.Genealogy.ClearAllGenealogyInformation();
					// Placeholder name: the localized CloneName filled with a number from
					// RandomUtil.GetInt(10000). RunFromInventory later replaces it with the name
					// the player enters.
					string firstName = ScientificSample.CloneFromSample.LocalizeString(this.mCloneSim.IsFemale, "CloneName", new object[]
					{
						RandomUtil.GetInt(10000)
					});
					this.mCloneSim.SimDescription.FirstName = firstName;
					this.mReplacementObject = this.mCloneSim;
					// Interactions stay disabled while the baby sits in the station;
					// DetermineHumanOutcome enables them again after handing the baby to the
					// actor.
					this.mCloneSim.DisableInteractions(InteractionsDisabledType.All);
					ScientificSample.CloneFromSample.SetupCloneLikes(this.mCloneSim.SimDescription, dnaSampleSubject.Subject);
					ChildUtils.StartObjectInteractionWithChild(this, this.mCloneSim, CommodityKind.InCrib, "BeTakenFromCrib");
					// Puts the baby into InScienceBayPosture on the same state machine, so it is
					// treated as lying in a crib inside the station.
					ScientificSample.InScienceBayPosture posture = new ScientificSample.InScienceBayPosture(this.mCloneSim, this.mResearchStation, base.mCurrentStateMachine);
					this.mCloneSim.Posture = posture;
				}
			}
			/// <summary>
			/// Fills traits in two passes. First, random picks without repeats from traitArray
			/// while the manager holds fewer than three elements; then AddRandomTrait until the
			/// visible count reaches NumTraitsForAge. For example, starting from no traits with the
			/// four good names, three distinct names are added, and the second loop adds any
			/// further traits the age allows. The second loop relies on each AddRandomTrait call
			/// raising the visible count.
			/// </summary>
			private static void SetupCloneTraitsFromArray(SimDescription babyDesc, Sim clone, SimDescription parentDesc, TraitNames[] traitArray)
			{
				TraitManager traitManager = clone.TraitManager;
				List<TraitNames> list = new List<TraitNames>(traitArray);
				while (traitManager.List.Count < 3 && list.Count > 0)
				{
					TraitNames randomObjectFromList = RandomUtil.GetRandomObjectFromList<TraitNames>(list);
					list.Remove(randomObjectFromList);
					traitManager.AddElement(randomObjectFromList);
				}
				int num = traitManager.NumTraitsForAge() - traitManager.CountVisibleTraits();
				while (num > 0)
				{
					clone.TraitManager.AddRandomTrait(num);
					num = traitManager.NumTraitsForAge() - traitManager.CountVisibleTraits();
				}
			}
			/// <summary>
			/// Same two passes, but the first draws from the donor's visible traits, so a perfect
			/// clone shares up to three traits with its donor.
			/// </summary>
			private static void SetupPerfectCloneChildTraits(SimDescription babyDesc, Sim clone, SimDescription parentDesc)
			{
				TraitManager traitManager = clone.TraitManager;
				List<TraitNames> list = new List<TraitNames>();
				foreach (Trait current in parentDesc.TraitManager.List)
				{
					if (current.IsVisible)
					{
						list.Add(current.Guid);
					}
				}
				while (traitManager.List.Count < 3 && list.Count > 0)
				{
					TraitNames randomObjectFromList = RandomUtil.GetRandomObjectFromList<TraitNames>(list);
					list.Remove(randomObjectFromList);
					traitManager.AddElement(randomObjectFromList);
				}
				int num = traitManager.NumTraitsForAge() - traitManager.CountVisibleTraits();
				while (num > 0)
				{
					clone.TraitManager.AddRandomTrait(num);
					num = traitManager.NumTraitsForAge() - traitManager.CountVisibleTraits();
				}
			}
			/// <summary>
			/// Copies the zodiac and favourites so the clone has the same likes as its donor.
			/// </summary>
			private static void SetupCloneLikes(SimDescription babyDesc, SimDescription parentDesc)
			{
				babyDesc.Zodiac = parentDesc.Zodiac;
				babyDesc.FavoriteColor = parentDesc.FavoriteColor;
				babyDesc.FavoriteFood = parentDesc.FavoriteFood;
				babyDesc.FavoriteMusic = parentDesc.FavoriteMusic;
			}
			/// <summary>
			/// Clears the tray vials, then, for a completed loop, rolls for success plus one epic
			/// roll. Epic success makes a Perfect object, success a Good one and plain failure a
			/// Bad one, each with the spawn effect and a notification. Epic failure creates nothing
			/// but singes and shocks the actor. A false loop result goes straight to that epic
			/// failure handling.
			/// </summary>
			private void DetermineObjectOutcome(bool succeeded)
			{
				this.DeleteVialsInCentrifuge();
				ScienceSkill scienceSkill = (ScienceSkill)base.Actor.SkillManager.GetElement(SkillNames.Science);
				if (succeeded)
				{
					bool flag = RandomUtil.RandomChance01(ScientificSample.CloneFromSample.kSuccessChance);
					// Only one epic roll is made: kEpicSuccessChance applies after a success and
					// kEpicFailureChance after a failure.
					bool flag2 = flag ? RandomUtil.RandomChance01(ScientificSample.CloneFromSample.kEpicSuccessChance) : RandomUtil.RandomChance01(ScientificSample.CloneFromSample.kEpicFailureChance);
					if (flag)
					{
						if (flag2)
						{
							this.CreateClonedObject(ScientificSample.CloneFromSample.CloneOutcome.Perfect);
							// OnCloneSpawn is called directly here with null arguments to show the
							// spawn effect, not from an animation event.
							this.OnCloneSpawn(null, null);
							this.AnimateSim("ExperimentRareEpicSucces");
							base.Actor.ShowTNSIfSelectable(ScientificSample.CloneFromSample.LocalizeString(base.Actor.IsFemale, "ObjectCloneEpicSuccess", new object[]
							{
								base.Actor,
								base.Target.Subject.GetSubjectString()
							}), StyledNotification.NotificationStyle.kAddToGameplayHistory);
						}
						else
						{
							this.CreateClonedObject(ScientificSample.CloneFromSample.CloneOutcome.Good);
							this.OnCloneSpawn(null, null);
							this.AnimateSim("ExperimentSuccess");
							base.Actor.ShowTNSIfSelectable(ScientificSample.CloneFromSample.LocalizeString(base.Actor.IsFemale, "ObjectCloneSuccess", new object[]
							{
								base.Actor,
								base.Target.Subject.GetSubjectString()
							}), StyledNotification.NotificationStyle.kAddToGameplayHistory);
						}
						// Successes and plain failures count as objects created for the skill, and
						// epic failures count as epic fails; each return only skips the remaining
						// branches.
						if (scienceSkill != null)
						{
							scienceSkill.AddObjectsCreated();
							return;
						}
					}
					else if (flag2)
					{
						BuffSinged.SingeViaInteraction(this, Origin.FromFailedExperiment);
						FireManager.SimShockedBy(base.Actor, base.Target);
						this.AnimateSim("ExperimentRareEpicFail");
						base.Actor.ShowTNSIfSelectable(ScientificSample.CloneFromSample.LocalizeString(base.Actor.IsFemale, "ObjectCloneEpicFail", new object[]
						{
							base.Actor,
							base.Target.Subject.GetSubjectString()
						}), StyledNotification.NotificationStyle.kSystemMessage);
						if (scienceSkill != null)
						{
							scienceSkill.AddEpicFail();
							return;
						}
					}
					else
					{
						this.CreateClonedObject(ScientificSample.CloneFromSample.CloneOutcome.Bad);
						this.OnCloneSpawn(null, null);
						this.AnimateSim("ExperimentFailure");
						base.Actor.ShowTNSIfSelectable(ScientificSample.CloneFromSample.LocalizeString(base.Actor.IsFemale, "ObjectCloneFail", new object[]
						{
							base.Actor,
							base.Target.Subject.GetSubjectString()
						}), StyledNotification.NotificationStyle.kSystemMessage);
						if (scienceSkill != null)
						{
							scienceSkill.AddObjectsCreated();
							return;
						}
					}
				}
				else
				{
					BuffSinged.SingeViaInteraction(this, Origin.FromFailedExperiment);
					FireManager.SimShockedBy(base.Actor, base.Target);
					this.AnimateSim("ExperimentRareEpicFail");
					base.Actor.ShowTNSIfSelectable(ScientificSample.CloneFromSample.LocalizeString(base.Actor.IsFemale, "ObjectCloneEpicFail", new object[]
					{
						base.Actor,
						base.Target.Subject.GetSubjectString()
					}), StyledNotification.NotificationStyle.kSystemMessage);
					if (scienceSkill != null)
					{
						scienceSkill.AddEpicFail();
					}
				}
			}
			/// <summary>
			/// Destroys every vial that is still alive and empties the list, so a second call from
			/// Cleanup does nothing.
			/// </summary>
			private void DeleteVialsInCentrifuge()
			{
				if (this.mVialsToUse != null && this.mVialsToUse.Count > 0)
				{
					foreach (ScientificSample current in this.mVialsToUse)
					{
						if (current != null && !current.HasBeenDestroyed)
						{
							current.UnParent();
							current.Destroy();
						}
					}
					this.mVialsToUse.Clear();
				}
			}
			/// <summary>
			/// Dispatches on the sample type; DNA and Invalid create nothing here.
			/// </summary>
			private void CreateClonedObject(ScientificSample.CloneFromSample.CloneOutcome outcome)
			{
				switch (base.Target.GetSampleType())
				{
				case ScientificSample.SampleType.Insect:
					this.CreateClonedInsect(outcome);
					return;
				case ScientificSample.SampleType.Mineral:
					this.CreateClonedMineral(outcome);
					return;
				case ScientificSample.SampleType.Plant:
					this.CreateClonedPlant(outcome);
					return;
				case ScientificSample.SampleType.Fish:
					this.CreateClonedFish(outcome);
					return;
				}
			}
			/// <summary>
			/// Draws the weight relative to the midpoint of the fish's weight range: Bad in the
			/// lower half, Good in the upper half, Perfect at the maximum. For example, MinWeight 2
			/// and MaxWeight 10 give a midpoint of 6, so Bad falls between 2 and 6 and Good between
			/// 6 and 10.
			/// </summary>
			private void CreateClonedFish(ScientificSample.CloneFromSample.CloneOutcome outcome)
			{
				ScientificSample.FishSampleSubject fishSampleSubject = base.Target.Subject as ScientificSample.FishSampleSubject;
				FishData fishData = Fish.sFishData[fishSampleSubject.Subject];
				float num = (fishData.MinWeight + fishData.MaxWeight) / 2f;
				float weight;
				switch (outcome)
				{
				case ScientificSample.CloneFromSample.CloneOutcome.Bad:
					weight = RandomUtil.GetFloat(fishData.MinWeight, num);
					break;
				case ScientificSample.CloneFromSample.CloneOutcome.Good:
					weight = RandomUtil.GetFloat(num, fishData.MaxWeight);
					break;
				case ScientificSample.CloneFromSample.CloneOutcome.Perfect:
					weight = fishData.MaxWeight;
					break;
				default:
					weight = fishData.MinWeight;
					break;
				}
				// The fish is what the actor receives. The fish bag created in slot 6 is only
				// displayed, and OnRemoveTargetOnTray destroys it.
				this.mReplacementObject = Fish.MakeFish(fishSampleSubject.Subject, false, weight, false);
				this.mSlottableObject = (GlobalFunctions.CreateObjectParentedToSlot("fishBagScience", this.mResearchStation, Slot.ContainmentSlot_6) as GameObject);
				if (this.mReplacementObject != null)
				{
					this.mReplacementObject.AddToUseList(base.Actor);
				}
				if (this.mSlottableObject != null)
				{
					this.mSlottableObject.AddToUseList(base.Actor);
				}
			}
			/// <summary>
			/// Uses the same weight bands as the fish. A mineral type missing from sData returns
			/// before anything is created.
			/// </summary>
			private void CreateClonedMineral(ScientificSample.CloneFromSample.CloneOutcome outcome)
			{
				ScientificSample.MineralSampleSubject mineralSampleSubject = base.Target.Subject as ScientificSample.MineralSampleSubject;
				RockGemMetalData rockGemMetalData;
				if (!RockGemMetalBase.sData.TryGetValue(mineralSampleSubject.Subject, out rockGemMetalData))
				{
					return;
				}
				float num = (rockGemMetalData.MinWeight + rockGemMetalData.MaxWeight) / 2f;
				float weight;
				switch (outcome)
				{
				case ScientificSample.CloneFromSample.CloneOutcome.Bad:
					weight = RandomUtil.GetFloat(rockGemMetalData.MinWeight, num);
					break;
				case ScientificSample.CloneFromSample.CloneOutcome.Good:
					weight = RandomUtil.GetFloat(num, rockGemMetalData.MaxWeight);
					break;
				case ScientificSample.CloneFromSample.CloneOutcome.Perfect:
					weight = rockGemMetalData.MaxWeight;
					break;
				default:
					weight = rockGemMetalData.MinWeight;
					break;
				}
				RgmInitParameters param = new RgmInitParameters(mineralSampleSubject.Subject, weight);
				// Created directly in containment slot 6 from the data's model name, with
				// RgmInitParameters carrying the type and the chosen weight.
				this.mReplacementObject = (GlobalFunctions.CreateObjectParentedToSlot(rockGemMetalData.MedatorName, ProductVersion.BaseGame, this.mResearchStation, Slot.ContainmentSlot_6, null, param) as GameObject);
				if (this.mReplacementObject != null)
				{
					// Repeats the sample's processing: smelting when the source was smelted and
					// the copy is a metal, and cutting with the stored cut name when the copy is a
					// gem.
					if (mineralSampleSubject.IsSmelted)
					{
						IMetal metal = this.mReplacementObject as IMetal;
						if (metal != null)
						{
							metal.SmeltMetal(base.Actor);
						}
					}
					if (!string.IsNullOrEmpty(mineralSampleSubject.CutName))
					{
						IGem gem = this.mReplacementObject as IGem;
						if (gem != null)
						{
							gem.CutGem(mineralSampleSubject.CutName);
						}
					}
					this.mReplacementObject.AddToUseList(base.Actor);
				}
			}
			/// <summary>
			/// Quality is cast from RandomUtil.GetInt(1, 5) on Bad or from GetInt(5, 10) on Good,
			/// and is Perfect otherwise. The non-ingredient form needs its data entry plus a plant
			/// definition, taken from the subject or looked up by the key; the ingredient form does
			/// the same with the ingredient name. If either lookup misses, no object is created.
			/// </summary>
			private void CreateClonedPlant(ScientificSample.CloneFromSample.CloneOutcome outcome)
			{
				ScientificSample.PlantSampleSubject plantSampleSubject = base.Target.Subject as ScientificSample.PlantSampleSubject;
				Quality quality = Quality.Perfect;
				switch (outcome)
				{
				case ScientificSample.CloneFromSample.CloneOutcome.Bad:
					quality = (Quality)RandomUtil.GetInt(1, 5);
					break;
				case ScientificSample.CloneFromSample.CloneOutcome.Good:
					quality = (Quality)RandomUtil.GetInt(5, 10);
					break;
				case ScientificSample.CloneFromSample.CloneOutcome.Perfect:
					quality = Quality.Perfect;
					break;
				}
				if (!string.IsNullOrEmpty(plantSampleSubject.NonIngredientKey))
				{
					PlantDefinition plantDef = plantSampleSubject.PlantDef;
					PlantableNonIngredientData plantableNonIngredientData;
					if (PlantableNonIngredientData.NameToDataMap.TryGetValue(plantSampleSubject.NonIngredientKey, out plantableNonIngredientData) && (plantDef != null || PlantDefinition.mDictionary.TryGetValue(plantSampleSubject.NonIngredientKey, out plantDef)))
					{
						// The data version is read from the plant definition and passed on to
						// PlantableNonIngredient.Create.
						ProductVersion dataVersion = ProductVersion.Undefined;
						plantDef.GetDataVersion(out dataVersion);
						this.mReplacementObject = (PlantableNonIngredient.Create(plantableNonIngredientData, quality, plantSampleSubject.IsSeed, PlayerDisclosure.Exposed, dataVersion) as GameObject);
					}
				}
				else
				{
					PlantDefinition plantDef2 = plantSampleSubject.PlantDef;
					IngredientData ingredientData;
					if (IngredientData.NameToDataMap.TryGetValue(plantSampleSubject.IngredientName, out ingredientData) && (plantDef2 != null || PlantDefinition.mDictionary.TryGetValue(plantSampleSubject.IngredientName, out plantDef2)))
					{
						this.mReplacementObject = Ingredient.Create(ingredientData, quality, plantSampleSubject.IsSeed, PlayerDisclosure.Exposed);
					}
				}
				if (this.mReplacementObject != null)
				{
					this.mReplacementObject.ParentToSlot(this.mResearchStation, Slot.ContainmentSlot_6);
				}
			}
			/// <summary>
			/// Places the cost bands around BaseCost, spread by CostRandomness. For example,
			/// BaseCost 100 and CostRandomness 0.2 give a low of 80 and a high of 120, so Bad lies
			/// between 80 and 100, Good between 100 and 120, and Perfect is 120.
			/// </summary>
			private void CreateClonedInsect(ScientificSample.CloneFromSample.CloneOutcome outcome)
			{
				ScientificSample.InsectSampleSubject insectSampleSubject = base.Target.Subject as ScientificSample.InsectSampleSubject;
				InsectData insectData;
				InsectData.sData.TryGetValue(insectSampleSubject.Subject, out insectData);
				float cost = insectData.BaseCost;
				float num = insectData.BaseCost * (1f - insectData.CostRandomness);
				float num2 = insectData.BaseCost * (1f + insectData.CostRandomness);
				switch (outcome)
				{
				case ScientificSample.CloneFromSample.CloneOutcome.Bad:
					cost = RandomUtil.GetFloat(num, cost);
					break;
				case ScientificSample.CloneFromSample.CloneOutcome.Good:
					cost = RandomUtil.GetFloat(cost, num2);
					break;
				case ScientificSample.CloneFromSample.CloneOutcome.Perfect:
					cost = num2;
					break;
				default:
					cost = num;
					break;
				}
				// The station builds the terrarium and the insect and returns both through the out
				// fields; the terrarium is what is shown in slot 6.
				this.mResearchStation.CreateTerrariumAndInsectForSlotting(insectSampleSubject.Subject, cost, out this.mReplacementObject, out this.mSlottableObject);
				if (this.mSlottableObject != null)
				{
					this.mSlottableObject.ParentToSlot(this.mResearchStation, Slot.ContainmentSlot_6);
				}
			}
			/// <summary>
			/// Builds a plant sim baby with random traits from the donor, then swaps two random
			/// visible traits for two distinct traits from a HarvestPlantSim list chosen by the
			/// outcome: Bad uses the normal list, Good the evil list and Perfect the good list. The
			/// baby joins the actor's household, is placed on the lot and gets the EvilPlantSim
			/// occult type. Saving is disabled through Gameflow, keyed to this interaction.
			/// </summary>
			private Sim CreateConedPlantSimBaby(ScientificSample.DnaSampleSubject dnaSubject, ScientificSample.CloneFromSample.CloneOutcome outcome)
			{
				Sim sim = null;
				Gameflow.Singleton.DisableSave(this, "Gameplay/ActorSystems/Pregnancy:DisableSave");
				SimDescription simDescription = null;
				CASAgeGenderFlags gender = dnaSubject.Subject.Gender;
				simDescription = Genetics.MakePlantSimBaby(dnaSubject.Subject, gender, 100f, RandomGen.NewRandom());
				Genetics.AssignRandomTraits(simDescription);
				Trait randomVisibleElement = simDescription.TraitManager.GetRandomVisibleElement();
				simDescription.TraitManager.RemoveElement(randomVisibleElement.Guid);
				randomVisibleElement = simDescription.TraitManager.GetRandomVisibleElement();
				simDescription.TraitManager.RemoveElement(randomVisibleElement.Guid);
				List<TraitNames> list = new List<TraitNames>();
				switch (outcome)
				{
				case ScientificSample.CloneFromSample.CloneOutcome.Bad:
					list = new List<TraitNames>(HarvestPlantSim.kNormalTraits);
					break;
				case ScientificSample.CloneFromSample.CloneOutcome.Good:
					list = new List<TraitNames>(HarvestPlantSim.kEvilTraits);
					break;
				case ScientificSample.CloneFromSample.CloneOutcome.Perfect:
					list = new List<TraitNames>(HarvestPlantSim.kGoodTraits);
					break;
				}
				TraitNames randomObjectFromList = RandomUtil.GetRandomObjectFromList<TraitNames>(list);
				simDescription.TraitManager.AddElement(randomObjectFromList);
				// The first pick is removed before the second draw, so the two added traits are
				// different.
				list.Remove(randomObjectFromList);
				randomObjectFromList = RandomUtil.GetRandomObjectFromList<TraitNames>(list);
				simDescription.TraitManager.AddElement(randomObjectFromList);
				base.Actor.Household.Add(simDescription);
				sim = simDescription.Instantiate(Vector3.Empty);
				sim.GreetSimOnLot(base.Actor.LotCurrent);
				sim.OccultManager.AddOccultType(OccultTypes.EvilPlantSim, false, false, false);
				return sim;
			}
			/// <summary>
			/// Uses the same success and epic rolls as for objects, but the result is a baby. A
			/// missing DNA subject, a household with no room for a human, or the university world
			/// force the epic failure branch. Epic success clones with the donor's traits, success
			/// with the good list and plain failure with the bad list. Epic failure and a false
			/// loop result destroy any clone made so far, add a buff and singe the actor.
			/// </summary>
			private void DetermineHumanOutcome(bool succeeded)
			{
				this.DeleteVialsInCentrifuge();
				ScientificSample.DnaSampleSubject dnaSampleSubject = base.Target.Subject as ScientificSample.DnaSampleSubject;
				bool flag = false;
				ScienceSkill scienceSkill = (ScienceSkill)base.Actor.SkillManager.GetElement(SkillNames.Science);
				if (succeeded)
				{
					bool flag2 = RandomUtil.RandomChance01(ScientificSample.CloneFromSample.kSuccessChance);
					bool flag3 = (!flag2) ? RandomUtil.RandomChance01(ScientificSample.CloneFromSample.kEpicFailureChance) : RandomUtil.RandomChance01(ScientificSample.CloneFromSample.kEpicSuccessChance);
					if (dnaSampleSubject == null || !base.Actor.Household.CanAddSpeciesToHousehold(CASAgeGenderFlags.Human) || GameUtils.IsUniversityWorld())
					{
						flag2 = false;
						flag3 = true;
					}
					if (flag2)
					{
						string text;
						if (flag3)
						{
							this.CreateBaby();
							ScientificSample.CloneFromSample.SetupPerfectCloneChildTraits(this.mCloneSim.SimDescription, this.mCloneSim, dnaSampleSubject.Subject);
							text = "SimCloneEpicSuccess";
						}
						else
						{
							this.CreateBaby();
							ScientificSample.CloneFromSample.SetupCloneTraitsFromArray(this.mCloneSim.SimDescription, this.mCloneSim, dnaSampleSubject.Subject, ScientificSample.CloneFromSample.kGoodCloneTraitNames);
							text = "SimCloneSuccess";
						}
						if (scienceSkill != null)
						{
							scienceSkill.AddObjectsCreated();
						}
						// flag marks that a baby exists and has to be handed to the actor at the
						// end.
						flag = true;
						base.Actor.ShowTNSIfSelectable(ScientificSample.CloneFromSample.LocalizeString(base.Actor.IsFemale, text, new object[]
						{
							base.Actor,
							dnaSampleSubject.Subject
						}), StyledNotification.NotificationStyle.kAddToGameplayHistory);
						EventTracker.SendEvent(new SimDescriptionTargetEvent(EventTypeId.kClonedSim, base.Actor, dnaSampleSubject.Subject));
					}
					else if (flag3)
					{
						if (this.mCloneSim != null)
						{
							this.mCloneSim.Destroy();
							this.mCloneSim = null;
							this.mReplacementObject = null;
						}
						base.Actor.BuffManager.AddElement(BuffNames.MinorSetback, Origin.FromFailedExperiment);
						BuffSinged.SingeViaInteraction(this, Origin.FromFailedExperiment);
						this.AnimateSim("ExperimentRareEpicFail");
						base.Actor.ShowTNSIfSelectable(ScientificSample.CloneFromSample.LocalizeString(base.Actor.IsFemale, "SimCloneEpicFail", new object[]
						{
							base.Actor,
							dnaSampleSubject.Subject
						}), StyledNotification.NotificationStyle.kSystemMessage);
						if (scienceSkill != null)
						{
							scienceSkill.AddEpicFail();
						}
					}
					else
					{
						this.CreateBaby();
						// A plain failure still produces a clone, only with traits from
						// kBadCloneTraitNames, and it counts as an object created.
						ScientificSample.CloneFromSample.SetupCloneTraitsFromArray(this.mCloneSim.SimDescription, this.mCloneSim, dnaSampleSubject.Subject, ScientificSample.CloneFromSample.kBadCloneTraitNames);
						flag = true;
						VisualEffect.FireOneShotEffect("ep9ScienceCloneBaby_main", this.mResearchStation, Slot.ContainmentSlot_6, VisualEffect.TransitionType.SoftTransition);
						base.Actor.ShowTNSIfSelectable(ScientificSample.CloneFromSample.LocalizeString(base.Actor.IsFemale, "SimCloneFail", new object[]
						{
							base.Actor,
							dnaSampleSubject.Subject
						}), StyledNotification.NotificationStyle.kSystemMessage);
						EventTracker.SendEvent(new SimDescriptionTargetEvent(EventTypeId.kClonedSim, base.Actor, dnaSampleSubject.Subject));
						if (scienceSkill != null)
						{
							scienceSkill.AddObjectsCreated();
						}
					}
				}
				else
				{
					if (this.mCloneSim != null)
					{
						this.mCloneSim.Destroy();
						this.mCloneSim = null;
						this.mReplacementObject = null;
					}
					base.Actor.BuffManager.AddElement(BuffNames.Mourning, Origin.FromWitnessingDeath);
					BuffSinged.SingeViaInteraction(this, Origin.FromFailedExperiment);
					this.AnimateSim("ExperimentRareEpicFail");
					base.Actor.ShowTNSIfSelectable(ScientificSample.CloneFromSample.LocalizeString(base.Actor.IsFemale, "SimCloneEpicFail", new object[]
					{
						base.Actor,
						dnaSampleSubject.Subject
					}), StyledNotification.NotificationStyle.kSystemMessage);
					if (scienceSkill != null)
					{
						scienceSkill.AddEpicFail();
					}
				}
				// Hands the baby over: joins it to the state machine as actor y, plays the exit,
				// puts it in the actor's arms and enables its interactions again. Clearing
				// mReplacementObject stops OnRemoveTargetOnTray and Cleanup from moving or
				// destroying the baby.
				if (flag)
				{
					this.SetActorAndEnter("y", this.mCloneSim, "NewBabyCloneEnter");
					this.AnimateJoinSims("CloneBabySuccessExit");
					ChildUtils.CarryChild(base.Actor, this.mCloneSim, false);
					this.mReplacementObject = null;
					this.mCloneSim.EnableInteractions(InteractionsDisabledType.All);
				}
			}
			/// <summary>
			/// Adds Finished once the loop lifetime exceeds kLoopTimeInMinutes, which ends DoLoop.
			/// </summary>
			private void LoopDel(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (loopData.mLifeTime > ScientificSample.CloneFromSample.kLoopTimeInMinutes)
				{
					base.Actor.AddExitReason(ExitReason.Finished);
				}
			}
			/// <summary>
			/// Creates and starts the spawn effect at the station slot given by the constant,
			/// oriented by that slot. The field keeps only the latest effect, which is the one
			/// Cleanup disposes.
			/// </summary>
			public void OnCloneSpawn(StateMachineClient sender, IEvent evt)
			{
				this.mBabySpawnVfx = VisualEffect.Create("ep9ScienceCloneBaby_main");
				this.mBabySpawnVfx.SetPosAndOrient(Slots.GetPositionOfSlot(this.mResearchStation.ObjectId, 831137834u), Slots.GetForwardOfSlot(this.mResearchStation.ObjectId, (Slot)831137834u), Slots.GetUpOfSlot(this.mResearchStation.ObjectId, (Slot)831137834u));
				this.mBabySpawnVfx.Start(VisualEffect.TransitionType.HardTransition);
			}
			/// <summary>
			/// Starts the station lasers for the analysis type that matches this sample's type.
			/// </summary>
			public void OnStartStationLaser(StateMachineClient sender, IEvent evt)
			{
				this.mResearchStation.StartStationLasers(ScientificSample.SampleTypeToAnalysisType(base.Target.GetSampleType()));
			}
			public void OnStopStationLaser(StateMachineClient sender, IEvent evt)
			{
				this.mResearchStation.CleanUpStationLasers();
			}
			/// <summary>
			/// Walks sContainmentSlots with a new stride from RandomUtil.GetInt(1, 3), parenting
			/// one vial at each visited slot until either the slots or the vials run out. For
			/// example, stride 2 visits indices 0, 2 and 4, placing up to three vials in
			/// ContainmentSlot_7, _5 and _3. This stride is drawn separately from the one in
			/// CreateClonesForInteraction.
			/// </summary>
			public void OnPlaceTargetOnTray(StateMachineClient sender, IEvent evt)
			{
				int @int = RandomUtil.GetInt(1, 3);
				int i = 0;
				int num = 0;
				while (i < ScientificSample.sContainmentSlots.Length && num < this.mVialsToUse.Count)
				{
					this.mVialsToUse[num].ParentToSlot(this.mResearchStation, ScientificSample.sContainmentSlots[i]);
					i += @int;
					num++;
				}
			}
			/// <summary>
			/// Clears the slot for the handover: destroys the display object when it is separate,
			/// then moves the replacement into the actor's inventory and clears its use list.
			/// </summary>
			public void OnRemoveTargetOnTray(StateMachineClient sender, IEvent evt)
			{
				if (this.mSlottableObject != null && this.mSlottableObject != this.mReplacementObject)
				{
					this.mSlottableObject.SetOpacity(1f, 0f);
					this.mSlottableObject.UnParent();
					this.mSlottableObject.Destroy();
					this.mSlottableObject = null;
				}
				if (this.mReplacementObject != null)
				{
					this.mReplacementObject.SetOpacity(1f, 0f);
					this.mReplacementObject.UnParent();
					base.Actor.Inventory.TryToAdd(this.mReplacementObject);
					this.mReplacementObject.ClearUseList();
				}
				this.mReplacementObject = null;
			}
			/// <summary>
			/// Runs however the interaction ended. It disposes the outfit helper and the effect,
			/// then destroys the slot object when it differs from the replacement, or otherwise the
			/// replacement. It removes the vials and destroys the sample only if StandardEntry ran,
			/// so a run that stops before entering keeps the sample. Finally it releases the
			/// station, turns its footprint off and unpauses AntiTV.
			/// </summary>
			public override void Cleanup()
			{
				this.SwitchOutfitHelper = null;
				if (this.mBabySpawnVfx != null)
				{
					this.mBabySpawnVfx.Dispose();
					this.mBabySpawnVfx = null;
				}
				if (this.mSlottableObject != null && this.mSlottableObject != this.mReplacementObject)
				{
					this.mSlottableObject.Destroy();
				}
				else if (this.mReplacementObject != null)
				{
					this.mReplacementObject.Destroy();
				}
				this.DeleteVialsInCentrifuge();
				if (base.Target != null && !base.Target.HasBeenDestroyed && this.StandardEntryCalled)
				{
					base.Target.Destroy();
				}
				if (this.mResearchStation != null && this.mResearchStation.InUse)
				{
					this.mResearchStation.RemoveFromUseList(base.Actor);
				}
				GameObject gameObject = this.mResearchStation as GameObject;
				if (gameObject != null)
				{
					gameObject.DisableFootprint(ScientificSample.kScienceStationFootprintHash);
				}
				base.Actor.BuffManager.UnpauseBuff(BuffNames.AntiTV);
				base.Cleanup();
			}
			/// <summary>
			/// Needs Science at kMinScienceSkillLevel (10) or higher; below that the option is
			/// hidden, with no tooltip. It is then greyed out with a reason when the lot has no
			/// station, every station is broken, SubjectIsTooLarge blacklists the subject, or the
			/// sample is DNA and either the world is the university world or the household cannot
			/// take another human.
			/// </summary>
			private sealed class Definition : InteractionDefinition<Sim, ScientificSample, ScientificSample.CloneFromSample>
			{
				protected override bool Test(Sim a, ScientificSample target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					ScienceSkill scienceSkill = (ScienceSkill)a.SkillManager.GetElement(SkillNames.Science);
					if (scienceSkill == null || scienceSkill.SkillLevel < ScientificSample.CloneFromSample.kMinScienceSkillLevel)
					{
						return false;
					}
					IResearchStation[] objects = Queries.GetObjects<IResearchStation>(a.LotCurrent);
					List<IResearchStation> objects2 = a.LotCurrent.GetObjects<IResearchStation>((IResearchStation p) => !p.Repairable.Broken);
					if (objects.Length == 0)
					{
						greyedOutTooltipCallback = new GreyedOutTooltipCallback(target.NoStationDisabledText);
						return false;
					}
					if (objects2.Count < 1)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Objects/HobbiesSkills/ScienceResearchStation:IsBroken", new object[0]));
						return false;
					}
					if (target.SubjectIsTooLarge())
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(ScientificSample.CloneFromSample.LocalizeString(a.IsFemale, "SubjectTooLarge", new object[0]));
						return false;
					}
					if (target.ScientificSampleType == ScientificSample.SampleType.Dna && GameUtils.IsUniversityWorld())
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Actors/Sim:InteractionUnavailable", new object[0]));
						return false;
					}
					if (target.ScientificSampleType == ScientificSample.SampleType.Dna && !a.Household.CanAddSpeciesToHousehold(CASAgeGenderFlags.Human))
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "UI/Feedback/CAS:ErrorMsg4", new object[0]));
						return false;
					}
					return true;
				}
				protected override string GetInteractionName(Sim actor, ScientificSample target, InteractionObjectPair iop)
				{
					return ScientificSample.CloneFromSample.LocalizeString(actor.IsFemale, "CloneFromSample", new object[0]);
				}
			}
			/// <summary>
			/// Bad 0, Good 1, Perfect 2; CreateBaby casts RandomUtil.GetInt(2) to this type.
			/// </summary>
			private enum CloneOutcome
			{
				Bad,
				Good,
				Perfect
			}
		}
		/// <summary>
		/// Crib-like posture for a clone baby held inside the research station. It allows no
		/// routing, socials, reaction overlays or idles, its zero decay freezes motives, and it
		/// reports InCrib to animations.
		/// </summary>
		public class InScienceBayPosture : Posture
		{
			private Sim Child;
			private IResearchStation mResearchStation;
			private InScienceBayPosture()
			{
			}
			public InScienceBayPosture(Sim child, IResearchStation researchStation, StateMachineClient scienceStateMachine) : base(scienceStateMachine)
			{
				this.Child = child;
				this.mResearchStation = researchStation;
			}
			public override bool AllowsReactionOverlay()
			{
				return false;
			}
			public override bool AllowsNormalSocials()
			{
				return false;
			}
			public override bool AllowsRouting()
			{
				return false;
			}
			public override bool PerformIdleLogic
			{
				get
				{
					return false;
				}
			}
			public override float GetPostureMotiveDecayUpdate(float currentValue, CommodityKind commodity, float hoursPassed)
			{
				return 0f;
			}
			public override IGameObject Container
			{
				get
				{
					return this.mResearchStation;
				}
			}
			public override string Name
			{
				get
				{
					return Localization.LocalizeString("Gameplay/Objects/Beds/CribBase:InCribPosture", new object[0]);
				}
			}
			/// <summary>
			/// Always satisfies InCrib. It satisfies IsTarget only for a null target, the child
			/// itself or the station, and every other commodity scores 0.
			/// </summary>
			public override float Satisfaction(CommodityKind condition, IGameObject target)
			{
				switch (condition)
				{
				case CommodityKind.IsTarget:
					if (target == null || target == this.Child || target == this.Container)
					{
						return 1f;
					}
					break;
				case CommodityKind.InCrib:
					return 1f;
				}
				return 0f;
			}
			/// <summary>
			/// Leaves the posture through the best standing action that the child's autonomy finds
			/// on its home lot.
			/// </summary>
			public override InteractionInstance GetStandingTransition()
			{
				return this.Child.Autonomy.FindBestActionForCommodityOnLot(CommodityKind.Standing, this.Child.LotHome, AutonomySearchType.SearchAllObjects);
			}
			public override BridgeOrigin Idle()
			{
				return null;
			}
			public override void Shoo(bool yield, List<Sim> shooedSims)
			{
				throw new Exception("The method or operation is not implemented.");
			}
			protected override void PopulateInteractions()
			{
			}
			public override ScriptPosture GetSacsPostureParameter()
			{
				return ScriptPosture.InCrib;
			}
			public override Posture OnReset(IGameObject objectBeingReset)
			{
				return null;
			}
		}
		/// <summary>
		/// Research session with the same route, inventory and station setup as CloneFromSample. It
		/// then runs the centrifuge animations through a timed stage and a Science skill stage
		/// until the loop ends, shows a result and destroys the sample.
		/// </summary>
		public sealed class ResearchSample : Interaction<Sim, ScientificSample>
		{
			private const string sLocalizationKey = "Gameplay/Objects/HobbiesSkills/ScienceResearchStation";
			[TunableComment("Range:  0 - 10  Description:  The level required in the Science Skill in order to use this interaction"), Tunable]
			private static int kMinScienceSkillLevel = 1;
			[TunableComment("Description:  The maximum duration of the research, in sim minutes"), Tunable]
			private static float kMaxResearchDurationMinutes = 240f;
			/// <summary>
			/// Decides only which exit animation plays and whether the success notification is
			/// shown.
			/// </summary>
			[Tunable, TunableComment("Range:  0 - 1  Description:  Success chance of the research sample interaction")]
			private static float kSuccessChance = 0.8f;
			private List<ScientificSample> mVialsToUse;
			private IResearchStation mResearchStation;
			public static readonly InteractionDefinition Singleton = new ScientificSample.ResearchSample.Definition();
			public IResearchStation ResearchStation
			{
				get
				{
					return this.mResearchStation;
				}
				set
				{
					this.mResearchStation = value;
				}
			}
			public static int MinScienceSkillLevel
			{
				get
				{
					return ScientificSample.ResearchSample.kMinScienceSkillLevel;
				}
			}
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/Objects/HobbiesSkills/ScienceResearchStation:" + name, parameters);
			}
			public static string LocalizeString(bool isFemale, string name, params object[] parameters)
			{
				return Localization.LocalizeString(isFemale, "Gameplay/Objects/HobbiesSkills/ScienceResearchStation:" + name, parameters);
			}
			public static string GetLocalizationKey(string name)
			{
				return "Gameplay/Objects/HobbiesSkills/ScienceResearchStation:" + name;
			}
			/// <summary>
			/// Two stages for the progress display: a timed stage of kMaxResearchDurationMinutes
			/// (240) whose label is filled with that number, and a skill stage bound to the Science
			/// commodity update.
			/// </summary>
			public override void ConfigureInteraction()
			{
				Stage item = new TimedStage(ScientificSample.ResearchSample.LocalizeString("ResearchSample", new object[]
				{
					ScientificSample.ResearchSample.kMaxResearchDurationMinutes
				}), ScientificSample.ResearchSample.kMaxResearchDurationMinutes, true, true, true);
				Stage item2 = new SkillStage(ScientificSample.ResearchSample.LocalizeString("ResearchSubjectLevelUp", new object[0]), SkillNames.Science, base.Actor, base.GetCommodityUpdate(CommodityKind.SkillScience), false, true);
				List<Stage> list = new List<Stage>(new Stage[]
				{
					item,
					item2
				});
				base.SetStages(list);
			}
			protected override bool Run()
			{
				if (!base.Actor.RouteToObjectRadiusAndCheckInUse(base.Target, 0.7f))
				{
					return false;
				}
				base.Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);
				base.Target.FadeOut(true);
				if (!base.Actor.Inventory.TryToAdd(base.Target))
				{
					base.Target.SetOpacity(1f, 0f);
					base.Actor.AddExitReason(ExitReason.FailedToStart);
					return false;
				}
				base.Actor.RemoveExitReason(ExitReason.ObjectStateChanged);
				return this.RunFromInventory();
			}
			protected override bool RunFromInventory()
			{
				if (this.mResearchStation == null)
				{
					IResearchStation[] objects = Queries.GetObjects<IResearchStation>(base.Actor.LotCurrent);
					List<IResearchStation> objects2 = base.Actor.LotCurrent.GetObjects<IResearchStation>((IResearchStation p) => !p.Repairable.Broken);
					if (objects.Length < 1)
					{
						base.Actor.AddExitReason(ExitReason.FailedToStart);
						return false;
					}
					if (objects2.Count < 1)
					{
						base.Actor.AddExitReason(ExitReason.FailedToStart);
						return false;
					}
					this.mResearchStation = objects[0];
				}
				if (!base.Actor.RouteToSlotAndCheckInUse(this.mResearchStation, Slot.RoutingSlot_0))
				{
					return false;
				}
				GameObject gameObject = this.mResearchStation as GameObject;
				if (gameObject != null)
				{
					gameObject.EnableFootprintAndPushSims(ScientificSample.kScienceStationFootprintHash, base.Actor);
				}
				this.mVialsToUse = new List<ScientificSample>();
				base.Target.SetGeometryState(ScientificSample.kGeoStateInUse);
				base.Target.CreateClonesForInteraction(this.mVialsToUse, base.Actor);
				// Makes sure the actor has a Science skill element before commodity updates begin.
				base.Actor.SkillManager.AddElement(SkillNames.Science);
				this.StandardEntry();
				// Unlike CloneFromSample, this puts the station on the use list here and removes
				// it after StandardExit and in Cleanup.
				this.mResearchStation.AddToUseList(base.Actor);
				base.BeginCommodityUpdates();
				if (base.Actor.TraitManager.HasElement(TraitNames.AntiTV))
				{
					base.Actor.BuffManager.AddElementPaused(BuffNames.AntiTV, Origin.FromScienceEquipment);
				}
				base.EnterStateMachine("ScienceStation", "EnterScienceStation", "x");
				base.SetActor("vial", base.Target);
				base.AddOneShotScriptEventHandler(101u, new SacsEventHandler(this.OnPlaceTargetOnTray));
				base.AddOneShotScriptEventHandler(102u, new SacsEventHandler(this.OnRemoveTargetOnTray));
				base.AddOneShotScriptEventHandler(111u, new SacsEventHandler(this.OnStartStationLaser));
				base.AddOneShotScriptEventHandler(222u, new SacsEventHandler(this.OnStopStationLaser));
				base.SetActor("researchStation", this.mResearchStation);
				base.AnimateSim("ResearchSample");
				// Starts the centrifuge, sets its parameter on and returns to the ResearchSample
				// state; after the loop the same steps run in reverse.
				base.AnimateSim("SampleCentrifugeStart");
				base.SetParameter("IsCentrifugeOn", true);
				base.Actor.Inventory.TryToRemove(base.Target);
				base.AnimateSim("ResearchSample");
				this.ActiveStage.Start();
				// Runs until the stages end the interaction or it is cancelled. The flag feeds
				// EndCommodityUpdates and the return value but not the success roll.
				bool flag = base.DoLoop(ExitReason.Default);
				base.EndCommodityUpdates(flag);
				base.SetParameter("IsCentrifugeOn", false);
				base.AnimateSim("SampleCentrifugeStop");
				base.AnimateSim("ResearchSample");
				if (RandomUtil.RandomChance01(ScientificSample.ResearchSample.kSuccessChance))
				{
					base.Actor.ShowTNSIfSelectable(ScientificSample.ResearchSample.LocalizeString(base.Actor.IsFemale, "ResearchSampleSuccess", new object[]
					{
						base.Actor
					}), StyledNotification.NotificationStyle.kAddToGameplayHistory);
					base.AnimateSim("ResearchSuccessExit");
				}
				else
				{
					base.AnimateSim("ResearchSampleExit");
				}
				this.StandardExit();
				// Destroyed here on the normal path; Cleanup's HasBeenDestroyed check prevents a
				// second destroy.
				base.DestroyObject(base.Target);
				this.mResearchStation.RemoveFromUseList(base.Actor);
				return flag;
			}
			public void OnStartStationLaser(StateMachineClient sender, IEvent evt)
			{
				this.mResearchStation.StartStationLasers(ScientificSample.SampleTypeToAnalysisType(base.Target.GetSampleType()));
			}
			public void OnStopStationLaser(StateMachineClient sender, IEvent evt)
			{
				this.mResearchStation.CleanUpStationLasers();
			}
			public void OnPlaceTargetOnTray(StateMachineClient sender, IEvent evt)
			{
				int @int = RandomUtil.GetInt(1, 3);
				int i = 0;
				int num = 0;
				while (i < ScientificSample.sContainmentSlots.Length && num < this.mVialsToUse.Count)
				{
					this.mVialsToUse[num].ParentToSlot(this.mResearchStation, ScientificSample.sContainmentSlots[i]);
					i += @int;
					num++;
				}
			}
			/// <summary>
			/// Empties all six containment slots, destroying whatever object sits in each one, not
			/// only the vials from mVialsToUse.
			/// </summary>
			public void OnRemoveTargetOnTray(StateMachineClient sender, IEvent evt)
			{
				for (int i = 0; i < ScientificSample.sContainmentSlots.Length; i++)
				{
					ObjectGuid containedObject = Slots.GetContainedObject(this.mResearchStation.ObjectId, (uint)ScientificSample.sContainmentSlots[i]);
					if (containedObject != ObjectGuid.InvalidObjectGuid)
					{
						GameObject @object = GameObject.GetObject(containedObject);
						if (@object != null)
						{
							@object.UnParent();
							@object.Destroy();
						}
					}
				}
			}
			/// <summary>
			/// Destroys the remaining vials without clearing the list and destroys the sample when
			/// StandardEntry ran, then releases the station, the footprint and the AntiTV pause.
			/// </summary>
			public override void Cleanup()
			{
				if (this.mVialsToUse != null)
				{
					foreach (ScientificSample current in this.mVialsToUse)
					{
						if (current != null && !current.HasBeenDestroyed)
						{
							current.UnParent();
							current.Destroy();
						}
					}
				}
				if (base.Target != null && !base.Target.HasBeenDestroyed && this.StandardEntryCalled)
				{
					base.Target.Destroy();
				}
				if (this.mResearchStation != null && this.mResearchStation.InUse)
				{
					this.mResearchStation.RemoveFromUseList(base.Actor);
				}
				GameObject gameObject = this.mResearchStation as GameObject;
				if (gameObject != null)
				{
					gameObject.DisableFootprint(ScientificSample.kScienceStationFootprintHash);
				}
				base.Actor.BuffManager.UnpauseBuff(BuffNames.AntiTV);
				base.Cleanup();
			}
			/// <summary>
			/// Needs Science at kMinScienceSkillLevel (1) or higher plus a working station; unlike
			/// cloning, there are no size, world or household checks.
			/// </summary>
			private sealed class Definition : InteractionDefinition<Sim, ScientificSample, ScientificSample.ResearchSample>
			{
				protected override bool Test(Sim a, ScientificSample target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					ScienceSkill scienceSkill = (ScienceSkill)a.SkillManager.GetElement(SkillNames.Science);
					if (scienceSkill == null || scienceSkill.SkillLevel < ScientificSample.ResearchSample.kMinScienceSkillLevel)
					{
						return false;
					}
					IResearchStation[] objects = Queries.GetObjects<IResearchStation>(a.LotCurrent);
					List<IResearchStation> objects2 = a.LotCurrent.GetObjects<IResearchStation>((IResearchStation p) => !p.Repairable.Broken);
					if (objects.Length == 0)
					{
						greyedOutTooltipCallback = new GreyedOutTooltipCallback(target.NoStationDisabledText);
						return false;
					}
					if (objects2.Count < 1)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Objects/HobbiesSkills/ScienceResearchStation:IsBroken", new object[0]));
						return false;
					}
					return true;
				}
				protected override string GetInteractionName(Sim actor, ScientificSample target, InteractionObjectPair iop)
				{
					return ScientificSample.ResearchSample.LocalizeString(actor.IsFemale, "ResearchSample", new object[0]);
				}
			}
		}
		private const int kBabyCloneTraitLimit = 3;
		/// <summary>
		/// Export keys for the sample's own fields; each subject class writes its fields under its
		/// own keys.
		/// </summary>
		private const uint kExportGuidSampleType = 239817020u;
		private const uint kEportGuidCreator = 245597086u;
		private const uint kExportGuidSampleSubject = 245597105u;
		public static readonly string sLocalizationKey = "Sims3/Gameplay/Objects/ScientificSample";
		/// <summary>
		/// Material names in SampleType order starting at Dna: pink for Dna, tan for Insect, teal
		/// for Fish, green for Plant and lilac for Mineral. GetMaterialName indexes this array for
		/// type overrides.
		/// </summary>
		protected static readonly string[] sMaterialStates = new string[]
		{
			"pink",
			"tan",
			"teal",
			"green",
			"lilac"
		};
		/// <summary>
		/// Tray slots used by the vial stride loops. With six entries, a stride of 1 visits six
		/// slots, 2 visits three and 3 visits two.
		/// </summary>
		private static Slot[] sContainmentSlots = new Slot[]
		{
			Slot.ContainmentSlot_7,
			Slot.ContainmentSlot_4,
			Slot.ContainmentSlot_5,
			Slot.ContainmentSlot_2,
			Slot.ContainmentSlot_3,
			Slot.ContainmentSlot_0
		};
		/// <summary>
		/// Hash of the station footprint name; RunFromInventory enables the footprint and Cleanup
		/// disables it.
		/// </summary>
		private static uint kScienceStationFootprintHash = ResourceUtils.HashString32("scienceStation_ftp_pathingToggleShape");
		private static string kGeoStateSurface = "onSurface";
		private static string kGeoStateInUse = "inUse";
		[TunableComment("Description:  This is how much one scientific sample is worth. "), Tunable]
		private static int kSampleCost = 10;
		[Tunable, TunableComment("Description:  This is the sale price modifier that a Scientist will receive at level 1 of the skill. ")]
		private static float kMinSaleModifier = 1f;
		[Tunable, TunableComment("Description:  This is the maximum sale price modifier that a Scientist can receive(at level 10). ")]
		private static float kMaxSaleModifier = 5f;
		/// <summary>
		/// Set only through init parameters or import. When it is not Invalid, it takes precedence
		/// over the subject's type and material.
		/// </summary>
		protected ScientificSample.SampleType mSampleTypeOverride;
		protected ScientificSample.SampleSubject mSampleSubject;
		/// <summary>
		/// Sim that produced the sample; it is saved by id and resolved again on import.
		/// </summary>
		protected SimDescription mCreator;
		public static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Sims3/Gameplay/Objects/ScientificSample" + ":" + name, parameters);
		}
		/// <summary>
		/// The sale value scales linearly with the owning sim's Science level: modifier =
		/// kMinSaleModifier + (kMaxSaleModifier - kMinSaleModifier) * level / MaxSkillLevel,
		/// multiplied by kSampleCost. For example, level 5 of 10 gives 1 + 4 * 0.5 = 3, which is
		/// 30, and level 10 gives 50. While travelling, outside a sim's inventory or without the
		/// skill, the cost is 0.
		/// </summary>
		public override int Cost
		{
			get
			{
				int result = 0;
				if (!GameStates.IsTravelling)
				{
					Inventory inventoryParent = base.ItemComp.InventoryParent;
					if (inventoryParent != null)
					{
						Sim sim = inventoryParent.Owner as Sim;
						if (sim != null)
						{
							ScienceSkill scienceSkill = (ScienceSkill)sim.SkillManager.GetElement(SkillNames.Science);
							if (scienceSkill != null)
							{
								float num = ScientificSample.kMinSaleModifier + (ScientificSample.kMaxSaleModifier - ScientificSample.kMinSaleModifier) * ((float)scienceSkill.SkillLevel / (float)scienceSkill.MaxSkillLevel);
								result = (int)(num * (float)ScientificSample.kSampleCost);
							}
						}
					}
				}
				return result;
			}
		}
		public ScientificSample.SampleType ScientificSampleType
		{
			get
			{
				return this.GetSampleType();
			}
		}
		public SimDescription Creator
		{
			get
			{
				return this.mCreator;
			}
		}
		public ScientificSample.SampleSubject Subject
		{
			get
			{
				return this.mSampleSubject;
			}
		}
		public override string CatalogName
		{
			get
			{
				// The key is built from the enum name; for example, Dna gives DnaSampleName and a
				// sample with no subject gives InvalidSampleName.
				return ScientificSample.LocalizeString(string.Format("{0}SampleName", this.GetSampleType()), new object[0]);
			}
		}
		public override string CatalogDescription
		{
			get
			{
				return ScientificSample.LocalizeString(string.Format("{0}SampleDescription", this.GetSampleType()), new object[0]);
			}
		}
		/// <summary>
		/// Works with GetObjectToDeleteOnInvalidData for IDataDrivenObject: a missing subject, or
		/// one whose data entry is gone, marks the sample invalid.
		/// </summary>
		public bool IsDataValid()
		{
			return this.mSampleSubject != null && this.mSampleSubject.IsValid();
		}
		/// <summary>
		/// Every sim using the sample is set to reset before the sample is returned for deletion.
		/// </summary>
		public GameObject GetObjectToDeleteOnInvalidData()
		{
			if (this.InUse)
			{
				using (List<Sim>.Enumerator enumerator = base.ActorsUsingMe.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Sim current = enumerator.Current;
						current.SetObjectToReset();
					}
				}
			}
			return this;
		}
		public ScientificSample()
		{
		}
		/// <summary>
		/// A non-Invalid type override is taken and returns early, so such a sample keeps no
		/// subject. Otherwise a non-null subject from the parameters is stored, and creation
		/// without these parameters leaves both fields unset.
		/// </summary>
		public override void OnCreation()
		{
			base.OnCreation();
			ScientificSample.ScientificSampleInitParameters scientificSampleInitParameters = Simulator.GetObjectInitParameters(this.ObjectId) as ScientificSample.ScientificSampleInitParameters;
			if (scientificSampleInitParameters != null)
			{
				if (scientificSampleInitParameters.TypeOverride != ScientificSample.SampleType.Invalid)
				{
					this.mSampleTypeOverride = scientificSampleInitParameters.TypeOverride;
					return;
				}
				if (scientificSampleInitParameters.Subject != null)
				{
					this.mSampleSubject = scientificSampleInitParameters.Subject;
				}
			}
		}
		/// <summary>
		/// Only sims can carry the sample. The material is set before both interactions are
		/// registered, for the world and for the inventory.
		/// </summary>
		public override void OnStartup()
		{
			base.AddComponent<ItemComponent>(new object[]
			{
				new List<Type>(new Type[]
				{
					typeof(Sim)
				})
			});
			this.UpdateMaterialState();
			base.AddInteraction(ScientificSample.ResearchSample.Singleton);
			base.AddInventoryInteraction(ScientificSample.ResearchSample.Singleton);
			base.AddInteraction(ScientificSample.CloneFromSample.Singleton);
			base.AddInventoryInteraction(ScientificSample.CloneFromSample.Singleton);
		}
		/// <summary>
		/// Blacklist check used by the clone test. A plant matches on its ingredient name,
		/// non-ingredient key or plant name, and a mineral on its type; every other type is never
		/// too large.
		/// </summary>
		public bool SubjectIsTooLarge()
		{
			bool result = false;
			switch (this.Subject.TypeOfSample)
			{
			case ScientificSample.SampleType.Plant:
			{
				ScientificSample.PlantSampleSubject plantSampleSubject = this.Subject as ScientificSample.PlantSampleSubject;
				string[] array = ScienceSkill.IngredientBlacklist;
				for (int i = 0; i < array.Length; i++)
				{
					string b = array[i];
					if (!string.IsNullOrEmpty(plantSampleSubject.IngredientName) && plantSampleSubject.IngredientName == b)
					{
						result = true;
						break;
					}
					if (!string.IsNullOrEmpty(plantSampleSubject.NonIngredientKey) && plantSampleSubject.NonIngredientKey == b)
					{
						result = true;
						break;
					}
					if (plantSampleSubject.PlantDef != null && plantSampleSubject.PlantDef.PlantName != null && plantSampleSubject.PlantDef.PlantName == b)
					{
						result = true;
						break;
					}
				}
				break;
			}
			case ScientificSample.SampleType.Mineral:
			{
				ScientificSample.MineralSampleSubject mineralSampleSubject = this.Subject as ScientificSample.MineralSampleSubject;
				for (int j = 0; j < ScienceSkill.RockGemMetalBlacklist.Length; j++)
				{
					if (ScienceSkill.RockGemMetalBlacklist[j] == mineralSampleSubject.Subject)
					{
						result = true;
						break;
					}
				}
				break;
			}
			default:
				result = false;
				break;
			}
			return result;
		}
		/// <summary>
		/// Maps each sample type to the station analysis type, with None for Invalid;
		/// AnalysisTypeToSampleType is the inverse mapping.
		/// </summary>
		public static ScienceSkill.AnalysisType SampleTypeToAnalysisType(ScientificSample.SampleType sampleType)
		{
			ScientificSample.SampleType sampleType2 = sampleType;
			switch (sampleType2)
			{
			case ScientificSample.SampleType.Insect:
				return ScienceSkill.AnalysisType.Insect;
			case ScientificSample.SampleType.Mineral:
				return ScienceSkill.AnalysisType.Mineral;
			case ScientificSample.SampleType.Dna:
				return ScienceSkill.AnalysisType.Dna;
			case ScientificSample.SampleType.Fish:
				return ScienceSkill.AnalysisType.Fish;
			case ScientificSample.SampleType.Plant:
				return ScienceSkill.AnalysisType.Plant;
			default:
				return ScienceSkill.AnalysisType.None;
			}
		}
		public static ScientificSample.SampleType AnalysisTypeToSampleType(ScienceSkill.AnalysisType analysisType)
		{
			ScienceSkill.AnalysisType analysisType2 = analysisType;
			switch (analysisType2)
			{
			case ScienceSkill.AnalysisType.Insect:
				return ScientificSample.SampleType.Insect;
			case ScienceSkill.AnalysisType.Mineral:
				return ScientificSample.SampleType.Mineral;
			case ScienceSkill.AnalysisType.Dna:
				return ScientificSample.SampleType.Dna;
			case ScienceSkill.AnalysisType.Fish:
				return ScientificSample.SampleType.Fish;
			case ScienceSkill.AnalysisType.Plant:
				return ScientificSample.SampleType.Plant;
			default:
				return ScientificSample.SampleType.Invalid;
			}
		}
		/// <summary>
		/// Creates the tray vials out of the world, one for each slot visited with a random stride,
		/// each put on the owner's use list with its interactions disabled. For example, stride 3
		/// visits indices 0 and 3, giving two vials. The vials are built from the type override
		/// only, so they get the matching material but no subject.
		/// </summary>
		private void CreateClonesForInteraction(List<ScientificSample> toAddTo, Sim owner)
		{
			int @int = RandomUtil.GetInt(1, 3);
			ScientificSample.ScientificSampleInitParameters param = new ScientificSample.ScientificSampleInitParameters(this.GetSampleType());
			for (int i = 0; i < ScientificSample.sContainmentSlots.Length; i += @int)
			{
				ScientificSample scientificSample = (ScientificSample)GlobalFunctions.CreateObjectOutOfWorld("accessoryScienceSample", ProductVersion.EP9, "Sims3.Gameplay.Objects.ScientificSample", param);
				toAddTo.Add(scientificSample);
				scientificSample.AddToUseList(owner);
				scientificSample.DisableInteractions();
			}
		}
		/// <summary>
		/// Creates a sample from a subject, records the owner as its creator and puts it in the
		/// owner's inventory. The object is destroyed if the inventory refuses it or if it is not a
		/// ScientificSample.
		/// </summary>
		public static void CreateAndAddToInventory(Sim owner, ScientificSample.SampleSubject subject)
		{
			if (owner != null && owner.Inventory != null)
			{
				IGameObject gameObject = GlobalFunctions.CreateObjectOutOfWorld("accessoryScienceSample", ProductVersion.EP9, null, new ScientificSample.ScientificSampleInitParameters(subject));
				ScientificSample scientificSample = gameObject as ScientificSample;
				if (scientificSample != null)
				{
					scientificSample.mCreator = owner.SimDescription;
					if (owner.Inventory.TryToAdd(scientificSample))
					{
						return;
					}
					scientificSample.Destroy();
					return;
				}
				else if (gameObject != null)
				{
					gameObject.Destroy();
				}
			}
		}
		/// <summary>
		/// The material changes only when a name is found, while the geometry is set to inUse
		/// either way; OnHandToolPickup switches it to onSurface.
		/// </summary>
		protected void UpdateMaterialState()
		{
			string materialName = this.GetMaterialName();
			if (!string.IsNullOrEmpty(materialName))
			{
				this.SetMaterial(materialName);
			}
			this.SetGeometryState(ScientificSample.kGeoStateInUse);
		}
		/// <summary>
		/// A sample with no subject reports Invalid even when an override is set; otherwise the
		/// override takes precedence over the subject's own type.
		/// </summary>
		protected ScientificSample.SampleType GetSampleType()
		{
			if (this.mSampleSubject == null)
			{
				return ScientificSample.SampleType.Invalid;
			}
			if (this.mSampleTypeOverride != ScientificSample.SampleType.Invalid)
			{
				return this.mSampleTypeOverride;
			}
			return this.mSampleSubject.TypeOfSample;
		}
		/// <summary>
		/// The override path indexes sMaterialStates with the override minus Dna; for example, Fish
		/// (3) minus Dna (1) gives index 2, which is teal. Without an override the subject's
		/// MaterialState is used, and null is returned when there is no subject.
		/// </summary>
		protected string GetMaterialName()
		{
			string result = null;
			if (this.mSampleTypeOverride == ScientificSample.SampleType.Invalid)
			{
				if (this.mSampleSubject != null)
				{
					result = this.mSampleSubject.MaterialState;
				}
			}
			else
			{
				result = ScientificSample.sMaterialStates[(int)(this.mSampleTypeOverride - ScientificSample.SampleType.Dna)];
			}
			return result;
		}
		public string NoStationDisabledText()
		{
			return ScientificSample.LocalizeString("NeedAScienceResearchStation", new object[0]);
		}
		/// <summary>
		/// Returns the actor's household members who are on targetLot, excluding the actor.
		/// </summary>
		public static List<Sim> GetCandidatesForSampleTransfer(Sim Actor, Lot targetLot)
		{
			List<Sim> list = new List<Sim>();
			foreach (Sim current in Actor.Household.Sims)
			{
				if (targetLot == current.LotCurrent && current != Actor)
				{
					list.Add(current);
				}
			}
			return list;
		}
		public override ThumbnailKey GetThumbnailKey()
		{
			// The thumbnail variant is the hash of the material name, so each colour gets its own
			// thumbnail.
			ResourceKey modelResourceKey = UIUtils.GetModelResourceKey("accessoryScienceSample", ProductVersion.EP9);
			uint hash = ResourceUtils.HashString32(this.GetMaterialName());
			return new ThumbnailKey(modelResourceKey, ThumbnailSize.Medium, 0u, hash);
		}
		public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
			// The custom sample tooltip is used only while the sample is in an inventory.
			if (base.InInventory)
			{
				return new ScientificSampleTooltip(this.GetThumbnailKey(), this);
			}
			return base.CreateTooltip(mousePosition, mousedOverWindow, ref tooltipPosition);
		}
		bool ISuctionable.OnSuctioned(Sim actor, bool isOutOfControl)
		{
			return true;
		}
		public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
		{
			base.OnHandToolPickup(pickupType);
			this.SetGeometryState(ScientificSample.kGeoStateSurface);
		}
		public override bool PackForMovingOverride()
		{
			return true;
		}
		/// <summary>
		/// Stacks by sample type, so samples without a subject all report Invalid and stack
		/// together.
		/// </summary>
		public override bool StacksWith(IGameObject other)
		{
			ScientificSample scientificSample = other as ScientificSample;
			return scientificSample != null && scientificSample.GetSampleType() == this.GetSampleType();
		}
		/// <summary>
		/// Writes the override byte, then the subject (its own type byte and fields), then the
		/// creator id when one is known, combining the result of each write with a bitwise AND.
		/// </summary>
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool result = base.ExportContent(resKeyTable, objIdTable, writer);
			result &= writer.WriteByte(239817020u, (byte)this.mSampleTypeOverride);
			result &= this.mSampleSubject.Export(resKeyTable, objIdTable, writer);
			if (this.mCreator != null)
			{
				result &= writer.WriteUint64(245597086u, this.mCreator.SimDescriptionId);
			}
			return result;
		}
		/// <summary>
		/// Reads in the order ExportContent writes. A null subject from SampleSubject.Import makes
		/// the result false. The material is refreshed at the end because the type and subject have
		/// just changed.
		/// </summary>
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			byte b;
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);
			result &= reader.ReadByte(239817020u, out b, 0);
			this.mSampleTypeOverride = (ScientificSample.SampleType)b;
			this.mSampleSubject = ScientificSample.SampleSubject.Import(resKeyTable, objIdTable, reader);
			result &= (this.mSampleSubject != null);
			ulong desc;
			result &= reader.ReadUint64(245597086u, out desc, 0uL);
			this.mCreator = SimDescription.Find(desc);
			this.UpdateMaterialState();
			return result;
		}
	}
}
