/*
 * Static social-interaction callbacks for staying over, prom dates, proposals, weddings,
 * greetings, moving in, tattoos and quitting work. Most share the (actor, target, interaction,
 * topic, instance) signature, and several depend on each other. The proposal callback stores the
 * proposer on the relationship. OnMarried later reads that proposer to pick whose last name is
 * kept, then calls GiveDaysOffIfRequired and OnMoveInWith. BeginMarriage and BeforeGreet do not
 * act right away: they install a setup callback on the SocialInteractionA that runs once its state
 * machine exists.
 */
namespace Sims3.Gameplay.Socializing
{
	using Sims3.Gameplay.Abstracts;
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.ActorSystems;
	using Sims3.Gameplay.Autonomy;
	using Sims3.Gameplay.CAS;
	using Sims3.Gameplay.Careers;
	using Sims3.Gameplay.Core;
	using Sims3.Gameplay.EventSystem;
	using Sims3.Gameplay.Interactions;
	using Sims3.Gameplay.Objects;
	using Sims3.Gameplay.ObjectComponents;
	using Sims3.Gameplay.Interfaces;
	using Sims3.Gameplay.Roles;
	using Sims3.Gameplay.Services;
	using Sims3.Gameplay.Situations;
	using Sims3.Gameplay.Opportunities;
	using Sims3.Gameplay.Utilities;
	using Sims3.Gameplay.Seasons;
	using Sims3.Gameplay.Moving;
	using static Sims3.Gameplay.Skills.Tattooing;
	using Sims3.Gameplay.UI;

