/*
 * Sends and receives gifts through the online wall service for the active household, and keeps a
 * visual effect on the home mailbox in step with how many gift posts are waiting. Startup creates
 * the single instance and registers it with the social-features event system. Notify then reacts
 * to service callbacks by granting a pending potion dev gift and starting or stopping the mailbox
 * effect. SendItemAsOnlineGift posts an item to a friend, removes one matching item from household
 * inventories and hands out lifetime happiness and buffs. DownloadOnlineGift turns a received post
 * into a potion, object, cash or care package, queues a popup offering a return gift, then deletes
 * the post. A one-shot listener added after world load schedules the gift tutorial and refreshes
 * the mailbox effect.
 */
#region

using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using static Sims3.SimIFace.SocialFeatures;
using Sims3.UI;
using ObjectPicker = Sims3.UI.ObjectPicker;

#endregion

namespace Sims3.Gameplay.OnlineGiftingSystem
{
	/// <summary>
	/// The singleton lives in sInstance. The mailbox effect handle is the only instance state;
	/// BeginGiftEffectOnMailbox and EndGiftEffectOnMailbox share it.
	/// </summary>
	[Persistable]
	public class OnlineGiftingManager : ISocialFeaturesEventListener
	{
		// Private Variables
		private static OnlineGiftingManager sInstance = null;
		/// <summary>
		/// Set by OnWorldLoadFinished to the household-selected listener. OnLoadingScreenDisposed
		/// returns Remove, so that listener runs once per world load.
		/// </summary>
		private static EventListener mLoadingScreenDisposedEventListener = null;

		/// <summary>
		/// The effect currently attached to the mailbox. Begin replaces it on each call; End stops
		/// it and marks it for auto-destroy but leaves the reference in the field.
		/// </summary>
		private VisualEffect mGiftAvailableEffect = null;
		
		// Alarm
		private static AlarmHandle kGiveGiftTutorialAlarm = AlarmHandle.kInvalidHandle;
		
		/// <summary>
		/// Worked example with 100 and 200: a cost of 50 is low. Costs of 100 and 200 are both mid,
		/// because the middle test is inclusive at both ends. A cost of 250 is high. The array
		/// needs at least two entries, since both indexes are read.
		/// </summary>
		[Tunable, TunableComment("Range deviders for low/med/hi cost values. First value is the 0-x for low. The area between is mid. The second value and up is high.")]
		private static float[] kGiftValueRangesForRewards = new float[] { 100f, 200f };
		
		/// <summary>
		/// Added to each household member's lifetime happiness for a removed item in the low tier.
		/// A mystery gift also grants this amount, but only to the selected actor.
		/// </summary>
		[Tunable, TunableComment("Value: XXX Description:  Reward for bottom priced gifts.")]
		private static float kBottomRewardForGifting = 100f;
		
		[Tunable, TunableComment("Range:  0-XXX Description:  Reward for medium priced gifts.")]
		private static float kMiddleRewardForGifting = 200f;

		[Tunable, TunableComment("Range:  0-XXX Description:  Reward for top end gifts.")]
		private static float kTopRewardForGifting = 300f;

		/// <summary>
		/// Compared with the count Accounts keeps for the current period. Sending counts as blocked
		/// once that count reaches this value.
		/// </summary>
		[Tunable, TunableComment("Range:  0-XXX Description:  Gifts allowed per reset period. Default = 5")]
		public static int kGiftsPerResetPeriod = 5;

		/// <summary>
		/// Given in hours and multiplied by 60 to match the elapsed minutes from Accounts, so 24
		/// becomes 1440 minutes.
		/// </summary>
		[Tunable, TunableComment("Range:  0-XXX Description:  Time period before gift count resets in hours. Default = 24")]
		public static int kResetPeriod = 24;
		
		/// <summary>
		/// Used as the delay, in minutes, of the persisted tutorial alarm set when a household is
		/// selected.
		/// </summary>
		[Tunable, TunableComment("Range:  20-XXX Description: Number of sim minutes before the Give Gift tutorial fires after entering the world. Default = 20")]
		public static int kSimMinutesBeforeGiveGiftTutorial = 20;
		
		/// <summary>
		/// Skill points added to the selected actor's SocialNetworking skill on each send, but only
		/// when EP9 is installed.
		/// </summary>
		[Tunable, TunableComment("The amount of social networking skill the sim gets when sending a gift.")]
		public static float kSocialNetworkingSkillFromOnlineSocializing = 20.0f;

      
		public OnlineGiftingManager() { }

		/// <summary>
		/// Must run before Instance or OnWorldLoadFinished is used, because both read sInstance.
		/// Registration is what lets Notify receive service callbacks.
		/// </summary>
		public static void Startup()
		{            
			sInstance = new OnlineGiftingManager();
         
			SocialFeaturesEventSystem.Instance.RegisterListener(sInstance);

			// OnWorldLoadFinished dereferences sInstance, so the instance has to exist before the
			// world finishes loading.
			World.OnWorldLoadFinishedEventHandler += OnWorldLoadFinished;

			// register as event listener
			SocialFeaturesEventSystem.Instance.RegisterListener(sInstance);
		}

		/// <summary>
		/// Unregisters only when the event system still exists, then clears the singleton, so
		/// Instance returns null afterwards.
		/// </summary>
		public static void Shutdown()
		{
			if (SocialFeaturesEventSystem.Instance != null)
			{
				SocialFeaturesEventSystem.Instance.UnregisterListener(sInstance);
			}

			sInstance = null;
		}

		/// <summary>
		/// Returns null before Startup and after Shutdown.
		/// </summary>
		public static OnlineGiftingManager Instance
		{
			get
			{
				return sInstance;
			}
		}

