/*
 * Implements the Create-a-Sim edit commands as undoable operations. Each Operation subclass builds
 * its Step objects in Initialize, and each Step applies a change and reverses it through the
 * shared CASLogic singleton. Most steps read the value they would restore from the singleton when
 * they are constructed; a few instead capture it on their first Apply. Occult-type changes chain
 * several steps in a set order: refresh the current sim, set the type, strip parts of the previous
 * type, overlay parts of the new type, then clear the undo stack.
 */
using System;
using System.Collections.Generic;
using Sims3.UI.Hud;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.CelebritySystem;
using static Sims3.Gameplay.Queries;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using TraitNames = Sims3.Gameplay.ActorSystems.TraitNames;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using static Sims3.Gameplay.GlobalFunctions;
using Sims3.Gameplay.StoryProgression;
using Sims3.Utilities;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.EventSystem;
using Sims3.UI.GameEntry;
using Sims3.Gameplay.Roles;
using PlumbBob = Sims3.Gameplay.Core.PlumbBob;
using static Sims3.Gameplay.ActorSystems.Pregnancy;
using Queries = Sims3.Gameplay.Queries;
using Services = Sims3.Gameplay.Services;

namespace Sims3.Gameplay.CAS
{
	public partial class CASLogic : IScriptLogic, IHasScriptProxy, Sims3.SimIFace.IPersistable, ICASModel
	{
		/// <summary>
		/// Operation to change creation or customization sim description 
		/// to a completely new sim description.
		/// </summary>
		private partial class SetSimDescOperation : Operation
		{
			/// <summary>
			/// Picks one of two load paths: a resource key, or an in-memory SimDescription. The
			/// in-memory path also resets the occult type.
			/// </summary>
			protected override void Initialize()
			{
				// A valid key wins, so mNewSimDesc is ignored whenever both are set.
				if(mNewSimDescKey != ResourceKey.kInvalidResourceKey)
				{
					AddStep(new SetSimDescStep(mNewSimDescKey));
				}
				else if(mNewSimDesc != null)
				{
					AddStep(new SetSimDescStep(mNewSimDesc));

					// Stays None when the description has no SupernaturalData, so a plain human
					// description clears any occult type left from the previous sim.
					OccultTypes type = OccultTypes.None;
					if(mNewSimDesc.SupernaturalData != null)
					{
						type = mNewSimDesc.SupernaturalData.OccultType;
					}
					// Passes mInHousehold through the two-argument overload instead of the
					// constructor that assumes the sim is in the household.
					AddStep(new SetOccultTypeStep(type, mInHousehold));
				}

				// uninitialized in case of some cheat codes or something
				if(mIsRobotRestore && (null != CASLogic.GetSingleton().RestoreOutfit))
				{
					// Added last, after the description and occult steps, and only for a robot
					// restore with a stored RestoreOutfit.
					AddStep(new SetOutfitStep(CASLogic.GetSingleton().RestoreOutfit));
				}
			}

			/// <summary>
			/// Reports the load with the same precedence as Initialize: the key when valid,
			/// otherwise the invalid key for an in-memory description. Nothing is reported when
			/// neither is set.
			/// </summary>
			protected override void OperationComplete()
			{
				if(mNewSimDescKey != ResourceKey.kInvalidResourceKey)
				{
					CASLogic.GetSingleton().OnSimLoaded(mNewSimDescKey);
				}
				else if(mNewSimDesc != null)
				{
					CASLogic.GetSingleton().OnSimLoaded(ResourceKey.kInvalidResourceKey);
				}
			}
		}


		/// <summary>
		/// Operation to choose a random sim.
		/// </summary>
		private class ChooseRandomSimStep : Operation.Step
		{
			/// <summary>
			/// Replaces the current sim outright; Undo is empty, so undoing this step leaves the
			/// random sim in place.
			/// </summary>
			public override void Apply()
			{
				CASLogic.GetSingleton().ChooseRandomSim();
			}

			public override void Undo()
			{
			}
		}

		/// <summary>
		/// Operation to change pet.
		/// </summary>
		private class ChooseRandomPetStep : Operation.Step
		{
			/// <summary>
			/// Age, gender and species flags that limit which pet is generated.
			/// </summary>
			CASAgeGenderFlags mAgeGenderSpecies;

			public ChooseRandomPetStep(CASAgeGenderFlags ageGenderSpecies)
			{
				mAgeGenderSpecies = ageGenderSpecies;
			}

			public override void Apply()
			{
				// Undo is empty, so the generated pet is kept.
				CASLogic.GetSingleton().ChooseRandomPet(mAgeGenderSpecies);
			}

			public override void Undo()
			{
				// not undoable action
			}
		}

		/// <summary>
		/// Operation to change robot.
		/// </summary>
		private class ChooseRandomRobotStep : Operation.Step
		{
			CASAgeGenderFlags mAgeGenderSpecies;

			public ChooseRandomRobotStep(CASAgeGenderFlags ageGenderSpecies)
			{
				mAgeGenderSpecies = ageGenderSpecies;
			}

			public override void Apply()
			{
				// Undo is empty, so the generated robot is kept.
				CASLogic.GetSingleton().ChooseRandomRobot(mAgeGenderSpecies);
			}

