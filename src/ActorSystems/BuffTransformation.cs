/*
 * Runs transformation buffs, which temporarily give a Sim a generated outfit, motive changes and
 * blocked socials. Per-buff settings are read once from the "BuffTransform" XML table into a
 * static dictionary keyed by buff name, and every instance reads its settings from there. On
 * addition the buff replaces any current transform buff and queues a one-shot simulator task that
 * builds the transformed outfit and starts a delayed outfit swap. When the swap is ready, its
 * callback applies the effects and marks them applied. On removal, that flag decides whether the
 * effects are undone or the pending swap is cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffTransformation : Buff
	{
		/// <summary>
		/// Per-Sim state for one transformation, shared between the queued outfit task, the
		/// swap-ready callback and removal or reset; mEffectsApplied is the handoff between the
		/// pending and active phases.
		/// </summary>
		public class BuffTransformationInstance : BuffInstance
		{
			private SimDescription mTargetSim;

			/// <summary>
			/// Set by CancelTransformedOutfitSwap so that a swap callback arriving after
			/// cancellation applies nothing.
			/// </summary>
			protected bool mAbort;

			/// <summary>
			/// True only after ApplyEffects has run; OnRemoval, OnReset and OnLoadFixup branch on
			/// it to choose between undoing effects and cancelling the pending swap.
			/// </summary>
			protected bool mEffectsApplied;

			/// <summary>
			/// Marked non-persistable; when it is null, GenerateAndApplyTransformOutfit fills it
			/// with ApplyTransformedOutfitSwap before starting the swap.
			/// </summary>
			[PersistableAttribute(false)]
			private CASUtils.SwapReadyCallback mOutfitReadyCallback;

			/// <summary>
			/// Caches the uniform picked by GetTransformUniform so the pick stays fixed for this
			/// transformation; RemoveEffects clears it so the next transformation picks again.
			/// </summary>
			private string mTransformUniformName;

			private ProductVersion mDataVersion;

			public override SimDescription TargetSim => mTargetSim;

			public bool EffectsApplied => mEffectsApplied;

			public CASUtils.SwapReadyCallback OutfitReadyCallback => mOutfitReadyCallback;

			/// <summary>
			/// Looks up the shared per-buff settings in the static table filled by
			/// ParseTransformationData, keyed by this instance's buff guid.
			/// </summary>
			protected BuffTransformInfo TransformInfo
			{
				get
				{
					return BuffTransformation.sTransformationBuffInfo[Guid];
				}
			}

			public string TransformUniformName
			{
				get
				{
					return mTransformUniformName;
				}
				set
				{
					mTransformUniformName = value;
				}
			}

			public ProductVersion DataVersion
			{
				get
				{
					return mDataVersion;
				}
				set
				{
					mDataVersion = value;
				}
			}

			/// <summary>
			/// AutoSelect in the settings means the transformation leaves the walk style to the
			/// Sim; any other value overrides it.
			/// </summary>
			public bool OverridesWalkCycle
			{
				get
				{
					if (TransformInfo == null)
					{
						return false;
					}
					return TransformInfo.mWalkStyle != Sim.WalkStyle.AutoSelect;
				}
			}

			public bool OverridesRunCycle
			{
				get
				{
					if (TransformInfo == null)
					{
						return false;
					}
					return TransformInfo.mRunStyle != Sim.WalkStyle.AutoSelect;
				}
			}

			public BuffTransformationInstance()
			{
			}

			public BuffTransformationInstance(CASUtils.SwapReadyCallback outfitReadyCallback, Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
				mOutfitReadyCallback = outfitReadyCallback;
			}

			/// <summary>
			/// Only the callback and the base buff values are passed on; the target Sim, cached
			/// uniform and abort and applied flags start at their defaults in the copy.
			/// </summary>
			public override BuffInstance Clone()
			{
				return new BuffTransformationInstance(OutfitReadyCallback, mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}

			/// <summary>
			/// When a Sim is loaded with the swap still pending, the pending swap is dropped and
			/// the effects are applied directly, so the buff does not stay inactive after load.
			/// </summary>
			public override bool OnLoadFixup(Sim actor)
			{
				bool loaded = base.OnLoadFixup(actor);
				if (loaded && !mEffectsApplied)
				{
					TargetSim.CreatedSim.AbortOutfitDelayedSwap();
					ApplyEffects(mTargetSim.CreatedSim, this);
				}
				return loaded;
			}

			public override void SetTargetSim(SimDescription targetSim)
			{
				mTargetSim = targetSim;
			}

			public void SetOutfitReadyCallback(CASUtils.SwapReadyCallback readyDelegate)
			{
				mOutfitReadyCallback = readyDelegate;
			}

			/// <summary>
			/// Runs from the one-shot task queued by OnAddition. It uses the Sim's current outfit
			/// and falls back to Everyday when no category is set. A generated outfit is appended
			/// last in Supernatural, so it is read back at count - 1; for example, a werewolf with
			/// its own outfit at 0 has count 2 afterwards and gets index 1. No swap is started when
			/// generation fails.
			/// </summary>
			public virtual void GenerateAndApplyTransformOutfit()
			{
				OutfitCategories currentOutfitCategory = TargetSim.CreatedSim.CurrentOutfitCategory;
				if (currentOutfitCategory == OutfitCategories.None)
				{
					currentOutfitCategory = OutfitCategories.Everyday;
				}
				SimOutfit currentOutfit = TargetSim.GetOutfit(currentOutfitCategory, TargetSim.CreatedSim.CurrentOutfitIndex);
				if (GenerateTransformOutfit(currentOutfit))
				{
					int index = TargetSim.GetOutfitCount(OutfitCategories.Supernatural) - 1;
					SimOutfit outfit = TargetSim.GetOutfit(OutfitCategories.Supernatural, index);
					if (mOutfitReadyCallback == null)
					{
						mOutfitReadyCallback = ApplyTransformedOutfitSwap;
					}
					TargetSim.CreatedSim.SwitchToOutfitDelayed(outfit, mOutfitReadyCallback);
				}
			}

			/// <summary>
			/// Swap-ready callback. Effects are applied before the swap is performed, and a
			/// non-zero censor type captured beforehand is re-enabled afterwards. Does nothing once
			/// mAbort is set.
			/// </summary>
			public virtual void ApplyTransformedOutfitSwap()
			{
				if (!mAbort)
				{
					Sim.CensorType censorType = TargetSim.CreatedSim.GetCensorType;
					ApplyEffects(TargetSim.CreatedSim, this);
					TargetSim.CreatedSim.DoOutfitDelayedSwap();
					if (censorType != 0)
					{
						TargetSim.CreatedSim.EnableCensor(censorType);
					}
				}
			}

			/// <summary>
			/// mAbort is set first so a late swap callback is ignored; the pending swap is then
			/// dropped and the buff is removed from the Sim's manager by guid.
			/// </summary>
			public virtual void CancelTransformedOutfitSwap()
			{
				mAbort = true;
				if (TargetSim.CreatedSim != null)
				{
					TargetSim.CreatedSim.AbortOutfitDelayedSwap();
					if (TargetSim.CreatedSim.BuffManager != null)
					{
						TargetSim.CreatedSim.BuffManager.RemoveElement(BuffGuid);
					}
				}
			}

			/// <summary>
			/// Cancels only while the transformation is still pending; an active transformation is
			/// left in place. Always reports success.
			/// </summary>
			public virtual bool OnReset()
			{
				if (!mEffectsApplied)
				{
					CancelTransformedOutfitSwap();
				}
				return true;
			}

			/// <summary>
			/// Builds the transformed outfit by loading the current outfit into a SimBuilder and
			/// overlaying the uniform's parts limited to the uniform's components. Parts whose body
			/// type bit is missing from GetTransformUniformComponents' mask are then stripped.
			/// Returns false when either outfit is null or invalid, or when the cached result is
			/// invalid.
			/// </summary>
			public virtual bool GenerateTransformOutfit(SimOutfit currentOutfit)
			{
				bool result = false;
				SimOutfit transformUniform = GetTransformUniform();
				if (currentOutfit != null && transformUniform != null)
				{
					if (currentOutfit == null || !currentOutfit.IsValid || transformUniform == null || !transformUniform.IsValid)
					{
						return false;
					}
					SimBuilder simBuilder = new SimBuilder();
					simBuilder.UseCompression = true;
					OutfitUtils.SetOutfit(simBuilder, currentOutfit, null);
					ulong components = transformUniform.GetComponents();
					OutfitUtils.SetOutfit(simBuilder, transformUniform, TargetSim, components);
					ulong transformUniformComponents = GetTransformUniformComponents(currentOutfit.GetComponents());
					// The parts are copied to an array first, so the loop walks a snapshot while
					// RemovePart changes the builder's list.
					CASPart[] array = new CASPart[simBuilder.Parts.Count];
					simBuilder.Parts.CopyTo(array, 0);
					foreach (CASPart part in array)
					{
						// Each body type maps to one bit; for example, body type 3 tests bit 8 (1
						// << 3), and the part is kept only if the mask has that bit. A mask of
						// ulong.MaxValue keeps every part.
						bool remove = (transformUniformComponents & (ulong)(1L << (int)part.BodyType)) == 0 && transformUniformComponents != ulong.MaxValue;
						if (remove)
						{
							simBuilder.RemovePart(part);
						}
					}
					// When the uniform's component mask has its top bit set and its part flags
					// lack bit 2, the builder's base hair colour is pushed to hair, eyebrows and
					// body hair.
					if ((components & 0x8000000000000000uL) != 0 && (transformUniform.GetPartsAsFlags() & 2) == 0)
					{
						// HairBaseColor channels are scaled from 0..1 to 0..255 and truncated; for
						// example, 0.5 becomes 127.
						Color color = new Color((int)(simBuilder.HairBaseColor.x * 255f), (int)(simBuilder.HairBaseColor.y * 255f), (int)(simBuilder.HairBaseColor.z * 255f));
						OutfitUtils.InjectHairColor(simBuilder, new Color[4] { color, color, color, color }, BodyTypes.Hair);
						OutfitUtils.InjectHairColor(simBuilder, new Color[4] { color, color, color, color }, BodyTypes.EyeBrows);
						OutfitUtils.InjectEyeBrowHairColor(simBuilder, color);
						OutfitUtils.InjectBodyHairColor(simBuilder, color);
					}
					// The cache name includes the Sim description id, so generated outfits are
					// named per Sim.
					ResourceKey key = simBuilder.CacheOutfit("BuffTransformation.GenerateTransformOutfitInternal_" + TargetSim.SimDescriptionId);
					currentOutfit = new SimOutfit(key);
					if (currentOutfit.IsValid)
					{
						// Earlier transformed outfits are deleted before the new one is added, so
						// the new outfit ends up last in Supernatural, where
						// GenerateAndApplyTransformOutfit reads it.
						DeleteTransformedOutfits();
						TargetSim.AddOutfit(currentOutfit, OutfitCategories.Supernatural);
						TargetSim.ForceSetBodyShape(currentOutfit.MorphWeightA, currentOutfit.MorphWeightB, currentOutfit.MorphWeightC, currentOutfit.MorphWeightD);
						result = true;
					}
				}
				return result;
			}

			/// <summary>
			/// Picks a uniform only while no name is cached, choosing at random among those
			/// matching the Sim's age, gender and species flags. Returns null when nothing matches,
			/// which makes GenerateTransformOutfit return false.
			/// </summary>
			protected virtual SimOutfit GetTransformUniform()
			{
				BuffTransformInfo.OutfitInfo outfitInfo = default(BuffTransformInfo.OutfitInfo);
				outfitInfo.mOutfitName = string.Empty;
				outfitInfo.mDataVersion = ProductVersion.Undefined;
				outfitInfo.mAgeGenderOfUniform = CASAgeGenderFlags.None;
				if (string.IsNullOrEmpty(TransformUniformName))
				{
					TransformInfo.GetTransformUniformNameAndVersion(TargetSim.AgeGenderSpecies, out outfitInfo);
					TransformUniformName = outfitInfo.mOutfitName;
					DataVersion = outfitInfo.mDataVersion;
				}
				if (string.IsNullOrEmpty(TransformUniformName))
				{
					return null;
				}
				ResourceKey key = ResourceKey.CreateOutfitKeyFromProductVersion(TransformUniformName, DataVersion);
				SimOutfit result = new SimOutfit(key);
				return result;
			}

			/// <summary>
			/// Override point for the body-type mask that GenerateTransformOutfit keeps; this
			/// version keeps exactly the current outfit's components.
			/// </summary>
			protected virtual ulong GetTransformUniformComponents(ulong outfitComponents)
			{
				return outfitComponents;
			}

			/// <summary>
			/// Undoes the transformed look: deletes Supernatural transform outfits and restores
			/// body shape from the current outfit when its key is valid. It switches the Sim back
			/// to its current category only if no other outfit change is pending, then re-enables
			/// the censor captured at the start.
			/// </summary>
			protected void RemoveTransformOutfit()
			{
				DeleteTransformedOutfits();
				if (TargetSim.CreatedSim != null)
				{
					Sim.CensorType censorType = TargetSim.CreatedSim.GetCensorType;
					SimOutfit outfit = TargetSim.GetOutfit(TargetSim.CreatedSim.CurrentOutfitCategory, TargetSim.CreatedSim.CurrentOutfitIndex);
					if (outfit != null && outfit.Key != ResourceKey.kInvalidResourceKey)
					{
						TargetSim.ForceSetBodyShape(outfit.MorphWeightA, outfit.MorphWeightB, outfit.MorphWeightC, outfit.MorphWeightD);
					}
					if (!TargetSim.CreatedSim.IsOutfitPending())
					{
						TargetSim.CreatedSim.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, TargetSim.CreatedSim.CurrentOutfitCategory, true);
					}
					if (censorType != 0)
					{
						TargetSim.CreatedSim.EnableCensor(censorType);
					}
				}
			}

			/// <summary>
			/// Removes from the last index down so each removal leaves the lower indices unchanged.
			/// Werewolves keep index 0; for example, with three Supernatural outfits, indices 2 and
			/// 1 are removed and 0 stays.
			/// </summary>
			protected void DeleteTransformedOutfits()
			{
				if (TargetSim != null)
				{
					int firstIndex = 0;
					if (TargetSim.IsWerewolf)
					{
						firstIndex = 1;
					}
					ArrayList outfits = TargetSim.GetOutfits(OutfitCategories.Supernatural);
					for (int index = outfits.Count - 1; index >= firstIndex; index--)
					{
						TargetSim.RemoveOutfit(OutfitCategories.Supernatural, index, true);
					}
				}
			}

			private static bool isPartInArray(SimOutfit inOutfit, CASPart part)
			{
				foreach (CASPart outfitPart in inOutfit.Parts)
				{
					if (part.Key == outfitPart.Key)
					{
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Unpauses the buff, adds the configured motives, disables six motives when locking is
			/// configured, and hides socials when interactions are disabled. It then invokes the
			/// configured static addition callback with (actor, instance), and sets mEffectsApplied
			/// last.
			/// </summary>
			protected virtual void ApplyEffects(Sim actor, BuffInstance bi)
			{
				BuffManager buffManager = actor.BuffManager;
				BuffTransformationInstance buffTransformationInstance = bi as BuffTransformationInstance;
				buffManager.UnpauseBuff(base.BuffGuid);
				foreach (CommodityKind motive in TransformInfo.mMotives)
				{
					actor.Motives.CreateMotive(motive);
				}
				if (TransformInfo.mLockMotives)
				{
					actor.Motives.DisableMotive(CommodityKind.Bladder);
					actor.Motives.DisableMotive(CommodityKind.Energy);
					actor.Motives.DisableMotive(CommodityKind.Hunger);
					actor.Motives.DisableMotive(CommodityKind.Fun);
					actor.Motives.DisableMotive(CommodityKind.Social);
					actor.Motives.DisableMotive(CommodityKind.Hygiene);
				}
				if (TransformInfo.mDisableInteractions)
				{
					actor.SimDescription.ShowSocialsOnSim = false;
					actor.DisableSocialsOnSim();
				}
				if (TransformInfo.OnAdditionCallback != null)
				{
					TransformInfo.OnAdditionCallback.Invoke(null, new object[2] { actor, buffTransformationInstance });
				}
				mEffectsApplied = true;
			}

			/// <summary>
			/// Mirrors ApplyEffects: removes the added motives, re-enables the six locked motives
			/// and resets each with SetValue(-30, 24), and removes the transform outfit. It then
			/// clears the cached uniform, restores socials, and invokes the removal callback with
			/// (actor, instance).
			/// </summary>
			public virtual void RemoveEffects(Sim actor, BuffInstance bi)
			{
				BuffTransformationInstance buffTransformationInstance = bi as BuffTransformationInstance;
				foreach (CommodityKind motive in TransformInfo.mMotives)
				{
					actor.Motives.RemoveMotive(motive);
				}
				if (TransformInfo.mLockMotives)
				{
					actor.Motives.EnableMotive(CommodityKind.Bladder);
					actor.Motives.SetValue(CommodityKind.Bladder, -30f, 24f);
					actor.Motives.EnableMotive(CommodityKind.Energy);
					actor.Motives.SetValue(CommodityKind.Energy, -30f, 24f);
					actor.Motives.EnableMotive(CommodityKind.Hunger);
					actor.Motives.SetValue(CommodityKind.Hunger, -30f, 24f);
					actor.Motives.EnableMotive(CommodityKind.Fun);
					actor.Motives.SetValue(CommodityKind.Fun, -30f, 24f);
					actor.Motives.EnableMotive(CommodityKind.Social);
					actor.Motives.SetValue(CommodityKind.Social, -30f, 24f);
					actor.Motives.EnableMotive(CommodityKind.Hygiene);
					actor.Motives.SetValue(CommodityKind.Hygiene, -30f, 24f);
				}
				RemoveTransformOutfit();
				buffTransformationInstance.TransformUniformName = null;
				buffTransformationInstance.DataVersion = ProductVersion.Undefined;
				if (TransformInfo.mDisableInteractions)
				{
					actor.SimDescription.ShowSocialsOnSim = true;
					actor.EnableSocialsOnSim();
				}
				if (TransformInfo.OnRemovalCallback != null)
				{
					TransformInfo.OnRemovalCallback.Invoke(null, new object[2] { actor, buffTransformationInstance });
				}
			}

			public virtual Sim.WalkStyle GetWalkCycle()
			{
				return TransformInfo.mWalkStyle;
			}

			public virtual Sim.WalkStyle GetRunCycle()
			{
				return TransformInfo.mRunStyle;
			}

			/// <summary>
			/// True when the settings forbid uniform changes; the overload below also blocks a
			/// change to Singed whenever OverwriteSinged is set.
			/// </summary>
			public bool DisallowClothesChange()
			{
				return !TransformInfo.CanChangeUniform;
			}

			public bool DisallowClothesChange(OutfitCategories OutfitCategories)
			{
				if (OutfitCategories == OutfitCategories.Singed && TransformInfo.OverwriteSinged)
				{
					return true;
				}
				return DisallowClothesChange();
			}
		}

		/// <summary>
		/// Settings for one transformation buff, built row by row by ParseTransformationData; only
		/// the named constructor fills the lists.
		/// </summary>
		public sealed class BuffTransformInfo
		{
			public struct OutfitInfo
			{
				public string mOutfitName;

				public CASAgeGenderFlags mAgeGenderOfUniform;

				public ProductVersion mDataVersion;
			}

			public BuffNames mBuffGuid;

			public Sim.WalkStyle mWalkStyle;

			public Sim.WalkStyle mRunStyle;

			public List<CommodityKind> mMotives;

			public bool mLockMotives;

			public List<CommodityKind> mTraits;

			private List<OutfitInfo> mTransformOutfitsInfo;

			public bool mDisableInteractions;

			public List<InteractionDefinition> mInteractionsToAdd;

			/// <summary>
			/// Lower numbers win: ShouldBlockByPriority blocks a new buff whose value is greater
			/// than the existing one's. The value stays 0 when the Priority column is empty.
			/// </summary>
			public int mPriority;

			private bool mCanChangeUniform;

			private bool mOverwriteSinged;

			private MethodInfo mOnAdditionCallback;

			private MethodInfo mOnRemovalCallback;

			public bool CanChangeUniform
			{
				get
				{
					return mCanChangeUniform;
				}
				set
				{
					mCanChangeUniform = value;
				}
			}

			public bool OverwriteSinged
			{
				get
				{
					return mOverwriteSinged;
				}
				set
				{
					mOverwriteSinged = value;
				}
			}

			public MethodInfo OnAdditionCallback
			{
				get
				{
					return mOnAdditionCallback;
				}
				set
				{
					mOnAdditionCallback = value;
				}
			}

			public MethodInfo OnRemovalCallback
			{
				get
				{
					return mOnRemovalCallback;
				}
				set
				{
					mOnRemovalCallback = value;
				}
			}

			private BuffTransformInfo()
			{
			}

			public BuffTransformInfo(BuffNames name)
			{
				mBuffGuid = name;
				mWalkStyle = Sim.WalkStyle.AutoSelect;
				mRunStyle = Sim.WalkStyle.AutoSelect;
				mMotives = new List<CommodityKind>();
				mTraits = new List<CommodityKind>();
				mTransformOutfitsInfo = new List<OutfitInfo>();
				mInteractionsToAdd = new List<InteractionDefinition>();
			}

			/// <summary>
			/// A buff can hold several uniforms; each is kept with its age and gender flags and
			/// data version for later matching.
			/// </summary>
			public void AddTransformUniform(string name, CASAgeGenderFlags flags, ProductVersion version)
			{
				OutfitInfo item = default(OutfitInfo);
				item.mOutfitName = name;
				item.mAgeGenderOfUniform = flags;
				item.mDataVersion = version;
				mTransformOutfitsInfo.Add(item);
			}

			/// <summary>
			/// A uniform qualifies only if it shares at least one bit with the requested flags
			/// inside mask 0x7F and also inside mask 0x3000. One qualifying entry is chosen at
			/// random; with none, the output stays at an empty name, no flags and an undefined
			/// version.
			/// </summary>
			public void GetTransformUniformNameAndVersion(CASAgeGenderFlags flags, out OutfitInfo outfitInfo)
			{
				outfitInfo.mAgeGenderOfUniform = CASAgeGenderFlags.None;
				outfitInfo.mOutfitName = string.Empty;
				outfitInfo.mDataVersion = ProductVersion.Undefined;
				List<OutfitInfo> list = new List<OutfitInfo>();
				foreach (OutfitInfo transformOutfit in mTransformOutfitsInfo)
				{
					if (((int)flags & (int)transformOutfit.mAgeGenderOfUniform & 0x7F) > 0 && ((int)flags & (int)transformOutfit.mAgeGenderOfUniform & 0x3000) > 0)
					{
						list.Add(transformOutfit);
					}
				}
				if (list.Count > 0)
				{
					outfitInfo = RandomUtil.GetRandomObjectFromList(list);
				}
			}
		}

		/// <summary>
		/// Static settings table keyed by buff name; Dictionary.Add throws if the data holds two
		/// blocks with the same BuffEnum.
		/// </summary>
		protected static Dictionary<BuffNames, BuffTransformInfo> sTransformationBuffInfo = new Dictionary<BuffNames, BuffTransformInfo>();

		protected BuffTransformInfo TransformInfo => sTransformationBuffInfo[BuffGuid];

		/// <summary>
		/// Reads rows in order, where a row with a BuffEnum starts a new block and later rows add
		/// to it. A block is stored when the next one begins, and the last block is stored after
		/// the loop. For example, rows [BuffEnum=A, Motive=X], [Motive=Y, UniformID=u1],
		/// [BuffEnum=B] give A the motives X and Y and the uniform u1.
		/// </summary>
		public static void ParseTransformationData()
		{
			XmlDbData xmlDbData = XmlDbData.ReadData("BuffTransform");
			xmlDbData.Tables.TryGetValue("General", out var table);
			BuffNames name = BuffNames.Undefined;
			BuffTransformInfo buffTransformInfo = null;
			foreach (XmlDbRow row in table.Rows)
			{
				string buffEnum = row.GetString("BuffEnum");
				if (!string.IsNullOrEmpty(buffEnum))
				{
					if (buffTransformInfo != null)
					{
						sTransformationBuffInfo.Add(name, buffTransformInfo);
					}
					// An unparseable BuffEnum falls back to BuffNames.Undefined as the key.
					ParserFunctions.TryParseEnum<BuffNames>(buffEnum, out name, BuffNames.Undefined);
					buffTransformInfo = new BuffTransformInfo(name);
				}
				string walkCycle = row.GetString("WalkCycle");
				if (!string.IsNullOrEmpty(walkCycle))
				{
					ParserFunctions.TryParseEnum<Sim.WalkStyle>(walkCycle, out buffTransformInfo.mWalkStyle, Sim.WalkStyle.AutoSelect);
				}
				string runCycle = row.GetString("RunCycle");
				if (!string.IsNullOrEmpty(runCycle))
				{
					ParserFunctions.TryParseEnum<Sim.WalkStyle>(runCycle, out buffTransformInfo.mRunStyle, Sim.WalkStyle.AutoSelect);
				}
				string motive = row.GetString("Motive");
				if (!string.IsNullOrEmpty(motive) && ParserFunctions.TryParseEnum<CommodityKind>(motive, out var commodity, CommodityKind.None))
				{
					buffTransformInfo.mMotives.Add(commodity);
				}
				string lockMotives = row.GetString("LockMotives");
				if (!string.IsNullOrEmpty(lockMotives))
				{
					buffTransformInfo.mLockMotives = ParserFunctions.ParseBool(lockMotives);
				}
				string uniformId = row.GetString("UniformID");
				if (!string.IsNullOrEmpty(uniformId))
				{
					// Uniform flags combine the ages from UniformAge with the sex from UniformSex,
					// where "m" or "f" is matched case-insensitively; any other value adds no
					// gender bit.
					CASAgeGenderFlags ageGenderFlags = ParserFunctions.ParseAllowableAges(row, "UniformAge");
					switch (row.GetString("UniformSex").ToLower())
					{
					case "m":
						ageGenderFlags |= CASAgeGenderFlags.Male;
						break;
					case "f":
						ageGenderFlags |= CASAgeGenderFlags.Female;
						break;
					}
					// The data version defaults to BaseGame when the column is empty or
					// unparseable.
					ProductVersion dataVersion = ProductVersion.BaseGame;
					ParserFunctions.TryParseEnum<ProductVersion>(row.GetString("UniformDataVersion"), out dataVersion, ProductVersion.BaseGame);
					buffTransformInfo.AddTransformUniform(uniformId, ageGenderFlags, dataVersion);
				}
				string blockInteractions = row.GetString("BlockExistingInteractions");
				if (!string.IsNullOrEmpty(blockInteractions))
				{
					buffTransformInfo.mDisableInteractions = ParserFunctions.ParseBool(blockInteractions);
				}
				if (!string.IsNullOrEmpty(row.GetString("Priority")))
				{
					buffTransformInfo.mPriority = row.GetInt("Priority", int.MaxValue);
				}
				string canChangeUniform = row.GetString("CanChangeUniform");
				if (!string.IsNullOrEmpty(canChangeUniform))
				{
					buffTransformInfo.CanChangeUniform = ParserFunctions.ParseBool(canChangeUniform);
				}
				string overwriteSinged = row.GetString("OverwriteSinged");
				if (!string.IsNullOrEmpty(overwriteSinged))
				{
					buffTransformInfo.OverwriteSinged = ParserFunctions.ParseBool(overwriteSinged);
				}
				string onAdditionCallback = row.GetString("OnAdditionCallback");
				if (!string.IsNullOrEmpty(onAdditionCallback))
				{
					// Callbacks are looked up by name among the public static methods of
					// BuffTransformationCallback. An unknown name makes GetMethod return null, and
					// null callbacks are skipped when applying or removing effects.
					buffTransformInfo.OnAdditionCallback = typeof(BuffTransformationCallback).GetMethod(onAdditionCallback, BindingFlags.Static | BindingFlags.Public);
				}
				string onRemovalCallback = row.GetString("OnRemovalCallback");
				if (!string.IsNullOrEmpty(onRemovalCallback))
				{
					buffTransformInfo.OnRemovalCallback = typeof(BuffTransformationCallback).GetMethod(onRemovalCallback, BindingFlags.Static | BindingFlags.Public);
				}
			}
			if (buffTransformInfo != null)
			{
				sTransformationBuffInfo.Add(name, buffTransformInfo);
			}
		}

		/// <summary>
		/// Returns false when either buff has no transformation settings; otherwise the priorities
		/// are compared.
		/// </summary>
		public static bool ShouldBlockByPriority(BuffNames buffToAddName, BuffNames existingBuffName)
		{
			if (!sTransformationBuffInfo.TryGetValue(buffToAddName, out var value))
			{
				return false;
			}
			if (!sTransformationBuffInfo.TryGetValue(existingBuffName, out var value2))
			{
				return false;
			}
			return ShouldBlockByPriority(value, value2);
		}

		/// <summary>
		/// Blocks only when the existing buff has the lower number; for example, existing 1 and new
		/// 5 blocks, while existing 5 and new 1 does not.
		/// </summary>
		public static bool ShouldBlockByPriority(BuffTransformInfo buffToAddInfo, BuffTransformInfo existingBuffInfo)
		{
			if (existingBuffInfo != null && buffToAddInfo != null && existingBuffInfo.mPriority < buffToAddInfo.mPriority)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Like ShouldBlockByPriority, returns false unless both buffs have settings, then compares
		/// the two priorities for equality.
		/// </summary>
		public static bool IsEqualPriority(BuffNames buffToAddName, BuffNames existingBuffName)
		{
			if (!sTransformationBuffInfo.TryGetValue(buffToAddName, out var value))
			{
				return false;
			}
			if (!sTransformationBuffInfo.TryGetValue(existingBuffName, out var value2))
			{
				return false;
			}
			return IsEqualPriority(value, value2);
		}

		public static bool IsEqualPriority(BuffTransformInfo buffToAddInfo, BuffTransformInfo existingBuffInfo)
		{
			if (existingBuffInfo != null && buffToAddInfo != null && existingBuffInfo.mPriority == buffToAddInfo.mPriority)
			{
				return true;
			}
			return false;
		}

		public BuffTransformation(BuffData info)
			: base(info)
		{
		}

		/// <summary>
		/// The instance starts with no swap callback; GenerateAndApplyTransformOutfit supplies the
		/// default when none has been set.
		/// </summary>
		public override BuffInstance CreateBuffInstance()
		{
			return new BuffTransformationInstance(null, this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}

		/// <summary>
		/// Here b is the incoming buff and this is the existing one, so the incoming buff is
		/// blocked when this buff's priority number is lower.
		/// </summary>
		public override bool ShouldBlock(Buff b)
		{
			if (b is BuffTransformation buffToAdd && ShouldBlockByPriority(buffToAdd.TransformInfo, TransformInfo))
			{
				return true;
			}
			return base.ShouldBlock(b);
		}

		/// <summary>
		/// Refuses a transformation while the Sim is pregnant or has an age up or age down queued.
		/// It also refuses when the Sim is serving as the Grim Reaper, when its occult state
		/// forbids clothes changes, or while an outfit change is pending.
		/// </summary>
		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			if (bm.Actor.SimDescription != null && bm.Actor.SimDescription.IsPregnant)
			{
				return false;
			}
			if (bm.Actor.InteractionQueue != null && (bm.Actor.InteractionQueue.HasInteractionOfType(AgeDown.Singleton) || bm.Actor.InteractionQueue.HasInteractionOfType(AgeUp.Singleton)))
			{
				return false;
			}
			if (bm.Actor.Service != null && bm.Actor.Service is GrimReaper)
			{
				return false;
			}
			if (bm.Actor.OccultManager.DisallowClothesChange())
			{
				return false;
			}
			if (bm.Actor.IsOutfitPending())
			{
				return false;
			}
			return base.ShouldAdd(bm, axisEffected, moodValue);
		}

		/// <summary>
		/// Only one transformation can be active: any current transform buff is removed first.
		/// Outfit generation is then deferred to a one-shot simulator task, and the effects arrive
		/// later through the swap callback.
		/// </summary>
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			if (bm.TransformBuff != null)
			{
				bm.RemoveElement(bm.TransformBuff.BuffGuid);
			}
			BuffTransformationInstance buffTransformationInstance = bi as BuffTransformationInstance;
			if (buffTransformationInstance != null)
			{
				bm.TransformBuffInst = buffTransformationInstance;
				Function function = new Function(buffTransformationInstance.GenerateAndApplyTransformOutfit);
				Simulator.AddObject(new OneShotFunctionTask(function));
			}
			base.OnAddition(bm, bi, travelReaddition);
		}

		public override bool OnReAddition(BuffManager bm, BuffInstance existingBuff, BuffInstance newBuff, BuffNames guid, Origin origin, bool timeoutPaused)
		{
			return base.OnReAddition(bm, existingBuff, newBuff, guid, origin, timeoutPaused);
		}

		/// <summary>
		/// Clears the manager's reference first. It then undoes the effects if they were applied,
		/// or cancels the pending swap otherwise; bi is used directly as a
		/// BuffTransformationInstance.
		/// </summary>
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			bm.TransformBuffInst = null;
			BuffTransformationInstance buffTransformationInstance = bi as BuffTransformationInstance;
			if (buffTransformationInstance.EffectsApplied)
			{
				buffTransformationInstance.RemoveEffects(bm.Actor, bi);
			}
			else
			{
				buffTransformationInstance.CancelTransformedOutfitSwap();
			}
			base.OnRemoval(bm, bi);
		}
	}
}