		/// <summary>
		/// Only functionID 0 and 89 are handled; any other id is ignored. For 89, result picks the
		/// case and param carries the post id when a new post is reported.
		/// </summary>
		public void Notify(uint functionID, uint result, long param)
		{
			if (functionID == 0)
			{
				// determine if this is the first time we logged in - in which case we need to grant a dev gift
				int pendingGiftType = Accounts.GetPendingDevGiftType();
				// A pending dev gift produces a wall post only when its type is a potion; other
				// pending types are left untouched here.
				if (pendingGiftType != (int)CRGIFTTYPE.kNone)
				{
					CRGIFTTYPE type = (CRGIFTTYPE)pendingGiftType;

					if (type == CRGIFTTYPE.kPotion)
					{
						string itemInitData, itemInstanceId, itemLocalizedName;

						GetDevGiftItemString(out itemInitData, out itemInstanceId, out itemLocalizedName);

						// The item fields come from a random award potion recipe through
						// GetDevGiftItemString. The post is marked Accepted, with the localized
						// dev message as its text.
						Wall.SendGiftPost(-1, itemInitData, Localization.LocalizeString("UI/Caption/OnlineGifting:DevGiftMesage"), 
							itemInstanceId, itemLocalizedName, "imageKey", GetCRGamesTagFromVersion(ProductVersion.BaseGame), 0, 
							Convert.ToInt32(type), (int)GiftState.Accepted);
					}
				}

				// Any positive count starts the mailbox effect; zero or less stops it.
				int number = (int)Wall.GetNumberOfGiftPosts(Accounts.GetID());
				if (number <= 0)
				{
					EndGiftEffectOnMailbox();
				}
				else
				{
					BeginGiftEffectOnMailbox();
				}
			}
			else if (functionID == 89)
			{
				switch (result)
				{
					case 75/*kGetPostsCompletedHasPosts*/:
						{
							int pendingDevGiftCount = Convert.ToInt32(Wall.GetNumberOfGiftPosts(Accounts.GetID()));
							int pendingDevGiftType = Accounts.GetPendingDevGiftType();

							// Nothing is shown only when there are no gift posts and the pending
							// dev gift is not a potion. Otherwise the offline mailbox message
							// shows the count and the effect starts.
							if (pendingDevGiftCount == 0 && pendingDevGiftType != (int)CRGIFTTYPE.kPotion)
							{
								// Do nothing
							}
							else
							{
								// Display all the gifts in the wall
								ConnectedOfflineMsg.Create(ConnectedOfflineMsg.MsgTypes.MailboxOffline, (uint)pendingDevGiftCount);
								BeginGiftEffectOnMailbox();
							}
						}
						break;
					case 76/*kGetPostsCompletedHasNewPosts*/:
						{
							// Do nothing
						}
						break;
					case 77/*kNewPostFound*/:
						{                  
							long loginID = Accounts.GetID();
							// Convert.ToUInt32 throws OverflowException when param is negative or
							// larger than uint.MaxValue.
							long postingID = Convert.ToUInt32(param);

							// A new-post notice is raised only when the post's author id is
							// neither the player's own id nor zero, so the player's own posts
							// raise no notice.
							if (Wall.GetWallPostNucleusID(loginID, postingID) != loginID &&
							   Wall.GetWallPostNucleusID(loginID, postingID) != 0)
							{
								ConnectedNewPost.Create(Convert.ToInt64(param));
							}

							int pendingDevGiftCount = Convert.ToInt32(Wall.GetNumberOfGiftPosts(Accounts.GetID()));
							int pendingDevGiftType = Accounts.GetPendingDevGiftType();

							// The same test as in the HasPosts case, written in positive form, so
							// the mailbox message and effect follow every new post.
							if (pendingDevGiftCount != 0 || pendingDevGiftType == (int)CRGIFTTYPE.kPotion)
							{
								// Display all the gifts in the wall
								ConnectedOfflineMsg.Create(ConnectedOfflineMsg.MsgTypes.MailboxOffline, (uint)pendingDevGiftCount);
								BeginGiftEffectOnMailbox();
							}
						}
						break;
				}
			}
		}

