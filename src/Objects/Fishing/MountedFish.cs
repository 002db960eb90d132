/*
 * A mounted fish wraps and owns a Fish object. Mounting creates the mounted object out of the
 * world, stores the fish and the cost, and marks the fish as mounted. Name, tooltip and quality
 * come from the fish, and disposal destroys it. Export writes the fish into a child stream keyed
 * by its id-table index, along with that index and the cost, and import reads them back in the
 * same way. Mailbox delivery gathers the mounts each sim receives in a persisted static dictionary
 * and sends one notification per sim when the transfer completes.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Objects.Fishing
{
    public class MountedFish : GameObject, IViewable, IAmPutInMailbox, GameObject.IDoNotDuplicateOnClone, ICraft
    {
        [Tunable]
        public static int kBaseCostToMountFish = 100;
        [Tunable]
        public static float kCostToMountFishMultiplier = 0.3f;

        /// <summary>
        /// Property keys for the fish index and the cost in the export stream; import must read
        /// with the same keys.
        /// </summary>
        private static readonly uint kKeyFish = 0x91B68923;
        private static readonly uint kKeyCost = 0x688239C6;
        private Fish mFish;
        private int mCost;

        /// <summary>
        /// Shared by all mounted fish. It is null whenever no sim has pending mounts and is created
        /// on first use.
        /// </summary>
        [PersistableStatic]
        private static Dictionary<Sim, List<MountedFish>> sMountedFishReceived = null;

        /// <summary>
        /// The product is truncated by the int cast: a fish Value of 250 gives 100 + (int)75 = 175,
        /// and a Value of 13 gives 100 + (int)3.9 = 103.
        /// </summary>
        public static int GetCostToMountFish(Fish fish)
        {
            return kBaseCostToMountFish + (int)(fish.Value * kCostToMountFishMultiplier);
        }

        /// <summary>
        /// Stores the given cost as it is rather than recomputing it. The object name is the fish's
        /// MedatorName with "Mounted" appended.
        /// </summary>
        public static MountedFish MountFish(Fish fish, int cost)
        {
            MountedFish mountedMouton = GlobalFunctions.CreateObjectOutOfWorld(fish.MedatorName + "Mounted", fish.Data.RequiredCodeVersion) as MountedFish;
            mountedMouton.mFish = fish;
            mountedMouton.mCost = cost;
            
            fish.Mounted = true;

            return mountedMouton;
        }

        public Fish Fish
        {
            get { return mFish; }
        }

        #region ICraft Members

        public CraftType CraftType
        {
            get 
            { 
                return CraftType.Fish; 
            }
        }

        public Quality GetQuality()
        {
            return mFish.GetQuality();
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Makes the mount an item for sim and mailbox inventories that never stacks, so each
        /// mounted fish stays a separate entry, and lets sims view it.
        /// </summary>
        public override void OnStartup()
        {
            AddComponent<ItemComponent>(ItemComponent.SimAndMailboxInventoryItem);
            AddFlags(FlagField.DoesNotStack);

            AddInteraction(ViewObjects.Singleton);
        }

        public static void PostLoadFixup()
        {
            ValidateAll();
        }

        /// <summary>
        /// Conditional attributes remove calls to ValidateAll unless EA_DEBUG or EA_DEBUGRELEASE is
        /// defined, so PostLoadFixup does nothing in other builds.
        /// </summary>
        [System.Diagnostics.Conditional("EA_DEBUG"), System.Diagnostics.Conditional("EA_DEBUGRELEASE")]
        private static void ValidateAll()
        {
            foreach (MountedFish fish in Queries.GetObjects<MountedFish>())
            {
            }
        }

        /// <summary>
        /// Reports the stored mounting cost, not the fish's own value.
        /// </summary>
        public override int Cost
        {
            get { return mCost; }
        }

        public override string GetLocalizedName()
        {
            return mFish.GetLocalizedName();
        }
        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            return mFish.CreateTooltip(mousePosition, mousedOverWindow, ref tooltipPosition);
        }
        public override bool PackForMovingOverride()
        {
            return true;
        }

        #endregion Overrides

        #region IDisposable
        public override void Dispose()
        {
            // Nulling the field after Destroy means a second Dispose will not destroy the fish
            // again.
            if (mFish != null)
            {
                mFish.Destroy();
                mFish = null;
            }
            base.Dispose();
        }
        #endregion

        #region Importing/Exporting
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // If the base export fails, nothing about the fish is written.
            if (!base.ExportContent(resKeyTable, objIdTable, writer))
            {
                return false;
            }

            // Add the fish's ID
            int fishID = objIdTable.AddId(mFish.ObjectId);

            // Export the fish
            IPropertyStreamWriter fishWriter = writer.CreateChild((uint)fishID);
            mFish.ExportContent(resKeyTable, objIdTable, fishWriter);

            // Export the mounted fish
            writer.WriteInt32(kKeyFish, fishID);
            writer.WriteInt32(kKeyCost, mCost);

            return true;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            if (!base.ImportContent(resKeyTable, objIdTable, reader))
            {
                return false;
            }

            // Load the fish ID
            int fishID;
            // A missing key reads as 0.
            reader.ReadInt32(kKeyFish, out fishID, 0);
            
            // Look up the fish
            mFish = GetObject<Fish>(objIdTable[fishID]);
            if (mFish == null)
            {
                return false;
            }

            // Load the fish
            IPropertyStreamReader fishReader = reader.GetChild((uint)fishID);
            mFish.ImportContent(resKeyTable, objIdTable, fishReader);

            // Load the mounted fish
            reader.ReadInt32(kKeyCost, out mCost, 0);

            return true;
        }
        #endregion

        #region IViewable
        public bool ArtisticObjectSpecificEffects(Sim actor, ref string jazzState)
        {
            return false;
        }

        public string GetViewInteractionName(Sim actor)
        {
            // Passes IsFemale so the localized name can use the variant for the viewer's gender.
            return Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Fishing:MountedFishViewInteractionName", new object[0]);
        }

        /// <summary>
        /// Viewers stand between 0.7 and 1.0 from the mount, per these two properties.
        /// </summary>
        public float MinDistanceFromObjectToView
        {
            get { return 0.7f; }
        }

        public float MaxDistanceFromObjectToView
        {
            get { return 1.0f; }
        }

        public bool IsViewable(Sim viewingSim)
        {
            return true;
        }

        public void OnView(Sim viewingSim)
        {
            // Only a selectable sim that is not in an autonomous interaction gets the
            // notification.
            if (viewingSim.IsSelectable && !viewingSim.IsInAutonomousInteraction())
            {
                string tns;

                // If this is a fish we caught, show the sim's name
                if (mFish.FishingSim != null && mFish.FishingSim.FullName != String.Empty)
                {
                    tns = Localization.LocalizeString("Gameplay/Objects/Fishing:ViewTNSCaughtBy", GetLocalizedName(), Value, mFish.FishingSim.FullName);
                }
                else
                {
                    tns = Localization.LocalizeString("Gameplay/Objects/Fishing:ViewTNS", GetLocalizedName(), Value);
                }

                viewingSim.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid);
            }
        }

        public GameObject GetViewRouteTarget()
        {
            return this;
        }
        #endregion

        #region IAmPutInMailbox

        public void OnEnteringMailbox()
        {
        }

        /// <summary>
        /// Adds this mount to the actor's pending list, creating the dictionary and the list on
        /// first use, so several mounts taken out together are reported together.
        /// </summary>
        public void OnRemovalFromMailbox(Sim actor)
        {
            if(sMountedFishReceived == null)
            {
                sMountedFishReceived = new Dictionary<Sim, List<MountedFish>>();
            }

            List<MountedFish> fishList;
            if(!sMountedFishReceived.TryGetValue(actor, out fishList))
            {
                sMountedFishReceived[actor] = fishList = new List<MountedFish>();
            }

            fishList.Add(this);
        }

        public void OnTransferComplete(Sim actor)
        {
            if(sMountedFishReceived == null)
            {
                return;
            }

            List<MountedFish> fishList;
            if(!sMountedFishReceived.TryGetValue(actor, out fishList))
            {
                return;
            }

            // Removes the actor's list before notifying and resets the dictionary to null once it
            // is empty, so a second completion for the same actor finds nothing and stays silent.
            sMountedFishReceived.Remove(actor);

            if(sMountedFishReceived.Count == 0)
            {
                sMountedFishReceived = null;
            }

            MailReceived(actor, fishList);
        }

        public bool CanTransferToVisibleList()
        {
            return true;
        }

        // Sends a notification about the mounted fish the specified sim received.
        private static void MailReceived(Sim sim, List<MountedFish> fishRecieved)
        {
            // Nothing is shown without a sim or when no fish were received.
            if (sim == null || fishRecieved == null || fishRecieved.Count == 0)
            {
                return;
            }

            
            String tnsHash = "Gameplay/Objects/Fishing:MountedFishMailTns";
            // Switches to the plural text for two or more mounts; the notification still points at
            // the first mount's object id.
            if(fishRecieved.Count > 1)
                tnsHash = "Gameplay/Objects/Fishing:MountedFishMailTnsPlural";

            // Send the notification
            StyledNotification.Format notificationArgs = new StyledNotification.Format(Localization.LocalizeString(sim.IsFemale, tnsHash, new object[0]), fishRecieved[0].ObjectId, sim.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);

            StyledNotification.Show(notificationArgs);
        }
        #endregion
    }
}
