/*
 * Spawns random seeds, mushrooms, minor pets and wildflowers around a world spawner and reacts
 * when they are taken or planted. SpawnObject tries a minor pet through a factory bound at run
 * time, then a wildflower, and finally a seed or mushroom. The rarity, quality and disclosure of
 * that seed or mushroom come from ChooseRarity, ChooseQuality and GetPlayerDisclosure, which read
 * the subclass's SeedSpawnerTuning. Listeners added in OnStartupSpawner and removed in Dispose
 * drop planted objects from the tracked set and clear the in-spawner flag when a seed is taken;
 * OnObjectAddedToInventory raises that taken event itself.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Skills;
using Sims3.UI;
using Sims3.UI.Dialogs;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Situations;

namespace Sims3.Gameplay.Objects.Gardening
{
	public class SeedSpawnerRarity : ObjectSpawner
	{
		/// <summary>
		/// Both overloads prefix the name with this class's string table path; this one also passes
		/// the actor's gender so the text can be gendered.
		/// </summary>
		static string LocalizeString(Sim actor, string name, params object[] parameters)
		{
			return Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Gardening/SeedSpawnerRarity" + ":" + name, parameters);
		}

		static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/Objects/Gardening/SeedSpawnerRarity" + ":" + name, parameters);
		}

		/// <summary>
		/// Spawner settings such as capacity come from the object-spawner part of the current
		/// TuningSeedSpawner, so overriding that one property redirects all tuning.
		/// </summary>
		public override ObjectSpawner.ObjectSpawnerTuning TuningObjectSpawner
		{
			get
			{
				return TuningSeedSpawner.TuningObjectSpawner;
			}
		}

		private const string sLocalizationKey = "Gameplay/Objects/Gardening/SeedSpawnerRarity";
		[Tunable]
		[TunableComment("The diameter (in tiles) around seed spawners that we'll try to place seeds within.  Seeds might be placed outside this depending on the footprints of nearby objects.")]
		private static float kSpawnDiameter = 8f;
		protected override float SpawnDiameter
		{
			get { return kSpawnDiameter; }
		}
		[Tunable]
		[TunableComment("The diameter (in tiles, disregarding elevation difference) around seed spawners outside of which we'll consider a spawned seed placement invalid.  Each time we try to spawn a seed we'll try to find a good location for it several times but if each find good location attempt ends up placing it outside this range then we will eventually fail (in which case we'll delete the spawned object and pop up a debug warning dialog saying that the worldbuilder crew should change the location of this spawner to a more route-friendly location). NOTE: This should be tuned with consideration of what the 'kSpawnDiameter' tuning var is set to (this var should not be set any lower than 'kSpawnDiameter' but can be greater than 'kSpawnDiameter' if desired).")]
		private static float kInvalidSpawnDiameter = 10f;
		protected override float InvalidSpawnDiameter
		{
			get { return kInvalidSpawnDiameter; }
		}

		/// <summary>
		/// Subclasses override this with their own static tuning; without an override the shared
		/// kPlaceHolderTuning is used.
		/// </summary>
		public virtual SeedSpawnerTuning TuningSeedSpawner { get { return kPlaceHolderTuning; } }
		public class SeedSpawnerTuning
		{
			public ObjectSpawner.ObjectSpawnerTuning TuningObjectSpawner = new ObjectSpawner.ObjectSpawnerTuning();
			[TunableComment("When we know we're going to spawn a Seed these are the percent chances the Seed will be of a given rarity.  Format: (1) Common, (2) Uncommon, (3) Rare, (4) Special. The code will normalize probability values that sum to greater than 1.0f.  Zeroing all probabilities will disable the spawner.")]
			public float[] SeedRarityChances = new float[] { 0.25f, 0.25f, 0.25f, 0.25f };
			[TunableComment("When the Spawner is about to spawn a Common seed, the seed's Quality is randomly chosen using a bell curve with this value as the minimum bound of the bell curve.")]
			public Quality QualityCommonMin = Quality.Neutral;
			[TunableComment("When the Spawner is about to spawn a Common seed, the seed's Quality is randomly chosen using a bell curve with this value as the maximum bound of the bell curve.")]
			public Quality QualityCommonMax = Quality.Neutral;
			[TunableComment("When the Spawner is about to spawn an Uncommon seed, the seed's Quality is randomly chosen using a bell curve with this value as the minimum bound of the bell curve.")]
			public Quality QualityUncommonMin = Quality.Neutral;
			[TunableComment("When the Spawner is about to spawn an Uncommon seed, the seed's Quality is randomly chosen using a bell curve with this value as the maximum bound of the bell curve.")]
			public Quality QualityUncommonMax = Quality.Neutral;
			[TunableComment("When the Spawner is about to spawn a Rare seed, the seed's Quality is randomly chosen using a bell curve with this value as the minimum bound of the bell curve.")]
			public Quality QualityRareMin = Quality.Neutral;
			[TunableComment("When the Spawner is about to spawn a Rare seed, the seed's Quality is randomly chosen using a bell curve with this value as the maximum bound of the bell curve.")]
			public Quality QualityRareMax = Quality.Neutral;
			[TunableComment("When the Spawner is about to spawn a Special seed, the seed's Quality is randomly chosen using a bell curve with this value as the minimum bound of the bell curve.")]
			public Quality QualitySpecialMin = Quality.Neutral;
			[TunableComment("When the Spawner is about to spawn a Special seed, the seed's Quality is randomly chosen using a bell curve with this value as the maximum bound of the bell curve.")]
			public Quality QualitySpecialMax = Quality.Neutral;
			/// <summary>
			/// ChanceOfAMushroom passes this value straight to RandomUtil.RandomChance, so it must
			/// use the scale that method expects.
			/// </summary>
			[TunableComment("Chance that seed is really a mushroom.")]
			public float ChanceOfAMushroom = 100;
		}

		/// <summary>
		/// Both listeners are global event subscriptions, and each is paired with a RemoveListener
		/// in Dispose so that a disposed spawner stops receiving events.
		/// </summary>
		public override void OnStartupSpawner()
		{
			mObjectPlantedListener = EventTracker.AddListener(EventTypeId.kEventSeedPlanted, new ProcessEventDelegate(OnSeedPlanted));
			mSeedTakenListener = EventTracker.AddListener(EventTypeId.kSeedTaken, new ProcessEventDelegate(OnSeedTaken));
		}

		EventListener mObjectPlantedListener;

		/// <summary>
		/// Fires for seeds planted anywhere. Only objects in this spawner's mObjectSet are removed,
		/// and the second argument tells RemoveObjectFromSpawner whether the set had reached
		/// MaxSpawnCapacity at that moment. Returning Keep leaves the listener registered.
		/// </summary>
		ListenerAction OnSeedPlanted(Event e)
		{
			if (e != null)
			{
				Abstracts.GameObject obj = e.TargetObject as Abstracts.GameObject;
				if (mObjectSet.ContainsKey(obj))
				{
					RemoveObjectFromSpawner(obj, mObjectSet.Count >= TuningObjectSpawner.MaxSpawnCapacity);
				}
			}

			return ListenerAction.Keep;
		}

		EventListener mSeedTakenListener;

		public override void Dispose()
		{
			EventTracker.RemoveListener(mObjectPlantedListener);
			EventTracker.RemoveListener(mSeedTakenListener);
			base.Dispose ();
		}

		/// <summary>
		/// Minor pets are skipped. For everything else the notification depends on type: mushroom
		/// ingredients credit the Collecting skill and show the mushroom message with the spawner's
		/// Value, objects that are not ingredients show the generic collected message, and
		/// ingredients that are not mushrooms show no message. Every object that is not a pet then
		/// sends the taken and picked-up events, and the taken event is what runs OnSeedTaken.
		/// </summary>
		protected override void OnObjectAddedToInventory(IGameObject obj, Inventory inventory)
		{
			if (!(obj is MinorPet))
			{
				Sim s = inventory.Owner as Sim;
				if (obj is Ingredient)
				{
					if ((obj as Ingredient).Data != null && (obj as Ingredient).Data.IsMushrooms)
					{
						bool gotDeed;
						Collecting collecting = s.SkillManager.AddElement(SkillNames.Collecting) as Collecting;
						if (collecting != null)
						{
							collecting.Collected(obj as Ingredient, out gotDeed);
							s.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Objects/Spawners/Mushrooms" + ":" + "TNS", new object[] { s, (obj as Ingredient).GetLocalizedName(), Value }), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, s.ObjectId);
							// The collection sting plays here only when Collected reports that no
							// deed was earned.
							if (!gotDeed)
							{
								s.Play3dStingIfSelectable("sting_collect_collection");
							}
						}
					}
				}
				else if (s != null)
				{
					s.ShowTNSIfSelectable(LocalizeString(s, "IngredientCollectedTNS", new object[] { s, obj}), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, s.ObjectId);
				}

				EventTracker.SendEvent(EventTypeId.kSeedTaken, s, obj);
				EventTracker.SendEvent(EventTypeId.kPickedUpSeeds, s, obj);
			}
			base.OnObjectAddedToInventory(obj, inventory);
		}

		/// <summary>
		/// This order differs from the enum order that ChooseRarity casts to; only the debug
		/// interaction indexes this array.
		/// </summary>
		private static PlantRarity[] rarities = new PlantRarity[] { PlantRarity.Common, PlantRarity.Rare, PlantRarity.Special, PlantRarity.Uncommon };

		/// <summary>
		/// Debug terrain interaction that creates five random mushrooms near the clicked point,
		/// each of Neutral quality and exposed, with a rarity drawn from the rarities array.
		/// </summary>
		public class DEBUG_SpawnMushrooms : ImmediateInteractionGameObjectHit<Sim, Terrain>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			[DoesntRequireTuning]
			sealed class Definition : ActorlessInteractionDefinition<Sim, Terrain, DEBUG_SpawnMushrooms>
			{
				protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair interaction)
				{
					return "Spawn Random Selection";
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { Terrain.kCreateName, "Mushrooms..." };
				}

				protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			protected override bool Run()
			{
				for (int i = 0; i < 5; ++i)
				{
					PlantRarity rarity = rarities[RandomUtil.GetInt(0, 3)];
					Quality quality = Quality.Neutral;
					PlayerDisclosure playerDisclosure = PlayerDisclosure.Exposed;
					Sims3.Gameplay.Interfaces.IGameObject objSpawned = null;
					bool isMushrooms = true;
					objSpawned = PlantHelper.CreateRandomPlantable(rarity, quality, !isMushrooms, isMushrooms, playerDisclosure);
					if (objSpawned != null)
					{
						PlantableComponent plantComponent = objSpawned.Plantable;
						if (plantComponent != null)
						{
							plantComponent.InSeedSpawner = true;
						}

						// An object is added to the world only if a good location near the hit
						// point was found.
						if (GlobalFunctions.PlaceAtGoodLocation(objSpawned, new World.FindGoodLocationParams(Hit.mPoint), true))
						{
							objSpawned.AddToWorld();
						}

						if (objSpawned is Ingredient)
						{
							if ((objSpawned as Ingredient).Data.IsMushrooms)
							{
								objSpawned.SetGeometryState("plantHarvest");
							}
							(objSpawned as Ingredient).IsFresh = true;
						}
					}
				}
				
				return true;
			}
		}

		/// <summary>
		/// Handles every kSeedTaken event, including the ones sent by OnObjectAddedToInventory, and
		/// clears the InSeedSpawner flag that PlaceSpawnedSeed set.
		/// </summary>
		ListenerAction OnSeedTaken(Event e)
		{
			Sim sim = e.Actor as Sim;
			if (sim != null)
			{
				sim.Play3dStingIfSelectable("sting_collect_collection");
			}
			PlantableComponent plantComponent = e.TargetObject.Plantable;
			if (plantComponent != null)
			{
				plantComponent.InSeedSpawner = false;
			}
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Combines flags across all tracked objects: each minor pet adds its own collection type,
		/// and any ingredient adds kSeeds. An empty set gives kNone.
		/// </summary>
		public override SpawnerBase.CollectionHelperSearchType SpawnerType
		{
			get
			{
				SpawnerBase.CollectionHelperSearchType res = SpawnerBase.CollectionHelperSearchType.kNone;
				foreach (KeyValuePair<IGameObject, SpawnedObjectData> kvp in mObjectSet)
				{
					MinorPet pet = kvp.Key as MinorPet;
					if (pet != null)
					{
						res |= pet.GetCollectionHelperType();
					}
					else if (kvp.Key is Ingredient)
					{
						res |= SpawnerBase.CollectionHelperSearchType.kSeeds;
					}
				}

				return res;
			}
		}

		public override ThumbnailKey GetThumbnailKey()
		{
			return new ThumbnailKey(ResourceKey.CreatePNGKey("hud_collection_seed", 0), ThumbnailSize.Medium);
		}

		// EPs can override this static call chain in an EP-specific seed spawner subclass
		// to give the seed spawner custom MinorPet-spawning behavior.
		public delegate IGameObject MinorPetSpawnerDelegate(List<MinorPetTypes> validPetTypes);
		[Tunable]
		[TunableComment("The minor pet types this spawner can spawn if the random chance to spawn a pet is successful.")]
		private static MinorPetTypes[] kSpawnableMinorPets = new MinorPetTypes[] { MinorPetTypes.Wildflower };

		/// <summary>
		/// Fallback tuning returned by the base TuningSeedSpawner; every subclass in this document
		/// overrides that property.
		/// </summary>
		[Tunable]
		static SeedSpawnerTuning kPlaceHolderTuning = new SeedSpawnerTuning();

		/// <summary>
		/// Order matters. The spirit call runs first on each spawn when EP2 is installed, then a
		/// pet is tried, then a wildflower, and only if neither is returned does a seed roll
		/// happen. Pet and wildflower chances therefore cut how often seeds appear.
		/// </summary>
		protected override IGameObject SpawnObject()
		{
			if (GameUtils.IsInstalled(ProductVersion.EP2))
			{
				SpiritMaker.MakeSpiritFromSpawner(this.LotCurrent);
			}

			// We're inside a world spawner so let's try and spawn a pet rather than plantable
			if (MinorPet.CanSpawnMoreMinorPetsInWorld() && RandomUtil.RandomChance01(MinorPet.kChanceForeignSeedSpawnerSpawnsPet))
			{
				List<MinorPetTypes> minorPetTypesPetList = new List<MinorPetTypes>(kSpawnableMinorPets);
				// The factory is found by type and method name at run time; because
				// throwOnBindFailure is false, a method that can't be bound gives a null delegate
				// and the pet step is skipped.
				Type methodOwner = Type.GetType("Sims3.Gameplay.Objects.Spawners.MinorPetSpawner,Sims3GameplayObjects");
				const string methodName = "CreateMinorPetFromForeignSpawner";
				SeedSpawnerRarity.MinorPetSpawnerDelegate customMinorPetSpawnerMethod = Delegate.CreateDelegate(typeof(SeedSpawnerRarity.MinorPetSpawnerDelegate), methodOwner, methodName, false, false) as SeedSpawnerRarity.MinorPetSpawnerDelegate;
				if (customMinorPetSpawnerMethod != null)
				{
					IGameObject pet = customMinorPetSpawnerMethod(minorPetTypesPetList);
					if (pet != null)
					{
						// The reference is passed by ref and tested again afterwards; if it is
						// null there, the spawner falls through to the wildflower and seed steps.
						TryPlaceSpawnedObjectInWorld(ref pet);
						if (pet != null)
						{
							return pet;
						}
					}
				}
			}

			// Check if the lot meets the kechanism for spawning Wildflowers & if so, try to spawn a Wildflower.
			if (Wildflower.CanSpawnWildflowers() 
				&& RandomUtil.RandomChance01(Wildflower.kChanceSeedSpawnerSpawnsWildflower))
			{
					IGameObject spawnedWildflower = Wildflower.CreateRandomWildflowerForSpawner();
					if (spawnedWildflower != null)
					{
						// As with the pet, a null after placement falls through to the seed roll.
						TryPlaceSpawnedObjectInWorld(ref spawnedWildflower);

						if (spawnedWildflower != null)
						{
							return spawnedWildflower;
						}
					}
			}

			PlantRarity chosenRarity;
			// This is false only when the tuned chances total zero or less, which turns off seed
			// spawning.
			if (ChooseRarity(out chosenRarity) == false)
			{
				return null;
			}

			Quality chosenQuality = ChooseQuality(chosenRarity);

			PlayerDisclosure revealedRarity = GetPlayerDisclosure(chosenRarity);

			IGameObject objSpawned = null;

			bool isMushroom = ChanceOfAMushroom();

			// A mushroom is always exposed, whatever its rarity.
			if (isMushroom)
			{
				revealedRarity = PlayerDisclosure.Exposed;
			}

			objSpawned = PlantHelper.CreateRandomPlantable(chosenRarity, chosenQuality, !isMushroom, isMushroom, revealedRarity);

			if (objSpawned != null)
			{
				PlaceSpawnedSeed(objSpawned);
			}
			return objSpawned;
		}

		protected bool ChanceOfAMushroom()
		{
			return RandomUtil.RandomChance(this.TuningSeedSpawner.ChanceOfAMushroom);
		}

		// Using the tuned chances of each PlantRarity in the set of all possible PlantRarities, randomly choose
		// a PlantRarity for the spawned Seed.
		protected bool ChooseRarity(out PlantRarity chosenRarity)
		{
			chosenRarity = PlantRarity.Common;
			// Draws a value between zero and the total and walks the running sums, so chances that
			// sum above 1 are in effect normalized. Example: chances {0.5, 0.3, 0.2, 0} total 1.0;
			// a draw of 0.6 fails at index 0 (sum 0.5) and stops at index 1 (sum 0.8). A zero
			// entry never raises the sum, so it can't be picked.
			float totalOfAllChances = 0f;
			foreach (float chance in this.TuningSeedSpawner.SeedRarityChances)
			{
				float curChance = (float)chance;
				totalOfAllChances += curChance;
			}

			if (totalOfAllChances <= 0f)
			{
				return false;
			}

			float random = RandomUtil.GetFloat(0f, totalOfAllChances);
			float lowerBound = 0f;
			int rarityCounter = 0;
			for (; rarityCounter < this.TuningSeedSpawner.SeedRarityChances.Length; rarityCounter++)
			{
				lowerBound += this.TuningSeedSpawner.SeedRarityChances[rarityCounter];
				if (random < lowerBound)
				{
					break;
				}
			}

			// The index is cast straight to PlantRarity, so the order of SeedRarityChances must
			// match the enum's value order.
			chosenRarity = (PlantRarity)((rarityCounter));
			return true;
		}

		// Use the tuned min and max qualities for the chosen rarity, then translate
		// those min/max qualities to numeric min/max, and finally choose a quality for the spawned Seed randomly, within
		// that min/max numeric range.
		protected Quality ChooseQuality(PlantRarity chosenRarity)
		{
			// A rarity outside the four cases keeps both bounds at Neutral.
			Quality chosenLowerBoundQuality = Quality.Neutral;
			Quality chosenUpperBoundQuality = Quality.Neutral;
			switch (chosenRarity)
			{
				case PlantRarity.Common:
					chosenLowerBoundQuality = this.TuningSeedSpawner.QualityCommonMin;
					chosenUpperBoundQuality = this.TuningSeedSpawner.QualityCommonMax;
					break;
				case PlantRarity.Uncommon:
					chosenLowerBoundQuality = this.TuningSeedSpawner.QualityUncommonMin;
					chosenUpperBoundQuality = this.TuningSeedSpawner.QualityUncommonMax;
					break;
				case PlantRarity.Rare:
					chosenLowerBoundQuality = this.TuningSeedSpawner.QualityRareMin;
					chosenUpperBoundQuality = this.TuningSeedSpawner.QualityRareMax;
					break;
				case PlantRarity.Special:
					chosenLowerBoundQuality = this.TuningSeedSpawner.QualitySpecialMin;
					chosenUpperBoundQuality = this.TuningSeedSpawner.QualitySpecialMax;
					break;
			}

			// A min above the max shrinks the range to the min quality alone.
			if (chosenLowerBoundQuality > chosenUpperBoundQuality)
			{
				chosenUpperBoundQuality = chosenLowerBoundQuality;
			}

			// The lower bound is the bottom of the min quality level and the upper bound is the
			// top of the max level, so equal min and max still give a spread within that one
			// level. The bell-curve value is then mapped back to a Quality.
			float numericLowerBound = Plant.GetQualityLevelLowerBound(chosenLowerBoundQuality);
			float numericUpperBound = Plant.GetQualityLevelUpperBound(chosenUpperBoundQuality);
			float numericQualityValue = RandomUtil.RandomFloatGaussianDistribution(numericLowerBound, numericUpperBound);
			return Plant.GetQuality(numericQualityValue);
		}

		/// <summary>
		/// Only Common is exposed and every other rarity is concealed. SpawnObject forces exposed
		/// for mushrooms afterwards, but SpawnNativeSeed uses this result unchanged.
		/// </summary>
		protected PlayerDisclosure GetPlayerDisclosure(PlantRarity chosenRarity)
		{
			switch (chosenRarity)
			{
				case PlantRarity.Common:
					return PlayerDisclosure.Exposed;
				default:
					return PlayerDisclosure.Concealed;
			}
		}

		/// <summary>
		/// Shared by both seed paths: it flags the plantable, places it, and then, for ingredients,
		/// sets the harvested look on mushrooms and marks every ingredient fresh.
		/// </summary>
		protected void PlaceSpawnedSeed(IGameObject seed)
		{
			//First thing to do is let the object know that it came from a spawner for special needs
			PlantableComponent pc = seed.Plantable;
			if (pc != null)
			{
				pc.InSeedSpawner = true;
			}

			//Attempt to place the object.
			TryPlaceSpawnedObjectInWorld(ref seed);

			//Mushrooms need to look "fresh out of the ground"
			if (seed is Ingredient)
			{
				if ((seed as Ingredient).Data.IsMushrooms)
				{
					seed.SetGeometryState("plantHarvest");
				}
				(seed as Ingredient).IsFresh = true;
			}
		}
	}
}
