/*
 * Collects debug cheat interactions and hands them out through four Add…CheatInteractions methods,
 * each appending Singleton definitions for one kind of target: any game object, a Sim, a mailbox
 * or a rabbit hole. Each nested interaction pairs a Definition, which supplies the menu name, path
 * and a Test gate, with a Run body that applies the cheat. Some definitions expand in
 * AddInteractions into many definitions, each carrying its own service, career level, occult type
 * or music type, which Init or Run reads back through InteractionDefinition. The mailbox cheats
 * share the MailboxOnActiveLot gate. Of the public static flags, this code touches only
 * sMotiveDecayEnabled: ToggleMotiveDecay flips it and reads it for its menu label.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using static Sims3.SimIFace.Environment;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Core
{
	/// <summary>
	/// A static holder of tunables, localization helpers and nested cheat interactions; it keeps no
	/// per-instance state of its own.
	/// </summary>
	public class Cheats
	{
      /// <summary>
      /// Tunable amount exposed read-only through KachingAmount; this class never changes it at run
      /// time.
      /// </summary>
      [TunableComment("The number of simoleans given for the 'kaching' cheat.")]
      [Tunable]
      static int kKachingAmount = 1000;

      /// <summary>
      /// Tunable amount exposed read-only through MotherloadAmount, fixed by tuning rather than by
      /// code here.
      /// </summary>
      [Tunable, TunableComment("The number of simoleans given for the 'motherload' cheat.")]
      static int kMotherloadAmount = 50000;

      /// <summary>
      /// Upper bound on how many sims MakeFriendsForMe turns into friends. Run clamps it to the
      /// number of eligible sims, so the default 5 with only 3 candidates yields 3 new friends.
      /// </summary>
      [Tunable, TunableComment("Number of friends the sim will get with the Make Friends for Me debug interaction")]
      static int kNumFriendsForMe = 5;

      /// <summary>
      /// Prefix for every key built by the LocalizeString overloads, joined with a colon: name
      /// "DeleteIt" becomes "Gameplay/Core/Cheats:DeleteIt".
      /// </summary>
      private const string sLocalizationKey = "Gameplay/Core/Cheats";

      public static bool sTestingCheatsEnabled = false;
      /// <summary>
      /// Starts true. ToggleMotiveDecay flips it, and that cheat's menu label is chosen from the
      /// current value, so the label always names the state the toggle will switch to.
      /// </summary>
      public static bool sMotiveDecayEnabled = true;
      public static bool sMovieMakerModeEnabled = false;
      public static bool sLooksAtsTurnedOff = false;
      public static bool sAutonomyDisabled = false;
      public static bool sHeadlineEffectsHidden = false;

      /// <summary>
      /// Builds the full key from the shared prefix and forwards the parameters unchanged for
      /// substitution; nearly every menu label in this class comes through here.
      /// </summary>
      public static string LocalizeString(string name, params object[] parameters)
		{
         return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
      }

      /// <summary>
      /// Gendered variant: the isFemale flag is passed through to the lookup. ForceNPC uses it with
      /// the actor's sex to label each service.
      /// </summary>
      public static string LocalizeString(bool isFemale, string name, params object[] parameters)
      {
         string key = sLocalizationKey + ":" + name;
         return Localization.LocalizeString(isFemale, key, parameters);
      }

      /// <summary>
      /// Menu path for object cheats: one localized folder in live mode, otherwise an empty array,
      /// so the entry gets no folder. A new array is built on every read.
      /// </summary>
      public static string[] ObjectPath
      {
         get
         {
            if (GameStates.IsLiveState)
            {
               return new string[] { LocalizeString("ObjectPath") };
            }
            return new string[0];
         }
      }

      /// <summary>
      /// Read-only view of the tunable; callers cannot set it through this class.
      /// </summary>
      public static int KachingAmount
      {
         get
         {
            return kKachingAmount;
         }
      }

      public static int MotherloadAmount
      {
         get
         {
            return kMotherloadAmount;
         }
      }

      public static int NumFriendsForMe
      {
         get
         {
            return kNumFriendsForMe;
         }
      }

      /// <summary>
      /// Appends to the caller's list, which must not be null. DeleteIt is the only cheat offered
      /// on arbitrary game objects.
      /// </summary>
      public static void AddGameObjectCheatInteractions(List<InteractionDefinition> cheatInteractions)
      {
         cheatInteractions.Add(DeleteIt.Singleton);
      }

      /// <summary>
      /// Cheats shown on a Sim, appended in this order. ModifyTraits appears only on the active
      /// sim, and SetFavoriteMusicType expands into one item per installed music type.
      /// </summary>
      public static void AddSimCheatInteractions(List<InteractionDefinition> cheatInteractions)
      {
         cheatInteractions.Add(ModifyTraits.Singleton);
         cheatInteractions.Add(AddToFamily.Singleton);
         cheatInteractions.Add(TriggerAgeTransition.Singleton);
         cheatInteractions.Add(SetFavoriteMusicType.Singleton);
      }

      /// <summary>
      /// Mailbox cheats. ForceNPC, SetCareer and AddSupernaturalSimsToWorld each expand through
      /// AddInteractions into many menu items; the rest each add a single item.
      /// </summary>
      public static void AddMailboxCheatInteractions(List<InteractionDefinition> cheatInteractions)
      {
         cheatInteractions.Add(MakeAllHappy.Singleton);
         cheatInteractions.Add(MakeFriendsForMe.Singleton);
         cheatInteractions.Add(MakeMeKnowEveryone.Singleton);
         cheatInteractions.Add(ForceNPC.Singleton);
         cheatInteractions.Add(SetCareer.Singleton);
         cheatInteractions.Add(ToggleMotiveDecay.Singleton);
         cheatInteractions.Add(ForceVisitor.Singleton);
         cheatInteractions.Add(AddSupernaturalSimsToWorld.Singleton);   
      }

      /// <summary>
      /// Cheats offered on a rabbit hole. Each of the three tests that the rabbit hole is the
      /// actor's own career location.
      /// </summary>
      public static void AddCareerLocationCheatInteractions(List<InteractionDefinition> cheatInteractions)
      {
         cheatInteractions.Add(ForceOpportunity.Singleton);
         cheatInteractions.Add(ForceEvent.Singleton);
         cheatInteractions.Add(ForceAllEvents.Singleton);
      }

      /// <summary>
      /// True only when the mailbox stands on a lot owned by the active household. The lot and
      /// household null checks run first, so a mailbox with no current lot, or on an unowned lot,
      /// yields false instead of throwing.
      /// </summary>
      private static bool MailboxOnActiveLot(Mailbox mailbox)
      {
         return mailbox.LotCurrent != null && mailbox.LotCurrent.Household != null &&
                (mailbox.LotCurrent.Household == Sims3.Gameplay.CAS.Household.ActiveHousehold);
      }

      #region Cheats

      /// <summary>
      /// Removes the chosen object from the game. A sim is first taken out of its household, and a
      /// seasonal lot marker first needs the player's confirmation.
      /// </summary>
      public sealed class DeleteIt : ImmediateInteraction<Sim, IGameObject>
      {
         public static readonly InteractionDefinition Singleton = new Definition();

         [DoesntRequireTuning]
         private sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, DeleteIt>
         {
            protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
            {
               return LocalizeString("DeleteIt");
            }

            public override string[] GetPath(bool isFemale)
            {
               return Cheats.ObjectPath;
            }

            /// <summary>
            /// Refuses only the active sim itself; every other object qualifies, including other
            /// members of the active household.
            /// </summary>
            protected override bool Test(Sim a, IGameObject target, bool isAutonomous,
                                   ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               if (target == Sim.ActiveActor)
               {
                  return false;
               }

               return true;
            }
         }

         /// <summary>
         /// A sim is removed from its household before Destroy. For a seasonal lot marker,
         /// cancelling the warning returns false and nothing is destroyed. Any other target is
         /// destroyed at once.
         /// </summary>
         protected override bool Run()
         {
            if (Target is Sim)
            {
               (Target as Sim).Household.RemoveSim(Target as Sim);
            }
            else if (Target is SeasonalLotMarker)
            {
               if (!AcceptCancelDialog.Show(LocalizeString("SeasonalLotMarkerDeleteWarning")))
               {
                  return false;
               }
            }

            // Reached for sims, for confirmed lot markers and for every other object.
            Target.Destroy();
            return true;
         }
      }

      /// <summary>
      /// Fills motives and strips negative moodlets for every actor in the active household,
      /// offered only from a mailbox on the active lot.
      /// </summary>
      public class MakeAllHappy : ImmediateInteraction<Sim, Mailbox>
      {
         public static readonly InteractionDefinition Singleton = new Definition();

         [DoesntRequireTuning]
         private sealed class Definition : ActorlessInteractionDefinition<Sim, Mailbox, MakeAllHappy>
         {
            protected override string GetInteractionName(Sim a, Mailbox target, InteractionObjectPair interaction)
            {
               return LocalizeString("MakeAllHappy");
            }

            protected override bool Test(Sim a, Mailbox target, bool isAutonomous,
                                   ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               return MailboxOnActiveLot(target);
            }
         }

         /// <summary>
         /// For each household actor, fills each motive through MaximizeMotiveIfPossible, then
         /// removes negative buffs. The helper skips motives the sim lacks, so the same calls serve
         /// humans, pets and occult sims alike.
         /// </summary>
         protected override bool Run()
         {
            foreach (Sim sim in Household.ActiveHousehold.AllActors)
            {
               // Max out motives
               Motives motives = sim.Motives;
               // Maximize hygene
               if (sim.SimDescription.IsMatureMermaid)
               {
                  // Mature mermaids have their dermal hydration filled in place of hygiene.
                  this.MaximizeMotiveIfPossible(motives, CommodityKind.MermaidDermalHydration);
               }
               else
               {
                  this.MaximizeMotiveIfPossible(motives, CommodityKind.Hygiene);
               }

               // Maximize bladder
               
               this.MaximizeMotiveIfPossible(motives, CommodityKind.Bladder);

               // Maximize energy or Alien Brain
               if (sim.SimDescription.IsAlien)
               {
                  // Aliens have their alien brain power filled in place of energy.
                  this.MaximizeMotiveIfPossible(motives, CommodityKind.AlienBrainPower);
               }
               else
               {
                  this.MaximizeMotiveIfPossible(motives, CommodityKind.Energy);
               }
               
               // Maximize fun
               this.MaximizeMotiveIfPossible(motives, CommodityKind.Fun);
               // Maximize social
               this.MaximizeMotiveIfPossible(motives, CommodityKind.Social);
               // Maximize hunger or Vampire Thirst
               if (sim.CurrentOccultType == OccultTypes.Vampire)
               {
                  // The occult check uses the sim's current occult type, so a vampire gets thirst
                  // filled in place of hunger.
                  this.MaximizeMotiveIfPossible(motives, CommodityKind.VampireThirst);
               }
               else
               {
                  this.MaximizeMotiveIfPossible(motives, CommodityKind.Hunger);
               }

               // Pets try all four pet motives; the HasMotive check skips any of them the sim does
               // not have.
               if (sim.IsPet)
               {
                  this.MaximizeMotiveIfPossible(motives, CommodityKind.DogDestruction);
                  this.MaximizeMotiveIfPossible(motives, CommodityKind.CatScratch);
                  this.MaximizeMotiveIfPossible(motives, CommodityKind.HorseExercise);
                  this.MaximizeMotiveIfPossible(motives, CommodityKind.HorseThirst);
               }

               // Temperature is filled only when seasons are enabled, and only for humans.
               if (SeasonsManager.Enabled && sim.IsHuman)
               {
                  this.MaximizeMotiveIfPossible(motives, CommodityKind.Temperature);
               }

               // Remove all negative moodlets
               List<BuffInstance> buffList = new List<BuffInstance>(sim.BuffManager.List);
               // Loops over the copy made just above, so RemoveElement can change the manager's
               // own list without disturbing this loop.
               foreach (BuffInstance buffInstance in buffList)
               {
                  // Only buffs with negative polarity are removed; positive and neutral ones stay.
                  if (buffInstance.mBuff.BuffPolarity() == Polarity.Negative)
                  {
                     sim.BuffManager.RemoveElement(buffInstance.Guid);
                  }
               }
            }

            return true;
         }

         /// <summary>
         /// Calls SetMax only when HasMotive is true, so asking for a motive the sim lacks does
         /// nothing.
         /// </summary>
         private void MaximizeMotiveIfPossible(Motives motives, CommodityKind commodity)
         {
            if (motives.HasMotive(commodity))
            {
               motives.SetMax(commodity);
            }
         }
      }

      /// <summary>
      /// Turns a random set of strangers and acquaintances on LotManager.Actors into friends of the
      /// active sim.
      /// </summary>
      public class MakeFriendsForMe : ImmediateInteraction<Sim, Mailbox>
      {
         public static readonly InteractionDefinition Singleton = new Definition();

         [DoesntRequireTuning]
         private sealed class Definition : ActorlessInteractionDefinition<Sim, Mailbox, MakeFriendsForMe>
         {
            protected override string GetInteractionName(Sim a, Mailbox target, InteractionObjectPair interaction)
            {
               return LocalizeString("MakeFriendsForMe");
            }

            protected override bool Test(Sim a, Mailbox target, bool isAutonomous,
                                   ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               // Requires both the active-lot mailbox and an active sim, because Run builds every
               // relationship around Sim.ActiveActor.
               return MailboxOnActiveLot(target) && (Sim.ActiveActor != null);
            }
         }

         /// <summary>
         /// Collects the sims the active sim either has no relationship with or only knows as an
         /// acquaintance. It then forces up to NumFriendsForMe of them, picked at random, to
         /// Friend.
         /// </summary>
         protected override bool Run()
         {
            // Guards every ActiveActor use below. In that case it returns false and changes
            // nothing.
            if (Sim.ActiveActor == null)
            {
               return false;
            }

            int numFriends = NumFriendsForMe;
            List<Sim> sims = new List<Sim>();
            
            foreach (Sim sim in LotManager.Actors)
            {
               if (sim != Sim.ActiveActor)
               {
                  // With false, this is only a lookup, and a null result marks a sim the active
                  // sim has no relationship with yet.
                  Relationship r = Relationship.Get(Sim.ActiveActor, sim, false);
                  // A sim whose long-term state is anything other than Acquaintance is left out,
                  // whether friend, enemy or something else.
                  if ((r == null) || (r.LTR.CurrentLTR == LongTermRelationshipTypes.Acquaintance))
                  {
                     sims.Add(sim);
                  }
               }
            }

            // Example: tunable 5 with 3 candidates gives 3 iterations. With no candidates the loop
            // does not run, and Run still returns true.
            numFriends = Math.Min(numFriends, sims.Count);
            for (int i = 0; i < numFriends; i++)
            {
               // Each pick is removed from the list below, so no sim is chosen twice.
               Sim randomSim = RandomUtil.GetRandomObjectFromList(sims);

               // Passes true here, unlike the lookup above, because candidates include sims with
               // no relationship yet.
               Relationship r = Relationship.Get(Sim.ActiveActor, randomSim, true);
               r.LTR.ForceChangeState(LongTermRelationshipTypes.Friend);

               sims.Remove(randomSim);
            }

            return true;
         }
      }

      /// <summary>
      /// Makes the active sim acquainted with every contactable sim description in every household.
      /// </summary>
      public class MakeMeKnowEveryone : ImmediateInteraction<Sim, Mailbox>
      {
         public static readonly InteractionDefinition Singleton = new Definition();

         [DoesntRequireTuning]
         private sealed class Definition : ActorlessInteractionDefinition<Sim, Mailbox, MakeMeKnowEveryone>
         {
            protected override string GetInteractionName(Sim a, Mailbox target, InteractionObjectPair interaction)
            {
               return LocalizeString("MakeMeKnowEveryone");
            }

            protected override bool Test(Sim a, Mailbox target, bool isAutonomous,
                                   ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               return MailboxOnActiveLot(target) && (Sim.ActiveActor != null);
            }
         }

         /// <summary>
         /// Walks sim descriptions rather than sims in the world, skipping the active sim's own
         /// description and those not contactable. Returns true even when there is no active sim,
         /// in which case nothing changes.
         /// </summary>
         protected override bool Run()
         {
            Sim sim = Sim.ActiveActor;

            if (sim != null)
            {
               foreach (Household h in Household.sHouseholdList)
               {
                  foreach (SimDescription other in h.AllSimDescriptions)
                  {
                     if ((other != sim.SimDescription) && (other.Contactable))
                     {
                        // Works on descriptions, so it covers sims with no created Sim object. A
                        // null relationship is skipped.
                        Relationship rel = Relationship.Get(sim.SimDescription, other, true);
                        if (rel != null)
                        {
                           rel.MakeAcquaintances();
                        }
                     }
                  }
               }
            }

            return true;
         }
      }

      /// <summary>
      /// Sends a chosen service NPC to the active sim's home lot. Each service becomes its own menu
      /// item under a "ForceNPC" folder.
      /// </summary>
      public class ForceNPC : ImmediateInteraction<Sim, Mailbox>
      {
         [DoesntRequireTuning]
         private sealed class Definition : ActorlessInteractionDefinition<Sim, Mailbox, ForceNPC>
         {
            /// <summary>
            /// Set only by the two-argument constructor. The parameterless constructor used for
            /// Singleton leaves both null; that Singleton is the template that AddInteractions
            /// expands.
            /// </summary>
            public string MenuText;
            public Service Service;
            public Definition()
            { }

            public Definition(Service s, string menuText)
            {
               Service = s;
               MenuText = menuText;
            }
            protected override string GetInteractionName(Sim a, Mailbox target, InteractionObjectPair interaction)
            {
               return MenuText;
            }

            public override string[] GetPath(bool isFemale)
            {
               return new string[] { LocalizeString("ForceNPC") };
            }

            protected override bool Test(Sim a, Mailbox target, bool isAutonomous,
                                   ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               return MailboxOnActiveLot(target) && (Sim.ActiveActor != null);
            }

            /// <summary>
            /// Adds one definition per service, skipping the FakeMetaAutonomy service type and
            /// magicians. Each label is the key "Gameplay/Core/Cheats:" plus the ServiceType enum
            /// name, localized for the actor's sex.
            /// </summary>
            protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Mailbox target,
                                              List<InteractionObjectPair> results)
            {
               foreach (Service s in Services.Services.AllServices)
               {
                  if (s.ServiceType != ServiceType.FakeMetaAutonomy && (!(s is Magician)))
                  {
                     results.Add(new InteractionObjectPair(
                        new Definition(s, LocalizeString(actor.IsFemale, s.ServiceType.ToString())), target));
                  }
               }
            }
         }

         public static readonly InteractionDefinition Singleton = new Definition();

         /// <summary>
         /// Copied from the chosen definition in Init; Run dispatches on its type and makes the
         /// request through it.
         /// </summary>
         public Service mService = null;

         /// <summary>
         /// Copies the service from the definition that produced this instance, after the base
         /// initialisation.
         /// </summary>
         public override void Init(ref InteractionInstanceParameters parameters)
         {
            base.Init(ref parameters);
            mService = (InteractionDefinition as Definition).Service;
         }

         /// <summary>
         /// Gives the service something to act on before requesting it. For the repo man, the
         /// active household's delinquent funds are set to a fixed 5000. For a mail carrier, a
         /// newspaper is put in the target mailbox. Other services are requested as they are.
         /// </summary>
         protected override bool Run()
         {
            // Make sure there's money to repossess
            if (mService is Repoman)
            {
               Household.ActiveHousehold.DelinquentFunds = 5000;
            }
            // Make sure there's mail to deliver
            else if (mService is IMailCarrier)
            {
               // The newspaper is created out of the world and handed to this mailbox as mail.
               IGameObject newspaper = GlobalFunctions.CreateObjectOutOfWorld("Newspaper");
               Target.AddMail(newspaper, false);
            }
            // The request targets the active sim's home lot and object id, not the mailbox's lot.
            // Test required an active sim.
            mService.MakeServiceRequest(Sim.ActiveActor.LotHome, true, Sim.ActiveActor.ObjectId);
            return true;
         }
      }

      /// <summary>
      /// Puts the actor straight into a chosen level of a chosen career at the career location
      /// nearest to the actor.
      /// </summary>
      private sealed class SetCareer : ImmediateInteraction<Sim, Mailbox>
      {
         public static readonly InteractionDefinition Singleton = new Definition();

         [DoesntRequireTuning]
         private sealed class Definition : ImmediateInteractionDefinition<Sim, Mailbox, SetCareer>
         {
            /// <summary>
            /// Set per menu item by AddInteractions. The Singleton built with the empty constructor
            /// has none of them and serves only as the template.
            /// </summary>
            public Career StaticCareer;
            public CareerLocation Location;
            public CareerLevel Level;

            public Definition()
            { }

            public Definition(Career c, CareerLocation loc, CareerLevel level)
            {
               StaticCareer = c;
               Location = loc;
               Level = level;
            }

            protected override string GetInteractionName(Sim a, Mailbox target, InteractionObjectPair interaction)
            {
               return Level.GetLocalizedName(a.SimDescription);
            }

            /// <summary>
            /// Levels on the "Base" branch sit under SetCareer &gt; career name. A level on any
            /// other branch gets a third folder, looked up in the careers list table by BranchName.
            /// For example, a branch named X lands under SetCareer &gt; career… &gt; the localized
            /// X….
            /// </summary>
            public override string[] GetPath(bool isFemale)
            {
               if (Level.BranchName == "Base")
               {
                  return new string[] { LocalizeString("SetCareer"), (StaticCareer.GetLocalizedCareerName(isFemale) + Localization.Ellipsis) };
               }
               else
               {
                  return new string[] { LocalizeString("SetCareer"), 
                  (StaticCareer.GetLocalizedCareerName(isFemale) + Localization.Ellipsis), 
                  (Localization.LocalizeString("Gameplay/Excel/Careers/CareerList:" + Level.BranchName) + Localization.Ellipsis) };
               }
            }

            /// <summary>
            /// Teens and older only; AddInteractions further restricts teens to part-time jobs.
            /// </summary>
            protected override bool Test(Sim a, Mailbox target, bool isAutonomous,
                                   ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               return a.SimDescription.TeenOrAbove && MailboxOnActiveLot(target) && (Sim.ActiveActor != null);
            }

            protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Mailbox target,
                                              List<InteractionObjectPair> results)
            {
               bool teen = actor.SimDescription.Teen;

               // Tries each occupation enum value; the elementary and high school entries are
               // skipped outright.
               foreach (OccupationNames occupationEnum in Enum.GetValues(typeof(OccupationNames)))
               {
                  switch (occupationEnum)
                  {
                     case OccupationNames.SchoolElementary:
                     case OccupationNames.SchoolHigh:
                        break;
                     default:
                        Career c = CareerManager.GetStaticCareer ( occupationEnum );
                        // Skips occupations with no static career, and careers whose supported
                        // product is not installed.
                        if ((c != null) && (GameUtils.IsInstalled(c.SupportedProductVersion)))
                        {
                           // Non-teens see every career; teens see only PartTimeJob careers.
                           if ((!teen) || (c is PartTimeJob))
                           {
                              // A career with no location found for the actor adds no items. The
                              // location found is shared by every level item of that career.
                              CareerLocation loc = Career.FindClosestCareerLocation(actor, c.Guid);
                              if (loc != null)
                              {
                                 // Adds one item for every level of every track in CareerLevels,
                                 // all pointing at the same location.
                                 foreach (Dictionary<int, CareerLevel> track in c.CareerLevels.Values)
                                 {
                                    foreach (CareerLevel level in track.Values)
                                    {
                                       InteractionObjectPair iopNew = new InteractionObjectPair(
                                          new Definition(c, loc, level), target);
                                       results.Add(iopNew);
                                    }
                                 }
                              }
                           }
                        }
                        break;
                  }
               }
            }
         }

         /// <summary>
         /// Builds acquire parameters from the chosen location. It then starts the job at the
         /// chosen level, with promotion awards granted and no character-import request.
         /// </summary>
         protected override bool Run()
         {
            Definition definition = InteractionDefinition as Definition;
            AcquireOccupationParameters param =
               new AcquireOccupationParameters(definition.Location, false, true);

            param.CharacterImportRequest = false;
            param.JumpStartJob = true;
            param.GiftPromotionAwards = true;
            param.JumpStartLevel = definition.Level;

            Actor.AcquireOccupation(param);

            return true;
         }
      }

      /// <summary>
      /// Flips the shared sMotiveDecayEnabled flag from a mailbox on the active lot.
      /// </summary>
      private sealed class ToggleMotiveDecay : ImmediateInteraction<Sim, Mailbox>
      {
         public static readonly InteractionDefinition Singleton = new Definition();

         [DoesntRequireTuning]
         private sealed class Definition : ActorlessInteractionDefinition<Sim, Mailbox, ToggleMotiveDecay>
         {
            /// <summary>
            /// While decay is on, the item offers to make motives static; while it is off, it
            /// offers to make them dynamic.
            /// </summary>
            protected override string GetInteractionName(Sim a, Mailbox target, InteractionObjectPair interaction)
            {
               if (sMotiveDecayEnabled)
               {
                  return LocalizeString("MakeMotivesStatic");
               }
               else
               {
                  return LocalizeString("MakeMotivesDynamic");
               }
            }

            protected override bool Test(Sim a, Mailbox target, bool isAutonomous,
                                   ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               return MailboxOnActiveLot(target);
            }
         }

         /// <summary>
         /// Only the flag changes here; the next time the menu is built it shows the opposite
         /// label.
         /// </summary>
         protected override bool Run()
         {
            sMotiveDecayEnabled = !sMotiveDecayEnabled;
            return true;
         }
      }

      /// <summary>
      /// Sends one random sim from LotManager.Actors to visit the active household's home lot.
      /// </summary>
      private sealed class ForceVisitor : ImmediateInteraction<Sim, Mailbox>
      {
         public static readonly InteractionDefinition Singleton = new Definition();

         [DoesntRequireTuning]
         private sealed class Definition : ActorlessInteractionDefinition<Sim, Mailbox, ForceVisitor>
         {
            protected override string GetInteractionName(Sim a, Mailbox target, InteractionObjectPair interaction)
            {
               return LocalizeString("ForceVisitor");
            }

            protected override bool Test(Sim a, Mailbox target, bool isAutonomous,
                                   ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               return MailboxOnActiveLot(target);
            }
         }

         protected override bool Run()
         {
            // Returns false when there is no active household or it has no home lot, since the
            // visit needs a destination.
            if ((Household.ActiveHousehold == null) || (Household.ActiveHousehold.LotHome == null))
            {
               return false;
            }
            
            List<Sim> choices = new List<Sim>();
            // Candidates are children or older, not selectable, and not already on the home lot.
            foreach (Sim s in LotManager.Actors)
            {
               // Get a random child or above in the world
               if (s.SimDescription.ChildOrAbove && !s.IsSelectable && (s.LotCurrent != Household.ActiveHousehold.LotHome))
               {
                  choices.Add(s);
               }
            }

            if (choices.Count > 0)
            {
               Sim randomSim = RandomUtil.GetRandomObjectFromList(choices);

               // A chosen sim that is not in the world is added to it before the visit is queued.
               if (!randomSim.InWorld)
               {
                  randomSim.AddToWorld();
               }
               // Uses AddNext to place the visit next in the sim's queue at High priority,
               // targeting the home lot.
               randomSim.InteractionQueue.AddNext(VisitLot.Singleton.CreateInstance(Household.ActiveHousehold.LotHome,
                  randomSim, new InteractionPriority(InteractionPriorityLevel.High), false, true));
               return true;
            }

            // Returns false when no sim qualified; nothing changes.
            return false;
         }
      }

      /// <summary>
      /// Adds an occult type or a transforming buff to a few sims outside the actor's household, or
      /// removes it from every sim outside that household.
      /// </summary>
      public class AddSupernaturalSimsToWorld : ImmediateInteraction<Sim, Mailbox>
      {
         /// <summary>
         /// Each item carries either an occult type or a transform buff. The OccultTypes
         /// constructor sets the buff to Undefined, and the BuffNames constructor sets the type to
         /// None. Run checks mOccultType against None to tell them apart, and mAddingSupernatural
         /// picks add or remove.
         /// </summary>
         private sealed class Definition : ImmediateInteractionDefinition<Sim, Mailbox, AddSupernaturalSimsToWorld>
         {
            public string[] mMenuPath;
            public string mMenuText = string.Empty;
            public OccultTypes mOccultType;
            public BuffNames mTransformBuff;
            public bool mAddingSupernatural;

            public Definition()
            { }
            public Definition(string text, string[] path, OccultTypes occultType, bool adding)
            {
               mMenuText = text;
               mMenuPath = path;
               mOccultType = occultType;
               mTransformBuff = BuffNames.Undefined;
               mAddingSupernatural = adding;
            }

            public Definition(string text, string[] path, BuffNames transformBuff, bool adding)
            {
               mMenuText = text;
               mMenuPath = path;
               mOccultType = OccultTypes.None;
               mTransformBuff = transformBuff;
               mAddingSupernatural = adding;
            }

            public override string[] GetPath(bool isFemale)
            {
               return mMenuPath;
            }

            protected override string GetInteractionName(Sim a, Mailbox target, InteractionObjectPair interaction)
            {
               return mMenuText;
            }

            /// <summary>
            /// For vampire, witch, werewolf and plant sim, the loop adds items only when EP12 is
            /// installed. Vampire is first skipped unless EP4 or EP12 is installed; every listed
            /// type, vampire included, then needs EP12. All other enum values add nothing.
            /// </summary>
            protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Mailbox target,
                                              List<InteractionObjectPair> results)
            {
               // Only some occult types can be added or removed here.
               foreach (OccultTypes type in Enum.GetValues(typeof(OccultTypes)))
               {
                  switch (type)
                  {
                     case OccultTypes.Vampire:
                     case OccultTypes.Witch:
                     case OccultTypes.Werewolf:
                     case OccultTypes.PlantSim:
                        if (type == OccultTypes.Vampire && (!GameUtils.IsInstalled(ProductVersion.EP4) && !GameUtils.IsInstalled(ProductVersion.EP12)))
                           continue;
                        // Items come in pairs: both carry the localized type name and differ only
                        // in the Add or Remove folder and the adding flag.
                        if (GameUtils.IsInstalled(ProductVersion.EP12))
                        {
                           results.Add(new InteractionObjectPair(new Definition(LocalizeString(type.ToString()), 
                              new string[] { LocalizeString("Supernatural"), LocalizeString("AddSupernatural") },
                              type, true), iop.Target));
                           results.Add(new InteractionObjectPair(new Definition(LocalizeString(type.ToString()),
                              new string[] { LocalizeString("Supernatural"), LocalizeString("RemoveSupernatural") }, 
                              type, false), iop.Target));
                        }
                        break;
                     default:
                        break;

                  }
               }

               // Zombie and toad use the BuffNames constructor, with the PermaZombie and ToadSim
               // buffs, again as add and remove pairs. Their labels come from the photography and
               // fishing string tables.
               if (GameUtils.IsInstalled(ProductVersion.EP12))
               {
                  results.Add(new InteractionObjectPair(new Definition(Localization.LocalizeString("Gameplay/Excel/Photography/Subjects:ZombiesName"),
                     new string[] { LocalizeString("Supernatural"), LocalizeString("AddSupernatural") },
                     BuffNames.PermaZombie, true), iop.Target));
                  results.Add(new InteractionObjectPair(new Definition(Localization.LocalizeString("Gameplay/Excel/Photography/Subjects:ZombiesName"),
                     new string[] { LocalizeString("Supernatural"), LocalizeString("RemoveSupernatural") },
                     BuffNames.PermaZombie, false), iop.Target));

                  results.Add(new InteractionObjectPair(new Definition(Localization.LocalizeString("Gameplay/Excel/Fishing/Fish:Toad"),
                     new string[] { LocalizeString("Supernatural"), LocalizeString("AddSupernatural") },
                     BuffNames.ToadSim, true), iop.Target));
                  results.Add(new InteractionObjectPair(new Definition(Localization.LocalizeString("Gameplay/Excel/Fishing/Fish:Toad"),
                     new string[] { LocalizeString("Supernatural"), LocalizeString("RemoveSupernatural") },
                     BuffNames.ToadSim, false), iop.Target));
               }
            }

            protected override bool Test(Sim a, Mailbox target, bool isAutonomous,
                                   ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               return MailboxOnActiveLot(target) && (Sim.ActiveActor != null);
            }
         }

         public static readonly InteractionDefinition Singleton = new Definition();
         /// <summary>
         /// At most this many sims are changed per add run; remove runs ignore it.
         /// </summary>
         [Tunable, TunableComment("The number of sims to give the specified occult status.")]
         static int kNumOccultsToCreate = 3;

         public static int NumOccultsToCreate
         {
            get
            {
               return kNumOccultsToCreate;
            }
         }

         /// <summary>
         /// In add mode, candidates are sims outside the actor's household with no occult type,
         /// split by whether they relate to that household. Unrelated sims are converted first, and
         /// related sims fill any count left. Example: with 3 to create, 2 unrelated and 5 related
         /// candidates, both unrelated sims and 1 related sim change.
         /// </summary>
         protected override bool Run()
         {
            Definition definition = InteractionDefinition as Definition;

            int numOccults = NumOccultsToCreate;
            if (definition.mAddingSupernatural)
            {
               List<Sim> listNoRelWithActiveFamily = new List<Sim>();
               List<Sim> listRelWithActiveFamily = new List<Sim>();

               // Candidates come from every Sim object found by Queries, not only those on one
               // lot.
               foreach (Sim s in Queries.GetObjects<Sim>())
               {
                  // Don't choose someone who's part of the active family
                  // or someone who already has an occult type
                  if (Actor.Household != s.Household && !s.OccultManager.HasAnyOccultType())
                  {
                     if (HasRelationshipWithActorsHousehold(s))
                     {
                        listRelWithActiveFamily.Add(s);
                     }
                     else
                     {
                        listNoRelWithActiveFamily.Add(s);
                     }
                  }
               }

               // Each pick is removed from its list so no sim is changed twice. numOccults counts
               // down across both loops.
               while (listNoRelWithActiveFamily.Count > 0 && numOccults > 0)
               {
                  Sim newOccult = RandomUtil.GetRandomObjectFromList(listNoRelWithActiveFamily);
                  // Occult types are added directly; other transformations are applied as a buff
                  if (definition.mOccultType != OccultTypes.None)
                  {
                     newOccult.OccultManager.AddOccultType(definition.mOccultType, true, false, false);
                  }
                  else
                  {
                     // Buff-based transformations are applied through the buff manager with spell
                     // origin.
                     newOccult.BuffManager.AddElement(definition.mTransformBuff, Origin.FromSpell);
                  }
                  listNoRelWithActiveFamily.Remove(newOccult);
                  numOccults--;
               }

               // Runs only with whatever count the first loop left; it does nothing if unrelated
               // sims already used it all.
               while (listRelWithActiveFamily.Count > 0 && numOccults > 0)
               {
                  Sim newOccult = RandomUtil.GetRandomObjectFromList(listRelWithActiveFamily);
                  // Occult types are added directly; other transformations are applied as a buff
                  if (definition.mOccultType != OccultTypes.None)
                  {
                     newOccult.OccultManager.AddOccultType(definition.mOccultType, true, false, false);
                  }
                  else
                  {
                     newOccult.BuffManager.AddElement(definition.mTransformBuff, Origin.FromSpell);
                  }
                  listRelWithActiveFamily.Remove(newOccult);
                  numOccults--;
               }
            }
            else
            {
               // Remove mode has no count: it reverts every matching sim description in any
               // household other than the actor's.
               foreach (SimDescription desc in Household.EverySimDescription())
               {
                  if (Actor.Household != desc.Household)
                  {
                     if (definition.mOccultType != OccultTypes.None)
                     {
                        // The occult type is removed only from descriptions that currently have
                        // it.
                        if (desc.OccultManager.HasOccultType(definition.mOccultType))
                        {
                           desc.OccultManager.RemoveOccultType(definition.mOccultType);
                        }
                     }
                     else
                     {
                        // Buffs live on the created sim, so descriptions without one are skipped
                        // for buff removal.
                        Sim sim = desc.CreatedSim;
                        if (sim != null)
                        {
                           sim.BuffManager.RemoveElement(definition.mTransformBuff);
                        }
                        // Removing PermaZombie also clears the plain Zombie buff from the same
                        // sim.
                        if (definition.mTransformBuff == BuffNames.PermaZombie)
                        {
                           if (sim != null)
                           {
                              sim.BuffManager.RemoveElement(BuffNames.Zombie);
                           }
                        }
                     }
                  }
               }
            }

            return true;
         }

         /// <summary>
         /// Returns true at the first member of the actor's household that has an existing
         /// relationship with sim. The lookup passes false and is compared with null, so the check
         /// only looks up relationships.
         /// </summary>
         bool HasRelationshipWithActorsHousehold(Sim sim)
         {
            foreach(Sim actor in Actor.Household.Sims)
            {
               if(sim.GetRelationship(actor, false) != null)
               {
                  return true;
               }
            }
            return false;
         }
      }

      /// <summary>
      /// Opens the trait picker, offered only on the active sim.
      /// </summary>
      private sealed class ModifyTraits : ImmediateInteraction<Sim, Sim>
      {
         public static readonly InteractionDefinition Singleton = new Definition();

         [DoesntRequireTuning]
         private sealed class Definition : ActorlessInteractionDefinition<Sim, Sim, ModifyTraits>
         {
            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
               return LocalizeString("ModifyTraits");
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous,
                                   ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               // Only the active sim itself gets this item.
               return target == Sim.ActiveActor;
            }
         }

         protected override bool Run()
         {
            // Runs the trait picker later through a one-shot simulator object rather than calling
            // it inside Run; 0 is the parameter handed to ShowTraitsPickerDialog.
            Simulator.AddObject(new OneShotFunctionWithParams(HudModel.ShowTraitsPickerDialog, 0));
            return true;
         }
      }

      /// <summary>
      /// Moves a sim into the active household, ends its visit there and hides its queued
      /// interactions.
      /// </summary>
      private sealed class AddToFamily : ImmediateInteraction<Sim, Sim>
      {
         public static readonly InteractionDefinition Singleton = new Definition();

         [DoesntRequireTuning]
         private sealed class Definition : ActorlessInteractionDefinition<Sim, Sim, AddToFamily>
         {
            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {                     
               return LocalizeString("AddToFamily");
            }

            /// <summary>
            /// Rejects, in this order: sims that are not contactable, hide socials, or cannot
            /// marry; no active household; a household that refuses the description; and time
            /// travellers. A sim already in the active household is refused last.
            /// </summary>
            protected override bool Test(Sim a, Sim target, bool isAutonomous,
                                   ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               if (!target.SimDescription.Contactable)
               {
                  return false;
               }

               // Don't allow sims in dynamic friend situations (just babies for now) to join the active family.
               if (!target.SimDescription.ShowSocialsOnSim)
               {
                  return false;
               }

               if (!target.SimDescription.Marryable)
               {
                  return false;
               }

               Household activeHousehold = Household.ActiveHousehold;

               if (activeHousehold == null)
               {
                  return false;
               }

               if (!activeHousehold.CanAddSimDescriptionToHousehold(target.SimDescription))
               {
                  return false;
               }

               if (target.SimDescription.IsTimeTraveler)
               {
                  return false;
               }

               return (target.Household != activeHousehold);
            }
         }

         /// <summary>
         /// Adds the sim to the active household first, so the lot checks that follow use its new
         /// home lot.
         /// </summary>
         protected override bool Run()
         {
            Household.ActiveHousehold.AddSim(Target);

            // Ends a visit only when it involves the sim as a guest and takes place on the sim's
            // home lot, as read after AddSim.
            VisitSituation vs = VisitSituation.FindVisitSituationInvolvingGuest(Target);
            if ((vs != null) && (vs.Lot == Target.LotHome))
            {
               vs.Exit();
            }

            // Queued interactions are only marked hidden; they stay in the queue.
            foreach (InteractionInstance ii in Target.InteractionQueue.InteractionList)
            {
               ii.Hidden = true;
            }

            return true;
         }
      }

      /// <summary>
      /// Forces the target sim's next age transition without a cake.
      /// </summary>
      private sealed class TriggerAgeTransition : ImmediateInteraction<Sim, Sim>
      {
         public static readonly InteractionDefinition Singleton = new Definition();

         [DoesntRequireTuning]
         private sealed class Definition : 
            ActorlessInteractionDefinition<Sim, Sim, TriggerAgeTransition>, IOverridesAgeTests
         {
            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
               return LocalizeString("TriggerAgeTransition");
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous,
                                   ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               // The tooltip callback is set before the result is computed, so a false result
               // shows the "SimDoesNotAge" text.
               greyedOutTooltipCallback = delegate
               {
                  return LocalizeString("SimDoesNotAge");
               };

               // Needs an aging state on the description, and the sim must be neither on vacation
               // nor in the university world.
               return (target.SimDescription.AgingState != null) && !GameUtils.IsOnVacation() &&
                      !GameUtils.IsUniversityWorld();
            }

            public SpecialCaseAgeTests GetSpecialCaseAgeTests()
            {
               return SpecialCaseAgeTests.None;
            }
         }

         protected override bool Run()
         {
            // Passes the target's aging state and true to the aging manager, which carries out the
            // transition without a cake.
            AgingManager.Singleton.AgeTransitionWithoutCake(Target.SimDescription.AgingState, true);
            return true;
         }
      }

      /// <summary>
      /// Sets the target sim's favourite music to one installed music type, one menu item per type.
      /// </summary>
      private sealed class SetFavoriteMusicType : ImmediateInteraction<Sim, Sim>
      {
         [DoesntRequireTuning]
         private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, SetFavoriteMusicType>
         {
            public FavoriteMusicType mType = FavoriteMusicType.None;
            private string[] MenuPath;

            public Definition()
            { }

            public Definition(string[] path, FavoriteMusicType musicType)
            {
               mType = musicType;
               MenuPath = path;
            }

            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
               return Localization.LocalizeString("Gameplay/Excel/Stereo/Stations:" + mType.ToString());
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous,
                                   ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               return true;
            }

            /// <summary>
            /// Adds items only when CAS logic is available, one per installed music type. All items
            /// built in one call share the same folder array, labelled with the localized
            /// favourites-music caption.
            /// </summary>
            protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target,
                                              List<InteractionObjectPair> results)
            {
               CASLogic sing = CASLogic.GetSingleton();
               if (sing != null)
               {
                  string[] kPath = new string[] {Localization.LocalizeString("Ui/Caption/CAS/Favorites:Music") + Localization.Ellipsis};

                  foreach (FavoriteMusicType type in Enum.GetValues(typeof(FavoriteMusicType)))
                  {
                     if (sing.IsMusicTypeInstalled(type))
                     {
                        InteractionObjectPair iopNew = new InteractionObjectPair(new Definition(kPath, type), iop.Target);
                        results.Add(iopNew);
                     }
                  }
               }
            }

            public override string[] GetPath(bool isFemale)
            {
               return MenuPath;
            }
         }

         public static readonly InteractionDefinition Singleton = new Definition();

         private FavoriteMusicType mType;

         /// <summary>
         /// Copies the type unless the definition holds None, as the template Singleton does; in
         /// that case mType keeps its field default.
         /// </summary>
         public override void Init(ref InteractionInstanceParameters parameters)
         {
            base.Init(ref parameters);
            Definition definition = parameters.InteractionDefinition as Definition;

            if (definition.mType != FavoriteMusicType.None)
            {
               mType = definition.mType;
            }
         }

         /// <summary>
         /// Writes the favourite onto the description. When the target is the selected sim, the HUD
         /// is sent its age-changed notice with the target's id.
         /// </summary>
         protected override bool Run()
         {
            Target.SimDescription.FavoriteMusic = mType;

            if (PlumbBob.SelectedActor == Target)
            {
               (UI.Responder.Instance.HudModel as HudModel).OnSimAgeChanged(Target.ObjectId);
            }
            return true;
         }
      }

      /// <summary>
      /// Starts one random career opportunity for the actor from the rabbit hole of the actor's
      /// career.
      /// </summary>
      private sealed class ForceOpportunity : ImmediateInteraction<Sim, RabbitHole>
      {
         public static readonly InteractionDefinition Singleton = new Definition();

         [DoesntRequireTuning]
         private sealed class Definition : InteractionDefinition<Sim, RabbitHole, ForceOpportunity>
         {
            protected override string GetInteractionName(Sim a, RabbitHole target, InteractionObjectPair interaction)
            {
               return LocalizeString("ForceOpportunity");
            }

            /// <summary>
            /// Passes only when the actor holds a Career rather than school and this rabbit hole
            /// maps that career's Guid to the career's own location. The actor must also have no
            /// career opportunity yet, and an opportunity event must be available.
            /// </summary>
            protected override bool Test(Sim a, RabbitHole target, bool isAutonomous,
                                   ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               // The test reads the actor's career, as Run does.
               Career career = a.OccupationOrSchool as Career;
               RabbitHole rh = target as RabbitHole;
               CareerLocation loc;

               return (((career != null) && (rh != null) && (rh.CareerLocations.TryGetValue((ulong)career.Guid, out loc)) &&
                       (career.CareerLoc == loc)) &&
                       (!a.HasOpportunity(OpportunityCategory.Career)) &&
                       (career.CareerEventManager.HasAvailableOpportunityEvent()));
            }
         }

         /// <summary>
         /// Runs one random opportunity event on the actor's career; returns false when there is no
         /// career or no event was returned.
         /// </summary>
         protected override bool Run()
         {
            Career career = Actor.OccupationOrSchool as Career;
            if (career != null)
            {
               Career.EventDaily qualifiedEvent = career.CareerEventManager.GetRandomOpportunityEvent();
               if (qualifiedEvent != null)
               {
                  qualifiedEvent.RunEvent(career);
                  return true;
               }
            }

            return false;
         }
      }

      /// <summary>
      /// Runs one random career event for the actor, using the same rabbit-hole and location gate
      /// as ForceOpportunity.
      /// </summary>
      private sealed class ForceEvent : ImmediateInteraction<Sim, RabbitHole>
      {
         public static readonly InteractionDefinition Singleton = new Definition();

         [DoesntRequireTuning]
         private sealed class Definition : InteractionDefinition<Sim, RabbitHole, ForceEvent>
         {
            protected override string GetInteractionName(Sim a, RabbitHole target, InteractionObjectPair interaction)
            {
               return LocalizeString("ForceEvent");
            }

            /// <summary>
            /// The same career and location checks as ForceOpportunity, but without the
            /// existing-opportunity check, and it needs a career event instead.
            /// </summary>
            protected override bool Test(Sim a, RabbitHole target, bool isAutonomous,
                                   ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               Career career = a.OccupationOrSchool as Career;
               RabbitHole rh = target as RabbitHole;
               CareerLocation loc;

               return (((career != null) && (rh != null) && (rh.CareerLocations.TryGetValue((ulong)career.Guid, out loc)) &&
                       (career.CareerLoc == loc)) &&
                       (career.CareerEventManager.HasAvailableCareerEvent()));
            }
         }

         /// <summary>
         /// Returns true only when a career event was found and run; otherwise returns false.
         /// </summary>
         protected override bool Run()
         {
            Career career = Actor.OccupationOrSchool as Career;
            if (career != null)
            {
               Career.EventDaily qualifiedEvent = career.CareerEventManager.GetRandomCareerEvent();
               if (qualifiedEvent != null)
               {
                  qualifiedEvent.RunEvent(career);
                  return true;
               }
            }

            return false;
         }
      }

      /// <summary>
      /// Runs every eligible career event at once, from the rabbit hole of the actor's career.
      /// </summary>
      private sealed class ForceAllEvents : ImmediateInteraction<Sim, RabbitHole>
      {
         public static readonly InteractionDefinition Singleton = new Definition();

         [DoesntRequireTuning]
         private sealed class Definition : InteractionDefinition<Sim, RabbitHole, ForceAllEvents>
         {
            protected override string GetInteractionName(Sim a, RabbitHole target, InteractionObjectPair interaction)
            {
               return LocalizeString("ForceAllEvents");
            }

            protected override bool Test(Sim a, RabbitHole target, bool isAutonomous,
                                   ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               Career career = a.OccupationOrSchool as Career;
               RabbitHole rh = target as RabbitHole;
               CareerLocation loc;

               return (((career != null) && (rh != null) && (rh.CareerLocations.TryGetValue((ulong)career.Guid, out loc)) &&
                       (career.CareerLoc == loc)) &&
                       (career.CareerEventManager.HasAvailableCareerEvent()));
            }
         }

         /// <summary>
         /// Unlike ForceEvent, returns true even when the actor has no career and nothing runs.
         /// </summary>
         protected override bool Run()
         {
            Career career = Actor.OccupationOrSchool as Career;
            if (career != null)
            {
               career.CareerEventManager.RunAllEligibleEvents();
            }

            return true;
         }
      }

      #endregion
   }
}
