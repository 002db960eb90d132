/*
 * Defines a skill certificate object that can be delivered by mailbox and kept in a sim's or a
 * mailbox's inventory. The owner is stored as a SimDescription id and looked up again on each
 * access. The skill name picks both the object's material and the localized text keys. Taking the
 * certificate out of the mailbox shows a message. Viewing it routes the sim close, shows the
 * inscription and, if the viewer is not the owner, adds a relationship update toward the owner
 * that the interaction's Cleanup removes.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.UI;
using Sims3.UI.CAS;
namespace Sims3.Gameplay.Rewards
{
   public class Certificate : GameObject, IAmPutInMailbox, INonPurgeableFromNPCInventory, GameObject.IDoNotDuplicateOnClone
   {
      #region Instance Fields

      /// <summary>
      /// The owner is kept as an id, not a reference; zero means no owner, and OwnerSimDescription
      /// resolves the id on every read.
      /// </summary>
      public ulong OwnerSimDescriptionId;
      private SkillNames mSkillName;
      public DateAndTime AwardDate;

      #endregion

      #region Properties

      public SkillNames SkillName
      {
         get { return mSkillName; }
         // Setting the skill also swaps the material to "certificateReward" plus the enum name, so
         // each skill needs a matching material; ViewCertificate applies the same material again.
         set
         {
            mSkillName = value;
            this.SetMaterial("certificateReward" + mSkillName);
         }
      }
      public SimDescription OwnerSimDescription
      {
         get
         {
            return SimDescription.Find(OwnerSimDescriptionId);
         }
         set
         {
            if (value == null)
               OwnerSimDescriptionId = 0;
            else
               OwnerSimDescriptionId = value.SimDescriptionId;
         }
      }
      public Sim Owner
      {
         // Null when the id resolves to no description; otherwise it is the description's
         // CreatedSim, which ViewCertificate compares with the viewer.
         get
         {
            SimDescription descr = OwnerSimDescription;
            if (descr == null) return null;
            return descr.CreatedSim;
         }
      }

      #endregion

      #region Overrides

      public override void OnCreation()
      {
         base.OnCreation ();
         // Stamped once at creation; both the inscription and the mailbox message format this
         // date.
         AwardDate = SimClock.CurrentTime ();
      }

       public override void OnStartup()
       {
           // Lets the certificate sit in sim and mailbox inventories; DoesNotStack keeps each
           // certificate a separate item.
           this.AddComponent<ItemComponent>(new object[] { ItemComponent.SimAndMailboxInventoryItem });
           AddFlags(FlagField.DoesNotStack);
           AddInteraction(ViewCertificate.Singleton);
       }

       public override bool PackForMovingOverride()
       {
           return true;
       }

      #region IAmPutInMailbox Members

      /// <summary>
      /// Viewing tunables: the route radius, then the commodity and the short-term and long-term
      /// deltas used for the update toward the owner.
      /// </summary>
      [Tunable]
      public static float kViewDistance = 2.0f;
      [Tunable]
      public static CommodityTypes kViewStc = CommodityTypes.Friendly;
      [Tunable]
      public static float kViewStcDelta = 30.0f;
      [Tunable]
      public static float kViewLtrDelta = 30.0f;

      private sealed class ViewCertificate : Interaction<Sim, Certificate>
      {
         public static readonly InteractionDefinition Singleton = new Definition();

         private sealed class Definition : InteractionDefinition<Sim, Certificate, ViewCertificate>
         {
            protected override bool Test(Sim a, Certificate target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               // Offered only while the owner id resolves, because Run formats the owner
               // description into the notification.
               return target.OwnerSimDescription != null;
            }
         }
         protected override bool Run()
         {
            // Fails before StandardEntry if the sim cannot get within kViewDistance of the
            // certificate.
            if (!Actor.RouteToObjectRadius(Target, kViewDistance))
               return false;

            StandardEntry();

            BeginCommodityUpdates();
            Target.SetMaterial("certificateReward" + Target.SkillName);
            Actor.PlayReaction(ReactionTypes.ViewLike, ReactionSpeed.ImmediateWithoutOverlay);
            Actor.ShowTNSIfSelectable(Localization.LocalizeString(Target.OwnerSimDescription.IsFemale, "Gameplay/Excel/Skills/SkillList:CertificateRewardInscription" + Target.SkillName, new object[] { Target.OwnerSimDescription, Target.AwardDate }), StyledNotification.NotificationStyle.kSystemMessage, Target.ObjectId);
            // Looking at someone else's certificate builds a relationship with its owner; looking
            // at your own, or at one whose owner has no created sim, does not.
            if ((Actor != Target.Owner) && (Target.Owner != null))
               Actor.SocialComponent.AddRelationshipUpdate(Target.Owner, kViewStc, kViewStcDelta, kViewLtrDelta);

            EndCommodityUpdates(true);

            StandardExit();
            return true;
         }

         public override void Cleanup()
         {
            // Removes the update toward the owner whether or not Run added one.
            Actor.SocialComponent.RemoveRelationshipUpdate(Target.Owner);
            base.Cleanup();
         }
      }

      public void OnEnteringMailbox()
      {
      }

      public void OnRemovalFromMailbox(Sim actor)
      {
         // A certificate with no resolvable owner leaves the mailbox without any message.
         if (OwnerSimDescription == null)
            return;

         actor.ShowTNSIfSelectable(Localization.LocalizeString(OwnerSimDescription.IsFemale, "Gameplay/Excel/Skills/SkillList:CertificateRewardMessage" + SkillName, new object[] { OwnerSimDescription, AwardDate }), StyledNotification.NotificationStyle.kSystemMessage, ObjectId);
      }

      public void OnTransferComplete(Sim actor)
      {
      }


      public bool CanTransferToVisibleList()
      {
         return true;
      }
      #endregion
      #endregion
   }
}
