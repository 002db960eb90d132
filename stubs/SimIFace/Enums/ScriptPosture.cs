// Stand-in for the engine's ScriptPosture: the postures the engine knows a sim to be in.
namespace Sims3.SimIFace.Enums
{
    public enum ScriptPosture
    {
        Undefined = 0,
        Sit = 1,
        SleepBack = 2,
        Standing = 3,
        eStanding = 4,
        eRiding = 5,
        None = 6,
        BeachTowel = 7,
        k4LeggedTiedToPostHitchingPost = 8,
        kPostureWalking = 9,
        Posture = 10,
        RabbitHole = 11,
        kPetSittingOnGround = 12,
        Hoverboard = 13,
        Rest = 14,
        Sitting = 15,
        kPostureCarryBaby = 16,
        kPostureScuba = 17,
        kHold = 18,
        kPostureBeingCarried = 19,
        InCrib = 20,
        k4LeggedActorWalking4 = 21,
        Skating = 22,
        kPostureSittingInCar = 23,
        CarTitle = 24,
        kScriptPosturePassengerSide = 25,
        POOL_SWIM = 26,
        kPostureStanding = 27,
        kCarrySittingInWater = 28,
        Seated = 29,
        Stand = 30,
        Default = 31,
        Pounce = 32,
        Children = 33
    }
}