			public override void Undo()
			{
			}

		}

		/// <summary>
		/// Operation to set model mode to sim description or creation.
		/// </summary>
		private class SetSimDescStep : Operation.Step
		{
			/// <summary>
			/// Target description for the in-memory path; stays null when the key constructor is
			/// used.
			/// </summary>
			private SimDescription mNewSimDesc;
			/// <summary>
			/// Description shown before the first Apply; Undo restores it.
			/// </summary>
			private SimDescription mOldSimDesc;
			/// <summary>
			/// Makes the old description be captured only once, so a redo does not overwrite it
			/// with the description this step set.
			/// </summary>
			private bool mFirstTime = true;
			/// <summary>
			/// Defaults to invalid, which routes Apply to mNewSimDesc.
			/// </summary>
			private ResourceKey mNewSimDescKey = ResourceKey.kInvalidResourceKey;

			public SetSimDescStep(ResourceKey newSimDescKey)
			{
				mNewSimDescKey = newSimDescKey;
			}

			public SetSimDescStep(SimDescription newSimDesc)
			{
				mNewSimDesc = newSimDesc;
			}

			/// <summary>
			/// Loads by key when one was given, otherwise sets the description directly; does
			/// nothing if neither is set.
			/// </summary>
			public override void Apply()
			{
				if (mFirstTime)
				{
					mFirstTime = false;
					mOldSimDesc = CASLogic.GetSingleton().CurrentSimDescription as SimDescription;
				}

				if (mNewSimDescKey != ResourceKey.kInvalidResourceKey)
				{
					CASLogic.GetSingleton().LoadSim(mNewSimDescKey);
				}
				else if (mNewSimDesc != null)
				{
					CASLogic.GetSingleton().SetSimDescription(mNewSimDesc);
				}
			}

			/// <summary>
			/// Restores through SetSimDescription in both cases, including when Apply loaded by
			/// key.
			/// </summary>
			public override void Undo()
			{
				CASLogic.GetSingleton().SetSimDescription(mOldSimDesc);
			}
		}


		/// <summary>
		/// Operation to clear the first name, last name, and traits.
		/// </summary>
		private class ClearNameAndTraitsStep : Operation.Step
		{
			/// <summary>
			/// Clears name and traits with no record of the old values; Undo is empty.
			/// </summary>
			public override void Apply()
			{
				CASLogic.GetSingleton().ClearIdentity();
			}

			public override void Undo()
			{
			}
		}

		/// <summary>
		/// Wraps a single AddTraitStep, whose Undo removes the trait again.
		/// </summary>
		private class AddTraitOperation : Operation
		{
			private TraitNames mTrait;

			protected override void Initialize()
			{
				AddStep(new AddTraitStep(mTrait));
			}

			public AddTraitOperation(TraitNames trait)
			{
				mTrait = trait;
			}			
		}

		/// <summary>
		/// Wraps a single RemoveTraitStep, whose Undo adds the trait back.
		/// </summary>
		private class RemoveTraitOperation : Operation
		{
			private TraitNames mTrait;

			protected override void Initialize()
			{
				AddStep(new RemoveTraitStep(mTrait));
			}

			public RemoveTraitOperation(TraitNames trait)
			{
				mTrait = trait;
			}
		}

		/// <summary>
		/// Operation to set traits for the current Sim.
		/// </summary>
		private class SetTraitsOperation : Operation
		{
			/// <summary>
			/// Full replacement list; the step swaps it in wholesale rather than diffing against
			/// the current traits.
			/// </summary>
			List<TraitNames> mTraits;
			bool mPlayTraitAnimation;

			protected override void Initialize()
			{
				AddStep(new SetTraitsStep(mTraits, mPlayTraitAnimation));
			}

			public SetTraitsOperation(List<TraitNames> traits, bool playTraitAnimation)
			{
				mTraits = traits;
				mPlayTraitAnimation = playTraitAnimation;
			}
		}

		/// <summary>
		/// Operation to change traits to a random list.
		/// </summary>
		private class RandomizeTraitsOperation : Operation
		{
			/// <summary>
			/// The random set is drawn when the step is built, not when it is applied.
			/// </summary>
			protected override void Initialize()
			{
				AddStep(new SetTraitsStep());
			}
		}

		/// <summary>
		/// Operation to set traits for the current Sim.
		/// </summary>
		private class SetTraitsStep : Operation.Step
		{
			/// <summary>
			/// Traits to apply; from the caller or drawn randomly at construction.
			/// </summary>
			List<TraitNames> mNewTraits;
			/// <summary>
			/// Snapshot of the sim's traits at construction, used by Undo.
			/// </summary>
			List<TraitNames> mOldTraits;
			/// <summary>
			/// Left false by the random constructor, so randomizing plays no trait animation.
			/// </summary>
			bool mPlayTraitAnimation;