		/// <summary>
		/// Steps run in this order: charge for a mystery gift, add skill points, post to the wall,
		/// then search for and remove the item locally and hand out rewards. The post goes out
		/// before any inventory search, so it is sent even if no matching item is found.
		/// </summary>
		public void SendItemAsOnlineGift(OnlineGiftingObject gift, long friendID, string userComment)
		{
			Abstracts.GameObject giftedItem = null;
			
			// Mystery gifts are paid for by deducting mCost from the selected actor's funds
			// instead of being taken from an inventory.
			if (gift.mMysteryGift)
			{
				Sim actor = PlumbBob.SelectedActor;
				actor.ModifyFunds(-gift.mCost);
			}

			// Increase social networking skill
			if (GameUtils.IsInstalled(ProductVersion.EP9) && PlumbBob.SelectedActor != null && PlumbBob.SelectedActor.SkillManager != null)
			{
				// AddElement runs first so the skill exists before points are added to it.
				PlumbBob.SelectedActor.SkillManager.AddElement(SkillNames.SocialNetworking);
				PlumbBob.SelectedActor.SkillManager.AddSkillPoints(SkillNames.SocialNetworking, kSocialNetworkingSkillFromOnlineSocializing);
			}

			// If the comment is empty or still equals the localized placeholder, the default
			// message is sent and the post is marked Accepted. A custom comment is sent as written
			// and marked Pending.
			if (userComment == Localization.LocalizeString("UI/Caption/OnlineGifting:MessageGoesHere") || string.IsNullOrEmpty(userComment))
			{
				Wall.SendGiftPost(friendID,
								  gift.mInitData,
				                  Localization.LocalizeString("UI/Caption/OnlineGifting:DefaultGiftMessage"),
				                  gift.mObjectName,
				                  gift.mHALName,
				                  BuildThumbnailDataForTransfer(gift.mThumbnailKey),
				                  GetCRGamesTagFromVersion(gift.mProductVersion),
				                  (int)gift.mProductMessageTag,
				                  Convert.ToInt32(CRGIFTTYPE.kGift),
				                  Convert.ToInt32(GiftState.Accepted));
			}
			else
			{
				Wall.SendGiftPost(friendID,
								  gift.mInitData,
				                  userComment,
				                  gift.mObjectName,
				                  gift.mHALName,
				                  BuildThumbnailDataForTransfer(gift.mThumbnailKey),
				                  GetCRGamesTagFromVersion(gift.mProductVersion),
				                  (int)gift.mProductMessageTag,
				                  Convert.ToInt32(CRGIFTTYPE.kGift),
				                  Convert.ToInt32(GiftState.Pending));
			}

			// The flag ends both searches at the first match, so only one item is removed even if
			// several match.
			bool removedFromInventory = false;
			float objectCost = 0;
			
			// Check if they have one in their inventory
			foreach (Sim sim in Household.ActiveHousehold.Sims)
			{
				// Items in sims' inventories are matched by localized name, while the family
				// inventory below is matched by resource key.
				if (sim.Inventory != null && sim.Inventory.InventoryItems != null && !removedFromInventory)
				{
					foreach (InventoryStack stack in sim.Inventory.InventoryItems.Values)
					{
						foreach (InventoryItem item in stack.List)
						{
							if (item.Object.GetLocalizedName() == gift.mObjectName)
							{
								// Value is read before the removal and chooses the reward tier
								// below.
								objectCost = item.Object.Value;
								giftedItem = item.Object as Abstracts.GameObject;
								sim.Inventory.RemoveByForce(item.Object);
								removedFromInventory = true;
								break;
							}
						}
						// This break only leaves the stack loop. The outer sim loop keeps going,
						// but the flag test above skips every remaining sim.
						if (removedFromInventory)
						{
							break;
						}
					}
				}
			}

			// Check if this item was in the family inventory
			if (!removedFromInventory)
			{
				foreach (InventoryStack stack in Household.ActiveHousehold.SharedFamilyInventory.Inventory.InventoryItems.Values)
				{
					foreach (InventoryItem item in stack.List)
					{
						// Matched by comparing the object's resource key with gift.mItemKey.
						if (item.Object.GetResourceKey() == gift.mItemKey && !removedFromInventory)
						{
							// Remove from inventory.
							Household.ActiveHousehold.SharedFamilyInventory.Inventory.RemoveByForce(item.Object);
							objectCost = item.Object.Value;
							giftedItem = item.Object as Abstracts.GameObject;
							removedFromInventory = true;
							break;
						}
					}
					if (removedFromInventory)
					{
						break;
					}
				}
			}

			float amountAwarded;
			
			// Rewards are paid only when an item was actually removed. objectCost does not change
			// inside the loop, so every member gets the same tier and amountAwarded ends as that
			// tier's value.
			if (removedFromInventory)
			{
				amountAwarded = 0;

				foreach (Sim sim in Household.ActiveHousehold.Sims)
				{
					// Give happiness to everyone in the household.
					sim.BuffManager.AddElement(BuffNames.GivingGifts, Origin.FromGivingGift);

					// Example: an item worth 150 with ranges 100 and 200 falls in the middle tier,
					// so each member gains 200 and the notification shows 200.
					if (objectCost < kGiftValueRangesForRewards[0])
					{
						sim.SimDescription.IncrementLifetimeHappiness(kBottomRewardForGifting);
						amountAwarded = kBottomRewardForGifting;
					}
					else if (objectCost >= kGiftValueRangesForRewards[0] && objectCost <= kGiftValueRangesForRewards[1])
					{
						sim.SimDescription.IncrementLifetimeHappiness(kMiddleRewardForGifting);
						amountAwarded = kMiddleRewardForGifting;
					}
					else
					{
						sim.SimDescription.IncrementLifetimeHappiness(kTopRewardForGifting);
						amountAwarded = kTopRewardForGifting;
					}

					// Send event for gift sent to simself.
					if (giftedItem != null)
					{
						// Sent once per household member, each time with the selected actor and
						// the same item, so a household of three sends three events.
						EventTracker.SendEvent(EventTypeId.kGiftSentToFriend, PlumbBob.SelectedActor, giftedItem);
					}
				}

				// The notification uses amountAwarded, the tier value given to each sim, not a
				// household total.
				PlumbBob.SelectedActor.ShowTNSIfSelectable(Localization.LocalizeString("UI/Caption/OnlineGifting/SendingTNS:LHPTNS", amountAwarded),
				                                           StyledNotification.NotificationStyle.kSimTalking);

				SimpleMessageDialog.Show(StringTable.GetLocalizedString("Ui/Caption/OnlineGifting:GiftSentTitle"),
				                         StringTable.GetLocalizedString("Ui/Caption/OnlineGifting:GiftSentMessage"));
			}
			else if (gift.mMysteryGift)
			{
				// Give happiness to everyone in the household.
				foreach (Sim sim in Household.ActiveHousehold.Sims)
				{
					// Give happiness to everyone in the household.
					sim.BuffManager.AddElement(BuffNames.GivingGifts, Origin.FromGivingGift);
				}

				// For a mystery gift every member gets the buff, but only the selected actor gets
				// the bottom reward.
				PlumbBob.SelectedActor.SimDescription.IncrementLifetimeHappiness(kBottomRewardForGifting);

				PlumbBob.SelectedActor.ShowTNSIfSelectable(Localization.LocalizeString("UI/Caption/OnlineGifting/SendingTNS:LHPTNS", kBottomRewardForGifting),
								   StyledNotification.NotificationStyle.kSimTalking);

				SimpleMessageDialog.Show(StringTable.GetLocalizedString("Ui/Caption/OnlineGifting:GiftSentTitle"),
										 StringTable.GetLocalizedString("Ui/Caption/OnlineGifting:GiftSentMessage"));
			}

			// Send the gift delivery tracking event
			if (giftedItem != null || gift.mMysteryGift)
			{
				// The tracking event and the EP9 buff follow only when something was given: either
				// a removed item or a mystery gift.
				SocialFeaturesEvent effectsEvent = new SocialFeaturesEvent(SocialFeatureEventType.GiftDeliveryTracking);
				EventTracker.SendEvent(effectsEvent);

				if (GameUtils.IsInstalled(ProductVersion.EP9))
				{
					PlumbBob.SelectedActor.BuffManager.AddElement(BuffNames.GiftOfGiving, Origin.FromOnlineGifting);
				}
			}
		}

