/*
 * Lists the events that can startle; Invalid sits at 0, so an unset value reads as Invalid, and
 * the rest number upward in order.
 */
namespace Sims3.Gameplay.ActorSystems
{
	public enum StartleType
	{
		Invalid,
		BurglarAlarm,
		DishwasherOn,
		DogBarkAt,
		DogChaseMailMan,
		DryerOn,
		Electrocution,
		Fight,
		Fire,
		FireworksExplode,
		GhostHaunting,
		GrimReaperAppear,
		Meteor,
		PotionFailExplosion,
		RandomObject,
		ShowerOn,
		SprinklersTurnOn,
		StereoOn,
		TheMinerOn,
		ToiletFlush,
		TubOn,
		TVOn,
		UberLitterBoxOnClean,
		VRGogglesOn,
		WashingMachineOn,
		SplashedByJump,
		Scarecrow,
		UFO,
		Lightning,
		DistantLightning
	}
}
