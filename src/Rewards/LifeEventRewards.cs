using System;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Abstracts;
using Sims3.UI;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.Rewards
{
   class LifeEventRewards
   {
      #region Singleton

      static LifeEventRewards sLifeEventRewards = null;
      public static void StaticInitialize()
      {
         sLifeEventRewards = new LifeEventRewards();
         sLifeEventRewards.Initialize();

         // The award is deferred through a global alarm five minutes in rather than paid during
         // initialization. The alarm is never persisted, so a save made before it fires does not
         // carry it over.
         if (LoadingScreenController.GetPointsEarnedDuringLastLoad() > 0)
         {
            // The points are read again when the alarm fires, not captured here, so the callback
            // uses whatever count the loading screen holds at that moment.
            AlarmManager.Global.AddAlarm(5, TimeUnit.Minutes, ShowLoadingRewardsCallback, "Loading Points Earned", AlarmType.NeverPersisted, null);
         }
      }

      static void ShowLoadingRewardsCallback()
      {
         int pointsEarnedDuringLoad = LoadingScreenController.GetPointsEarnedDuringLastLoad();
         NotificationSystem.Show(new NotificationSystem.Format(), TNSNames.GotLifetimeHappinessPointsFromLoad, pointsEarnedDuringLoad);

         // Integer division splits the load points evenly per household member and drops the
         // remainder, e.g. 7 points over 3 sims gives 2 each. An empty household would divide by
         // zero here.
         int lhPerSim = pointsEarnedDuringLoad / Household.ActiveHousehold.SimDescriptions.Count;
         // When there are fewer points than sims the quotient is 0, so each sim still gets 1
         // point, which can hand out more in total than was earned.
         if (lhPerSim == 0)
         {
            lhPerSim = 1;
         }

         foreach (SimDescription sim in Household.ActiveHousehold.SimDescriptions)
         {
            sim.IncrementLifetimeHappiness(lhPerSim);
         }

         // Clearing after awarding keeps the same load points from being shown and paid again on a
         // later callback.
         LoadingScreenController.ClearPointsEarned();
      }

      public static void StaticShutdown()
      {
         if (sLifeEventRewards != null)
         {
            sLifeEventRewards.Shutdown();
         }
         // The instance is dropped even when it was never created, so StaticInitialize can run
         // again afterwards and start from a fresh listener list.
         sLifeEventRewards = null;
      }
      #endregion
      
      /// <summary>
      /// Lifetime happiness reward for getting promoted
      /// </summary>
      [TunableComment("Lifetime happiness reward for getting promoted")]
      [Tunable]
      static int kLifetimeHappinessRewardForPromotion = 50;

      /// <summary>
      /// Lifetime happiness reward for having a baby
      /// </summary>
      [TunableComment("Lifetime happiness reward for having a baby")]
      [Tunable]
      static int kLifetimeHappinessRewardForBaby = 100;

      /// <summary>
      /// Lifetime happiness reward for getting married
      /// </summary>
      [TunableComment("Lifetime happiness reward for getting married")]
      [Tunable]
      static int kLifetimeHappinessRewardForMarriage = 500;

      List<EventListener> mEventListeners = new List<EventListener>();

      /// <summary>
      /// Every listener handle is kept so Shutdown can remove exactly the listeners added here.
      /// Calling Initialize twice without Shutdown would register each event twice and double the
      /// rewards.
      /// </summary>
      void Initialize()
      {
         mEventListeners.Add(EventTracker.AddListener(EventTypeId.kNewBaby, OnNewBaby));
         mEventListeners.Add(EventTracker.AddListener(EventTypeId.kMarriage, OnMarriage));
         mEventListeners.Add(EventTracker.AddListener(EventTypeId.kEventCareerPromotion, OnEventCareerPromotion));
      }

      void Shutdown()
      {
         foreach (EventListener e in mEventListeners)
         {
            EventTracker.RemoveListener(e);
         }

         mEventListeners.Clear();
      }

      /// <summary>
      /// Each parent recorded in the new sim's genealogy gets the full baby reward, so two parents
      /// earn 100 each. Parents whose description is null get nothing.
      /// </summary>
      ListenerAction OnNewBaby(Event e)
      {
         SimDescriptionEvent sdEvent = e as SimDescriptionEvent;
         if (sdEvent != null && sdEvent.SimDescription != null)
         {
            if (sdEvent.SimDescription.Genealogy != null)
            {
               foreach (Genealogy parent in sdEvent.SimDescription.Genealogy.Parents)
               {
                  SimDescription parentSD = parent.SimDescription;
                  if (parentSD!=null)
                  {
                     parentSD.IncrementLifetimeHappiness(kLifetimeHappinessRewardForBaby);
                  }
               }
            }
         }

         // Keep leaves the listener registered so every later event of this type is rewarded too.
         return ListenerAction.Keep;
      }

      /// <summary>
      /// Only the sim carried by the event is rewarded here, and each marriage event pays it the
      /// full marriage amount once.
      /// </summary>
      ListenerAction OnMarriage(Event e)
      {
         SimDescriptionEvent sdEvent = e as SimDescriptionEvent;
         if (sdEvent != null && sdEvent.SimDescription != null)
         {
            sdEvent.SimDescription.IncrementLifetimeHappiness(kLifetimeHappinessRewardForMarriage);
         }

         return ListenerAction.Keep;
      }

      ListenerAction OnEventCareerPromotion(Event e)
      {
         SimDescriptionEvent sdEvent = e as SimDescriptionEvent;
         if (sdEvent != null && sdEvent.SimDescription != null)
         {
            sdEvent.SimDescription.IncrementLifetimeHappiness(kLifetimeHappinessRewardForPromotion);
         }

         return ListenerAction.Keep;
      }

   }

   /// <summary>
   /// This class sets up a dictionary of all the possible Rewards that can be bought with Visa Coins by a Visa Member
   /// in the Martial Arts Academy in World Adventures. It Loads this data in from the Rewards XML file, for easy 
   /// tuning
   /// Rewards CAn be Objects OR a crate of ingredients.
   /// </summary>
   public class AdventureRewards
   {
      public static Dictionary<AdventureRewardNames, AdventureRewardInfo> sAdventureRewardList = new Dictionary<AdventureRewardNames, AdventureRewardInfo>();

      /// <summary>
      /// Struct for storing Info about all the tunable Rewards Like how much they cost, and how to create them
      /// </summary>
      public class AdventureRewardInfo
      {
         /// <summary>
         /// The Unique Resource Id of this reward
         /// </summary>
         public string Guid;
         /// <summary>
         /// The name of this Reward
         /// </summary>
         public string Name;
         /// <summary>
         /// The Description of this Reward
         /// </summary>
         public string Description;
         /// <summary>
         /// The GUID of the Mediator is this is giving a REward of characteristic based Training
         /// </summary>
         public string MedatorName;
         /// <summary>
         /// The GUID of the set of Ingredients that you get of the reward is a set of Ingredients
         /// </summary>
         public string IngredientKey;
         /// <summary>
         /// the Thumbkey for UI purposes
         /// </summary>
         public ThumbnailKey ThumbKey;
         /// <summary>
         /// Tunable for Costat AjanteCoins
         /// </summary>
         public int AncientCoinCost;
         /// <summary>
         /// The tunable The VisaLevel of Visa Membershiup REquired for this item to be in the register
         /// </summary>
         public int VisaLevelRequired;

         /// <summary>
         /// the World Required
         /// </summary>
         public WorldName WorldRequired;
      }

      /// <summary>
      /// Quality to assign to created ingredients bought from the register.
      /// </summary>
      [Tunable]
      [TunableComment("Quality to assign to created ingredients bought from the register.")]
      static Quality kQualityOfPurchesdIngredients = Quality.Nice;

      /// <summary>
      /// Parse all the rewards out of the XMl File In the AdventureRewards.xml file
      /// </summary>
      public static void ParseAdventureRewards()
      {
         ParseAdventureRewardData(XmlDbData.ReadData("AdventureRewards"));
      }
      /// <summary>
      /// Parse some Reward Data
      /// </summary>
      public static void ParseAdventureRewardData(XmlDbData rewardData)
      {
         XmlDbTable rewardTable;
         // The return value is ignored, so a data file without a RewardData table leaves
         // rewardTable null and the loop below will fail.
         rewardData.Tables.TryGetValue("RewardData", out rewardTable);

         foreach (XmlDbRow row in rewardTable.Rows)
         {
            ProductVersion version;
            // Rows without a readable ProductVersion fall back to Undefined, and rows whose
            // version is not installed are skipped entirely.
            row.TryGetEnum<ProductVersion>("ProductVersion", out version, ProductVersion.Undefined);

            if (GameUtils.IsInstalled(version))
            {
               AdventureRewardInfo reward = new AdventureRewardInfo();

               AdventureRewardNames name;
               // The GUID column is read twice: once as the dictionary key enum, with Unknown when
               // it does not parse, and once as raw text below.
               row.TryGetEnum<AdventureRewardNames>("GUID", out name, AdventureRewardNames.Unknown);

               reward.Guid = row.GetString("GUID");
               reward.Name = row.GetString("Name");
               reward.Description = row.GetString("Description");
               reward.MedatorName = row.GetString("MedatorName");
               reward.IngredientKey = row.GetString("IngredientKey");

               reward.ThumbKey = new ThumbnailKey(ResourceKey.CreatePNGKey(row.GetString("ImageKey"), 0), ThumbnailSize.Medium);

               reward.AncientCoinCost = row.GetInt("AncientCoinCost");

               reward.VisaLevelRequired = row.GetInt("VisaLevelRequired");
               row.TryGetEnum<WorldName>("WorldRequired", out reward.WorldRequired, WorldName.Nowhere);

               // Add throws on a duplicate key, so two installed rows that resolve to the same
               // name, including two unparsable GUIDs that both become Unknown, stop the parse.
               // Calling this parse twice fails the same way.
               sAdventureRewardList.Add(name, reward);

               
            }
         }
      }

      /// <summary>
      /// Static function to create a reward.
      /// </summary>
      /// <remarks>
      /// This function supports two types of rewards, an ingredient and an object to use the training ability.
      /// </remarks>
      /// <param name="name">The name of the reward to create</param>
      /// <returns>the GameObject created or NULL if it was unsuccessful in creating the reward</returns>
      public static GameObject CreateReward(AdventureRewardNames name)
      {
         AdventureRewardInfo rewardInfo;
         if (!sAdventureRewardList.TryGetValue(name, out rewardInfo))
         {
            return null;
         }

         // A mediator name takes priority, so a row that sets both fields produces the object and
         // ignores IngredientKey.
         if (!string.IsNullOrEmpty(rewardInfo.MedatorName))
         {
            return GlobalFunctions.CreateObjectOutOfWorld(rewardInfo.MedatorName) as GameObject;
         }

         IngredientData data;
         // IngredientKey can be null when the row has no ingredient text; an unmatched key simply
         // yields no reward.
         if (IngredientData.NameToDataMap.TryGetValue(rewardInfo.IngredientKey, out data))
         {
            // Purchased ingredients always get the tunable quality instead of any quality from the
            // data row.
            return Ingredient.Create(data, kQualityOfPurchesdIngredients, false, PlayerDisclosure.Exposed);
         }

         return null;
      }
   }

}