		/// <summary>
		/// The post's gift name, required game tag and slash-separated object params decide what is
		/// created. The first params field names the OnlineGiftTypeKey. After the switch, the post
		/// is marked accepted, a system gift is recorded, the post is deleted and the mailbox
		/// effect is refreshed.
		/// </summary>
		public void DownloadOnlineGift(long postID)
		{
			long loginID = Accounts.GetID();

			string giftName = Wall.GetGiftPostGiftName(loginID, postID);

			ProductVersion ver = GetVersionFromCRGamesTag(Wall.GetGiftPostGiftRequiredEP(loginID, postID));

			string itemPostname = "";

			string objectParams = Wall.GetGiftPostObjectParams(loginID, postID);
			// Example: params built by GetDevGiftItemString look like PotionKey/<recipe
			// key>/false, which splits into three fields: type, recipe key and a boolean.
			string[] parsedParams = objectParams.Split('/');
			
			// Enum.Parse throws ArgumentException when the first field names no OnlineGiftTypeKey
			// member.
			OnlineGiftTypeKey typeKey = (OnlineGiftTypeKey)Enum.Parse(typeof(OnlineGiftTypeKey), parsedParams[0]);
			
			switch (typeKey)
			{
				case OnlineGiftTypeKey.PotionKey:
					new AlchemyPotionParameters(parsedParams[1], Convert.ToBoolean(parsedParams[2]), 0);

					AlchemyRecipe recipe;

					// An unknown recipe key returns before the post is marked accepted or deleted,
					// so the post stays on the wall.
					if (!AlchemyRecipe.NameToRecipeMap.TryGetValue(parsedParams[1], out recipe))
					{
						return;
					}

					AlchemyPotion potion = CreatePotion(recipe);

					itemPostname = AddObjectToInventory(potion, true);

					// The popup is queued as a simulator task. It carries the post id so a return
					// gift can be addressed to the post's author.
					Simulator.AddObject(new OneShotFunctionWithParams(AskToSendReturnGiftMysterybox, new GiftObjectUIData(potion.GetLocalizedName(), postID,
																														  potion.GetThumbnailKey(),
																														  itemPostname, recipe.Description, true)));

					EventTracker.SendEvent(EventTypeId.kReceivedPotionFromFriend, PlumbBob.SelectedActor);
					break;
				case OnlineGiftTypeKey.MysteryKey:

					// Picks a weighted random row from the MysteryBoxes table named by the gift
					// name; AwardMysteryGift then grants it.
					MysteryGiftObject randomMysteryReward = GetRandomRewardFromBox(giftName);

					string presentationName = "";
					string postDescription = "";                      
					bool isPotion = false;
					string descLocKey = "";
					ThumbnailKey key = ThumbnailKey.kInvalidThumbnailKey; 
					AwardMysteryGift(randomMysteryReward, out presentationName, out itemPostname, out postDescription, out key, out descLocKey, out isPotion);

					// Open the Mysterybox Opened Popup
					// Do pooups in an event so vanilla popup works
					Simulator.AddObject(new OneShotFunctionWithParams(AskToSendReturnGiftMysterybox, new GiftObjectUIData(presentationName, postID, key,
						itemPostname, postDescription, isPotion)));
					// Only BaseGame and EP7 map to a received-box event; other versions send none.
					switch (ver)
					{
						case ProductVersion.BaseGame:             
							EventTracker.SendEvent(EventTypeId.kReceivedMysteryBoxFromFriend_BaseGame, PlumbBob.SelectedActor);                              
							break;
						case ProductVersion.EP7:             
							EventTracker.SendEvent(EventTypeId.kReceivedMysteryBoxFromFriend_EP7, PlumbBob.SelectedActor);                                 
							break;
					}

					string doesNotMatter = "none";

					// Posts a Return notice to the player's own id, with descLocKey in the slot
					// that SendItemAsOnlineGift fills with mHALName.
					Wall.SendGiftPost(Accounts.GetID(),
									  doesNotMatter,
									  Localization.LocalizeString("Gameplay/OnlineGifting/ReturnPost:PostText", presentationName),
									  presentationName,
									  descLocKey,
									  doesNotMatter,
									  CRGAMES.BASEGAME,
									  0,
									  Convert.ToInt32(CRGIFTTYPE.kReturn),
									  Convert.ToInt32(GiftState.Accepted));
					break;
				case OnlineGiftTypeKey.CarePackageKey:
					// Each slot of the chosen package is awarded at once inside AwardCarePackage,
					// which also queues its own results popup.
					MysteryGiftPackage randomPackage = GetRandomPackageFromBox(giftName);

					List<string> rewardNames = new List<string>();                      
					AwardCarePackage(randomPackage, postID, out rewardNames);

					string allRewards = "";

					// Example: keys A and B build 'A,B,' and TrimEnd then gives 'A,B'. An empty
					// list gives an empty string.
					foreach (string rewardName in rewardNames)
					{
						allRewards += rewardName;
						allRewards += ",";
					}

					allRewards = allRewards.TrimEnd(new char[] { ',' });

					
					// The joined reward keys take the same slot that descLocKey takes in the
					// mystery branch; the other text fields are filler.
					Wall.SendGiftPost(Accounts.GetID(),
									  "unused",
									  "unused",
									  "unused",
									  allRewards,
									  "unused",
									  CRGAMES.BASEGAME,
									  0,
									  Convert.ToInt32(CRGIFTTYPE.kReturn),
									  Convert.ToInt32(GiftState.Accepted));
					break;
				case OnlineGiftTypeKey.AccessoryProgramDreamPod:
					// The dream pod and the video wall are created from fixed names under EP11 and
					// tried in the sim inventory first.
					GameObject dreamPod = GlobalFunctions.CreateObjectOutOfWorld("accessoryProgramDreamPod", ProductVersion.EP11) as GameObject;
					itemPostname = AddObjectToInventory(dreamPod, true);
					Simulator.AddObject(new OneShotFunctionWithParams(AskToSendReturnGiftMysterybox, new GiftObjectUIData(dreamPod.GetLocalizedName(), postID, dreamPod.GetThumbnailKey(),
																													  itemPostname, dreamPod.CatalogDescription, false)));

					break;
				case OnlineGiftTypeKey.AccessoryProgramVideoWall:
					GameObject videoWall = GlobalFunctions.CreateObjectOutOfWorld("accessoryProgramVideoWall", ProductVersion.EP11) as GameObject;
					itemPostname = AddObjectToInventory(videoWall, true);
					Simulator.AddObject(new OneShotFunctionWithParams(AskToSendReturnGiftMysterybox, new GiftObjectUIData(videoWall.GetLocalizedName(), postID, videoWall.GetThumbnailKey(),
																													  itemPostname, videoWall.CatalogDescription,false)));
					
					break;
				default:                   
					// Any other type key creates the object named by the gift under the post's
					// version and sends it only to the family inventory.
					GameObject item = GlobalFunctions.CreateObjectOutOfWorld(giftName, ver) as GameObject;

					itemPostname = AddObjectToInventory(item, false);                   

					Simulator.AddObject(new OneShotFunctionWithParams(AskToSendReturnGiftMysterybox, new GiftObjectUIData(item.GetLocalizedName(), postID, item.GetThumbnailKey(),
																													  itemPostname, item.CatalogDescription,false)));
					break;
			}

			// delete the post
			Wall.MarkGiftPostAsAccepted(loginID, postID);

			// If this post is a system dev gift, mark it as accepted with the account manager.
			if (Wall.GetGiftPostIsSystemGift(loginID, postID))
			{
				// A system gift is recorded as accepted under the potion type, whatever the post
				// actually held.
				Accounts.SetDevGiftToAccepted(Convert.ToInt32(CRGIFTTYPE.kPotion));
			}			

			Wall.DeletePost(Accounts.GetID(), postID);

			// Remove the effect if all gifts have been downloaded
			CheckMailboxEffect();           
		}

		/// <summary>
		/// Each package slot becomes a MysteryGiftObject carrying the package weight and is awarded
		/// immediately. Failed slots are left out of all three lists, so resultList, objectTypeList
		/// and rewardLocKeys stay index-aligned. The results popup is queued as a task rather than
		/// shown inline.
		/// </summary>
		private void AwardCarePackage(MysteryGiftPackage package, long postID, out List<string> rewardLocKeys)
		{
			List<GiftObjectUIData> resultList = new List<GiftObjectUIData>();
			List<RewardedObject> objectTypeList = new List<RewardedObject>();
			rewardLocKeys = new List<string>();

			for (int i = 0; i < package.GiftCount; i++)
			{

				MysteryGiftObject box = new MysteryGiftObject(package.mType[i], package.mInitData[i], package.mCount[i], package.mVersion[i], 
															  package.Weight);
				string presentationName = "";
				string locationText = "";
				string postDescription = "";
				bool isPotion = false;
				string locKey = "";
				ThumbnailKey key = ThumbnailKey.kInvalidThumbnailKey;
				
				RewardedObject objectType = AwardMysteryGift(box, out presentationName, out locationText, out postDescription, out key, out locKey, out isPotion);                  

				if (RewardedObject.Failure != objectType)
				{
					objectTypeList.Add(objectType);

					if (objectType == RewardedObject.Cash)
					{
						// Cash rewards show the formatted amount instead of the generic cash name.
						presentationName = LocalizationHelper.Money(box.mCount);
					}

					resultList.Add(new GiftObjectUIData(presentationName, postID, key, locationText, 
														postDescription, isPotion));

					rewardLocKeys.Add(locKey);
				}
			}
			
			// The delegate captures both lists, and they are read only when the task runs.
			Simulator.AddObject(new OneShotFunctionTask(delegate { DisplayPackageResults(resultList, objectTypeList); }));
		}