			/// <summary>
			/// Converts the live Trait objects into TraitNames so Undo can pass them back to
			/// ExecuteSetTraits.
			/// </summary>
			private void SetupOldTraits()
			{
				mOldTraits = new List<TraitNames>();
				List<Trait> traits = CASLogic.GetSingleton().GetTraits();

				foreach (Trait trait in traits)
				{
					// Casts each trait's guid to TraitNames; the list keeps the order GetTraits
					// returned.
					mOldTraits.Add((TraitNames)trait.TraitGuid);
				}
			}

			public SetTraitsStep(List<TraitNames> traits, bool playTraitAnimation)
			{
				mNewTraits = traits;
				mPlayTraitAnimation = playTraitAnimation;
				// Taken at construction, so Undo restores the traits the sim had when the
				// operation was built.
				SetupOldTraits();
			}

			/// <summary>
			/// Create a random set of traits.
			/// </summary>
			public SetTraitsStep()
			{
				// Drawn once, so each redo of this step reapplies the same random set instead of
				// rolling again.
				mNewTraits = CASLogic.GetSingleton().GetRandomTraits();
				SetupOldTraits();
			}

			public override void Apply()
			{
				// Apply and Undo pass the same animation flag, so undo animates exactly when apply
				// did.
				CASLogic.GetSingleton().ExecuteSetTraits(mNewTraits, mPlayTraitAnimation, true);
			}

			/// <summary>
			/// Replaces the whole list with the snapshot, removing any trait Apply added.
			/// </summary>
			public override void Undo()
			{
				CASLogic.GetSingleton().ExecuteSetTraits(mOldTraits, mPlayTraitAnimation, true);
			}
		}

		private class RemoveTraitStep : Operation.Step
		{
			private TraitNames mTrait;

			public RemoveTraitStep(TraitNames trait)
			{
				mTrait = trait;
			}

			public override void Apply()
			{
				CASLogic.GetSingleton().ExecuteRemoveTrait(mTrait);
			}

			/// <summary>
			/// Undo re-adds the same trait that Apply removed.
			/// </summary>
			public override void Undo()
			{
				CASLogic.GetSingleton().ExecuteAddTrait(mTrait);
			}
		}

		private class AddTraitStep : Operation.Step
		{
			private TraitNames mTrait;

			public AddTraitStep(TraitNames trait)
			{
				mTrait = trait;
			}

			public override void Apply()
			{
				CASLogic.GetSingleton().ExecuteAddTrait(mTrait);
			}

			/// <summary>
			/// Undo removes the trait that Apply added.
			/// </summary>
			public override void Undo()
			{
				CASLogic.GetSingleton().ExecuteRemoveTrait(mTrait);
			}
		}

		/// <summary>
		/// Operation to set all favorite options to a random sim.
		/// </summary>
		private class RandomizeFavoriteOperation : Operation
		{
			/// <summary>
			/// Supplied by the caller; the randomizing itself happens before this operation is
			/// built.
			/// </summary>
			FavoriteFoodType mFood;
			FavoriteMusicType mMusic;
			/// <summary>
			/// Starts at Unknown but is always overwritten by the constructor.
			/// </summary>
			Color mColor = Color.Unknown;

			/// <summary>
			/// Three independent steps; each records its own previous value when constructed.
			/// </summary>
			protected override void Initialize()
			{
				AddStep(new SetFavoriteFoodStep(mFood));
				AddStep(new SetFavoriteMusicStep(mMusic));
				AddStep(new SetFavoriteColorStep(mColor));
			}

			public RandomizeFavoriteOperation(FavoriteFoodType food, FavoriteMusicType music, Color color)
			{
				mFood = food;
				mMusic = music;
				mColor = color;
			}
		}

		/// <summary>
		/// Operation to set favorite food to a sim.
		/// </summary>
		private class SetFavoriteFoodOperation : Operation
		{
			FavoriteFoodType mFavFood;

			protected override void Initialize()
			{
				AddStep(new SetFavoriteFoodStep(mFavFood));
			}

			public SetFavoriteFoodOperation(FavoriteFoodType food)
			{
				mFavFood = food;
			}
		}

		/// <summary>
		/// Operation to set favorite food for the sim.
		/// </summary>
		private class SetFavoriteFoodStep : Operation.Step
		{
			FavoriteFoodType mNewFavoriteFood;
			FavoriteFoodType mOldFavoriteFood;

			public SetFavoriteFoodStep(FavoriteFoodType food)
			{
				mNewFavoriteFood = food;
				// Old value is read from mCurrentSimData when the step is built, before Apply
				// runs.
				mOldFavoriteFood = CASLogic.GetSingleton().mCurrentSimData.mFavouriteFoodType;
			}

			public override void Apply()
			{
				CASLogic.GetSingleton().ExecuteSetFavoriteFood(mNewFavoriteFood);
			}

			public override void Undo()
			{
				CASLogic.GetSingleton().ExecuteSetFavoriteFood(mOldFavoriteFood);
			}
		}

		/// <summary>
		/// Operation to set favorite music to a sim.
		/// </summary>
		private class SetFavoriteMusicOperation : Operation
		{
			FavoriteMusicType mFavMusic;

			protected override void Initialize()
			{
				AddStep(new SetFavoriteMusicStep(mFavMusic));
			}

			public SetFavoriteMusicOperation(FavoriteMusicType music)
			{
				mFavMusic = music;
			}
		}

