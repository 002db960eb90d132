/*
 * Outcome of an online gift: an object, cash, or Failure.
 */
using System;

namespace Sims3.Gameplay.OnlineGiftingSystem;

internal enum RewardedObject
{
	Object,
	Cash,
	Failure
}