		/// <summary>
		/// If the popup returns true, the gifting wizard opens. It has no recipient when the post's
		/// author is the player; otherwise it targets that author. Only the first entry's post id
		/// is read, and every entry carries the same postID.
		/// </summary>
		private void DisplayPackageResults(List<GiftObjectUIData> resultList, List<RewardedObject> objectTypeList)
		{
			if (CarePackageOpenedPopup.Show(resultList))
			{
				long userPostID = Wall.GetWallPostNucleusID(Accounts.GetID(), resultList[0].mPostID);

				if (userPostID == Accounts.GetID())
				{
					OnlineGiftingWizardModel.Instance.LaunchWizard();
				}
				else
				{
					OnlineGiftingWizardModel.Instance.LaunchWizard(userPostID);
				}
			}
		}
		
		/// <summary>
		/// Grants one reward chosen by gift.mType (Potion, Cash, Object, Soda or CandyBar) and
		/// fills the out values that popups and return posts use. Every out value is reset first,
		/// so a Failure result leaves empty strings and an invalid thumbnail. Any other type string
		/// returns Failure.
		/// </summary>
		private RewardedObject AwardMysteryGift(MysteryGiftObject gift, out string rewardName, out string locationText, out string giftDesc, out ThumbnailKey giftImage,
                                                out string locKey, out bool isPotion)
		{
			locationText = "";
			rewardName = "";
			giftDesc = "";
			locKey = "";
			giftImage = ThumbnailKey.kInvalidThumbnailKey;
			isPotion = false;

			switch (gift.mType)
			{
				case "Potion":
					AlchemyRecipe recipe;

					// For potions, mInitData holds an alchemy recipe key.
					if (!AlchemyRecipe.NameToRecipeMap.TryGetValue(gift.mInitData, out recipe))
					{
						return RewardedObject.Failure;
					}
					
					AlchemyPotion potion = CreatePotion(recipe);

					rewardName = potion.GetLocalizedName();
					locationText = AddObjectToInventory(potion, true);
					giftImage = potion.GetThumbnailKey();
					giftDesc = recipe.Description;
					locKey = recipe.NameLocKey;
					isPotion = true;

					return RewardedObject.Object;
				case "Cash":
					// Cash goes into the selected actor's funds with no inventory step, which is
					// why locationText stays empty.
					PlumbBob.SelectedActor.ModifyFunds(gift.mCount);
					
					locKey = "Gameplay/OnlineGifting/ReturnPost:CashName";
					giftImage = new ThumbnailKey(ResourceKey.CreatePNGKey("GiftSimoleon", 0), ThumbnailSize.Large);
					giftDesc = Localization.LocalizeString("UI/Caption/OnlineGifting/Popup:YouReceived") + " " + LocalizationHelper.Money(gift.mCount);
					locationText = "";
					rewardName = Localization.LocalizeString("Gameplay/OnlineGifting/ReturnPost:CashName");

					return RewardedObject.Cash;
				case "Object":
					GameObject obj = GlobalFunctions.CreateObjectOutOfWorld(gift.mInitData, gift.mVersion) as Abstracts.GameObject;

					// Creation failure is detected here as a FailureObject.
					if (obj is FailureObject)
					{
						return RewardedObject.Failure;
					}

					rewardName = obj.GetLocalizedName();
					locationText = AddObjectToInventory(obj, false);
					giftImage = obj.GetThumbnailKey();
					giftDesc = obj.CatalogDescription;
					locKey = obj.GetNameKey().ToString();
					
					return RewardedObject.Object;
				case "Soda":
					Soda.SodaType sodaType;
					// The value Random picks a random soda. Otherwise mInitData is parsed as a
					// SodaType name, falling back to DietGlunkaCola when it does not parse.
					if (gift.mInitData == "Random")
					{
						sodaType = Soda.GetRandomSodaType();
					}
					else
					{
						ParserFunctions.TryParseEnum(gift.mInitData, out sodaType, Soda.SodaType.DietGlunkaCola);
					}
					
					Soda soda = Soda.CreateSoda(sodaType);

					if (soda == null)
					{
						return RewardedObject.Failure;
					}

					rewardName = soda.GetLocalizedName();
					locationText = AddObjectToInventory(soda, true);
					giftImage = soda.GetThumbnailKey();
					giftDesc = soda.CatalogDescription;
					locKey = soda.GetNameKey().ToString();
					return RewardedObject.Object;
				case "CandyBar":
					CandyBar.CandyBarType candyBarType;

					// Works like the soda case, falling back to Chocolate when mInitData names no
					// CandyBarType.
					if (gift.mInitData == "Random")
					{
						candyBarType = CandyBar.GetRandomCandyBarType();
					}
					else
					{
						ParserFunctions.TryParseEnum(gift.mInitData, out candyBarType, CandyBar.CandyBarType.Chocolate);
					}

					CandyBar candyBar = CandyBar.CreateCandyBar(candyBarType);

					if (candyBar == null)
					{
						return RewardedObject.Failure;
					}

					rewardName = candyBar.GetLocalizedName();
					locationText = AddObjectToInventory(candyBar, true);
					giftImage = candyBar.GetThumbnailKey();
					giftDesc = candyBar.CatalogDescription;
					locKey = candyBar.GetNameKey().ToString();
					return RewardedObject.Object;
				default:
					break;
			}

			return RewardedObject.Failure;
		}

		/// <summary>
		/// Does the same bookkeeping as the end of DownloadOnlineGift, but creates nothing and does
		/// not mark the post accepted.
		/// </summary>
		public void DeclineGift(long postID)
		{
			// If this post is a system dev gift, mark it as accepted with the account manager.
			if (Wall.GetGiftPostIsSystemGift(Accounts.GetID(), postID))
			{
				Accounts.SetDevGiftToAccepted(Convert.ToInt32(CRGIFTTYPE.kPotion));
			}

			// delete the post
			Wall.DeletePost(Accounts.GetID(), postID);

			// Remove the effect if all gifts have been downloaded
			CheckMailboxEffect(); 
		}

		/// <summary>
		/// Does nothing when not logged in, so any current effect stays as it is.
		/// </summary>
		public void CheckMailboxEffect()
		{
			if (Accounts.IsLoggedIn())
			{
				// There are still posts.
				int numberOfGiftPosts = (int)Wall.GetNumberOfGiftPosts(Accounts.GetID());

				if (numberOfGiftPosts != 0)
				{
					BeginGiftEffectOnMailbox();
				}
				else
				{
					EndGiftEffectOnMailbox();
				}
			}
		}