		/// <summary>
		/// Operation to set favorite music for the sim.
		/// </summary>
		private class SetFavoriteMusicStep : Operation.Step
		{
			FavoriteMusicType mNewFavoriteMusic;
			FavoriteMusicType mOldFavoriteMusic;

			public SetFavoriteMusicStep(FavoriteMusicType music)
			{
				mNewFavoriteMusic = music;
				// Old value is read from mCurrentSimData at construction.
				mOldFavoriteMusic = CASLogic.GetSingleton().mCurrentSimData.mFavouriteMusicType;
			}

			public override void Apply()
			{
				CASLogic.GetSingleton().ExecuteSetFavoriteMusic(mNewFavoriteMusic);
			}

			public override void Undo()
			{
				CASLogic.GetSingleton().ExecuteSetFavoriteMusic(mOldFavoriteMusic);
			}
		}

		/// <summary>
		/// Operation to set favorite color to a sim.
		/// </summary>
		private class SetFavoriteColorOperation : Operation
		{
			Color mFavColor;

			protected override void Initialize()
			{
				AddStep(new SetFavoriteColorStep(mFavColor));
			}

			public SetFavoriteColorOperation(Color color)
			{
				mFavColor = color;
			}
		}

		/// <summary>
		/// Operation to set favorite color for the sim.
		/// </summary>
		private class SetFavoriteColorStep : Operation.Step
		{
			Color mNewFavoriteColor = Color.Unknown;
			Color mOldFavoriteColor = Color.Unknown;

			public SetFavoriteColorStep(Color color)
			{
				mNewFavoriteColor = color;
				// Old color is read at construction, so Undo goes back to the color present when
				// the operation was built.
				mOldFavoriteColor = CASLogic.GetSingleton().mCurrentSimData.mFavouriteColor;
			}

			public override void Apply()
			{
				CASLogic.GetSingleton().ExecuteSetFavoriteColor(mNewFavoriteColor);
			}

			public override void Undo()
			{
				CASLogic.GetSingleton().ExecuteSetFavoriteColor(mOldFavoriteColor);
			}
		}

		/// <summary>
		/// Operation to set sign to a sim.
		/// </summary>
		private class SetSignOperation : Operation
		{
			private Zodiac mZodiac;

			protected override void Initialize()
			{
				AddStep(new SetSignStep(mZodiac));
			}

			public SetSignOperation(Zodiac zodiac)
			{
				mZodiac = zodiac;
			}
		}

		/// <summary>
		/// Operation to set Sign for the sim.
		/// </summary>
		private class SetSignStep : Operation.Step
		{
			Zodiac mNewZodiac = Zodiac.Unknown;
			Zodiac mOldZodiac = Zodiac.Unknown;

			public SetSignStep(Zodiac zodiac)
			{
				mNewZodiac = zodiac;
				// Old sign is read from mCurrentSimData at construction.
				mOldZodiac = CASLogic.GetSingleton().mCurrentSimData.Zodiac;
			}

			public override void Apply()
			{
				CASLogic.GetSingleton().ExecuteSetSign(mNewZodiac);
			}

			public override void Undo()
			{
				CASLogic.GetSingleton().ExecuteSetSign(mOldZodiac);
			}
		}

		/// <summary>
		/// Operation to change voice.
		/// </summary>
		private class SetVoiceVariationOperation : Operation
		{
			VoiceVariationType mVoiceVariation;

			protected override void Initialize()
			{
				AddStep(new SetVoiceVariationStep(mVoiceVariation));
			}

			/// <summary>
			/// Wraps one SetVoiceVariationStep built from the chosen voice.
			/// </summary>
			public SetVoiceVariationOperation(VoiceVariationType voice)
			{
				mVoiceVariation = voice;
			}
		}

		/// <summary>
		/// Operation to change voice for the sim.
		/// </summary>
		private class SetVoiceVariationStep : Operation.Step
		{
			VoiceVariationType mNewVoiceVariation;
			VoiceVariationType mOldVoiceVariation;

			public SetVoiceVariationStep(VoiceVariationType voice)
			{
				mOldVoiceVariation = voice;
				mNewVoiceVariation = CASLogic.GetSingleton().mCurrentSimData.VoiceVariation;
			}

			public override void Apply()
			{
				CASLogic.GetSingleton().ExecuteVoiceVariation(mNewVoiceVariation);
			}

			public override void Undo()
			{
				CASLogic.GetSingleton().ExecuteVoiceVariation(mOldVoiceVariation);
			}
		}

		/// <summary>
		/// Operation to set Voice Pitch to a sim.
		/// </summary>
		private class SetPitchOperation : Operation
		{
			float mValue;

			protected override void Initialize()
			{
				AddStep(new SetPitchStep(mValue));
			}

			/// <summary>
			/// Wraps one SetPitchStep built from the chosen pitch value.
			/// </summary>
			public SetPitchOperation(float value)
			{
				mValue = value;
			}
		}

		/// <summary>
		/// Operation to set Voice Pitch for the sim.
		/// </summary>
		private class SetPitchStep : Operation.Step
		{
			float mNewValue;
			float mOldValue;

