/*
 * A set of tunable party settings, each a readonly field with a default value. They cover
 * preparation and invitation timing, guests bringing friends and food, when children leave, and
 * how long guests stay.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Situations
{
  public class PartyParams
  {
    [TunableComment("How long the host will prepare before the party starts (in hours)")]
    [Tunable]
    public readonly int PreparationTime = 2;
    [TunableComment("Percentage chance (0 to 100) of bringing a friend along to the party")]
    [Tunable]
    public readonly float PercentageChanceOfBringingAFriend = 30f;
    [TunableComment("Min length of party (in hours): Sims will not leave until this many hours after they arrive (unless motive distress)")]
    [Tunable]
    public readonly float MinPartyTime = 2f;
    [TunableComment("Percentage chance of bringing food")]
    [Tunable]
    public readonly float ChanceOfBringingFood = 90f;
    [TunableComment("Time (in 24 hours) at which children (and their parents) will leave the party")]
    [Tunable]
    public readonly int HourAtWhichChildrenGoHome = 22;
    [Tunable]
    public readonly float InitialDesireToSocialize = 1000f;
    [TunableComment("Ratio of mood -> liking update when leaving the party (0.1 means that mood of +90 is turned into +9 liking)")]
    [Tunable]
    public readonly float RatioOfMoodToLikingChangeWhenLeavingParty = 0.1f;
    [TunableComment("How Many Hours before the Party Start the Host invites Guests to Start coming over")]
    [Tunable]
    public readonly float HoursBeforePartyToInvite = 1f;
    [TunableComment("How Often the Party Checks if people should leave the party. Minutes")]
    [Tunable]
    public readonly float MinutesPerLeavingCheck = 15f;
    [TunableComment("This changes Rel to a scale of 0-200, multiplies it by this number, and adds you min party time to get how long you'll stay to start. Hours")]
    [Tunable]
    public readonly float RelToTimeMod = 0.01f;
    [Tunable]
    [TunableComment("Each MinutesPerLeavingCheck you get an additional Your Mood * MoodToTimeMod Minutes to stay")]
    public readonly float MoodToTimeMod = 0.01f;
  }
}