		/// <summary>
		/// Runs as a simulator task with a GiftObjectUIData. If the player accepts in the popup,
		/// the wizard opens with no recipient for the player's own posts, or aimed at the post's
		/// author otherwise.
		/// </summary>
		private void AskToSendReturnGiftMysterybox(object data)
		{
			GiftObjectUIData giftData = data as GiftObjectUIData;               
			
			if (MysteryGiftOpenedPopup.Show(giftData))
			{
				long userPostID = Wall.GetWallPostNucleusID(Accounts.GetID(), giftData.mPostID);

				if (userPostID == Accounts.GetID())
				{
					OnlineGiftingWizardModel.Instance.LaunchWizard();
				}
				else
				{
					OnlineGiftingWizardModel.Instance.LaunchWizard(userPostID);
				}
			}
		}

		/// <summary>
		/// Expects mItemDescription to hold a whole number of simoleons; a non-numeric value
		/// returns without showing a dialog. Example: '500' gives a body made of the YouReceived
		/// text followed by 500 formatted as money.
		/// </summary>
		private void AskToSendReturnGiftCash(object data)
		{
			GiftObjectUIData giftData = data as GiftObjectUIData;

			int simoleons = 0;

			if (!Int32.TryParse(giftData.mItemDescription, out simoleons))
			{
				// not a valid value
				return;
			}

			string bodyString = Localization.LocalizeString("UI/Caption/OnlineGifting/Popup:YouReceived") + " " + LocalizationHelper.Money(simoleons);
	        
			// Text on the yes button
			string yesString = Localization.LocalizeString("UI/Caption/OnlineGifting:SendItemBack");

			// Text on the no button
			string noString = Localization.LocalizeString("UI/Caption/SocialFeatures:No");

			bool sendGift = TwoButtonDialog.Show(bodyString, yesString, noString);

			if (sendGift)
			{
				long userPostID = Wall.GetWallPostNucleusID(Accounts.GetID(), giftData.mPostID);

				if (userPostID == Accounts.GetID())
				{
					OnlineGiftingWizardModel.Instance.LaunchWizard();
				}
				else
				{
					OnlineGiftingWizardModel.Instance.LaunchWizard(userPostID);
				}
			}
		}

		/// <summary>
		/// Returns a localized line saying where the item went, or an empty string for a
		/// FailureObject or when every add fails. With placeInSimInventory it tries the selected
		/// actor's inventory and then the family inventory; otherwise it tries only the family
		/// inventory.
		/// </summary>
		private string AddObjectToInventory(Abstracts.GameObject newItem, bool placeInSimInventory)
		{
			if (newItem is FailureObject)
			{
				return "";
			}

			if (placeInSimInventory)
			{
				if (!PlumbBob.SelectedActor.Inventory.TryToAdd(newItem))
				{
					// Send it to the family inventory.
					if (Household.ActiveHousehold.SharedFamilyInventory.Inventory.TryToAdd(newItem))
					{
						return Localization.LocalizeString("UI/Caption/OnlineGifting/DownloadTNS:IntoFamilyInventory", newItem.GetLocalizedName());
					}
				}
				else
				{
					return Localization.LocalizeString("UI/Caption/OnlineGifting/DownloadTNS:IntoSimInventory", newItem.GetLocalizedName(), PlumbBob.SelectedActor.Name);
				}
			}
			else
			{
				if (Household.ActiveHousehold.SharedFamilyInventory.Inventory.TryToAdd(newItem))
				{
					return Localization.LocalizeString("UI/Caption/OnlineGifting/DownloadTNS:IntoFamilyInventory", newItem.GetLocalizedName());
				}
			}

			return "";
		}

		/// <summary>
		/// Maps each listed ProductVersion one-to-one; any other value falls back to BASEGAME.
		/// </summary>
		public CRGAMES GetCRGamesTagFromVersion(ProductVersion version)
		{
			switch (version)
			{
				case ProductVersion.BaseGame:
					return CRGAMES.BASEGAME;
				case ProductVersion.EP1:
					return CRGAMES.EP1;
				case ProductVersion.EP2:
					return CRGAMES.EP2;
				case ProductVersion.EP3:
					return CRGAMES.EP3;
				case ProductVersion.EP4:
					return CRGAMES.EP4;
				case ProductVersion.EP5:
					return CRGAMES.EP5;
				case ProductVersion.EP6:
					return CRGAMES.EP6;
				case ProductVersion.EP7:
					return CRGAMES.EP7;
				case ProductVersion.EP8:
					return CRGAMES.EP8;
				case ProductVersion.EP9:
					return CRGAMES.EP9;
				case ProductVersion.EP10:
					return CRGAMES.EP10;
				case ProductVersion.EP11:
					return CRGAMES.EP11;
			}
			return CRGAMES.BASEGAME;
		}

		/// <summary>
		/// The inverse of GetCRGamesTagFromVersion; any unlisted tag falls back to BaseGame.
		/// </summary>
		public ProductVersion GetVersionFromCRGamesTag(CRGAMES gamesTag)
		{
			switch (gamesTag)
			{
				case CRGAMES.BASEGAME:
					return ProductVersion.BaseGame;
				case CRGAMES.EP1:
					return ProductVersion.EP1;
				case CRGAMES.EP2:
					return ProductVersion.EP2;
				case CRGAMES.EP3:
					return ProductVersion.EP3;
				case CRGAMES.EP4:
					return ProductVersion.EP4;
				case CRGAMES.EP5:
					return ProductVersion.EP5;
				case CRGAMES.EP6:
					return ProductVersion.EP6;
				case CRGAMES.EP7:
					return ProductVersion.EP7;
				case CRGAMES.EP8:
					return ProductVersion.EP8;
				case CRGAMES.EP9:
					return ProductVersion.EP9;
				case CRGAMES.EP10:
					return ProductVersion.EP10;
				case CRGAMES.EP11:
					return ProductVersion.EP11;
			}
			return ProductVersion.BaseGame;
		}

		private void BeginGiftEffectOnMailbox()
		{
			// Each call stops the previous effect before it creates and starts a new one, so
			// EndGiftEffectOnMailbox only has the most recent one to stop.
			if (Mailbox.GetMailboxOnHomeLot(PlumbBob.SelectedActor) != null)
			{
				// When no mailbox is found on the home lot, this block is skipped and an existing
				// effect keeps running.
				EndGiftEffectOnMailbox();
				mGiftAvailableEffect = VisualEffect.Create("ep7MailboxGift_main");
				mGiftAvailableEffect.ParentTo(Mailbox.GetMailboxOnHomeLot(PlumbBob.SelectedActor), (Slot)831137836);
				mGiftAvailableEffect.Start();
			}
		}