			public SetPitchStep(float value)
			{
				mOldValue = value;
				mNewValue = CASLogic.GetSingleton().VoicePitchModifier;
			}

			public override void Apply()
			{
				CASLogic.GetSingleton().ExecuteSetPitch(mNewValue);
			}

			public override void Undo()
			{
				CASLogic.GetSingleton().ExecuteSetPitch(mOldValue);
			}
		}

		/// <summary>
		/// Switches the current sim to another occult type, swaps the occult-specific outfit parts
		/// and ends with a cleared undo stack.
		/// </summary>
		private class SetOccultTypeOperation : Operation
		{
			OccultTypes mType;			

			protected override void Initialize()
			{
				//we need to save off the person's outfit first so we remove parts we need it
				AddStep(new UpdateCurrentSimStep(true));
				// Built with the single-argument constructor, so the sim is treated as in the
				// household.
				AddStep(new SetOccultTypeStep(mType));
				// The type to strip is read from CASLogic here, while Initialize runs.
				AddStep(new RemoveOldOccultParts(CASLogic.GetSingleton().CurrentOccultType));

				// Only Vampire, Werewolf and Genie overlay parts; the other listed types add no
				// extra steps.
				switch (mType)
				{
					case OccultTypes.Vampire:
						// The overlay comes from the base-game occult outfit for the sim's age and
						// gender, and only its fangs and ears are copied.
						SimOutfit overlay = OutfitUtils.GetOldOccultOutfitByAgeAndGender(OccultTypes.Vampire.ToString(), CASLogic.GetSingleton().Age, 
							CASLogic.GetSingleton().Gender, ProductVersion.BaseGame);
						List<BodyTypes> parts = new List<BodyTypes>();
						parts.Add(BodyTypes.Fangs);
						parts.Add(BodyTypes.Ears);						
						AddStep(new AddOccultSpecificParts(overlay, parts));
						break;
					case OccultTypes.Werewolf:
						// Only the SpiderWebGlove slot of this outfit is copied, which matches
						// what RemoveOldOccultParts strips for werewolves.
						SimOutfit werewolfOutfit = OutfitUtils.GetNewOccultOutfitByAgeAndGender("Werewolf_Human",
														   CASLogic.GetSingleton().Age, CASLogic.GetSingleton().Gender, 
														   ProductVersion.EP7);

						List<BodyTypes> werewolBodyTypes = new List<BodyTypes>();
						werewolBodyTypes.Add(BodyTypes.SpiderWebGlove);

						AddStep(new AddOccultSpecificParts(werewolfOutfit, werewolBodyTypes));
						break;
					case OccultTypes.Genie:
						// Genie clothing and hair are overlaid only for young adults and older;
						// younger genies get only the skin tone step.
						if (CASLogic.GetSingleton().Age >= CASAgeGenderFlags.YoungAdult)
						{
							SimOutfit genieOutfit = OutfitUtils.GetGenieOutfitByAgeAndGender(OccultTypes.Genie.ToString(),
														  CASLogic.GetSingleton().Age,
														  CASLogic.GetSingleton().Gender);
							List<BodyTypes> genieBodyTypes = new List<BodyTypes>();
							genieBodyTypes.Add(BodyTypes.UpperBody);
							genieBodyTypes.Add(BodyTypes.Hair);
							genieBodyTypes.Add(BodyTypes.Shoes);
							AddStep(new AddOccultSpecificParts(genieOutfit, genieBodyTypes));
						}

						//have to modify the skintone since skintones can get reset when parts are swapped in and out
						ResourceKey genieSkinToneKey = ResourceKey.kInvalidResourceKey;

						// Scans the available ramps for one fixed instance id and takes the first
						// match.
						List<ResourceKey> validSkinToneRamps = CASLogic.GetSingleton().GetSkinToneRamps();
						foreach (ResourceKey skinTone in validSkinToneRamps)
						{
							// Match on InstanceId alone, so group and type of the key are not
							// compared.
							if (skinTone.InstanceId == 8416617411484438068ul)
							{
								genieSkinToneKey = skinTone;
								break;
							}
						}
						// If no ramp matched, the key is still kInvalidResourceKey when passed in;
						// the current skin tone is passed with it.
						AddStep(new SkinTonePresetStep(genieSkinToneKey, CASLogic.GetSingleton().GetSkinTone()));
						break;
					// These cases add nothing between the part removal and the stack clear.
					case OccultTypes.None:
						break;
					case OccultTypes.PlantSim:
						break;
					case OccultTypes.Fairy:
						break;
					case OccultTypes.Witch:
						break;
					case OccultTypes.Robot:
						break;
				}
				//always clear the stack at end so we don't offer up a bunch of undoable things
				AddStep(new ClearStackStep());
			}


			public SetOccultTypeOperation(OccultTypes type)
			{
				mType = type;
			}
		}

