/*
 * Declares contracts that gameplay code can program against without knowing the concrete class,
 * covering weather and cold reactions, rabbit-hole deeds, relics, resort objects, role givers,
 * shows and stages, seating, stereos and more. Most of these interfaces inherit the IGameObject,
 * IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI and IExportableContent chain, so a
 * reference typed by one of them also works wherever a scripted game object is expected.
 * IScriptObject, declared here, supplies identity and lifetime for that chain. No interface holds
 * state or code; every implementer supplies the behavior. The interfaces are linked only through
 * shared parameter types, such as IShowController with IShowSlave and ShowEventType.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.Interfaces
{
	/// <summary>
	/// Weather and temperature protection are asked separately, so an object can shelter from one
	/// without the other. GetSimTemperatureChange receives the current temperature and the desired
	/// change and returns a float, so an implementer may return the desired change as is or a
	/// different value.
	/// </summary>
	[Persistable]
	public interface IProtectFromTheWeather : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool CanProtectFromTheWeather();

		bool CanProtectFromTemperature();

		float GetSimTemperatureChange(Sim sim, float currentTemperature, float desiredChange);
	}
	/// <summary>
	/// This interface has no game-object base, so any type can supply the multiplier. The interface
	/// puts no range on the returned float.
	/// </summary>
	public interface IProvidesPetSkillFatigueMultiplier
	{
		float GetPetSkillFatigueMultiplier();
	}
	/// <summary>
	/// Through this interface, OwnerInventory, RabbitHole, CurrentFunds and World can only be read,
	/// while IsFullOwner and CanCurrentlySellOrTransfer can also be set. CollectedMoney takes no
	/// amount, so how it affects CurrentFunds is left entirely to the implementer.
	/// </summary>
	[Persistable]
	public interface IRabbitHolePartnershipDeed : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		Inventory OwnerInventory
		{
			get;
		}

		bool IsFullOwner
		{
			get;
			set;
		}

		Abstracts.RabbitHole RabbitHole
		{
			get;
		}

		bool CanCurrentlySellOrTransfer
		{
			get;
			set;
		}

		int CurrentFunds
		{
			get;
		}

		void CollectedMoney();

		WorldName World
		{
			get;
		}
	}
	/// <summary>
	/// OnFreeze and OnThaw take no arguments and return nothing. The interface sets no call order,
	/// so an implementer cannot assume that a thaw follows a freeze.
	/// </summary>
	[Persistable]
	public interface IReactToExtremeCold : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void OnFreeze();

		void OnThaw();
	}
	/// <summary>
	/// This interface is not tied to a game object, so an interaction class can expose the Book it
	/// holds, and the setter lets other code replace it.
	/// </summary>
	[Persistable]
	public interface IReadToSleepInteraction
	{
		Objects.Book ReservedBook
		{
			get;
			set;
		}
	}
	/// <summary>
	/// TestReadToSleep takes the reading sim first and the listening sim second. The two getters
	/// return separate InteractionDefinition objects, one for each side of the pair.
	/// </summary>
	[Persistable]
	public interface IReadToSleepObject : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool TestReadToSleep(Sim parent, Sim child);

		Sims3.Gameplay.Interactions.InteractionDefinition GetReadToSleepSingleton();

		Sims3.Gameplay.Interactions.InteractionDefinition GetBeReadToSleepSingleton();
	}
	/// <summary>
	/// The rummaging sim and a recipe name are passed in. The interface returns nothing, so any
	/// result has to show up as a side effect in the implementer.
	/// </summary>
	[Persistable]
	public interface IRecycleBinRummagable
	{
		void OnRummaged(Sim rummager, string recipeName);
	}
	/// <summary>
	/// A bill reduction is described here as four plain values rather than performed: a percentage,
	/// a notification text for placement, a cap on contributions, and an int index whose array is
	/// not part of this contract.
	/// </summary>
	public interface IReduceBills
	{
		float PercentageReduction();

		string TnsTextWhenPlaced();

		int MaxNumberContributions();

		int ReductionArrayIndex();
	}
	/// <summary>
	/// The GreyedOutTooltipCallback is passed by ref, so an implementer can assign a callback that
	/// the caller sees on return alongside the bool result.
	/// </summary>
	[Persistable]
	public interface IRelaxationHole : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool ServicesAreFree
		{
			get;
		}

		bool AdditionalTest(Sim actor, Abstracts.RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback);
	}
	/// <summary>
	/// Every member except ApplyHistoricalHoarderBonus is read-only through this interface.
	/// </summary>
	[Persistable]
	public interface IRelic : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		Gameplay.ObjectComponents.RelicCultureType CultureType
		{
			get;
		}

		int Age
		{
			get;
		}

		bool HasBeenAnalyzed
		{
			get;
		}

		void ApplyHistoricalHoarderBonus();
	}
	/// <summary>
	/// The short CreateTrashRelic overload takes only culture, value and age, and the long one also
	/// fixes the model name, texture type and custom name. CreateCollectableRelic picks a relic by
	/// collection type or by an exact CollectableRelicGuid. Each creator returns IGameObject, so a
	/// caller needs a cast to reach relic-specific members.
	/// </summary>
	public interface IRelicFactory
	{
		IGameObject CreateTrashRelic(Gameplay.ObjectComponents.RelicCultureType cultureType, int value, int age);

		IGameObject CreateTrashRelic(Gameplay.ObjectComponents.RelicCultureType cultureType, string modelName, Gameplay.ObjectComponents.TrashRelicTextureType textureType, int value, int age, string customName);

		IGameObject CreateCollectableRelic(Gameplay.ObjectComponents.CollectableRelicType collectionType, Gameplay.ObjectComponents.RelicCultureType cultureType, int age);

		IGameObject CreateCollectableRelic(Gameplay.ObjectComponents.CollectableRelicGuid relicGuid, Gameplay.ObjectComponents.RelicCultureType cultureType, int age);

		Gameplay.ObjectComponents.RelicCultureType GetCultureForCurrentWorld();

		/// <summary>
		/// Three results come back through out parameters, which the language requires the
		/// implementer to assign before any normal return.
		/// </summary>
		void GetJournalDataForCollectableRelic(Gameplay.ObjectComponents.CollectableRelicGuid guid, out string localizedName, out string cultureLocKey, out ThumbnailKey thumbKey);

		string GetLocKeyForCollectionType(Gameplay.ObjectComponents.CollectableRelicType collectionType);

		int GetNumberOfRelicsInCollection(Gameplay.ObjectComponents.CollectableRelicType collectionType);

		int GetTotalNumberOfCollections();

		bool CollectionHasRelicsForCulture(Gameplay.ObjectComponents.CollectableRelicType collectionType, Gameplay.ObjectComponents.RelicCultureType cultureType);

		bool IsCollectableRelicOfCulture(Gameplay.ObjectComponents.CollectableRelicGuid relicGuid, Gameplay.ObjectComponents.RelicCultureType cultureType);
	}
	/// <summary>
	/// Besides the game-object chain, this interface inherits ActorSystems.ICarryable,
	/// IBaseCarryable and IHasRouteRadius. InitializeForRecipe takes the recipe together with a
	/// dontSpoil flag.
	/// </summary>
	public interface IRemovableFromFridgeAsInitialRecipeStep : ActorSystems.ICarryable, ActorSystems.IBaseCarryable, ActorSystems.IHasRouteRadius, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		string ActorNameForFridge
		{
			get;
		}

		Sims3.Gameplay.Interactions.InteractionDefinition FollowupInteraction
		{
			get;
		}

		void InitializeForRecipe(Gameplay.Objects.FoodObjects.Recipe recipe, bool dontSpoil);
	}
	[Persistable]
	public interface IResearchStation : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// The cost goes in, and two new objects, a terrarium and an insect, come out through out
		/// parameters that must both be assigned.
		/// </summary>
		void CreateTerrariumAndInsectForSlotting(Gameplay.Objects.Insect.InsectType insectType, float cost, out Abstracts.GameObject terrarium, out Abstracts.GameObject insect);

		/// <summary>
		/// StartStationLasers and CleanUpStationLasers form a start and stop pair; the interface
		/// itself does not track whether lasers are running.
		/// </summary>
		void StartStationLasers(Gameplay.Skills.ScienceSkill.AnalysisType analysisType);

		void CleanUpStationLasers();
	}
	/// <summary>
	/// This interface extends IBuffetTable, so every buffet table member is also reachable through
	/// it.
	/// </summary>
	[Persistable]
	public interface IResortBuffetTable : IBuffetTable, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void PushSimToEat(Sim sim);

		void ClearTable();
	}
	[Persistable]
	public interface IResortFrontDesk : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// The method takes an existing InteractionObjectPair, the acting sim and a Lot, and
		/// returns a list of pairs in its place.
		/// </summary>
		System.Collections.Generic.List<Sims3.Gameplay.Autonomy.InteractionObjectPair> GetProxyInteractions(Sims3.Gameplay.Autonomy.InteractionObjectPair iop, Sim Actor, Sims3.Gameplay.Core.Lot Target);

		bool IsMainDesk
		{
			get;
		}
	}
	/// <summary>
	/// UpkeepCost, Score and SimsServed are read-only here. SimsServed is a uint, so it cannot be
	/// negative.
	/// </summary>
	[Persistable]
	public interface IResortScoreObject : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		ResortObjectType ObjectType
		{
			get;
		}

		float UpkeepCost
		{
			get;
		}

		float Score
		{
			get;
		}

		uint SimsServed
		{
			get;
		}

		/// <summary>
		/// baseString and stringCount are passed by ref, so the implementer can overwrite both, and
		/// the bool result tells the caller whether to use them.
		/// </summary>
		bool GetReviewText(ResortReviewQuality quality, ref string baseString, ref uint stringCount);
	}
	[Persistable]
	public interface IResortStaffedObject : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		float EmployeeCost
		{
			get;
		}

		/// <summary>
		/// The array length is not fixed by the interface, so a caller has to read Length before
		/// indexing.
		/// </summary>
		float[] ShiftCost
		{
			get;
		}

		float MoonlightingAdjustment
		{
			get;
		}
	}
	/// <summary>
	/// The fromInventory flag tells the implementer where the broom came from.
	/// </summary>
	public interface IRideBroomArenaInteraction
	{
		void SetMagicBroom(Gameplay.Objects.Vehicles.MagicBroom broom, bool fromInventory);
	}
	[Persistable]
	public interface IRock : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool HasBeenCollected
		{
			get;
		}

		/// <summary>
		/// Despite the property's name, its type is Abstracts.RockGemMetal, not System.Guid.
		/// </summary>
		Abstracts.RockGemMetal Guid
		{
			get;
		}
	}
	/// <summary>
	/// CurrentRole can be set from outside, while RoleType is read-only. AddRoleGivingInteraction
	/// and RemoveRoleGivingInteraction form a pair per sim. RoleName chooses its text by the
	/// isFemale flag.
	/// </summary>
	[Persistable]
	public interface IRoleGiver : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		Gameplay.Roles.Role CurrentRole
		{
			get;
			set;
		}

		Gameplay.Roles.Role.RoleType RoleType
		{
			get;
		}

		string RoleName(bool isFemale);

		void AddRoleGivingInteraction(Sim sim);

		void RemoveRoleGivingInteraction(Sim sim);

		void PushRoleStartingInteraction(Sim sim);
	}
	/// <summary>
	/// Each of the next three interfaces extends IRoleGiver with a single member, so code holding
	/// an IRoleGiver can use a type check to reach the extra capability.
	/// </summary>
	[Persistable]
	public interface IRoleGiverCustomIsSimGoodTest : IRoleGiver, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool IsSimGoodForRole(IMiniSimDescription miniSimDesc);
	}
	[Persistable]
	public interface IRoleGiverExtended : IRoleGiver, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// Both times come back through out floats. IShowController declares the same signature
		/// without inheriting this interface, so the two remain separate contracts.
		/// </summary>
		void GetRoleTimes(out float startTime, out float endTime);
	}
	[Persistable]
	public interface IRoleGiverOneNpcPerLot : IRoleGiver, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool DoesRoleLotTypeMatch(Lot lot);
	}
	/// <summary>
	/// Each member takes the mummy sim. The three push methods report success as a bool.
	/// </summary>
	[Persistable]
	public interface ISarcophagus : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool IsTombMummysSarcophagus(Sim mummy);

		bool TombMummyPushWander(Sim mummy);

		bool TombMummyPushReturnToSarcophagus(Sim mummy, bool playSleepFX);

		bool TombMummyPushDisintegrate(Sim mummy);
	}
	public interface ISchoolRabbitHole
	{
		/// <summary>
		/// This flag can be read and written from outside, and the interface does not reset it.
		/// </summary>
		bool HasAfterschoolActivityToday
		{
			get;
			set;
		}
	}
	/// <summary>
	/// This is the base of the scripted-object chain. It provides ExecuteType, the ObjectGuid
	/// identity, a ResourceKey, and a Destroy call that pairs with the HasBeenDestroyed flag.
	/// </summary>
	public interface IScriptObject : IScriptLogic, IHasScriptProxy
	{
		ScriptExecuteType ExecuteType
		{
			get;
		}

		ObjectGuid ObjectId
		{
			get;
		}

		ResourceKey GetResourceKey();

		bool HasBeenDestroyed
		{
			get;
		}

		void Destroy();
	}
	[Persistable]
	public interface IScubaBuoy
	{
		/// <summary>
		/// The setter accepts any int, because the interface fixes no range for the skill level.
		/// </summary>
		int RequiredDivingSkill
		{
			get;
			set;
		}
	}
	[Persistable]
	public interface ISculptingStation : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// The two sculpture tests are separate bools, so an implementer decides whether both can
		/// be true at once.
		/// </summary>
		bool HasFinishedSculpture();

		bool HasUnfinishedSculpture();

		void FinishSculpture(Sim actor);

		void MeltSculpture();
	}
	/// <summary>
	/// SetFrozenSim and GetFrozenSim form a pair. This interface also inherits
	/// ICanHavePuddlesUnderMe.
	/// </summary>
	public interface ISculptureFrozenSim : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, ICanHavePuddlesUnderMe
	{
		void SetFrozenSim(Sim frozenSim);

		Sim GetFrozenSim();
	}
	/// <summary>
	/// Only Collected can be written; ShellType and Price are read-only.
	/// </summary>
	[Persistable]
	public interface ISeaShell
	{
		Abstracts.SeashellTypes ShellType
		{
			get;
		}

		int Price
		{
			get;
		}

		bool Collected
		{
			get;
			set;
		}
	}
	[Persistable]
	public interface ISecretObject : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool IsDiscovered
		{
			get;
		}
	}
	[Persistable]
	public interface IServoBotArena : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// The interaction name is built from an ISimDescription and a class key string rather than
		/// from a Sim.
		/// </summary>
		string GetLocalizedTakeClassInteractionName(ISimDescription actor, string classKey);
	}
	/// <summary>
	/// ID and SetObjectID are two distinct uint values exposed side by side.
	/// </summary>
	[Persistable]
	public interface ISetObject : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		uint ID
		{
			get;
		}

		uint SetObjectID
		{
			get;
		}
	}
	[Persistable]
	public interface IShooAPet
	{
		/// <summary>
		/// The pet is identified by a ulong description id, not by a Sim reference.
		/// </summary>
		void SetPetToShoo(ulong targetSimDescriptionID);
	}
	public interface IShoppingPedestal : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// The pedestal is passed in explicitly along with the actor, so the returned list can be
		/// built for a given pedestal.
		/// </summary>
		System.Collections.Generic.List<Sims3.Gameplay.Autonomy.InteractionObjectPair> GetProxyInteractions(Sim Actor, IShoppingPedestal pedestal);

		void ProcessMovingOnPedestal();
	}
	[Persistable]
	public interface IShoppingRegister
	{
		/// <summary>
		/// Although its name begins with Get, this member is a read-only property.
		/// </summary>
		RegisterType GetRegisterType
		{
			get;
		}

		bool ShowShoppingDialog(Sim customer);

		bool BuyAndEatFood(Sim sim, bool autonomous);
	}
	public interface IShoppingStoreSetsQuality
	{
		Gameplay.Objects.Quality QualityOfIngredients
		{
			get;
		}
	}
	/// <summary>
	/// The controller keeps IShowSlave registrations, and PostEvent takes the same ShowEventType
	/// that IShowSlave.ProcessEvent receives. SimToKillAfterShow is write-only, so outside code can
	/// assign it but never read it back. PreShowSetup and PostShowCleanUp bracket a show, and
	/// SimChatCount and SimChatCoolDownAlarm can both be set from outside.
	/// </summary>
	[Persistable]
	public interface IShowController : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void StartAutonomousShow(Sim actor);

		void PostEvent(ShowEventType eventType);

		/// <summary>
		/// The parameter names str and stu are the ones used in this code.
		/// </summary>
		void RegisterShowSlave(IShowSlave str);

		void UnregisterShowSlave(IShowSlave stu);

		void PushWatchTheShowOntoSim(Sim sim);

		System.Collections.Generic.List<Slot> GetAllPerformanceSlots();

		Sim OwnerProprietor
		{
			get;
			set;
		}

		Sim PerformingSim
		{
			get;
		}

		bool InSimFest
		{
			get;
		}

		bool BasicPerformerTest(Sim sim);

		Sims3.Gameplay.Utilities.AlarmHandle SimChatCoolDownAlarm
		{
			get;
			set;
		}

		int SimChatCount
		{
			get;
			set;
		}

		System.Collections.Generic.List<Sims3.Gameplay.Autonomy.InteractionObjectPair> GetChatInteractionProxy(IShowController target);

		bool IsAShowInProgress();

		void GetRoleTimes(out float startTime, out float endTime);

		void PerformanceTrickPerformed(Sims3.SimIFace.Enums.PerformanceTricks trick);

		Sims3.Gameplay.Autonomy.InteractionObjectPair GetRequestPerformanceTrickProxy(IShowController target);

		System.Collections.Generic.List<Sims3.Gameplay.Autonomy.InteractionObjectPair> GetWatchTheShowInteractionProxy(IShowController target);

		void ApplyThoughtBubbles();

		bool RequestToPerformTrick(bool isRequestAutonomous);

		Sim SimToKillAfterShow
		{
			set;
		}

		bool BuildRequestTrickList(bool isBeingRunAutonomous);

		void PreShowSetup();

		void PostShowCleanUp();

		Slot GetSlotToPerformTrickAtOnStage();

		bool SimWatchingShow(Sim sim);

		bool PerformerHasPerformanceInteraction(Sim performer);
	}
	[Persistable]
	public interface IShowFloor : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void SetupShowFloorWithSittingLocations();

		void SetupShowFloorWithStandingLocations();

		void ResetShowFloor();
	}
	/// <summary>
	/// A slave only receives events; it has no link back to its controller through this interface.
	/// </summary>
	[Persistable]
	public interface IShowSlave
	{
		void ProcessEvent(ShowEventType eventType);
	}
	[Persistable]
	public interface IShowStagePlaceable : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// The stage object type is read-only, and IStageProp below extends this interface.
		/// </summary>
		kStageObjectType StageObjectType
		{
			get;
		}
	}
	[Persistable]
	public interface ISimSculptureBase
	{
		Abstracts.GameObject Target
		{
			get;
		}
	}
	public interface ISingleServingContainer : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// The two origin flags are independent bools. PushEatFromFoodTruck takes the same
		/// priority, autonomy and cancellable arguments as other push calls.
		/// </summary>
		bool FromResortBuffetTable
		{
			get;
		}

		bool FromFoodTruck
		{
			get;
		}

		bool PushEatFromFoodTruck(Sim s, Sims3.Gameplay.Interactions.InteractionPriority priority, bool autonomous, bool cancellableByPlayer);
	}
	/// <summary>
	/// The parameter types chain the sitting steps together. RouteToForSitting yields the part,
	/// routing slot and an opaque sitContext; StateMachineAcquireAndInit yields a
	/// StateMachineClient; StateMachineEnterAndSit takes that client with the slot and context; and
	/// StateMachineStandAndExit takes the client back.
	/// </summary>
	[Persistable]
	public interface ISittable : ISmashableObjectWhileBurning, IGiveComfort
	{
		bool RouteToForSitting(Sim s, Slot preferredSlot, bool bCheckScootBack, out Gameplay.ObjectComponents.SitData partToSitDownIn, out Slot routingSlot, out object sitContext);

		bool CanGetInAndOut(Sim s);

		StateMachineClient StateMachineAcquireAndInit(Sim s);

		bool StateMachineEnterAndSit(StateMachineClient smc, ActorSystems.SittingPosture sitPosture, Slot routingSlot, object sitContext);

		void StateMachineStandAndExit(Sim sim, StateMachineClient smc);

		string GetSitStateName();

		string GetIdleStateName(Sim actor);

		float GetCouchPotatoMultiplier(Sim sim);

		Sims3.Gameplay.Interactions.InteractionInstance GetSitAngleTransition(Sims3.Gameplay.Interactions.InteractionInstance interaction);

		Gameplay.ObjectComponents.PartComponent PartComponent
		{
			get;
		}

		bool BeingUsed
		{
			get;
		}
	}
	[Persistable]
	public interface ISketchBook : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void ClearSketchBook();

		/// <summary>
		/// Broadcaster parameters, a radius for checking kids and a chance value are exposed as
		/// separate getters for callers to combine.
		/// </summary>
		Autonomy.ReactionBroadcasterParams GetSketchNudeBroadcasterParams();

		float GetSketchNudeRadiusToCheckForKids();

		float GetChanceOfArtistBeingNudeForSketchNude();

		void SelectAndStartSketchOfSim(Sim Actor, Sim Target);

		void SelectAndStartSketchOfNudeSim(Sim Actor, Sim Target);

		/// <summary>
		/// The caller passes maxLoops, so the progress limit comes from outside rather than being
		/// stored in the sketchbook.
		/// </summary>
		void IncrementSocialLoopProgress(int maxLoops);
	}
	[Persistable]
	public interface ISkillCallbackUser
	{
		/// <summary>
		/// The callback is returned to the caller for registration; the interface does not register
		/// it itself.
		/// </summary>
		Gameplay.Skills.Skill.SkillLevelUpCallback GetSkillCallback();
	}
	[Persistable]
	public interface ISkinnyDippingPosture
	{
		/// <summary>
		/// PlayPositiveReaction takes a join flag, and the negative reaction takes no arguments.
		/// </summary>
		void PlayPositiveReaction(bool join);

		void PlayNegitiveReaction();

		Abstracts.GameObject ObjectSkinnyDippedIn();
	}
	[Persistable]
	public interface ISleepingBag : Abstracts.IPlaceableObject, ActorSystems.IHasRouteRadius, INonPurgeableFromNPCInventory, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// ClaimOwnership takes a SimDescription rather than a Sim.
		/// </summary>
		void ClaimOwnership(CAS.SimDescription simDescription);

		bool MakeSimSleep(Sim actor, Sims3.Gameplay.Interactions.InteractionPriority priority, bool autonomous, bool cancellableByPlayer, bool runFromInventory, bool swipeAfterSleep, Vector3 initialPosition);

		/// <summary>
		/// The result is a bool, and the sim id comes back through an out ulong that must be
		/// assigned even when the result is false.
		/// </summary>
		bool WasPlacedOutsideHomeLot(out ulong simDescriptionId);
	}
	public interface ISlidingBookcase : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// Fogged and ExploredBySelectableSim are read-only, so the fog state changes only through
		/// the three fog methods.
		/// </summary>
		void FogThisRoom();

		void UnfogThisRoom();

		void FogIfUnexplored();

		bool ExploredBySelectableSim
		{
			get;
		}

		bool Fogged
		{
			get;
		}

		void ForceCanOpen(Sim sim);
	}
	public interface ISnackBowl : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void SetSnackType(Sims3.SimIFace.Enums.SnackBowlType type);

		/// <summary>
		/// ParentToSurface reports through a bool whether parenting to the given slot on the given
		/// object worked.
		/// </summary>
		bool ParentToSurface(IGameObject bar, Slot slot);

		void Refill();
	}
	[Persistable]
	public interface ISpirit : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void RevealSpirit(bool allowMovement);

		void AddSpiritMapTag(bool hidden);

		void MoveToNewLocation();

		void StopIdleEffect(bool exitSpiritSMC);

		void SetSpiritEffectActors(StateMachineClient smc);

		/// <summary>
		/// ConvertToJar returns a new IGameObject, and the spirit's own fate is left to the
		/// implementer.
		/// </summary>
		IGameObject ConvertToJar();

		Objects.SpiritType Type
		{
			get;
		}

		void ShowCapturedSpiritTNS(Sim actor);
	}
	[Persistable]
	public interface ISprinklable
	{
		void OnSprinkled();
	}
	[Persistable]
	public interface IStadium : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// The two scores are separate ints, and GamesLeftInSeason is read-only.
		/// </summary>
		int GetTeamPoints();

		int GetOpponentPoints();

		bool IsGameHappening();

		void ForceGame();

		int GamesLeftInSeason
		{
			get;
		}
	}
	[Persistable]
	public interface IStageProp : IShowStagePlaceable, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// Size and theme come from enums in Sims3.SimIFace.Enums and are read-only.
		/// </summary>
		Sims3.SimIFace.Enums.StagePropSize PropSize
		{
			get;
		}

		Sims3.SimIFace.Enums.StagePropTheme PropTheme
		{
			get;
		}
	}
	[Persistable]
	public interface IStairs : Gameplay.ObjectComponents.IHasPortalComponent, INotHauntable, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		Slot TopSlot
		{
			get;
		}

		/// <summary>
		/// A single bool picks the bottom or top side, and an array of slots is returned.
		/// </summary>
		Slot[] GetSlotsForSide(bool isBottom);
	}
	[Persistable]
	public interface IStation : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// The four routing slots mark where entering begins and ends and where exiting begins and
		/// ends. Separate footprint objects cover entering, exiting and the full list.
		/// </summary>
		Slot RouteEnterBeginSlot
		{
			get;
		}

		Slot RouteEnterEndSlot
		{
			get;
		}

		Slot RouteExitBeginSlot
		{
			get;
		}

		Slot RouteExitEndSlot
		{
			get;
		}

		Abstracts.GameObject RoutingSlotEnterFootprint
		{
			get;
		}

		Abstracts.GameObject RoutingSlotExitFootprint
		{
			get;
		}

		System.Collections.Generic.List<Abstracts.GameObject> RoutingSlotFootprints
		{
			get;
		}
	}
	/// <summary>
	/// This interface extends ITheatre and adds working sounds, which come as a start and stop
	/// pair, plus a map tag position.
	/// </summary>
	[Persistable]
	public interface IStellarObservatory : ITheatre, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void StartWorkingSounds();

		void StopWorkingSounds();

		Vector3 GetMapTagPosition();
	}
	[Persistable]
	public interface IStereo : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool IsTurnedOn();

		/// <summary>
		/// The music type and the turnOtherStereosOff flag are baked into the returned definition
		/// rather than applied at once.
		/// </summary>
		Sims3.Gameplay.Interactions.InteractionDefinition GetTurnOnDefinition(Sims3.SimIFace.CAS.FavoriteMusicType musicType, bool turnOtherStereosOff);

		Sims3.Gameplay.Interactions.InteractionDefinition GetDanceSoloDefinition();

		void TurnOn();

		void TurnOff();

		void ToggleCommunityStereos(bool turnOn);

		/// <summary>
		/// Peripheral speakers are added and removed one at a time, and one of them can be set as
		/// the broadcaster.
		/// </summary>
		void AddPeripheralStereoSpeaker(IPeripheralStereoSpeaker toAdd);

		void RemovePeripheralStereoSpeaker(IPeripheralStereoSpeaker toRemove);

		void SetPeripheralBroadcaster(IPeripheralStereoSpeaker speaker);

		void SwitchMusicToDance(string newStationName, Sim sim);
	}
	/// <summary>
	/// This interface is not on the game-object chain. HasGasLeak is read-only and changes only
	/// through StartGasLeak and StopGasLeak.
	/// </summary>
	[Persistable]
	public interface IStove
	{
		bool HasGasLeak
		{
			get;
		}

		void StartGasLeak();

		void StopGasLeak();

		Sims3.Gameplay.Interactions.InteractionDefinition GetFixGasLeakDefinition();
	}
	[Persistable]
	public interface IStrayGnome : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// Both values are read-only, and the chance is a float whose range the interface does not
		/// state.
		/// </summary>
		bool AllowStrayPets
		{
			get;
		}

		float ChanceOfStrayGoingToLotFromGnome
		{
			get;
		}
	}
	public interface IStrayWildlifeGnome
	{
		/// <summary>
		/// The test receives a SimDescription, not a Sim.
		/// </summary>
		bool DoesGnomeDisallowWildlifeType(CAS.SimDescription sim);
	}
	public interface IStudentServicesBooth : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// The method takes an InteractionInstance together with the actor and reports success as a
		/// bool.
		/// </summary>
		bool PushSimToFreebie(Sims3.Gameplay.Interactions.InteractionInstance instance, Sim Actor);
	}
}