		/// <summary>
		/// Does nothing when no effect has been created. The field is not cleared after stopping.
		/// </summary>
		private void EndGiftEffectOnMailbox()
		{
			if (mGiftAvailableEffect != null)
			{
				mGiftAvailableEffect.Stop(VisualEffect.TransitionType.HardTransition);
				mGiftAvailableEffect.SetAutoDestroy(true);
			}
		}

		/// <summary>
		/// Builds init data as PotionKey/&lt;recipe key&gt;/false, the same form DownloadOnlineGift
		/// splits on '/'. The enum member concatenates as its name, which Enum.Parse reads back.
		/// </summary>
		private void GetDevGiftItemString(out string itemInitData, out string itemInstanceId, out string itemLocalizedName)
		{
			string potionName = ""; 
			AlchemyRecipe recipe = null;
			recipe = AlchemyRecipe.GetRandomAwardPotionRecipe();
			potionName = recipe.Key;

			itemInitData = OnlineGiftTypeKey.PotionKey + "/";
			itemInitData += potionName + "/false";

			itemInstanceId = recipe.MedatorName;
			itemLocalizedName = recipe.NameLocKey;
		}

		/// <summary>
		/// Has a side effect. Once the elapsed minutes reach kResetPeriod*60 (1440 for 24 hours),
		/// it calls ResetGiftTimeLimit and reports false. Otherwise it compares the sent count with
		/// kGiftsPerResetPeriod; with a limit of 5, a count of 5 makes it true.
		/// </summary>
		public bool HasGiftLimitBeenReached()
		{
			int gtElapseTime = Accounts.GetGiftTimeLimitElapseTimeMinutes();

			if (gtElapseTime >= kResetPeriod * 60)
			{
				Accounts.ResetGiftTimeLimit();
				return false;
			}

			return Accounts.GetNumGiftsSentInTimeLimit() >= kGiftsPerResetPeriod;
		}

		/// <summary>
		/// Example with a 24-hour period: 1000 elapsed minutes returns 440. Exactly 1440 returns 0
		/// through the subtraction, and anything above 1440 returns 0 through the early check.
		/// </summary>
		public int GetTimeUntilGiftsAvailable()
		{
			int gtElapseTime = Accounts.GetGiftTimeLimitElapseTimeMinutes();

			int totalMinutes = kResetPeriod*60;

			if (totalMinutes < gtElapseTime)
			{
				return 0;
			}

			return totalMinutes - gtElapseTime;
		}
		
		/// <summary>
		/// Reads MysteryBoxes and keeps rows whose CodeVersion is installed; a missing CodeVersion
		/// counts as BaseGame. It then picks one row by Weight. boxTable must name a table in that
		/// data, because table is used directly.
		/// </summary>
		private MysteryGiftObject GetRandomRewardFromBox(string boxTable)
		{
			XmlDbData data = XmlDbData.ReadData("MysteryBoxes", true);

			XmlDbTable table = null;
			data.Tables.TryGetValue(boxTable, out table);

			List<MysteryGiftObject> boxList = new List<MysteryGiftObject>();

			foreach (XmlDbRow row in table.Rows)
			{
				if (GameUtils.IsInstalled(row.GetEnum("CodeVersion", ProductVersion.BaseGame)))
				{
					boxList.Add(new MysteryGiftObject(row.GetString("Type"), row.GetString("InitData"), row.GetInt("Amount"), 
													  row.GetEnum("CodeVersion", ProductVersion.BaseGame), row.GetFloat("Weight")));
				}
			}

			return RandomUtil.GetWeightedRandomObjectFromList(boxList);
		}

		/// <summary>
		/// Here CodeVersion is a comma-separated list, and a row qualifies only if every listed
		/// version is installed. Type, InitData and Amount are parallel comma-separated lists, and
		/// rows where their lengths differ are dropped. Example: Type 'Cash,Object', InitData 'x,y'
		/// and Amount '100,1' give a two-slot package.
		/// </summary>
		private MysteryGiftPackage GetRandomPackageFromBox(string boxTable)
		{
			XmlDbData data = XmlDbData.ReadData("MysteryBoxes", true);

			XmlDbTable table = null;
			data.Tables.TryGetValue(boxTable, out table);

			List<MysteryGiftPackage> packageList = new List<MysteryGiftPackage>();

			foreach (XmlDbRow row in table.Rows)
			{
				// Multiple expansion support. If we have all the EPs that are required, all items are available.            
				string versionString = row.GetString("CodeVersion");
				string[] requiredVersions = versionString.Split(',');

				List<ProductVersion> versions = new List<ProductVersion>();

				foreach (string reqv in requiredVersions)
				{
					// Enum.Parse throws when a listed name is not a ProductVersion member.
					versions.Add((ProductVersion)Enum.Parse(typeof(ProductVersion), reqv));
				}

				if (HasAllProductVersions(versions))
				{
					string typeString = row.GetString("Type");
					string[] types = typeString.Split(',');

					string initDataString = row.GetString("InitData");
					string[] initDatas = initDataString.Split(',');

					List<int> counts = new List<int>();
					ParserFunctions.ParseCommaSeperatedInt(row["Amount"], out counts);

					if (types.Length == initDatas.Length && types.Length == counts.Count)
					{
						packageList.Add(new MysteryGiftPackage(types, initDatas, counts.ToArray(), versions.ToArray(), row.GetFloat("Weight")));
					}
				}
			}

			return RandomUtil.GetWeightedRandomObjectFromList(packageList);
		}