		/// <summary>
		/// Copies selected body-part slots from an occult outfit into every outfit of the current
		/// sim, then optionally reloads the outfit on display.
		/// </summary>
		private class AddOccultSpecificParts : Operation.Step
		{
			private SimOutfit mOverlayUniform;			
			private SimOutfit mOldOutfit;
			private List<BodyTypes> mPartsToApply;
			/// <summary>
			/// True by default; the three-argument constructor can turn off reloading the displayed
			/// outfit.
			/// </summary>
			private bool mSwitchToCurrent = true;
			/// <summary>
			/// Makes the pre-change outfit be captured once, so a redo does not record the overlaid
			/// outfit as the undo target.
			/// </summary>
			private bool mFirstTime = true;

			public AddOccultSpecificParts(SimOutfit uniform, List<BodyTypes> bodyTypesToApply)
			{
				mOverlayUniform = uniform;				
				mPartsToApply = bodyTypesToApply;
			}

			public AddOccultSpecificParts(SimOutfit uniform, List<BodyTypes> bodyTypesToApply, bool switchToCurrent)
				: this(uniform, bodyTypesToApply)
			{
				mSwitchToCurrent = switchToCurrent;
			}

			/// <summary>
			/// Builds a bit mask from the body types, applies it to all outfits under the
			/// "NewOccultParts" tag, then redisplays the current outfit.
			/// </summary>
			public override void Apply()
			{
				//save off the final outfit before we apply anything
				if (mFirstTime)
				{
					mFirstTime = false;
					mOldOutfit = CASLogic.GetSingleton().GetCurrentOutfit();
				}

				// Zero means no slots; an empty part list leaves the mask at zero.
				ulong partsToApply = 0;

				//get the body parts we want into a bit mask
				foreach (BodyTypes bodyType in mPartsToApply)
				{
					// ORs each type's flag in, so the Vampire list gives one mask with both the
					// Fangs and Ears bits set; duplicates do not change the mask.
					partsToApply |= MakeFlagFromBodyTypes(bodyType);
				}

				//apply them to all the outfits
				CASLogic.GetSingleton().mCurrentSimData.ApplyBodyTypeToAllOutfits(mOverlayUniform, partsToApply, "NewOccultParts");
				
				// Reloads from mCurrentSimData by the current category and index so the viewer
				// shows the updated outfit, not the stale one.
				if (mSwitchToCurrent)
				{
					OutfitCategories currentCategory = CASLogic.GetSingleton().OutfitCategory;
					int currentIndex = CASLogic.GetSingleton().OutfitIndex;
					SimOutfit outfit = CASLogic.GetSingleton().mCurrentSimData.GetOutfit(currentCategory, currentIndex);
					CASLogic.GetSingleton().ExecuteSetOutfit(outfit);
				}
			}

			/// <summary>
			/// Restores only the outfit captured on the first Apply.
			/// </summary>
			public override void Undo()
			{
				CASLogic.GetSingleton().ExecuteSetOutfit(mOldOutfit);
			}
		}

		/// <summary>
		/// Strips the body-part slots belonging to an occult type from every outfit, then reloads
		/// the displayed outfit.
		/// </summary>
		private class RemoveOldOccultParts : Operation.Step
		{
			OccultTypes mOldOccultType;			
			private SimOutfit mOldOutfit;
			private bool mFirstTime = true;

			public RemoveOldOccultParts(OccultTypes typeToRemove)
			{
				mOldOccultType = typeToRemove;
			}

			public override void Apply()
			{
				//save off the final outfit before we apply anything
				if (mFirstTime)
				{
					mFirstTime = false;
					mOldOutfit = CASLogic.GetSingleton().GetCurrentOutfit();
				}

				// Only Vampire and Werewolf have parts to strip; other types return at once,
				// skipping the reload.
				switch (mOldOccultType)
				{
					case OccultTypes.Vampire:
						CASLogic.GetSingleton().mCurrentSimData.RemoveBodyTypeOnAllOutfits(BodyTypes.Fangs, CASLogic.GetSingleton().mBuilder);
						CASLogic.GetSingleton().mCurrentSimData.RemoveBodyTypeOnAllOutfits(BodyTypes.Ears, CASLogic.GetSingleton().mBuilder);
						break;
					case OccultTypes.Werewolf:
						// The glove slot is removed for every werewolf, matching the slot
						// AddOccultSpecificParts adds.
						CASLogic.GetSingleton().mCurrentSimData.RemoveBodyTypeOnAllOutfits(BodyTypes.SpiderWebGlove, CASLogic.GetSingleton().mBuilder);						
						//we also have to remove werewolf specific parts 
						if (CASLogic.GetSingleton().Age < CASAgeGenderFlags.YoungAdult ||
							CASLogic.GetSingleton().Gender == CASAgeGenderFlags.Female)
						{
							// These male-specific werewolf slots are removed only when the sim is
							// younger than young adult or is female.
							CASLogic.GetSingleton().mCurrentSimData.RemoveBodyTypeOnAllOutfits(BodyTypes.WerewolfAdultMaleSpikes, CASLogic.GetSingleton().mBuilder);
							CASLogic.GetSingleton().mCurrentSimData.RemoveBodyTypeOnAllOutfits(BodyTypes.WerewolfAdultMaleTailUp, CASLogic.GetSingleton().mBuilder);
							CASLogic.GetSingleton().mCurrentSimData.RemoveBodyTypeOnAllOutfits(BodyTypes.WerewolfAdultMaleTailDown, CASLogic.GetSingleton().mBuilder);
							CASLogic.GetSingleton().mCurrentSimData.RemoveBodyTypeOnAllOutfits(BodyTypes.WerewolfAdultMaleArmSpikes, CASLogic.GetSingleton().mBuilder);
							CASLogic.GetSingleton().mCurrentSimData.RemoveBodyTypeOnAllOutfits(BodyTypes.WerewolfTeenChildMaleTailUpset, CASLogic.GetSingleton().mBuilder);
							CASLogic.GetSingleton().mCurrentSimData.RemoveBodyTypeOnAllOutfits(BodyTypes.WerewolfTeenMaleLionMane, CASLogic.GetSingleton().mBuilder);
							CASLogic.GetSingleton().mCurrentSimData.RemoveBodyTypeOnAllOutfits(BodyTypes.WerewolfChildMaleLionMane, CASLogic.GetSingleton().mBuilder);
							CASLogic.GetSingleton().mCurrentSimData.RemoveBodyTypeOnAllOutfits(BodyTypes.WerewolfTeenAdultMaleWolfMane, CASLogic.GetSingleton().mBuilder);
						}
						break;
					default:
						// Returns before the reload, so the builder is left untouched for types
						// with nothing stripped.
						return;
				}
				// RemoveBodyTypeOnAllOutfits loads every outfit into the builder in turn, so the
				// outfit on display is loaded again.
				SimOutfit current = CASLogic.GetSingleton().mCurrentSimData.GetOutfit(CASLogic.GetSingleton().OutfitCategory, CASLogic.GetSingleton().OutfitIndex);
				// A null outfit at the current category and index skips the reload.
				if (current != null)
				{
					// Clears the builder first so ExecuteSetOutfit rebuilds from the stored
					// outfit.
					CASLogic.GetSingleton().mBuilder.Clear();
					CASLogic.GetSingleton().ExecuteSetOutfit(current);
				}
			}

