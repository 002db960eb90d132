/*
 * Represents a grave or urn that holds a dead sim's SimDescription and runs that sim's ghost cycle
 * through one shared alarm handle. Creation starts an idle alarm, which hands over to a daily
 * spawn alarm; a spawn that passes its roll calls GhostSpawn, and a return-to-grave alarm is then
 * hung on the ghost itself. Export and import write the dead description and a few tagged values,
 * and import matches the stored description against the owning sim or a live actor with the same
 * id before restarting the right alarm. The remaining overrides choose the plaque material from
 * the death type, decide hand-tool pickup, and release the dead description, its effects and any
 * world-builder sims on dispose.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Objects
{
    public abstract partial class Urnstone : GameObject, IGraveyardObject, IUrnstone, GameObject.IDoNotDuplicateOnClone, ICanHasTombObjectComponent, IHasWorldBuilderData, Sim.GiveGift.IGiveGiftCustomTest, INonPurgeableFromNPCInventory
    {
        /// <summary>
        /// Keys for the property stream used by ExportContent and ImportUrnstone; a value only
        /// round-trips if both sides use the same key, and a read under a key that was never
        /// written falls back to the default given at the read.
        /// </summary>
        private const uint kDeadSimDescriptionKey = 101849705u;
        private const uint kMinuteOfDeathKey = 101850161u;
        private const uint kOriginalHouseholdKey = 101850162u;
        private const uint kPlayerMoveable = 131746085u;
        private const uint kAlwaysTombstoneInTombRoom = 147443372u;
        private const uint kPlaqueOverride = 147443380u;
        private const uint kEpitaph = 151423780u;
        /// <summary>
        /// Object name under which SaveWorldBuilderData and LoadWorldBuilderData store per-object
        /// values, together with ObjectId.
        /// </summary>
        private const string kWorldBuilderDataName = "Urnstone";

        private VisualEffect mDeathEffect;
        private VisualEffect mMummysCurseNeck;
        private VisualEffect mMummysCurseSpine;
        private VisualEffect mMummysCursePelvis;
        private VisualEffect mElectrocutionLeftBellyBack;
        private VisualEffect mElectrocutionLeftBack;
        private VisualEffect mElectrocutionLeftBreast;
        private VisualEffect mElectrocutionLeftBellyFront;
        private VisualEffect mElectrocutionLeftBelly;
        private VisualEffect mElectrocutionLeftBackLower;
        private VisualEffect mElectrocutionLeftTorsoSideBack;
        private VisualEffect mElectrocutionRightBellyBack;
        private VisualEffect mElectrocutionRightBack;
        private VisualEffect mElectrocutionRightBreast;
        private VisualEffect mElectrocutionRightBellyFront;
        private VisualEffect mElectrocutionRightBelly;
        private VisualEffect mElectrocutionRightBackLower;
        private VisualEffect mElectrocutionRightTorsoSideBack;
        private ReactionBroadcaster mHeartBrokenBroadcaster;
        private VisualEffect mGraveFog;
        /// <summary>
        /// Null means the stone holds no dead sim, and many methods branch on it: Dispose then
        /// removes world-builder-death sims instead, pickup defers to the base check, and the
        /// tooltip falls back to the base text.
        /// </summary>
        public SimDescription DeadSimsDescription;
        /// <summary>
        /// Resolved lazily by OriginalHousehold; import defaults it to 0 when the key is absent.
        /// </summary>
        public ulong mOriginalHouseholdId;
        /// <summary>
        /// Minutes past the hour of death, added as a fraction of an hour to the spawn time in
        /// CreateAlarmSpawnGhost; it is exported and imported only alongside a dead description.
        /// </summary>
        public int MinuteOfDeath;
        private DateAndTime mTimeOfDeath;
        private bool mPlayerMoveable;
        private bool mPlacedInGraveyard;
        /// <summary>
        /// Hour of day, kept in 0 to 23 by the modulo in OnCreation.
        /// </summary>
        private int mGhostSpawnHour;
        private bool mAlwaysTombstoneInTombRoom;
        /// <summary>
        /// Anything other than None takes priority over the dead sim's own death style when
        /// UpdateMaterialState picks the plaque.
        /// </summary>
        private SimDescription.DeathType mPlaqueOverride;
        private bool mHasBeenAppeased;
        private ulong mSimDescId;
        private VisualEffect mFutureLightEffect;

        /// <summary>
        /// One handle shared by the idle, spawn and return-to-grave alarms; each Create method
        /// removes the pending alarm first, so at most one of them is tracked at a time.
        /// </summary>
        private AlarmHandle mGhostAlarm = AlarmHandle.kInvalidHandle;
        private string mEpitaph = "";
        public bool CanBecomePlayable = true;
        /// <summary>
        /// Cleared by the owner-aware ImportContent so the base-level ImportContent override does
        /// not run ImportUrnstone a second time without the owner.
        /// </summary>
        private bool UseImportUrnstone = true;

        protected abstract ReactionBroadcasterParams ReactToGhostBroadcastParams
        {
            get;
        }

        /// <summary>
        /// Uses int.MaxValue as a "nothing chosen yet" marker and returns it unchanged for a human.
        /// For a dead cat with a CatPerson mourner the preferred-pet strength is used; for a dead
        /// cat with an AnimalLover mourner who is not a CatPerson, the animal-lover strength; for
        /// any other non-human with no match, the plain pet strength. Dog and LittleDog share the
        /// DogPerson check.
        /// </summary>
        public static int CalculateMourningMoodStrength(Sim mourner, SimDescription dead)
        {
            int num = int.MaxValue;
            switch (dead.Species)
            {
                case CASAgeGenderFlags.Cat:
                    if (mourner.HasTrait(TraitNames.CatPerson))
                        num = TraitTuning.kMourningMoodStrengthWhenPreferredPetDies;
                    break;
                case CASAgeGenderFlags.Dog:
                case CASAgeGenderFlags.LittleDog:
                    if (mourner.HasTrait(TraitNames.DogPerson))
                        num = TraitTuning.kMourningMoodStrengthWhenPreferredPetDies;
                    break;
                case CASAgeGenderFlags.Horse:
                    if (mourner.HasTrait(TraitNames.Equestrian))
                        num = TraitTuning.kMourningMoodStrengthWhenPreferredPetDies;
                    break;
            }
            if (num == int.MaxValue && dead.Species != CASAgeGenderFlags.Human)
            {
                if (mourner.HasTrait(TraitNames.AnimalLover))
                {
                    num = TraitTuning.kMourningMoodStrengthWhenPetDiesAndSimIsAnimalLover;
                }
                else
                {
                    num = TraitTuning.kMourningMoodStrengthWhenAPetDies;
                }
            }
            return num;
        }

        /// <summary>
        /// Builds the key as sLocalizationKey + ":" + name; the overload below also passes the
        /// gender flag for gendered strings.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(Urnstone.sLocalizationKey + ":" + name, parameters);
        }

        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, Urnstone.sLocalizationKey + ":" + name, parameters);
        }

        SimDescription IUrnstone.DeadSimsDescription
        {
            get
            {
                return DeadSimsDescription;
            }
        }

        /// <summary>
        /// Falls back to Household.NpcHousehold when the stored id doesn't resolve, for example
        /// when it is 0 or the household no longer exists.
        /// </summary>
        public Household OriginalHousehold
        {
            get
            {
                Household household = Household.Find(this.mOriginalHouseholdId);
                if (household == null)
                {
                    household = Household.NpcHousehold;
                }
                return household;
            }
        }

        public bool PlayerMoveable
        {
            get
            {
                return this.mPlayerMoveable;
            }
            set
            {
                this.mPlayerMoveable = value;
            }
        }

        /// <summary>
        /// Non-null exactly when the dead sim's description has a created sim, i.e. the ghost is
        /// out; stealing, pickup and spawning all check this.
        /// </summary>
        public Sim MyGhost
        {
            get
            {
                if (DeadSimsDescription == null)
                {
                    return null;
                }
                return DeadSimsDescription.CreatedSim;
            }
        }

        public static float LifetimeHappinessWealthyTombstone
        {
            get
            {
                return Urnstone.kLifetimeHappinessWealthyTombstone;
            }
        }

        public static float LifetimeHappinessPoorTombstone
        {
            get
            {
                return Urnstone.kLifetimeHappinessPoorTombstone;
            }
        }

        public Urnstone()
        {
        }

        /// <summary>
        /// The idle alarm is started before the time of death is stamped and the spawn hour is
        /// drawn. For example, with a start hour of 22 and a variant of 4, a draw of 25 becomes
        /// hour 1 after the modulo.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();
            CreateAlarmRequiredIdle();
            mTimeOfDeath = SimClock.CurrentTime();
            mGhostSpawnHour = RandomUtil.GetInt(kGhostSpawnStartHour, (kGhostSpawnStartHour + kGhostSpawnHourVariant)) % 24;
        }

        /// <summary>
        /// The item component lets the stone go into sim and mausoleum inventories; world and
        /// inventory interactions are registered separately, and reanimation is added only when
        /// IsInstalled reports that version present.
        /// </summary>
        public override void OnStartup()
        {
            AddComponent<UrnstoneItemComponent>(new List<Type> { typeof(Sim), typeof(IMausoleum) });
            AddFlags(GameObject.FlagField.DoesNotStack);
            AddInteraction(ReturnToGrave.Singleton);
            AddInteraction(Engrave.Singleton);
            AddInteraction(ReadEpitaph.Singleton);
            AddInteraction(Mourn.Singleton);
            AddInteraction(PickUpGrave.Singleton);
            AddInteraction(AppeaseGhost.Singleton);
            AddInventoryInteraction(Engrave.Singleton);
            AddInventoryInteraction(ReadEpitaph.Singleton);
            AddInventoryInteraction(PlaceGrave.Singleton);
            AddInventoryInteraction(ReturnToGrave.Singleton);
            if (GameUtils.IsInstalled(ProductVersion.EP7))
            {
                AddInteraction(MagicWand.CastReanimate.Singleton);
            }
        }

        /// <summary>
        /// Summon and Unsummon are offered only when the edit-in-game switch is available.
        /// </summary>
        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(DEBUG_RiseFromGrave.Singleton);
            debugInteractions.Add(DEBUG_SpawnGhost.Singleton);
            debugInteractions.Add(DEBUG_CreatePlayableGhost.Singleton);
            debugInteractions.Add(DEBUG_WorldBuilderDeath.Singleton);
            if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
            {
                debugInteractions.Add(Summon.Singleton);
                debugInteractions.Add(Unsummon.Singleton);
            }
        }

        protected override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
        {
            buildBuyInteractions.Add(ToggleTombRoomBehavior.Singleton);
            buildBuyInteractions.Add(OverrideTombstonePlaque.Singleton);
            base.AddBuildBuyInteractions(buildBuyInteractions);
        }

        /// <summary>
        /// Order of precedence: a Frankenstein dead sim always gets its own plaque; otherwise the
        /// plaque override is used, then the dead sim's death style. For example, an override of
        /// Meteor on a drowned sim gives the meteor plaque, and with no override it gives the
        /// drowning one. None, including an empty stone, hits the default and gets the fire plaque,
        /// while both pet old-age types leave the current material untouched.
        /// </summary>
        private void UpdateMaterialState()
        {
            SimDescription.DeathType deathType = SimDescription.DeathType.None;
            if (mPlaqueOverride != SimDescription.DeathType.None)
            {
                deathType = mPlaqueOverride;
            }
            else if (DeadSimsDescription != null)
            {
                deathType = DeadSimsDescription.DeathStyle;
            }
            if (DeadSimsDescription != null && DeadSimsDescription.IsFrankenstein)
            {
                SetMaterial("tombstonePlackFrankensim");
            }
            else
            {
                SimDescription.DeathType deathType2 = deathType;
                switch (deathType2)
                {
                    case SimDescription.DeathType.Burn:
                        SetMaterial("tombstonePlackFire");
                        break;
                    case SimDescription.DeathType.Drown:
                    case SimDescription.DeathType.ScubaDrown:
                        SetMaterial("tombstonePlackDrowning");
                        break;
                    case SimDescription.DeathType.Electrocution:
                        SetMaterial("tombstonePlackElectrocution");
                        break;
                    case SimDescription.DeathType.OldAge:
                        SetMaterial("tombstonePlackOldAge");
                        break;
                    case SimDescription.DeathType.Starve:
                        SetMaterial("tombstonePlackHunger");
                        break;
                    case SimDescription.DeathType.MummyCurse:
                        SetMaterial("tombstonePlackMummy");
                        break;
                    case SimDescription.DeathType.Meteor:
                        SetMaterial("tombstonePlackMeteor");
                        break;
                    case SimDescription.DeathType.Thirst:
                        SetMaterial("tombstonePlackVampire");
                        break;
                    case SimDescription.DeathType.HumanStatue:
                        SetMaterial("tombstonePlackBurriedAlive");
                        break;
                    case SimDescription.DeathType.Transmuted:
                        SetMaterial("tombstonePlackAlchemy");
                        break;
                    case SimDescription.DeathType.HauntingCurse:
                        SetMaterial("tombstonePlackHaunted");
                        break;
                    case SimDescription.DeathType.JellyBeanDeath:
                        SetMaterial("tombstonePlackMagicJellyBean");
                        break;
                    case SimDescription.DeathType.Freeze:
                        SetMaterial("tombstonePlackFrozen");
                        break;
                    case SimDescription.DeathType.BluntForceTrauma:
                        SetMaterial("tombstoneBluntForceTrauma");
                        break;
                    case SimDescription.DeathType.Ranting:
                        SetMaterial("tombstoneRanting");
                        break;
                    case SimDescription.DeathType.Shark:
                        SetMaterial("tombstonePlackShark");
                        break;
                    case SimDescription.DeathType.MermaidDehydrated:
                        SetMaterial("tombstonePlackDehydration");
                        break;
                    case SimDescription.DeathType.Jetpack:
                        SetMaterial("tombstoneJetpack");
                        break;
                    case SimDescription.DeathType.Causality:
                        SetMaterial("tombstoneCausality");
                        break;
                    case SimDescription.DeathType.PetOldAgeGood:
                    case SimDescription.DeathType.PetOldAgeBad:
                        break;
                    default:
                        SetMaterial("tombstonePlackFire");
                        break;
                }
            }
        }

        /// <summary>
        /// Before the base reset, a stone standing on, or owned by, the active household's home lot
        /// becomes player-moveable; with no active household nothing changes.
        /// </summary>
        protected override void DoReset(GameObject.ResetInformation resetInformation)
        {
            Household activeHousehold = Household.ActiveHousehold;
            if (activeHousehold != null)
            {
                if (LotCurrent == activeHousehold.LotHome || GetOwnerLot() == activeHousehold.LotHome)
                {
                    this.mPlayerMoveable = true;
                }
            }
            base.DoReset(resetInformation);
        }

        /// <summary>
        /// Registers the Mourn trigger with the tomb component so mourning can be driven from it.
        /// </summary>
        public void OnAddTombObjectComponent(ITombObjectComponent tombObjectComponent)
        {
            tombObjectComponent.RegisterTrigger(Trigger.Mourn);
        }

        /// <summary>
        /// The dead description goes into a child stream that is committed only if its own export
        /// succeeds, and cancelled otherwise. MinuteOfDeath is written only when a description
        /// exists, and the other fields always are. The return value reflects only the base export,
        /// not the child's outcome.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool result = base.ExportContent(resKeyTable, objIdTable, writer);
            if (DeadSimsDescription != null)
            {
                IPropertyStreamWriter propertyStreamWriter = writer.CreateChild(kDeadSimDescriptionKey);
                if (DeadSimsDescription.ExportContent(resKeyTable, objIdTable, propertyStreamWriter))
                {
                    writer.CommitChild();
                }
                else
                {
                    writer.CancelChild(kDeadSimDescriptionKey);
                }
                writer.WriteInt32(kMinuteOfDeathKey, MinuteOfDeath);
            }
            writer.WriteUint64(kOriginalHouseholdKey, mOriginalHouseholdId);
            writer.WriteBool(kPlayerMoveable, mPlayerMoveable);
            writer.WriteBool(kAlwaysTombstoneInTombRoom, mAlwaysTombstoneInTombRoom);
            writer.WriteUint32(kPlaqueOverride, (uint)mPlaqueOverride);
            writer.WriteString(kEpitaph, mEpitaph);
            return result;
        }

        /// <summary>
        /// When the owner is a sim, UseImportUrnstone is cleared so the nested call imports only
        /// base content, and ImportUrnstone then runs once with the owner's description available
        /// for matching.
        /// </summary>
        public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader, IGameObject owner)
        {
            Sim sim = owner as Sim;
            if (sim != null)
            {
                UseImportUrnstone = false;
                bool result = ImportContent(resKeyTable, objIdTable, reader);
                ImportUrnstone(resKeyTable, objIdTable, reader, sim.SimDescription);
                return result;
            }
            return ImportContent(resKeyTable, objIdTable, reader);
        }

        /// <summary>
        /// Runs ImportUrnstone with no owner unless the owner-aware overload above has cleared
        /// UseImportUrnstone.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool result = base.ImportContent(resKeyTable, objIdTable, reader);
            if (UseImportUrnstone)
            {
                ImportUrnstone(resKeyTable, objIdTable, reader, null);
            }
            return result;
        }

        /// <summary>
        /// Rebuilds this stone's state from the stream in four steps: resolve which SimDescription
        /// is the dead sim, read the plain fields, restart the ghost alarms, then read the epitaph.
        /// If the child description fails to import, no dead description is set, but MinuteOfDeath
        /// and the other fields are still read.
        /// </summary>
        private void ImportUrnstone(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader, SimDescription inventoryOwner)
        {
            IPropertyStreamReader child = reader.GetChild(kDeadSimDescriptionKey);
            if (child != null)
            {
                SimDescription simDescription = new SimDescription();
                if (simDescription.ImportContent(resKeyTable, objIdTable, child))
                {
                    // The occult state is restored on the freshly imported copy before it is
                    // compared with any existing sim.
                    if (simDescription.OccultManager != null)
                    {
                        simDescription.OccultManager.RestoreOccultIfNecessary();
                    }
                    // If the inventory owner's old id matches, the owner's own description is used
                    // in place of the imported copy.
                    if (inventoryOwner != null && inventoryOwner.OldSimDescriptionId == simDescription.SimDescriptionId)
                    {
                        simDescription = inventoryOwner;
                    }
                    else
                    {
                        // Matches a live actor by description id. Outside travel the loop stops at
                        // the match and keeps the imported copy. During travel, a live non-ghost
                        // match is destroyed, after selection moves to another member of its
                        // household if it was the selected actor. Its description then takes the
                        // imported death style and replaces the copy.
                        foreach (Sim sim in LotManager.Actors)
                        {
                            if (sim.SimDescription.SimDescriptionId == simDescription.SimDescriptionId)
                            {
                                if (!GameStates.IsTravelling)
                                {
                                    break;
                                }
                                if (!simDescription.IsGhost)
                                {
                                    if (PlumbBob.SelectedActor == sim)
                                    {
                                        foreach (Sim sim2 in sim.Household.Sims)
                                        {
                                            if (sim2 != sim)
                                            {
                                                PlumbBob.SelectActor(sim2);
                                                break;
                                            }
                                        }
                                    }
                                    sim.SimDescription.CreatedSim.Destroy();
                                    Simulator.Sleep(0u);
                                }
                                sim.SimDescription.SetDeathStyle(simDescription.DeathStyle, false);
                                simDescription = sim.SimDescription;
                                break;
                            }
                        }
                    }
                    SetDeadSimDescription(simDescription);
                }
                reader.ReadInt32(kMinuteOfDeathKey, out this.MinuteOfDeath, 0);
            }
            reader.ReadUint64(kOriginalHouseholdKey, out mOriginalHouseholdId, 0uL);
            reader.ReadBool(kPlayerMoveable, out mPlayerMoveable, false);
            reader.ReadBool(kAlwaysTombstoneInTombRoom, out mAlwaysTombstoneInTombRoom, false);
            // Any stored value that is not a defined DeathType becomes None, so an unknown number
            // never reaches the plaque switch.
            uint num;
            reader.ReadUint32(kPlaqueOverride, out num, 0u);
            if (Enum.IsDefined(typeof(SimDescription.DeathType), num))
            {
                mPlaqueOverride = (SimDescription.DeathType)num;
            }
            else
            {
                mPlaqueOverride = SimDescription.DeathType.None;
            }
            // Restarts the ghost cycle: a ghost already in the world is set up again and, unless
            // it is playable, gets a return-to-grave alarm; otherwise the daily spawn alarm is
            // scheduled. An empty stone schedules nothing here.
            if (DeadSimsDescription != null)
            {
                if (DeadSimsDescription.CreatedSim != null)
                {
                    GhostSetup(DeadSimsDescription.CreatedSim, true);
                    if (!DeadSimsDescription.IsPlayableGhost)
                    {
                        CreateAlarmReturnToGrave(false);
                    }
                }
                else
                {
                    CreateAlarmSpawnGhost();
                }
            }
            UpdateVisualStates();
            // An urnstone carried in an inventory during travel marks its dead sim's mini
            // description as instantiated.
            if (GameStates.IsTravelling && InInventory)
            {
                UpdateInstantiatedField();
            }
            reader.ReadString(kEpitaph, out mEpitaph, "");
        }

        /// <summary>
        /// Acts only when the dead sim has no created sim and a mini description with that id
        /// exists.
        /// </summary>
        internal void UpdateInstantiatedField()
        {
            if (DeadSimsDescription != null && DeadSimsDescription.CreatedSim == null)
            {
                MiniSimDescription miniSimDescription = MiniSimDescription.Find(DeadSimsDescription.SimDescriptionId);
                if (miniSimDescription != null)
                {
                    miniSimDescription.Instantiated = true;
                }
            }
        }

        public void SaveWorldBuilderData()
        {
            WorldBuilderData.Set<bool>(kWorldBuilderDataName, ObjectId, "AlwaysTombstoneInTombRoom", mAlwaysTombstoneInTombRoom, false);
            WorldBuilderData.Set<SimDescription.DeathType>(kWorldBuilderDataName, ObjectId, "PlaqueOverride", mPlaqueOverride, SimDescription.DeathType.None);
        }

        /// <summary>
        /// The key remap is set before any value is read, and visuals are refreshed afterwards so a
        /// loaded plaque override shows at once.
        /// </summary>
        public void LoadWorldBuilderData()
        {
            WorldBuilderData.SetKeyRemap(kWorldBuilderDataKeyRemap);
            WorldBuilderData.Get<bool>(kWorldBuilderDataName, ObjectId, "AlwaysTombstoneInTombRoom", ref mAlwaysTombstoneInTombRoom);
            WorldBuilderData.Get<SimDescription.DeathType>(kWorldBuilderDataName, ObjectId, "PlaqueOverride", ref mPlaqueOverride);
            UpdateVisualStates();
        }

        /// <summary>
        /// A stone whose ghost is currently out can never be stolen; otherwise the base rule
        /// applies.
        /// </summary>
        public override bool StealableFlagSet()
        {
            if (MyGhost != null)
            {
                return false;
            }
            return base.StealableFlagSet();
        }

        /// <summary>
        /// Runs the graveyard effect once per stone: the first placement on a lot whose venue type
        /// is Graveyard sets mPlacedInGraveyard. Each visible sim who is mourning or heartbroken
        /// over this dead sim gets that mood scaled; for example, an adjusted value of -40 with a
        /// multiplier of 0.5 passes (int)(-20.0) = -20.
        /// </summary>
        public override void OnHandToolPlacement()
        {
            if (this.LotCurrent != null && this.LotCurrent.GetMetaAutonomyVenueType() == MetaAutonomyVenueType.Graveyard && !this.mPlacedInGraveyard)
            {
                this.mPlacedInGraveyard = true;
                IList<Sim> visibleActors = Sim.VisibleActors;
                if (visibleActors != null && visibleActors.Count > 0)
                {
                    foreach (IActor actor in visibleActors)
                    {
                        Sim sim = actor as Sim;
                        BuffMourning.BuffInstanceMourning buffInstanceMourning = sim.BuffManager.GetElement(BuffNames.Mourning) as BuffMourning.BuffInstanceMourning;
                        if ((sim != null && buffInstanceMourning != null) && (buffInstanceMourning.MissedSim == this.DeadSimsDescription))
                        {
                            sim.BuffManager.ChangeMoodValue(BuffNames.Mourning, (int)(buffInstanceMourning.mAdjustedEffectValue * BuffMourning.BuriedInGraveyardEffectMultiplier));
                        }
                        BuffHeartBroken.BuffInstanceHeartBroken buffInstanceHeartBroken = sim.BuffManager.GetElement(BuffNames.HeartBroken) as BuffHeartBroken.BuffInstanceHeartBroken;
                        if ((sim != null && buffInstanceHeartBroken != null) && (buffInstanceHeartBroken.MissedSim == this.DeadSimsDescription))
                        {
                            sim.BuffManager.ChangeMoodValue(BuffNames.HeartBroken, (int)(buffInstanceHeartBroken.mAdjustedEffectValue * BuffHeartBroken.BuriedInGraveyardEffectMultiplier));
                        }
                    }
                }
            }
            base.OnHandToolPlacement();
        }

        /// <summary>
        /// Shows the dead sim as "First Last", and the base tooltip when the stone is empty.
        /// </summary>
        public override string ToTooltipString()
        {
            if (DeadSimsDescription != null)
            {
                return DeadSimsDescription.FirstName + " " + DeadSimsDescription.LastName;
            }
            return base.ToTooltipString();
        }

        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            return new SimpleTextTooltip(this.ToTooltipString());
        }

        /// <summary>
        /// Moving the stone with the hand tool refreshes its visual states.
        /// </summary>
        public override void OnHandToolMovement()
        {
            UpdateVisualStates();
        }

        protected override bool HandToolAllowUserPickupOnCommunityLot()
        {
            return true;
        }

        /// <summary>
        /// Checked in order: an active ghost always blocks pickup, and a moveable or empty stone
        /// defers to the base check. Otherwise pickup is allowed only on the active household's
        /// home lot or from an inventory, and in either case mPlayerMoveable is set so later checks
        /// pass at once. For example, a filled, unmoveable stone on a community lot with an active
        /// household returns false.
        /// </summary>
        public override bool HandToolAllowUserPickup()
        {
            if (MyGhost != null)
            {
                return false;
            }
            if (mPlayerMoveable || DeadSimsDescription == null)
            {
                return base.HandToolAllowUserPickup();
            }
            // With no active household this returns false unless edit-in-game mode is on; in that
            // mode the LotHome check below is skipped.
            if (Household.ActiveHousehold == null && !SimIFace.Environment.HasEditInGameModeSwitch)
            {
                return false;
            }
            if (Household.ActiveHousehold != null && LotCurrent == Household.ActiveHousehold.LotHome)
            {
                mPlayerMoveable = true;
                return base.HandToolAllowUserPickup();
            }
            if (InInventory)
            {
                mPlayerMoveable = true;
                return base.HandToolAllowUserPickup();
            }
            return false;
        }

        /// <summary>
        /// Builds the list only from the item component's inventory interactions, with each pair
        /// adding whatever it offers for the actor.
        /// </summary>
        public override List<InteractionObjectPair> GetAllInventoryInteractionsForActor(IActor s)
        {
            List<InteractionObjectPair> result = new List<InteractionObjectPair>();
            foreach (InteractionObjectPair current in this.ItemComp.InteractionsInventory)
            {
                current.AddInteractions(s, result);
            }
            return result;
        }

        /// <summary>
        /// An empty stone removes and destroys every sim whose world-builder-death component
        /// claimed this grave. A filled stone with no ghost out, outside edit-town, disposes the
        /// dead description, recursing only when not travelling. For a pet, when IsInstalled
        /// reports that version missing, the mini description is removed directly and recursion is
        /// turned off.
        /// </summary>
        public override void Dispose()
        {
            GhostTurnDeathEffectOff(VisualEffect.TransitionType.SoftTransition);
            if (DeadSimsDescription == null)
            {
                List<Sim> list = new List<Sim>(Queries.GetObjects<Sim>());
                foreach (Sim sim in list)
                {
                    WorldBuilderDeathComponent worldBuilderDeath = sim.WorldBuilderDeath;
                    if (worldBuilderDeath != null && ObjectId == worldBuilderDeath.ClaimedGrave)
                    {
                        sim.Household.Remove(sim.SimDescription);
                        sim.Destroy();
                    }
                }
            }
            else if (DeadSimsDescription.CreatedSim == null && !GameStates.IsEditTownState)
            {
                bool recurse = !GameStates.IsTravelling;
                if (recurse && DeadSimsDescription.IsPet && !GameUtils.IsInstalled(ProductVersion.EP5))
                {
                    recurse = false;
                    MiniSimDescription.RemoveMSD(this.DeadSimsDescription.SimDescriptionId);
                }
                DeadSimsDescription.Dispose(true, false, recurse);
            }
            FogEffectStop(VisualEffect.TransitionType.SoftTransition);
            StopFutureVFX(VisualEffect.TransitionType.SoftTransition);
            base.Dispose();
        }

        /// <summary>
        /// A horse ghost that is out, whose alarm shows 0 minutes left at load time, gets a fresh
        /// return-to-grave alarm before the base load runs.
        /// </summary>
        public override void OnLoad()
        {
            if (DeadSimsDescription != null && DeadSimsDescription.CreatedSim == null)
            {
                DeadSimsDescription.Fixup();
            }
            if (mGhostAlarm != Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle && DeadSimsDescription != null && DeadSimsDescription.IsHorse && DeadSimsDescription.CreatedSim != null && Sims3.Gameplay.Utilities.AlarmManager.Global.GetTimeLeft(mGhostAlarm, Sims3.Gameplay.Utilities.TimeUnit.Minutes) == 0f)
            {
                CreateAlarmReturnToGrave(false);
            }
            base.OnLoad();
        }

        /// <summary>
        /// After kNumHoursBeforeSpawn hours the callback CreateAlarmSpawnGhost replaces this alarm
        /// with the daily spawner.
        /// </summary>
        public void CreateAlarmRequiredIdle()
        {
            if (mGhostAlarm != Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(this.mGhostAlarm);
            }
            mGhostAlarm = AddAlarm(kNumHoursBeforeSpawn, Sims3.Gameplay.Utilities.TimeUnit.Hours, new AlarmTimerCallback(CreateAlarmSpawnGhost), "Ghost - Required Idle Time", AlarmType.AlwaysPersisted);
        }

        /// <summary>
        /// Spawn time of day is MinuteOfDeath / 60 + mGhostSpawnHour + a random 0 to 3 hours. For
        /// example, 30 minutes with spawn hour 20 and a draw of 1.5 gives 0.5 + 20 + 1.5 = 22.0,
        /// repeated every day of the week.
        /// </summary>
        public void CreateAlarmSpawnGhost()
        {
            if (mGhostAlarm != Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(this.mGhostAlarm);
            }
            float num = (float)MinuteOfDeath;
            num /= 60f;
            num += (float)mGhostSpawnHour;
            num += RandomUtil.GetFloat(0f, 3f);
            mGhostAlarm = AddAlarmDay(num, DaysOfTheWeek.All, new AlarmTimerCallback(AlarmCallbackSpawnGhost), "Ghost - Spawner", AlarmType.AlwaysPersisted);
        }

        /// <summary>
        /// The burial-ground case uses kGhostBurialGroundDurationHours; otherwise
        /// kGhostSpawnDuration is used.
        /// </summary>
        public void CreateAlarmReturnToGrave(bool creatingForBurialGround)
        {
            CreateAlarmReturnToGrave(creatingForBurialGround, creatingForBurialGround ? kGhostBurialGroundDurationHours : Urnstone.kGhostSpawnDuration);
        }

        /// <summary>
        /// The alarm is added on MyGhost, so the ghost must exist (MyGhost non-null) when this is
        /// called; the handle is still stored in mGhostAlarm.
        /// </summary>
        public void CreateAlarmReturnToGrave(bool creatingForBurialGround, float spawnDuration)
        {
            if (mGhostAlarm != Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(this.mGhostAlarm);
            }
            float time = spawnDuration;
            mGhostAlarm = MyGhost.AddAlarm(time, TimeUnit.Hours, new AlarmTimerCallback(AlarmCallbackReturnToGrave), "Ghost - Return To Grave", AlarmType.AlwaysPersisted);
        }

        /// <summary>
        /// The chance is kSpawnChance, plus kIncreasedFullMoonGhostSpawnChance on full-moon nights,
        /// and a ghost spawns only if none is out and the stone is in the world. A failed roll just
        /// waits for the next daily firing.
        /// </summary>
        public void AlarmCallbackSpawnGhost()
        {
            float num = Urnstone.kSpawnChance;
            if (SimClock.IsNightTime() && SimClock.IsFullMoon())
            {
                num += Urnstone.kIncreasedFullMoonGhostSpawnChance;
            }
            if (RandomUtil.RandomChance(num) && MyGhost == null && InWorld)
            {
                GhostSpawn(false);
            }
        }
    }
}