		/// <summary>
		/// Returns true for an empty list.
		/// </summary>
		private bool HasAllProductVersions(List<ProductVersion> versionList)
		{
			foreach (ProductVersion version in versionList)
			{
				if (!GameUtils.IsInstalled(version))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Subscribes the instance to the household-selected event. The handler removes itself
		/// after its first call.
		/// </summary>
		private static void OnWorldLoadFinished(object sender, EventArgs args)
		{
			mLoadingScreenDisposedEventListener = EventTracker.AddListener(EventTypeId.kHouseholdSelected, sInstance.OnLoadingScreenDisposed);
		}

		/// <summary>
		/// In edit-in-game mode nothing is scheduled or checked. The persisted tutorial alarm is
		/// created only when no handle is stored and the lesson is still needed.
		/// </summary>
		private ListenerAction OnLoadingScreenDisposed(Event e)
		{
			if (!SimIFace.Environment.HasEditInGameModeSwitch)
			{
				if (kGiveGiftTutorialAlarm == AlarmHandle.kInvalidHandle &&
					Tutorialette.IsLessonNeeded(Lessons.GiveAGift))
				{
					kGiveGiftTutorialAlarm = PlumbBob.SelectedActor.AddAlarm(kSimMinutesBeforeGiveGiftTutorial, TimeUnit.Minutes,
						StartGiveGiftTutorialCallback, "GiveGiftTutorialAlarm", AlarmType.AlwaysPersisted);
				}

				// Check for pending gifts in inbox.
				CheckMailboxEffect();
			}
			// remove us as a listener
			return ListenerAction.Remove;
		}

		/// <summary>
		/// Packs the thumbnail's description key and its geometry and material states as
		/// slash-separated text for the wall post.
		/// </summary>
		private string BuildThumbnailDataForTransfer(ThumbnailKey key)
		{
			return key.mDescKey.ToString() + "/" + key.mGeometryState.ToString() + "/" + key.mMaterialState.ToString();
		}

		/// <summary>
		/// Lists the rows of one MysteryBoxes table in a single-tab picker, using the same install
		/// and length filters as the random pickers. It awards the chosen entry at once without any
		/// popup; for a package, every slot is awarded.
		/// </summary>
		public void DEBUG_ShowGiftPicker(string boxTable, bool isPackage)
		{
			XmlDbData data = XmlDbData.ReadData("MysteryBoxes", true);

			XmlDbTable table = null;
			data.Tables.TryGetValue(boxTable, out table);
			
			List<ObjectPicker.HeaderInfo> headers = new List<ObjectPicker.HeaderInfo>();
			headers.Add(new ObjectPicker.HeaderInfo("Gift Init Data", "As defined in spreadsheet", 256));
			headers.Add(new ObjectPicker.HeaderInfo("Amount", "As defined in spreadsheet", 64));

			List<ObjectPicker.TabInfo> tabs = new List<ObjectPicker.TabInfo>();
			tabs.Add(new ObjectPicker.TabInfo("", "", new List<ObjectPicker.RowInfo>()));

			if (!isPackage)
			{
				foreach (XmlDbRow row in table.Rows)
				{
					if (GameUtils.IsInstalled(row.GetEnum("CodeVersion", ProductVersion.BaseGame)))
					{
						MysteryGiftObject newMGO = new MysteryGiftObject(row.GetString("Type"), row.GetString("InitData"), row.GetInt("Amount"),
																		 row.GetEnum("CodeVersion", ProductVersion.BaseGame),
																		 row.GetFloat("Weight"));

						List<ObjectPicker.ColumnInfo> info = new List<ObjectPicker.ColumnInfo>();
						info.Add(new ObjectPicker.TextColumn(newMGO.mInitData));
						info.Add(new ObjectPicker.TextColumn(newMGO.mCount.ToString()));
						ObjectPicker.RowInfo newRow = new ObjectPicker.RowInfo(newMGO, info);
						tabs[0].RowInfo.Add(newRow);
					}
				}

				if (tabs.Count > 0)
				{

					List<ObjectPicker.RowInfo> results = ObjectPickerDialog.Show("Title", "Okay", "Cancel", tabs, headers, 1);

					if (results != null && results.Count > 0)
					{
						MysteryGiftObject mgo = results[0].Item as MysteryGiftObject;
						string presentationName = "";
						string postDescription = "";
						string itemPostname = "";
						ThumbnailKey key = ThumbnailKey.kInvalidThumbnailKey;
						bool isPotion = false;
						AwardMysteryGift(mgo, out presentationName, out itemPostname, out postDescription, out key, out postDescription, out isPotion); 
					}
				}


			}
			else
			{
				foreach (XmlDbRow row in table.Rows)
				{
					// Multiple expansion support. If we have all the EPs that are required, all items are available.            
					string versionString = row.GetString("CodeVersion");
					string[] requiredVersions = versionString.Split(',');

					List<ProductVersion> versions = new List<ProductVersion>();

					foreach (string reqv in requiredVersions)
					{
						versions.Add((ProductVersion)Enum.Parse(typeof(ProductVersion), reqv));
					}

					if (HasAllProductVersions(versions))
					{
						string typeString = row.GetString("Type");
						string[] types = typeString.Split(',');

						string initDataString = row.GetString("InitData");
						string[] initDatas = initDataString.Split(',');

						List<int> counts = new List<int>();
						ParserFunctions.ParseCommaSeperatedInt(row["Amount"], out counts);

						MysteryGiftPackage newMGO = null;
						
						if (types.Length == initDatas.Length && types.Length == counts.Count)
						{
							newMGO = new MysteryGiftPackage(types, initDatas, counts.ToArray(), versions.ToArray(), row.GetFloat("Weight"));
						}

						if (newMGO != null)
						{
							List<ObjectPicker.ColumnInfo> info = new List<ObjectPicker.ColumnInfo>();
							string theOneListANet = "";
							string theOtherListANet = "";

							// Example: init data a and b with counts 1 and 2 give the columns 'a,
							// b, ' and '1, 2, '.
							for (int i = 0; i < newMGO.mInitData.Length; i++)
							{
								theOneListANet += newMGO.mInitData[i] + ", ";
								theOtherListANet += newMGO.mCount[i] + ", ";
							}

							info.Add(new ObjectPicker.TextColumn(theOneListANet));
							info.Add(new ObjectPicker.TextColumn(theOtherListANet));
							ObjectPicker.RowInfo newRow = new ObjectPicker.RowInfo(newMGO, info);
							tabs[0].RowInfo.Add(newRow);
						}
					}
				}

				if (tabs.Count > 0)
				{
					List<ObjectPicker.RowInfo> results = ObjectPickerDialog.Show("Title", "Okay", "Cancel", tabs, headers, 1);

					if (results != null && results.Count > 0)
					{
						MysteryGiftPackage pack = results[0].Item as MysteryGiftPackage;


						for (int i = 0; i < pack.GiftCount; i++)
						{
							MysteryGiftObject packageItem = new MysteryGiftObject(pack.mType[i], pack.mInitData[i], pack.mCount[i], pack.mVersion[i], pack.Weight);                        

							string presentationName = "";
							string postDescription = "";
							string itemPostname = "";
							ThumbnailKey key = ThumbnailKey.kInvalidThumbnailKey;
							bool isPotion = false;
							AwardMysteryGift(packageItem, out presentationName, out itemPostname, out postDescription, out key, out postDescription, out isPotion);
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears the stored handle so OnLoadingScreenDisposed can schedule the alarm again, then
		/// triggers the lesson for the selected actor.
		/// </summary>
		public void StartGiveGiftTutorialCallback()
		{
			PlumbBob.SelectedActor.RemoveAlarm(kGiveGiftTutorialAlarm);
			kGiveGiftTutorialAlarm = AlarmHandle.kInvalidHandle;
			Tutorialette.TriggerLesson(Lessons.GiveAGift, PlumbBob.SelectedActor);
		}

		/// <summary>
		/// The recipe keyed InertFriendshipPotion is replaced by a random award potion; every other
		/// recipe makes its own potion.
		/// </summary>
		public AlchemyPotion CreatePotion(AlchemyRecipe recipe)
		{
			if (recipe.Key == "InertFriendshipPotion")
			{
				return AlchemyPotion.CreateARandomAwardPotion(false, 0);
			}
			else
			{
				return AlchemyPotion.CreatePotion(recipe, false, 0);
			}
		}
	}
}