			/// <summary>
			/// Restores the outfit captured on the first Apply.
			/// </summary>
			public override void Undo()
			{
				CASLogic.GetSingleton().ExecuteSetOutfit(mOldOutfit);
			}
		}
		/// <summary>
		/// Operation to set occult type (Vampire, Werewolf, etc.)
		/// </summary>
		private class SetOccultTypeStep : Operation.Step
		{
			/// <summary>
			/// Reads the current type at construction, so Undo restores the type present when the
			/// step was built.
			/// </summary>
			OccultTypes mNewValue;
			OccultTypes mOldValue;
			/// <summary>
			/// Passed unchanged to ExecuteSetOccultType on both Apply and Undo.
			/// </summary>
			bool mIsInHousehold = false;			

			/// <summary>
			/// Assumes household membership; SetOccultTypeOperation uses this constructor.
			/// </summary>
			public SetOccultTypeStep(OccultTypes value)
			{
				mOldValue = CASLogic.GetSingleton().CurrentOccultType;
				mNewValue = value;
				mIsInHousehold = true;				
			}

			/// <summary>
			/// Lets the caller pass the household flag, as SetSimDescOperation does with
			/// mInHousehold.
			/// </summary>
			public SetOccultTypeStep(OccultTypes value, bool isInHousehold)
			{
				mOldValue = CASLogic.GetSingleton().CurrentOccultType;
				mNewValue = value;
				mIsInHousehold = isInHousehold;
			}

			public override void Apply()
			{
				CASLogic.GetSingleton().ExecuteSetOccultType(mNewValue, mIsInHousehold);
			}

			public override void Undo()
			{
				CASLogic.GetSingleton().ExecuteSetOccultType(mOldValue, mIsInHousehold);
			}
		}

		/// <summary>
		/// Operation to set Fairy Wing Type
		/// </summary>
		private class SetFairyWingOperation : Operation
		{
			/// <summary>
			/// mOldColor is used only when mHasOldColor is set by the three-argument constructor.
			/// </summary>
			WingTypes mType;
			Vector3 mColor;
			Vector3 mOldColor;
			bool mHasOldColor = false;

			public SetFairyWingOperation(WingTypes type, Vector3 color)
			{
				mType = type;
				mColor = color; 
			}

			public SetFairyWingOperation(WingTypes type, Vector3 color, Vector3 oldColor)
			{
				mType = type;
				mColor = color;
				mOldColor = oldColor;
				mHasOldColor = true;
			}

			protected override void Initialize()
			{
				// Chooses the step constructor: with an old color, that color becomes the undo
				// target instead of the live CurrentWingColor.
				if(mHasOldColor)
				{
					AddStep(new SetFairyWingStep(mType, mColor, mOldColor));
				}
				else
				{
					AddStep(new SetFairyWingStep(mType, mColor));
				}
			}
		}

		/// <summary>
		/// Operation to set Fairywings for the sim.
		/// </summary>
		private class SetFairyWingStep : Operation.Step
		{
			/// <summary>
			/// Old type is always read from CASLogic at construction, even when the old color came
			/// from the caller.
			/// </summary>
			WingTypes mNewType;
			Vector3 mNewColor;
			WingTypes mOldType;
			Vector3 mOldColor;

