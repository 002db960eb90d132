/*
 * Stores a sculpture's sculptor, subject, material, quality and value on its game object, and
 * saves and restores them through property-stream keys. SetSculptureInfo packs the material, a
 * stone variant bit and a texture index into one uint. SetShaderIfNeeded passes that uint to the
 * world, and GetTextureVariation reads it back. AppreciateSculpture grows the value by a daily
 * amount, which changes once after the sculptor dies. Ice sculptures melt through persisted
 * alarms: StartMelting schedules AdvanceMeltStage, which waits out extreme cold, then
 * AdvanceMeltStageInstant retries while anything is in use or swaps in a melted object and
 * puddles. Viewing and naming interactions are added and removed with the component.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ObjectComponents;
#endregion

namespace Sims3.Gameplay.ObjectComponents
{
	public class SculptureComponent : DynamicObjectComponent, IViewableBase, ICraftedArt
	{
		/// <summary>
		/// Only the low seven bits name the material, since Material masks with 0x7f. Bit 0x80 and
		/// the bits from 8 upward hold variation data that is not part of this enum.
		/// </summary>
		public enum SculptureMaterial : uint
		{
			None = 0x0,
			Clay = 0x1,
			Wood = 0x2,
			Bronze = 0x3,
			Stone = 0x4,
			Metal = 0x8,
			Ice = 0x10,
			Topiary = 0x20,
			Gold = 0x40,
		}

		/// <summary>
		/// Keys for ExportContent and ImportContent. A field must be read under the same key it was
		/// written with, or it falls back to its default.
		/// </summary>
		private static uint kGUIDSculptureName = 0x0927CE41;
		private static uint kGUIDSculptor = 0x0927CE47;
		private static uint kGUIDIsNamed = 0x0927CE4B;
		private static uint kGUIDInitialValue = 0x0927CE4F;
		private static uint kGUIDSculptureMaterial = 0x0927CE53;
		private static uint kGUIDAppreciationAmount = 0x092BB199;
		private static uint kGUIDAppreciateDailyValue = 0x092BB19D;
		private static uint kGUIDHasGottenDeathBonus = 0x092BB1A3;
		private static uint kGUIDQuality = 0x0934C678;
		private static uint kGUIDSculpteeID = 0x09435517;
		private static uint kGUIDSculptureKey = 0x095972F6;

		/// <summary>
		/// Set from the actor in SetValueActorAndQuality. CanName and Artist compare against it,
		/// and it stays 0 when no actor was given.
		/// </summary>
		private ulong mSculptorID;
		/// <summary>
		/// Any nonzero value makes IsSimSculpture true and gives GetSubjectSims one entry.
		/// </summary>
		private ulong mSculpteeID;
		private string mSculptureName = "";
		/// <summary>
		/// Set by NameSculptureObject after a non-empty name is entered. Once true, CanName refuses
		/// further naming and the view interaction shows the name.
		/// </summary>
		public bool IsNamed;
		private float mInitialValue;
		private float mAppreciationAmount;
		/// <summary>
		/// Packed layout: bits 0-6 hold the material, bit 7 is the stone variant, and bits 8 and up
		/// hold the texture index.
		/// </summary>
		private uint mSculptureMaterial;
		private string mMedatorInstanceName = "";
		/// <summary>
		/// Replaced every time a melt alarm is scheduled, so it tracks only the latest alarm.
		/// </summary>
		private AlarmHandle mMeltingAlarm = AlarmHandle.kInvalidHandle;
		private SculptingSkill.SculptureQuality mQuality = SculptingSkill.SculptureQuality.Normal;

		[Tunable, TunableComment("Minimum Distance at which the Sim will watch the sculpture. Positive float.")]
		public static float MinDistanceToView = 2.0f;

		[Tunable, TunableComment("Maximum Distance at which the Sim will watch the sculpture. Positive float.")]
		public static float MaxDistanceToView = 3.0f;

		/// <summary>
		/// Example: an initial value of 200 gives 40 per day, but only when the sculptor's skill is
		/// above the appreciation level at creation.
		/// </summary>
		[Tunable, TunableComment("Percentage of initial value to appreciate every day")]
		private static float kDailyAppreciationPercent = 0.20f ;

		/// <summary>
		/// Applied once, in the same AppreciateSculpture call that grants the death bonus, and it
		/// stays in the saved daily value afterward.
		/// </summary>
		[Tunable, TunableComment("Multiplier applied to daily appreciation if the sculptor is Dead")]
		private static int kAppreciationMultiplierForDeadSims = 2 ;

		[Tunable, TunableComment("Number of Simoleons to add to sculpture value when the sculptor dies")]
		private static int kBonusForScultporsDeath = 100 ;

		/// <summary>
		/// Delay used by StartMelting when startImmediately is false.
		/// </summary>
		[Tunable, TunableComment("Time (in hours) until the ice sculpture melts the first time")]
		private static float kIceMeltToBlock = 5.0f;

		[Tunable, TunableComment("Time (in hours) until the ice sculpture melts completly (after melting to a block)")]
		public static float kIceMeltToGone = 5.0f;

		[Tunable, TunableComment("Number of puddles to create when melting into a heap of ice (from the original sculpture)")]
		private static int kNumPuddlesMeltToHeap = 3;

		[Tunable, TunableComment("Number of puddles to create when melting into to nothing (from a heap)")]
		public static int kNumPuddlesMeltToNothing = 3;

		/// <summary>
		/// Example: Value 300 gives 15, plus 10 for an Artistic or SavvySculptor observer, for 25
		/// in total.
		/// </summary>
		[Tunable, TunableComment("To calculate the environment score, the value of the sculpture is multiplied by this multiplier")]
		private static float kValueMultiplierForEnvironmentScore = 0.05f;

		[Tunable, TunableComment("Environment score bonus (added to the score) for artisitic or savvy sculptor sims (only get it once)")]
		private static float kArtsyEnvironmentScoreBonus = 10.0f;

		/// <summary>
		/// Upper bound of the random number appended to the default-name localization key in
		/// NameSculptureObject.Run.
		/// </summary>
		[Tunable, TunableComment("Number of different strings in the database for sculpture names")]
		private static int kNumDefaultSculptureNames = 47;

		/// <summary>
		/// SetSculptureInfo draws the texture index from 0 to this count minus one.
		/// GetTextureVariation maps 0, 1 and 2 to A, B and C.
		/// </summary>
		[Tunable, TunableComment("Number of different textures we have per material")]
		private static int kNumSculptureTexturesPerMaterial = 3;

		/// <summary>
		/// Used with kHighValueThreshold by GetQualityString on the initial value: 50 gives
		/// Average, 500 gives Nice and 1500 gives Great.
		/// </summary>
		[Tunable, TunableComment("Description:  The value threshold to get the medium value level TNS on finishing a sculpture")]
		public static float kMediumValueThreshold = 100f;

		[Tunable, TunableComment("Description:  The value threshold to get the high value level TNS on finishing a sculpture")]
		public static float kHighValueThreshold = 1000f;


		/// <summary>
		/// Applied as the object's model in AddInteractions, and exported as a resource-key index
		/// only when it is set.
		/// </summary>
		private ModelGrab mModelResourceKey;
		/// <summary>
		/// Gates IsViewable and the naming interaction's Test.
		/// </summary>
		private bool mIsFinished;

		private const string sLocalizationKey = "Gameplay/ObjectComponents/SculptureComponent";

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/ObjectComponents/SculptureComponent:" + name, parameters);
		}

		public override Type BaseType
		{
			get	{ return typeof(SculptureComponent);}
		}

		/// <summary>
		/// The sum is truncated. Example: 120.7 + 40.5 = 161.2 gives 161.
		/// </summary>
		public int Value
		{
			get	{ return (int)( mInitialValue + mAppreciationAmount ) ;}
		}
	
		public SculptingSkill.SculptureQuality SculptureQuality
		{
			get	{ return mQuality;}
		}

		/// <summary>
		/// Example: a packed value of 0x284 (texture index 2, stone variant bit set) masks to 0x04,
		/// which is Stone.
		/// </summary>
		public SculptureMaterial Material
		{
			get
			{ 
				return (SculptureMaterial)(mSculptureMaterial & 0x7f);
			}
		}

		public bool IsSimSculpture
		{
			get { return mSculpteeID != 0; }
		}

		public ulong SculpteeID
		{
			get { return mSculpteeID; }
		}

		public string Name
		{
			get	{ return mSculptureName;}
		}
		public string MedatorInstanceName
		{
			get
			{
				return mMedatorInstanceName;
			}
			set
			{
				mMedatorInstanceName = value;
			}
		}
		public bool IsFinished
		{
			get	{return mIsFinished;}
			set { mIsFinished = value;}
		}

		/// <summary>
		/// Leaves the name empty instead of the localized initial title. ImportContent supplies
		/// that title as its default.
		/// </summary>
		public SculptureComponent()
		{ }

		public SculptureComponent(GameObject obj)
			: base(obj)
		{
			mSculptureName = LocalizeString("InitialTitle");
		}

		/// <summary>
		/// View is only added when the object does not itself implement IViewable. The stored model
		/// and shader are reapplied here so the object shows its recorded sculpture.
		/// </summary>
		public override void AddInteractions()
		{
			if (!(mScriptObject is IViewable))
			{
				mScriptObject.AddInteraction(ViewObjects.Singleton);
			}

			mScriptObject.AddInteraction(NameSculptureObject.Singleton);

			base.AddInteractions();

			if (mScriptObject != null)
			{
				if (mModelResourceKey != null)
				{
					mScriptObject.SetModel(mModelResourceKey.Key);
				}
				SetShaderIfNeeded();
			}
		}

		/// <summary>
		/// Uses the same IViewable test as AddInteractions, so it removes exactly what was added.
		/// </summary>
		public override void Dispose()
		{
			if (!(mScriptObject is IViewable))
			{
				mScriptObject.RemoveInteractionByType(ViewObjects.Singleton);
			}
			mScriptObject.RemoveInteractionByType(NameSculptureObject.Singleton);

			base.Dispose();
		}

		/// <summary>
		/// Value, actor and quality are set first. Ice becomes Stone on an IMagicGnome. Stone gets
		/// the 0x80 variant bit on a coin flip, and every material except Bronze gets a random
		/// texture index shifted into bits 8 and up. Example: Stone with the bit and index 2 gives
		/// 0x284. The packed value is returned.
		/// </summary>
		public uint SetSculptureInfo(Sim Actor, SculptureComponent.SculptureMaterial material, float value, SculptingSkill.SculptureQuality quality, Sim target)
		{
			SetValueActorAndQuality(Actor, value, quality, target);
			if ((material == SculptureComponent.SculptureMaterial.Ice) && (mScriptObject is IMagicGnome))
			{
				material = SculptureComponent.SculptureMaterial.Stone;
			}

			mSculptureMaterial = (uint)material;

			//stone has two differtent texture variations, textures are stone (variation 0) and rocks(variation 1)
			if ((material == SculptureComponent.SculptureMaterial.Stone) && RandomUtil.CoinFlip())
			{
				mSculptureMaterial |= 0x80;
			}
			if (material != SculptureComponent.SculptureMaterial.Bronze)
			{
				mSculptureMaterial |= (uint)((RandomUtil.GetInt(0, kNumSculptureTexturesPerMaterial - 1) << 8)); 
			}
			SetShaderIfNeeded();
			return mSculptureMaterial;
		}

		/// <summary>
		/// Keeps a packed value supplied by the caller when its masked material matches the
		/// requested one. Example: 0x184 with Stone is kept as is, while with Wood the first
		/// overload rerolls the variation bits.
		/// </summary>
		public uint SetSculptureInfo(Sim Actor, SculptureComponent.SculptureMaterial material, uint fullMaterial, float value, SculptingSkill.SculptureQuality quality, Sim target)
		{
			mSculptureMaterial = fullMaterial;
			if (material != Material)
			{
				return SetSculptureInfo(Actor, material, value, quality, target);
			}
			else
			{
				SetValueActorAndQuality(Actor, value, quality, target);
				SetShaderIfNeeded();
				return mSculptureMaterial;
			}
		}

		/// <summary>
		/// The CarefulCrafter multiplier is applied before the daily appreciation is computed, so
		/// appreciation uses the boosted value. The skill level must be strictly above the
		/// threshold; otherwise the previous daily value is left unchanged. A null target keeps the
		/// previous subject ID.
		/// </summary>
		private void SetValueActorAndQuality(Sim Actor, float value, SculptingSkill.SculptureQuality quality, Sim target)
		{
			if (target != null)
				mSculpteeID = target.SimDescription.SimDescriptionId ;

			mInitialValue = value;
			if (Actor != null)
			{
				if (Actor.HasTrait(TraitNames.CarefulCrafter))
				{
					mInitialValue *= TraitTuning.CarefulCrafterSculptureValueMultiplier;
				}
				mSculptorID = Actor.SimDescription.SimDescriptionId ;
				if (Actor.SkillManager.GetSkillLevel(SkillNames.Sculpting) > SculptingSkill.kLevelForAppreciation)
					mAppreciateDailyValue = mInitialValue * kDailyAppreciationPercent;
			}

			mQuality = quality;

			if (mScriptObject.Repairable != null)
			{
				mScriptObject.Repairable.ForceSetUnbreakable();
			}
		}

		/// <summary>
		/// Uses the delayed schedule and the extreme-cold check.
		/// </summary>
		public void StartMelting()
		{
			StartMelting(false);
		}
		

		/// <summary>
		/// Does nothing for materials other than Ice. If the sculptor's skill reports an ice
		/// personality, no alarm is set and the sculpture never melts. If the sculptor cannot be
		/// found, melting proceeds. With startImmediately, the one-minute alarm goes straight to
		/// AdvanceMeltStageInstant and skips the cold check.
		/// </summary>
		public void StartMelting(bool startImmediately)
		{
			if (Material == SculptureMaterial.Ice)
			{
				SimDescription artist = Artist;
				SculptingSkill skill = (artist != null) ? artist.SkillManager.GetSkill<SculptingSkill>(SkillNames.Sculpting) : null;
				bool meltWithDelay = true;
				if ((skill != null) && skill.IsIcePersonality())
				{
					meltWithDelay = false;
				}

				if (meltWithDelay)
				{
					if (startImmediately)
					{
						mMeltingAlarm = mScriptObject.AddAlarm(1.0f, TimeUnit.Minutes, AdvanceMeltStageInstant, "Ice Sculpture Melt Stage", AlarmType.AlwaysPersisted);
					}
					else
					{
						mMeltingAlarm = mScriptObject.AddAlarm(kIceMeltToBlock, TimeUnit.Hours, AdvanceMeltStage, "Ice Sculpture Melt Stage", AlarmType.AlwaysPersisted);
					}
				}
			}
		}

		public void SetModelGrab(ModelGrab modelGrab)
		{
			mModelResourceKey = modelGrab;
		}

		/// <summary>
		/// Only Clay, Wood and Stone return a letter. The shift keeps every bit above 7, so any
		/// value other than 0 or 1 returns "C". Example: 0x284 &gt;&gt; 8 = 2, which gives "C".
		/// </summary>
		public string GetTextureVariation()
		{
			SculptureMaterial mat = Material;
			switch (mat)
			{
				case (SculptureMaterial.Clay):
				case (SculptureMaterial.Wood):
				case (SculptureMaterial.Stone):
					uint texmod = (mSculptureMaterial >> 8);
					switch (texmod)
					{
						case (0):
							return "A";
						case (1):
							return "B";
						case (2):
						default:
							return "C";
					}
				default:
					break;
			}
			return String.Empty;
		}

		/// <summary>
		/// Example: a daily value of 40 with a dead sculptor adds 100 once, doubles the daily value
		/// to 80, then adds 80, for 180 in that call. Later calls add 80. A daily value of 0 means
		/// no appreciation at all.
		/// </summary>
		public void AppreciateSculpture()
		{
			if( mAppreciateDailyValue != 0 )
			{
				SimDescription artist = Artist;
				if( artist != null && artist.IsDead && ! mHasGottenDeathBonus )
				{
					// the sculptor's death will lead to some simoleon bonus
					mAppreciationAmount += kBonusForScultporsDeath;
					mHasGottenDeathBonus = true;
					// separated these two bonuses to be more flexible
					mAppreciateDailyValue *= kAppreciationMultiplierForDeadSims;
				} 
				mAppreciationAmount += mAppreciateDailyValue;
			}
		}

		/// <summary>
		/// In extreme cold the full delay restarts through StartMelting, which checks the
		/// sculptor's ice personality again.
		/// </summary>
		private void AdvanceMeltStage()
		{
			if (SeasonsManager.Enabled && SeasonsManager.IsExtremeCold())
			{
				StartMelting();
			}
			else
			{
				AdvanceMeltStageInstant();
			}
		}

		/// <summary>
		/// First checks whether the sculpture is in use. Contained objects are checked only when
		/// the sculpture itself is not. If anything is in use, it retries one minute later through
		/// AdvanceMeltStage. Otherwise it picks a melted replacement and either handles the
		/// inventory case or fades out the sculpture, moves the items that were on it, and adds
		/// puddles.
		/// </summary>
		private void AdvanceMeltStageInstant()
		{
			mScriptObject.ObjectStateChanged(true);

			bool canMelt = false;
			if (mScriptObject.UseCount > 0)
			{
				canMelt = true;
			}
			else
			{
				List<GameObject> children = mScriptObject.GetContainedObjectList<GameObject>(mScriptObject.GetContainmentSlots());
				foreach (GameObject child in children)
				{
					if (child.UseCount > 0)
					{
						child.ObjectStateChanged(true);
						canMelt = true;
					}
				}
			}

			if (canMelt)
			{
				mMeltingAlarm = mScriptObject.AddAlarm(1.0f, TimeUnit.Minutes, AdvanceMeltStage, "Ice Sculpture Melt Stage Retry", AlarmType.AlwaysPersisted);
			}
			else
			{
				IGameObject melted = null;

				// A sculpting-station parent acts as the melted result itself, so nothing new is
				// created or placed.
				ISculptingStation station = mScriptObject.Parent as ISculptingStation;
				if (station != null)
				{
					//If the ice sculpture is on a sculpting station, we use the sculpting station's replacement
					melted = station as IGameObject;
				}
				else
				{
					//If not, we create a new one to take its place
					melted = GlobalFunctions.CreateObject("meltedIceSculpture", ProductVersion.EP3, mScriptObject.Position, mScriptObject.Level, mScriptObject.ForwardVector);

					// A sim-sculpture base parent is destroyed along with the sculpture rather
					// than kept as a parent for the replacement.
					if (mScriptObject.Parent is ISimSculptureBase)
					{
						((IScriptObject)mScriptObject.Parent).Destroy();
					}
					else
					{
						//Parent the new object to the one we are destroying so that it inherits its transform
						IGameObject tempParent = mScriptObject.Parent;
						if (tempParent != null)
						{
							bool unused = false;
							// The slot is read before UnParent, while the sculpture is still
							// attached to it.
							Slot slot = Slots.GetParentSlot(mScriptObject.ObjectId, ref unused);
							mScriptObject.UnParent();
							melted.ParentToSlot(tempParent, slot);
						}
					}

					melted.AddToWorld();
				}

				// In an inventory, the melted object goes to the owning household's shared
				// inventory and is destroyed if it does not fit. The sculpture itself is always
				// destroyed here.
				if (mScriptObject.InInventory)
				{
					Lot lotAtPos = mScriptObject.GetOwnerLot();
					if (((lotAtPos != null) && (lotAtPos.Household != null)) && ((lotAtPos.Household.SharedFamilyInventory != null) && (lotAtPos.Household.SharedFamilyInventory.Inventory != null)))
					{
						if (!lotAtPos.Household.SharedFamilyInventory.Inventory.TryToAdd(melted))
						{
							((IScriptObject)melted).Destroy();
						}
					}

					mScriptObject.Destroy();
				}
				else
				{
					//Create the puddles near the object
					List<GameObject> sculptureChildren = new List<GameObject>();
					// Fills the list with the sculpture's children. The list can include the
					// sculpture itself, which the later loop skips.
					mScriptObject.FadeOutThisAndChildren(true, sculptureChildren);
					// Position, facing and household are captured now, because the sculpture is
					// destroyed before the children are placed.
					Vector3 sculpturePos = mScriptObject.Position;
					Vector3 sculptureFwd = mScriptObject.ForwardVector;
					Household householdAtLocation = mScriptObject.LotCurrent.Household;

					foreach (GameObject child in sculptureChildren)
					{
						child.UnParent();
					}

					//make sure the world has updated.  If we don't do this we can get
					//temporary crashes when the slots off the sculpture are empty
					mScriptObject.RemoveFromWorld();
					mScriptObject.Destroy();
					Simulator.Sleep(0);

					//Place all of the items that were on the sculpture back in the world
					foreach (GameObject child in sculptureChildren)
					{
						if (child == mScriptObject)
						{
							continue;
						}
						// Position and facing are passed by reference and overwritten, so each
						// found spot becomes the starting point for the next child's search.
						if (GlobalFunctions.FindGoodLocationNearby(child, ref sculpturePos, ref sculptureFwd))
						{
							child.SetPosition(sculpturePos);
							child.SetForward(sculptureFwd);
						}
						else
						{
							// Falls back to the household's shared inventory, or destroys the item
							// when the lot has no household. FadeIn runs in every case.
							if (householdAtLocation != null)
							{
								householdAtLocation.SharedFamilyInventory.Inventory.TryToAdd(child);
							}
							else
							{
								child.Destroy();
							}
						}
						child.FadeIn(false);
					}

					//If the world has changed (user interaction, etc) after the momemnt
					//when we choose these valid positions, they could be taken over and
					//the puddles will get placed onto of the other objects.
					for (int i = 0; i < kNumPuddlesMeltToHeap; i++)
					{
						// Puddles are placed at the melted object's position, which is either the
						// station or the newly created object.
						PuddleManager.AddPuddle(melted.Position);
					}
				}
			}
		}

		/// <summary>
		/// Only the sculptor can name the sculpture, and only once.
		/// </summary>
		internal bool CanName(Sim a)
		{
			return (!IsNamed && (a.SimDescription.SimDescriptionId == mSculptorID));
		}

		internal void SetName(string name)
		{
			mSculptureName = name;
		}

		/// <summary>
		/// Writes every field under its key. The model key is written as an index into resKeyTable,
		/// and only when a model grab exists.
		/// </summary>
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			writer.WriteString(kGUIDSculptureName, mSculptureName);
			writer.WriteUint64(kGUIDSculptor, mSculptorID);
			writer.WriteUint64(kGUIDSculpteeID, mSculpteeID);
			writer.WriteBool(kGUIDIsNamed, IsNamed);
			writer.WriteFloat(kGUIDInitialValue, mInitialValue);
			writer.WriteUint32(kGUIDSculptureMaterial, mSculptureMaterial);

			writer.WriteFloat( kGUIDAppreciationAmount,  mAppreciationAmount );
			writer.WriteFloat( kGUIDAppreciateDailyValue, mAppreciateDailyValue );
			writer.WriteBool(  kGUIDHasGottenDeathBonus,  mHasGottenDeathBonus );

			writer.WriteInt32(kGUIDQuality, (int) mQuality);

			if (mModelResourceKey != null)
			{
				writer.WriteInt32(kGUIDSculptureKey, resKeyTable.AddKey(mModelResourceKey.Key));
			}
			return true;
		}

		/// <summary>
		/// Each missing key falls back to a default: the localized initial title, zero, or false.
		/// The model is rebuilt only when the key was read, and the shader is reapplied from the
		/// restored packed value.
		/// </summary>
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			reader.ReadString(kGUIDSculptureName, out mSculptureName, LocalizeString("InitialTitle"));
			reader.ReadUint64(kGUIDSculptor, out mSculptorID, 0);
			reader.ReadUint64(kGUIDSculpteeID, out mSculpteeID, 0);
			reader.ReadBool(kGUIDIsNamed, out IsNamed, false);
			reader.ReadFloat(kGUIDInitialValue, out mInitialValue, 0.0f);
			reader.ReadUint32(kGUIDSculptureMaterial, out mSculptureMaterial, 0);

			reader.ReadFloat( kGUIDAppreciationAmount,  out mAppreciationAmount, 0.0f );
			reader.ReadFloat( kGUIDAppreciateDailyValue, out mAppreciateDailyValue, 0.0f );
			reader.ReadBool( kGUIDHasGottenDeathBonus, out mHasGottenDeathBonus, false );

			int quality = 0;
			reader.ReadInt32( kGUIDQuality, out quality, 0);
			mQuality = (SculptingSkill.SculptureQuality) quality;

			int resIndex = -1;
			if (reader.ReadInt32(kGUIDSculptureKey, out resIndex, -1))
			{
				mModelResourceKey = new ModelGrab(resKeyTable[resIndex]);
			}
			SetShaderIfNeeded();
			return true;
		}

		/// <summary>
		/// Skips None, Topiary and Metal. It passes the full packed value, variation bits included,
		/// not just the material.
		/// </summary>
		private void SetShaderIfNeeded()
		{
			if ((Material != SculptureMaterial.None) && (Material != SculptureMaterial.Topiary) && (Material != SculptureMaterial.Metal))
			{
				World.ObjectSetSculptureType(mScriptObject.ObjectId, mSculptureMaterial);
			}
		}

		/// <summary>
		/// Returns true and sets the jazz state for CantStandArt sims, adding the buff only if it
		/// is absent. It returns false for everyone else.
		/// </summary>
		public bool ArtisticObjectSpecificEffects(Sim actor, ref string jazzState)
		{
			// check for cantstandart (revolted by art)
			if ( actor.HasTrait( TraitNames.CantStandArt ) )
			{
				if ( ! actor.BuffManager.HasElement( BuffNames.CantStandArt ) )
					actor.BuffManager.AddElement( BuffNames.CantStandArt, Origin.FromViewingArt ) ;
				// set jazzAnim
				jazzState = "CantStandArtTraitReaction" ;
				return true;
			}
			return false ;
		}

		#region IViewableBase Members

		public string GetViewInteractionName(Sim actor)
		{
			return (IsNamed == true) ? LocalizeString("ViewInteractionName", mSculptureName) : ViewObjects.DefaultInteractionName;
		}

		public float MinDistanceFromObjectToView
		{
			get { return MinDistanceToView; }
		}

		public float MaxDistanceFromObjectToView
		{
			get { return MaxDistanceToView; }
		}

		/// <summary>
		/// A sculpture can be viewed only once it is finished.
		/// </summary>
		public bool IsViewable(Sim viewingSim)
		{
			bool result = false;

			if (IsFinished)
			{
				result = true;
			}

			return result;
		}

		/// <summary>
		/// The notification appears only for a selectable sim that is not acting autonomously.
		/// </summary>
		public void OnView(Sim viewingSim)
		{
			if ((viewingSim.IsSelectable) && (!viewingSim.IsInAutonomousInteraction()))
			{
				string viewString = GetViewString();
				StyledNotification.Format format = new StyledNotification.Format(viewString, mScriptObject.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
				StyledNotification.Show(format);
			}
		}

		/// <summary>
		/// An object without a physics shape routes viewers to its parent.
		/// </summary>
		public GameObject GetViewRouteTarget()
		{
			return (mScriptObject is IHasNoPhysicsShape) ? (mScriptObject.Parent as GameObject) : mScriptObject;
		}

		#endregion

		/// <summary>
		/// Compares the truncated initial value with the object's Value. Example: an initial value
		/// of 120.7 becomes 120; against an object value of 161, both numbers are shown. When they
		/// match, only one is shown.
		/// </summary>
		protected string GetViewString()
		{
			if ((int)mInitialValue != mScriptObject.Value)
			{
				return LocalizeString("ViewTNS", mSculptureName, Artist, GetQualityString(), (int)mInitialValue, mScriptObject.Value);
			}
			return LocalizeString("ViewTNSNoAppreciation", mSculptureName, Artist, GetQualityString(), mScriptObject.Value);
		}

		/// <summary>
		/// Any quality not listed here maps to Quality.Any.
		/// </summary>
		public Quality GetStandardQuality()
		{
			switch (mQuality)
			{
				case SculptingSkill.SculptureQuality.Failure:
					return Quality.Foul;
				case SculptingSkill.SculptureQuality.Normal:
					return Quality.Neutral;
				case SculptingSkill.SculptureQuality.Brilliant:
					return Quality.VeryNice;
				case SculptingSkill.SculptureQuality.Masterpiece:
					return Quality.Perfect;
				default:
					return Quality.Any;
			}
		}

		/// <summary>
		/// Brilliant and Masterpiece use fixed strings. Every other quality is graded by initial
		/// value against the two thresholds.
		/// </summary>
		public string GetQualityString()
		{
			switch (mQuality)
			{
				case SculptingSkill.SculptureQuality.Brilliant:
					return Localization.LocalizeString("Gameplay/Objects/HobbiesSkills/EaselCanvas:Brilliant");
				case SculptingSkill.SculptureQuality.Masterpiece:
					return Localization.LocalizeString("Gameplay/Objects/HobbiesSkills/EaselCanvas:Masterpiece");
				default:
					if (mInitialValue < kMediumValueThreshold)
					{
						return Localization.LocalizeString("Gameplay/Objects/HobbiesSkills/EaselCanvas:Average");
					}
					if (mInitialValue < kHighValueThreshold)
					{
						return Localization.LocalizeString("Gameplay/Objects/Quality:QualityNice");
					}
					return Localization.LocalizeString("Gameplay/Objects/Quality:QualityGreat");
			}
		}

		#region Sculpture Interactions
		/// <summary>
		/// Immediate naming interaction. The same Run is used when the sculpture is in an
		/// inventory.
		/// </summary>
		private sealed class NameSculptureObject : ImmediateInteraction<Sim, GameObject>
		{
			private const string sLocalizationKey = "Gameplay/ObjectComponents/SculptureComponent/NameSculptureObject";

			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/ObjectComponents/SculptureComponent/NameSculptureObject:" + name, parameters);
			}

			[DoesntRequireTuning]
			private sealed class Definition : ImmediateInteractionDefinition<Sim, GameObject, NameSculptureObject>
			{
				protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
				{
					return Localization.LocalizeString("Gameplay/Objects/HobbiesSkills/Photograph:NameInteractionName");
				}

				/// <summary>
				/// Hidden for unfinished sculptures, and otherwise allowed only when CanName
				/// passes.
				/// </summary>
				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					//If it's an unfinished sculpture, don't show the name.
					if (!target.SculptureComponent.IsFinished)
					{
						return false;
					}

					return target.SculptureComponent.CanName(a);
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// The dialog is prefilled with a random default name. An empty result leaves both the
			/// name and IsNamed unchanged.
			/// </summary>
			protected override bool Run()
			{
				string defaultname = Localization.LocalizeString("Gameplay/Objects/HobbiesSkills/SculptingStation:DefaultSculptureName" + RandomUtil.GetInt(1, kNumDefaultSculptureNames));
				string newName = StringInputDialog.Show(LocalizeString("NameDialogTitle"), LocalizeString("NameDialog"), defaultname, false, ModalDialog.PauseMode.PauseSimulator);
				if (newName != String.Empty)
				{
					Target.SculptureComponent.SetName(newName);
					Target.SculptureComponent.IsNamed = true;
				}
				return true;
			}

			protected override bool RunFromInventory()
			{
				return Run();
			}
		}
		#endregion

		/// <summary>
		/// Looked up on each access, so it is null whenever no description matches the stored ID.
		/// </summary>
		public SimDescription Artist
		{
			get	{ return SimDescription.Find(mSculptorID); }
		}

		/// <summary>
		/// Saved with the component, so the death bonus is paid at most once even across loads.
		/// </summary>
		private bool mHasGottenDeathBonus = false;
		private float mAppreciateDailyValue;

		/// <summary>
		/// Returns an empty list, or one subject when the stored ID resolves to a description.
		/// </summary>
		public List<SimDescription> GetSubjectSims()
		{
			List<SimDescription> subjects = new List<SimDescription>();

			SimDescription subject = SimDescription.Find(mSculpteeID);
			if (subject != null)
			{
				subjects.Add(subject);
			}

			return subjects;
		}

		/// <summary>
		/// CantStandArt observers get 0. The artistic bonus is a flat addition on top of the
		/// value-based score.
		/// </summary>
		internal float GetEnvironmentScore(Sim observer)
		{
			float total = 0;
			if ( observer.TraitManager.HasElement(TraitNames.CantStandArt)) 
				return 0;
			if (observer.TraitManager.HasAnyElement(new TraitNames[]{TraitNames.Artistic, TraitNames.SavvySculptor}))
				total = kArtsyEnvironmentScoreBonus;

			return (Value * kValueMultiplierForEnvironmentScore) + total;
		}
	}
}