	using Sims3.SimIFace;
	using Sims3.SimIFace.RouteDestinations;
	using Sims3.SimIFace.Enums;
	using Sims3.UI;
	using System.Collections.Generic;
    public partial class SocialCallback
    {
    /// <summary>
    /// Lets target stay at actor's home lot. Relationship.Get is called with false, so no
    /// relationship is created and the time stamp is skipped when none exists.
    /// </summary>
    public static void OnStayOver(Sim actor, Sim target, bool showTNS)
    {
    Relationship relationship = Relationship.Get(actor, target, false);
    if (relationship != null)
    {
    // The stamp goes to the field on target's side of the relationship. For example, when target
    // is SimDescriptionA, mWhenAllowedToStayOverSimA receives the current time.
    if (relationship.SimDescriptionA == target.SimDescription)
    {
    relationship.mWhenAllowedToStayOverSimA = SimClock.CurrentTime();
    }
    else
    {
    relationship.mWhenAllowedToStayOverSimB = SimClock.CurrentTime();
    }
    }
    target.GreetSimOnLot(actor.LotHome);
    // A target away from actor's home gets a go-inside push and the method returns at once. The
    // visit-situation update, go-home removal and notification are then all skipped, even when
    // showTNS is true.
    if (target.LotCurrent != actor.LotHome)
    {
    target.InteractionQueue.AddNext(GoInsideLot.Singleton.CreateInstance(actor.LotHome, target, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true));
    return;
    }
    else
    {
    // Target is already on the lot, but an outdoor target is still pushed inside before its visit
    // situation is updated.
    VisitSituation situation = VisitSituation.FindVisitSituationInvolvingGuest(target);
    if (target.IsOutside)
    {
    target.InteractionQueue.AddNext(GoInsideLot.Singleton.CreateInstance(actor.LotHome, target, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true));
    }
    if (situation != null)
    {
    // If target is in a romantic grouping that is a date with actor, target leaves that grouping
    // before the visit is flagged and switched to socializing.
    GroupingSituation sim = target.GetSituationOfType<GroupingSituation>();
    if ((sim != null) && (sim.RomanticGrouping && sim.AreBothSimsInDate(target, actor)))
    {
    GroupingSituation.RemoveSimFromGroupSituation(target, GroupingSituation.LeavingReasons.AskToStayOver);
    }
    situation.AllowedToStayOver = true;
    situation.SetStateSocializing();
    }
    // Only non-selectable targets lose their queued go-home interactions; a selectable target's
    // queue is left as is.
    if (!(target.IsSelectable))
    {
    Sim.RemoveGoHomeInteractions(target, true);
    }
    }
    if (showTNS && actor.IsSelectable)
    {
    StyledNotification.Format format = new StyledNotification.Format(Sims3.Gameplay.Socializing.SocialCallback.LocalizeString("NPCStayOver", new object[0]), target.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
    StyledNotification.Show(format);
    }
    }
    
    /// <summary>
    /// The rejection has no gameplay effect; it only shows a notice when actor is selectable.
    /// </summary>
    public static void OnAskNPCToStayOverRejected(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
    {
    if (actor.IsSelectable)
    {
    StyledNotification.Format format = new StyledNotification.Format(Sims3.Gameplay.Socializing.SocialCallback.LocalizeString("NPCStayOverRejected", new object[0]), target.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
    StyledNotification.Show(format);
    }
    }
    
    /// <summary>
    /// Registers the two Sims as prom dates before notifying, and passes target's object id with
    /// the notice.
    /// </summary>
    public static void OnAskToPromAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
    {
    PromSituation.AddPromDate(actor.SimDescription, target.SimDescription);
    actor.ShowTNSIfSelectable(Localization.LocalizeGenderString("Gameplay/Situations/PromSituation:AcceptDateTns", new object[] {
    actor,
    target}), StyledNotification.NotificationStyle.kSystemMessage, target.ObjectId);
    }
    
    public static void OnAskToPromRejectedNeutrally(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
    {
    actor.ShowTNSIfSelectable(Localization.LocalizeGenderString("Gameplay/Situations/PromSituation:RejectDateNeutrallyTns", new object[] {
    actor,
    target}), StyledNotification.NotificationStyle.kSystemMessage, target.ObjectId);
    }
    
    public static void OnAskToPromRejectedBadly(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
    {
    actor.ShowTNSIfSelectable(Localization.LocalizeGenderString("Gameplay/Situations/PromSituation:RejectDateBadlyTns", new object[] {
    actor,
    target}), StyledNotification.NotificationStyle.kSystemMessage, target.ObjectId);
    }
    /// <summary>
    /// The mirror of OnStayOver: here actor stays at target's home, so the time stamp is written to
    /// actor's side of the relationship. If target is away from its home lot, only target is sent
    /// home, and actor and the visit situation are left untouched. Otherwise, the visit in which
    /// actor is the guest is flagged. The notice is shown in both branches.
    /// </summary>
    public static void OnAskToStayOverAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
    {
    Relationship relationship = Relationship.Get(actor, target, false);
    if (relationship != null)
    {
    if (relationship.SimDescriptionA == actor.SimDescription)
    {
    relationship.mWhenAllowedToStayOverSimA = SimClock.CurrentTime();
    }
    else
    {
    relationship.mWhenAllowedToStayOverSimB = SimClock.CurrentTime();
    }
    }
    actor.GreetSimOnLot(target.LotHome);
    if (target.LotCurrent != target.LotHome)
    {
    target.InteractionQueue.AddNext(GoHome.Singleton.CreateInstance(target.LotHome, target, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true));
    }
    else
    {
    VisitSituation situation = VisitSituation.FindVisitSituationInvolvingGuest(actor);
    if (situation != null)
    {
    situation.AllowedToStayOver = true;
    GroupingSituation sim = target.GetSituationOfType<GroupingSituation>();
    if ((sim != null) && (sim.RomanticGrouping && sim.AreBothSimsInDate(actor, target)))
    {
    GroupingSituation.RemoveSimFromGroupSituation(target, GroupingSituation.LeavingReasons.AskToStayOver);
    }
    }
    }
    if (actor.IsSelectable)
    {
    StyledNotification.Format format = new StyledNotification.Format(Sims3.Gameplay.Socializing.SocialCallback.LocalizeString("PCStayOver", new object[0]), target.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
    StyledNotification.Show(format);
    }
    }
    
    public static void OnAskToStayOverRejected(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
    {
    if (actor.IsSelectable)
    {
    StyledNotification.Format format = new StyledNotification.Format(Sims3.Gameplay.Socializing.SocialCallback.LocalizeString("PCStayOverRejected", new object[0]), target.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
    StyledNotification.Show(format);
    }
    }
    
    /// <summary>
    /// Relationship.Get with true creates the relationship if it is missing, so recording the
    /// proposer cannot hit null. The engaged notice goes to actor if selectable, otherwise to
    /// target with the arguments swapped, so the viewer's own Sim is listed first.
    /// </summary>
    public static void OnMarriageProposalAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
    {
    Relationship relationship = Relationship.Get(actor, target, true);
    relationship.ProposerDesc = actor.SimDescription;
    if (actor.IsSelectable)
    {
    actor.ShowTNSIfSelectable(SocialCallback.LocalizeString("Engaged", new object[] {
    actor,
    target}), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, actor.ObjectId);
    }
    else if (target.IsSelectable)
    {
    target.ShowTNSIfSelectable(SocialCallback.LocalizeString("Engaged", new object[] {
    target,
    actor}), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, target.ObjectId);
    }
    // The sting and the joyful crying run whether or not either notice was shown.
    actor.Play3dStingIfSelectable("sting_propose");
    Sims3.Gameplay.Socializing.SocialCallback.PlayJoyfulCrying(actor, target, interaction, topic, i);
    }
    
    /// <summary>
    /// Has an empty body, so the propose interaction gets no begin-time setup.
    /// </summary>
    public static void BeginPropose(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
    {
    }
    
    /// <summary>
    /// The arch effect cannot be hooked yet, so WeddingArchStateSetup is set to run once the state
    /// machine exists. The ring-exchange event is then sent once from each Sim's side.
    /// </summary>
    public static void BeginMarriage(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
    {
    actor.Play3dStingIfSelectable("sting_wedding");
    SocialInteractionA ii = i as SocialInteractionA;
    ii.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(SocialCallback.WeddingArchStateSetup);
    EventTracker.SendEvent(EventTypeId.kExchangedRings, actor as IActor, target);
    EventTracker.SendEvent(EventTypeId.kExchangedRings, target as IActor, actor);
    }
    
    /// <summary>
    /// Acts only when the actor is in a WeddingCeremony situation. It registers a one-shot handler
    /// for script event 101 that calls the ceremony's arch effect.
    /// </summary>
    public static void WeddingArchStateSetup(SocialInteractionA ii)
    {
    WeddingCeremony ceremony = ii.Actor.GetSituationOfType<WeddingCeremony>();
    if (ceremony != null)
    {
    ii.mCurrentStateMachine.AddOneShotScriptEventHandler(101, new SacsEventHandler(ceremony.CallWeddingArchEffect));
    }
    }
    
    /// <summary>
    /// Does nothing unless CanGetMarriedNow passes. When the Sims belong to different households,
    /// it also stops if a move is in progress or town editing is not valid for the active
    /// household's lot. This matters because OnMoveInWith, called near the end, shows a moving
    /// dialog in that case.
    /// </summary>
    public static void OnMarried(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
    {
    GreyedOutTooltipCallback callback = null;
    if (!SocialTest.CanGetMarriedNow(actor, target, false, ref callback))
    {
    return;
    }
    string reason = null;
    if (actor.Household != target.Household)
    {
    if (MovingSituation.MovingInProgress || (Household.ActiveHousehold != null && !InWorldSubState.IsEditTownValid(Household.ActiveHousehold.LotHome, ref reason)))
    {
    return;
    }
    }
    // Both Sims get JustMarried, but only actor's buff instance schedules the gift alarm.
    // NewlyEngaged and ParentsBlessing are cleared from both.
    BuffManager actorBuffManager = actor.BuffManager;
    BuffManager targetBuffManager = target.BuffManager;
    actorBuffManager.AddElement(BuffNames.JustMarried, Origin.FromSocialization);
    BuffJustMarried.BuffInstanceJustMarried element = actorBuffManager.GetElement(BuffNames.JustMarried) as BuffJustMarried.BuffInstanceJustMarried;
    if (element != null)
    {
    element.CreateGiftAlarm(actorBuffManager);
    }
    actorBuffManager.RemoveElement(BuffNames.NewlyEngaged);
    actorBuffManager.RemoveElement(BuffNames.ParentsBlessing);
    targetBuffManager.AddElement(BuffNames.JustMarried, Origin.FromSocialization);
    targetBuffManager.RemoveElement(BuffNames.NewlyEngaged);
    targetBuffManager.RemoveElement(BuffNames.ParentsBlessing);
    ActiveTopic.AddToSim(actor, "Wedding");
    ActiveTopic.AddToSim(target, "Wedding");
    // a is the Sim whose last name is kept and b is the one who takes it. A playable Sim wins over
    // an NPC. Otherwise the proposer is used if it is instantiated, and failing that a coin flip
    // decides. For example, if both Sims are playable and target proposed, then a = target and b =
    // actor.
    Sim a;
    Sim b;
    Relationship relationship = Relationship.Get(actor, target, true);
    // Any Divorce bit is cleared before Marry is set, so the long-term record no longer shows the
    // pair as divorced.
    relationship.LTR.RemoveInteractionBit(LongTermRelationship.InteractionBits.Divorce);
    relationship.LTR.AddInteractionBit(LongTermRelationship.InteractionBits.Marry);
    if (actor.IsNPC && !(target.IsNPC))
    {
    a = target;
    b = actor;
    }
    else if (!(actor.IsNPC) && target.IsNPC)
    {
    a = actor;
    b = target;
    }
    else
    {
    SimDescription proposerDesc = relationship.ProposerDesc;
    a = (proposerDesc == null) ? null : proposerDesc.CreatedSim;
    if (a == null)
    {
    if (RandomUtil.CoinFlip())
    {
    a = actor;
    }
    else
    {
    a = target;
    }
    }
    b = target;
    if (a == target)
    {
    b = actor;
    }
    }
    // Uses the resolved pair order rather than actor and target.
    GiveDaysOffIfRequired(a, b);
    MidlifeCrisisManager.OnBecameMarried(actor.SimDescription, target.SimDescription);
    relationship.SetMarriedInGame();
    // Only with seasons enabled, the anniversary records the current season and day count, copies
    // the relationship's A/B order, and starts its alarm.
    if (SeasonsManager.Enabled)
    {
    relationship.WeddingAnniversary = new WeddingAnniversary(SeasonsManager.CurrentSeason, (int)SeasonsManager.DaysElapsed);
    relationship.WeddingAnniversary.SimA = relationship.SimDescriptionA;
    relationship.WeddingAnniversary.SimB = relationship.SimDescriptionB;
    relationship.WeddingAnniversary.CreateAlarm();
    }
    // b's instantiated children aged teen or younger take the new last name too. Children without
    // a created Sim keep theirs.
    b.SimDescription.LastName = a.SimDescription.LastName;
    foreach (Genealogy genealogy in b.Genealogy.Children)
    {
    SimDescription description2 = genealogy.SimDescription;
    if (((description2 != null) && description2.TeenOrBelow) && (description2.CreatedSim != null))
    {
    description2.LastName = a.SimDescription.LastName;
    }
    }
    // Genealogy is linked before the move-in step. Each Sim's service is then ended, and
    // MissedWedding is removed last.
    actor.Genealogy.Marry(target.Genealogy);
    OnMoveInWith(actor, target, interaction, topic, i);
    EndServiceForActor(actor);
    EndServiceForActor(target);
    actorBuffManager.RemoveElement(BuffNames.MissedWedding);
    targetBuffManager.RemoveElement(BuffNames.MissedWedding);
    }
    
    /// <summary>
    /// Grants wedding time off to both Sims, unless a is already in a WeddingParty situation.
    /// </summary>
    private static void GiveDaysOffIfRequired(Sim a, Sim b)
    {
    if (a.GetSituationOfType<WeddingParty>() != null)
    {
    return;
    }
    WeddingParty.GiveTimeOffToWedding(a, b);
    }
    
    /// <summary>
    /// Shows a notice only when actor has a partner. The format lists target as speaker, actor as
    /// subject, and the gender flags of actor and partner for the text.
    /// </summary>
    public static void OnAskForHandRejected(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance ii)
    {
    SimDescription partner = actor.Partner;
    if (partner != null)
    {
    NotificationSystem.Format format = new NotificationSystem.Format
    {
    mActor = target,
    mTarget = actor,
    mIsTextFemale = new bool[] { actor.SimDescription.IsFemale, partner.IsFemale }
    };
    actor.ShowTNSIfSelectable(format, TNSNames.AskForHandReject, new object[] { actor, partner });
    }
    }
    
    /// <summary>
    /// Actor always gets ParentsBlessing, even without a partner. With a partner, the partner gets
    /// the buff only if instantiated, and the relationship gains HaveParentsBlessed. OnMarried
    /// later removes this buff from both spouses.
    /// </summary>
    public static void OnAskForHandAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance ii)
    {
    SimDescription partner = actor.Partner;
    actor.BuffManager.AddElement(BuffNames.ParentsBlessing, Origin.FromSocialization);
    if (partner != null)
    {
    NotificationSystem.Format format = new NotificationSystem.Format
    {
    mActor = target,
    mTarget = actor,
    mIsTextFemale = new bool[] { actor.SimDescription.IsFemale, partner.IsFemale }
    };
    actor.ShowTNSIfSelectable(format, TNSNames.AskForHandAccept, new object[] { actor, partner });
    if (partner.CreatedSim != null)
    {
    partner.CreatedSim.BuffManager.AddElement(BuffNames.ParentsBlessing, Origin.FromSocialization);
    }
    Relationship relationship = Relationship.Get(actor.SimDescription, partner, false);
    relationship.LTR.AddInteractionBit(LongTermRelationship.InteractionBits.HaveParentsBlessed);
    }
    }
    
    /// <summary>
    /// Turns meta autonomy back on and ends any service role the Sim holds.
    /// </summary>
    private static void EndServiceForActor(Sim actor)
    {
    if ((actor != null) && (actor.Autonomy != null))
    {
    actor.Autonomy.AllowedToRunMetaAutonomy = true;
    }
    if (actor.Service != null)
    {
    actor.Service.EndService(actor.SimDescription);
    }
    }
    
    /// <summary>
    /// Only a SocialInteractionA gets the greet setup callback; other instance types are left
    /// unchanged.
    /// </summary>
    public static void BeforeGreet(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
    {
    SocialInteractionA ii = i as SocialInteractionA;
    if (ii != null)
    {
    ii.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(SocialCallback.AssignGreetParams);
    }
    }
    
    /// <summary>
    /// Picks one greet animation per Sim. type is actor's and feeds x, while type2 is target's and
    /// feeds y, as the single-culture bow branch shows. Rules are tried in order, and flag stops
    /// later rules once a choice is made. The order is: carrying a child or holding an umbrella
    /// gives a kiss; then the culture rules; then the Proper-trait rule; and a handshake is the
    /// fallback.
    /// </summary>
    public static void AssignGreetParams(SocialInteractionA ii)
    {
    bool flag = false;
    Sim actor = ii.Actor;
    Sim target = ii.Target;
    GreetType type = GreetType.kGreetTypeHandshake;
    GreetType type2 = GreetType.kGreetTypeHandshake;
    if ((actor.CarryingChildPosture != null) || (target.CarryingChildPosture != null))
    {
    type = GreetType.kGreetTypeKiss;
    type2 = GreetType.kGreetTypeKiss;
    flag = true;
    }
    if (actor.Posture.Satisfies(CommodityKind.HoldingUmbrella, null) || target.Posture.Satisfies(CommodityKind.HoldingUmbrella, null))
    {
    type = GreetType.kGreetTypeKiss;
    type2 = GreetType.kGreetTypeKiss;
    flag = true;
    }
    if (!flag && GameUtils.IsInstalled(ProductVersion.EP1))
    {
    bool flag2;
    bool flag3;
    // The relationship is created if it is missing, and its liking is compared with the bow and
    // double-cheek thresholds.
    Relationship relationship = Relationship.Get(actor, target, true);
    if (relationship.LTR.Liking >= SocialComponent.kBowGreetAtLikingValue)
    {
    flag2 = actor.HasTrait(TraitNames.CultureChina);
    flag3 = target.HasTrait(TraitNames.CultureChina);
    // In the China world, or when both Sims have the trait, both bow. When only one has it, a
    // random chance lets that Sim bow while the other gets a kiss. If the chance fails, nothing is
    // chosen and later rules apply.
    if (((GameUtils.GetCurrentWorld() == WorldName.China) || (flag2 && flag3)))
    {
    type = GreetType.kGreetTypeBow;
    type2 = GreetType.kGreetTypeBow;
    flag = true;
    }
    else if (flag2 || flag3)
    {
    if (RandomUtil.RandomChance01(SocialComponent.kChanceOfBowIfOnly1Sim))
    {
    if (flag2)
    {
    type = GreetType.kGreetTypeBow;
    type2 = GreetType.kGreetTypeKiss;
    flag = true;
    }
    else
    {
    type = GreetType.kGreetTypeKiss;
    type2 = GreetType.kGreetTypeBow;
    flag = true;
    }
    }
    }
    }
    // The France rules need both Sims to be teen or older and no bow chosen. The same trait checks
    // are reused with the France trait.
    if ((!flag && actor.SimDescription.TeenOrAbove) && (target.SimDescription.TeenOrAbove))
    {
    flag2 = actor.HasTrait(TraitNames.CultureFrance);
    flag3 = target.HasTrait(TraitNames.CultureFrance);
    if (relationship.LTR.Liking >= SocialComponent.kDoubleCheekKissGreetAtLikingValue)
    {
    // Above the liking threshold, the France world or two French Sims give a double-cheek kiss, or
    // by chance a fast handshake. With one French Sim, a chance roll gives a double-cheek kiss,
    // itself possibly the awkward variant, and a failed roll gives a fast handshake.
    if (((GameUtils.GetCurrentWorld() == WorldName.France) || (flag2 && flag3)))
    {
    if (RandomUtil.RandomChance01(SocialComponent.kChanceOfFastHandshakeOverKiss))
    {
    type = GreetType.kGreetTypeFastHandshake;
    type2 = GreetType.kGreetTypeFastHandshake;
    }
    else
    {
    type = GreetType.kGreetTypeDoubleCheekKiss;
    type2 = GreetType.kGreetTypeDoubleCheekKiss;
    }
    flag = true;
    }
    else if (flag2 || flag3)
    {
    if (RandomUtil.RandomChance01(SocialComponent.kChanceOfDoubleCheekKissIfOnly1Sim))
    {
    if (RandomUtil.RandomChance01(SocialComponent.kChanceOfAwkwardDoubleCheekKiss))
    {
    type = GreetType.kGreetTypeAwkwardDoubleCheekKiss;
    type2 = GreetType.kGreetTypeAwkwardDoubleCheekKiss;
    }
    else
    {
    type = GreetType.kGreetTypeDoubleCheekKiss;
    type2 = GreetType.kGreetTypeDoubleCheekKiss;
    }
    }
    else
    {
    type = GreetType.kGreetTypeFastHandshake;
    type2 = GreetType.kGreetTypeFastHandshake;
    }
    flag = true;
    }
    }
    else if ((GameUtils.GetCurrentWorld() == WorldName.France) || (flag2 && flag3))
    {
    type = GreetType.kGreetTypeFastHandshake;
    type2 = GreetType.kGreetTypeFastHandshake;
    flag = true;
    }
    }
    }
    // A Proper actor curtsies if female and bows otherwise. This applies only when that trait is
    // valid for target's age and species.
    if (((!flag && GameUtils.IsInstalled(ProductVersion.EP10)) && actor.HasTrait(TraitNames.Proper)) && TraitManager.GetTraitFromDictionary(TraitNames.Proper).TraitValidForAgeSpecies(target.SimDescription.GetCASAGSAvailabilityFlags()))
    {
    if (actor.IsFemale)
    {
    type = GreetType.kGreetTypeAlternateCuratsy;
    type2 = GreetType.kGreetTypeAlternateCuratsy;
    }
    else
    {
    type = GreetType.kGreetTypeAlternateBow;
    type2 = GreetType.kGreetTypeAlternateBow;
    }
    flag = true;
    }
    if (!flag)
    {
    type = GreetType.kGreetTypeHandshake;
    type2 = GreetType.kGreetTypeHandshake;
    flag = true;
    }
    ii.SetParameter("x:GreetType", type);
    ii.SetParameter("y:GreetType", type2);
    }
    
    /// <summary>
    /// flag is true only when both Sims are female and selects the gendered text variant. In the
    /// same household, an NPC roommate becomes selectable when the other Sim is selectable.
    /// </summary>
    public static void OnMoveInWith(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
    {
    bool flag = actor.IsFemale && target.IsFemale;
    if (actor.Household == target.Household)
    {
    if (actor.IsSelectable && Household.RoommateManager.IsNPCRoommate(target))
    {
    Household.RoommateManager.MakeRoommateSelectable(target.SimDescription);
    }
    if (target.IsSelectable && Household.RoommateManager.IsNPCRoommate(actor))
    {
    Household.RoommateManager.MakeRoommateSelectable(actor.SimDescription);
    }
    actor.ShowTNSIfSelectable(SocialCallback.LocalizeString(flag, "MarriedSameHousehold", new object[] {
    actor,
    target}), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, actor.ObjectId);
    }
    else
    {
    // With different households, a random gift amount is drawn from the two-element range table.
    // The moving dialog appears only if either Sim is selectable, but the funds go to actor either
    // way.
    int amount = RandomUtil.GetInt(MovingSituation.kMarriageGiftAndTaxBenefits[0], MovingSituation.kMarriageGiftAndTaxBenefits[1]);
    if (actor.IsSelectable || target.IsSelectable)
    {
    MovingDialog.Show(new GameplayMovingModel(actor, target));
    }
    actor.ModifyFunds(amount);
    actor.ShowTNSIfSelectable(SocialCallback.LocalizeString(flag, "MarriedDifferentHouseholds", new object[] {
    amount,
    actor,
    target}), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, actor.ObjectId);
    }
    }
    
    /// <summary>
    /// Guests are every other Sim on actor's current lot that can react. The preferred arch comes
    /// from the definition only for GetMarriedUsingArch and stays null otherwise. The new ceremony
    /// object is not kept here.
    /// </summary>
    public static void OnGettingMarried(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
    {
    List<Sim> guests = new List<Sim>();
    foreach (Sim sim in actor.LotCurrent.GetSims())
    {
    if (((sim != actor) && (sim != target)) && sim.CanIndividualSimReact)
    {
    guests.Add(sim);
    }
    }
    WeddingCeremony.GetMarriedUsingArch.Definition definition = i.InteractionDefinition as WeddingCeremony.GetMarriedUsingArch.Definition;
    IWeddingArch preferredWeddingArch = null;
    if (definition != null)
    {
    preferredWeddingArch = definition.PreferredWeddingArch;
    }
    new WeddingCeremony(actor, target, guests, actor.LotCurrent, preferredWeddingArch);
    }
    
    /// <summary>
    /// Passes actor and target through unchanged, with remove false.
    /// </summary>
    public static void OnGetTattooAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
    {
    Sims3.Gameplay.Socializing.SocialCallback.OnGiveOrGetTattooAccepted(actor, target, interaction, topic, i, false);
    }
    
    /// <summary>
    /// Swaps the two Sims before delegating, so the shared method gets them in the reverse order of
    /// the get-tattoo case.
    /// </summary>
    public static void OnGiveTattooAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
    {
    Sims3.Gameplay.Socializing.SocialCallback.OnGiveOrGetTattooAccepted(target, actor, interaction, topic, i, false);
    }
    
    /// <summary>
    /// Uses the get-tattoo ordering with remove set to true.
    /// </summary>
    public static void OnGetTattooRemovedAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
    {
    Sims3.Gameplay.Socializing.SocialCallback.OnGiveOrGetTattooAccepted(actor, target, interaction, topic, i, true);
    }
    
    /// <summary>
    /// Does nothing for cancelled or rejected interactions. The instance is cast to
    /// TattooSocialInteraction to read its chair.
    /// </summary>
    public static void OnGiveOrGetTattooAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i, bool remove)
    {
    if (!i.Cancelled && !i.IsRejected)
    {
    ITattooChair tattooChair = ((TattooSocialInteraction)i).TattooChair;
    // A missing or destroyed chair is replaced by the closest tattoo chair to actor. If none is
    // found, no interactions are pushed.
    if ((tattooChair == null) || tattooChair.HasBeenDestroyed)
    {
    tattooChair = GlobalFunctions.GetClosestObject<ITattooChair>(actor, true, true, null, null);
    }
    if (tattooChair != null)
    {
    // The linked interactions copy the original instance's priority, autonomy, cancel and must-run
    // settings.
    tattooChair.PushLinkedTattooInteractions(actor, target, i.GetPriority(), i.Autonomous, i.CancellableByPlayer, i.MustRun, remove);
    }
    }
    }
    
    /// <summary>
    /// Each Sim with the OverEmotional trait plays joyous crying after the interaction; the other
    /// Sim is unaffected.
    /// </summary>
    public static void PlayJoyfulCrying(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
    {
    if (actor.HasTrait(TraitNames.OverEmotional))
    {
    actor.PlayReaction(ReactionTypes.JoyousCrying, ReactionSpeed.AfterInteraction);
    }
    if (target.HasTrait(TraitNames.OverEmotional))
    {
    target.PlayReaction(ReactionTypes.JoyousCrying, ReactionSpeed.AfterInteraction);
    }
    }
    
    /// <summary>
    /// Leaves the job only when actor has an occupation and the confirmation dialog returns true. A
    /// Sim with no occupation never sees the dialog.
    /// </summary>
    public static void QuitsWork(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
    {
    Occupation occupation = actor.Occupation;
    if (occupation != null && TwoButtonDialog.Show(Localization.LocalizeString(actor.IsFemale, "Gameplay/Careers/QuitJobInRabbitHole:QuitJob?", new object[] {}), Localization.LocalizeString(actor.IsFemale, "Gameplay/Careers/QuitJobInRabbitHole:Quit", new object[] {}), Localization.LocalizeString(actor.IsFemale, "Gameplay/Careers/QuitJobInRabbitHole:Cancel", new object[] {})))
    {
    occupation.LeaveJob(Career.LeaveJobReason.kQuit);
    }
    }
    }
}