			public SetFairyWingStep(WingTypes type, Vector3 color)
			{
				mOldType = CASLogic.GetSingleton().CurrentWingType;
				mOldColor = CASLogic.GetSingleton().CurrentWingColor;
				mNewType = type;
				mNewColor = color;
			}

			/// <summary>
			/// Uses the caller's old color; Undo restores it together with the type read here.
			/// </summary>
			public SetFairyWingStep(WingTypes type, Vector3 color, Vector3 oldColor)
			{
				mOldType = CASLogic.GetSingleton().CurrentWingType;
				mOldColor = oldColor;
				mNewType = type;
				mNewColor = color;
			}

			public override void Apply()
			{
				// Type and color are always set together, in both Apply and Undo.
				CASLogic.GetSingleton().ExecuteSetFairyWings(mNewType, mNewColor);
			}

			public override void Undo()
			{
				CASLogic.GetSingleton().ExecuteSetFairyWings(mOldType, mOldColor);
			}
		}

		/// <summary>
		/// Transform to Werewolf, uses the Transform step.
		/// </summary>
		private class TransformToWerewolfOperation : Operation
		{
			/// <summary>
			/// Refreshes the current sim before entering werewolf edit mode, then clears the undo
			/// stack.
			/// </summary>
			protected override void Initialize()
			{
				AddStep(new UpdateCurrentSimStep(true));
				AddStep(new TransformStep(true));
				AddStep(new ClearStackStep());
			}
		}

		/// <summary>
		/// Transform to Human, uses the Transform step.
		/// </summary>
		private class TransformToHumanOperation : Operation
		{
			protected override void Initialize()
			{
				// Exits werewolf edit mode and clears the undo stack; no refresh step comes first.
				AddStep(new TransformStep(false));
				AddStep(new ClearStackStep());
			}
		}

		/// <summary>
		/// toggle between transform types
		/// </summary>
		private class TransformStep : Operation.Step
		{
			/// <summary>
			/// Whether a transformed werewolf was being edited when the step was built.
			/// </summary>
			bool mWasTransformed;
			bool mWillBeTransformed;

			/// <summary>
			/// The current mode is read at construction and compared with the target on each Apply
			/// and Undo.
			/// </summary>
			public TransformStep(bool toWerewolf)
			{
				mWasTransformed = CASLogic.GetSingleton().CurrentlyEditingTransformedWerewolf();
				mWillBeTransformed = toWerewolf;
			}

			public override void Apply()
			{
				// Does nothing when already in the target mode. For example, if it was transformed
				// and the target is human, Apply exits edit mode and Undo enters it again.
				if (mWasTransformed != mWillBeTransformed)
				{
					if (mWillBeTransformed)
					{
						CASLogic.GetSingleton().DoSetupEditWerewolfMode();
					}
					else
					{
						CASLogic.GetSingleton().DoExitEditWerewolfMode();
					}
				}
			}

			/// <summary>
			/// Reverses only when Apply switched modes; if the states matched, Undo does nothing
			/// too.
			/// </summary>
			public override void Undo()
			{
				if (mWasTransformed != mWillBeTransformed)
				{
					//reverse if it went as expected
					if (mWillBeTransformed)
					{
						CASLogic.GetSingleton().DoExitEditWerewolfMode();
					}
					else
					{
						CASLogic.GetSingleton().DoSetupEditWerewolfMode();
					}
				}
			}
		}

		/// <summary>
		/// Reapplies the werewolf edit mode.
		/// </summary>
		private class ReapplyWerewolfOperation : Operation
		{
			protected override void Initialize()
			{
				AddStep(new ReapplyWerewolfStep());
			}
		}

		/// <summary>
		/// Re-runs the werewolf edit setup; no Undo override is declared.
		/// </summary>
		private class ReapplyWerewolfStep : Operation.Step
		{
			public override void Apply()
			{
				// Calls setup unconditionally, unlike TransformStep, which checks the current mode
				// first.
				CASLogic.GetSingleton().DoSetupEditWerewolfMode();
			}
		}

		/// <summary>
		/// Operation to export the SupernaturalData state to an XML file.
		/// </summary>
		private class ExportSupernaturalDataToXMLOperation : Operation
		{
			/// <summary>
			/// Spreadsheet id passed unchanged to the export step.
			/// </summary>
			int mSimSpreadsheetID;
			
			protected override void Initialize()
			{
				AddStep(new ExportSupernaturalDataToXMLStep(mSimSpreadsheetID));
			}

			public ExportSupernaturalDataToXMLOperation(int simSpreadsheetID)
			{
				mSimSpreadsheetID = simSpreadsheetID;
			}
		}

		/// <summary>
		/// This is the actual step that tells the bag to write out to XML.
		/// </summary>
		private partial class ExportSupernaturalDataToXMLStep : Operation.Step
		{
			/// <summary>
			/// Identifier of the spreadsheet row the export uses, set once in the constructor.
			/// </summary>
			int mSimSpreadsheetID;

			public ExportSupernaturalDataToXMLStep(int simSpreadsheetID)
			{
				mSimSpreadsheetID = simSpreadsheetID;
			}
		}
	}
}
