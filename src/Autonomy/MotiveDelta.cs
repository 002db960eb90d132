/*
 * Stores one commodity's hourly change rate with separate enable flags for below and above zero;
 * the public constructor always sets Enabled and a neutral multiplier of one.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Autonomy;

[Persistable]
public class MotiveDelta
{
	public CommodityKind Motive;

	public float ChangePerHour;

	public bool Enabled;

	public bool EnabledBelowZero;

	public bool EnabledAboveZero;

	public float Multiplier;

	private MotiveDelta()
	{
	}

	public MotiveDelta(CommodityKind motive, float decay, bool enabledBelowZero, bool enabledAboveZero)
	{
		Motive = motive;
		Enabled = true;
		EnabledBelowZero = enabledBelowZero;
		EnabledAboveZero = enabledAboveZero;
		ChangePerHour = decay;
		Multiplier = 1f;
	}
}
