/*
 * Represents a trophy from an equestrian competition that records the rider, horse, competition
 * type and level. Values arrive through EquestrianTrophyParameters at creation, are written to a
 * property stream on export and read back on import. The competition level picks a bronze, silver
 * or gold material at startup and again after import. The trophy lives in a Sim's inventory,
 * cannot be sold, and viewing it shows a notification built from the stored names and the
 * localized type and level.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;

namespace Sims3.Gameplay.Rewards
{
	public class EquestrianTrophy : GameObject, IViewable, IViewableBase, INonPurgeableFromNPCInventory
	{
		/// <summary>
		/// Material state names passed to SetMaterial, one per competition level.
		/// </summary>
		private const string kBeginnerLevelMaterial = "Bronze";

		private const string kAdvancedLevelMaterial = "Silver";

		private const string kInternationalLevelMaterial = "Gold";

		/// <summary>
		/// Property stream keys for each exported field; ExportContent and ImportContent must use
		/// the same key for a field.
		/// </summary>
		private const uint kCompetitionType = 183657663u;

		private const uint kCompetitionLevel = 183657667u;

		private const uint kRiderName = 183657670u;

		private const uint kRiderIsFemale = 183657676u;

		private const uint kHorseName = 183657686u;

		private const uint kHorseIsFemale = 183723260u;

		/// <summary>
		/// Together with kMaxDistanceToView, sets the distance band a viewing Sim stands in,
		/// exposed through the two view distance properties.
		/// </summary>
		[Tunable]
		[TunableComment("Minimum Distance at which the sim would perform View Object interaction. Positive float.")]
		private static float kMinDistanceToView = 1f;

		[TunableComment("Maximum Distance at which the sim would perform View Object interaction. Positive float.")]
		[Tunable]
		private static float kMaxDistanceToView = 4f;

		private CompetitionType mCompetitionType;

		private CompetitionLevel mCompetitionLevel;

		private string mRiderName;

		private bool mRiderIsFemale;

		private string mHorseName;

		private bool mHorseIsFemale;

		public EquestrianTrophy()
		{
		}

		public override void OnCreation()
		{
			// Parameters exist only when the trophy is created with them; otherwise the fields
			// keep their defaults (null names, false flags, enum value 0) until ImportContent
			// fills them.
			EquestrianTrophyParameters equestrianTrophyParameters = Simulator.GetObjectInitParameters(ObjectId) as EquestrianTrophyParameters;
			if (equestrianTrophyParameters != null)
			{
				mCompetitionType = equestrianTrophyParameters.CompetitionType;
				mCompetitionLevel = equestrianTrophyParameters.CompetitionLevel;
				mRiderName = equestrianTrophyParameters.RiderName;
				mRiderIsFemale = equestrianTrophyParameters.RiderIsFemale;
				mHorseName = equestrianTrophyParameters.HorseName;
				mHorseIsFemale = equestrianTrophyParameters.HorseIsFemale;
			}
			base.OnCreation();
		}

		/// <summary>
		/// Beginner maps to Bronze, Advanced to Silver, International to Gold, and any other level
		/// to an empty string.
		/// </summary>
		private string GetMaterialState(CompetitionLevel level)
		{
			CompetitionLevel competitionLevel = level;
			if (competitionLevel == CompetitionLevel.Beginner)
			{
				return "Bronze";
			}
			if (competitionLevel == CompetitionLevel.Advanced)
			{
				return "Silver";
			}
			if (competitionLevel != CompetitionLevel.International)
			{
				return string.Empty;
			}
			return "Gold";
		}

		public override void OnStartup()
		{
			// Registers the trophy as a Sim inventory item, adds the view interaction and applies
			// the material for the level currently stored.
			AddComponent<ItemComponent>(new object[]
			{
				ItemComponent.SimInventoryItem
			});
			AddInteraction(ViewObjects.Singleton);
			SetMaterial(GetMaterialState(mCompetitionLevel));
		}

		public override bool PackForMovingOverride()
		{
			return true;
		}

		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			writer.WriteString(kRiderName, mRiderName);
			writer.WriteString(kHorseName, mHorseName);
			writer.WriteBool(kRiderIsFemale, mRiderIsFemale);
			writer.WriteBool(kHorseIsFemale, mHorseIsFemale);
			// Each enum is narrowed to a byte and stored as a 32-bit int; ImportContent narrows it
			// back the same way, so only the low 8 bits of each enum value are kept.
			writer.WriteInt32(kCompetitionType, (int)((byte)mCompetitionType));
			writer.WriteInt32(kCompetitionLevel, (int)((byte)mCompetitionLevel));
			return base.ExportContent(resKeyTable, objIdTable, writer);
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			// Missing keys fall back to empty names, false flags and enum value 0.
			reader.ReadString(kRiderName, out mRiderName, "");
			reader.ReadString(kHorseName, out mHorseName, "");
			reader.ReadBool(kRiderIsFemale, out mRiderIsFemale, false);
			reader.ReadBool(kHorseIsFemale, out mHorseIsFemale, false);
			int num;
			reader.ReadInt32(kCompetitionType, out num, 0);
			mCompetitionType = (CompetitionType)((byte)num);
			int num2;
			reader.ReadInt32(kCompetitionLevel, out num2, 0);
			mCompetitionLevel = (CompetitionLevel)((byte)num2);
			// The material is applied again because the imported level can differ from the one set
			// at creation.
			SetMaterial(GetMaterialState(mCompetitionLevel));
			return base.ImportContent(resKeyTable, objIdTable, reader);
		}

		public override bool CanBeSold()
		{
			return false;
		}

		public bool ArtisticObjectSpecificEffects(Sim actor, ref string jazzState)
		{
			return false;
		}

		public string GetViewInteractionName(Sim actor)
		{
			return ViewObjects.DefaultInteractionName;
		}

		public float MinDistanceFromObjectToView
		{
			get
			{
				return kMinDistanceToView;
			}
		}

		public float MaxDistanceFromObjectToView
		{
			get
			{
				return kMaxDistanceToView;
			}
		}

		public bool IsViewable(Sim viewingSim)
		{
			return true;
		}

		public void OnView(Sim viewingSim)
		{
			// Enum names are appended to a localization key prefix and localized by the rider's
			// gender. They are then passed with the rider and horse names as the notification's
			// four arguments.
			string thoughtText = Localization.LocalizeString(mRiderIsFemale, "Gameplay/Objects/RabbitHoles/EquestrianCenter:" + mCompetitionType.ToString());
			string thoughtText2 = Localization.LocalizeString(mRiderIsFemale, "Gameplay/Objects/RabbitHoles/EquestrianCenter:" + mCompetitionLevel.ToString());
			viewingSim.ShowTNSIfSelectable(TNSNames.EquestrianCenterTrophyTNS, this, null, null, mRiderIsFemale, false, new object[]
			{
				mRiderName,
				mHorseName,
				thoughtText,
				thoughtText2
			});
		}

		public GameObject GetViewRouteTarget()
		{
			return this;
		}
	}
}
