/*
 * Gives each insect kind a fixed 64-bit key, with Undefined as zero for no kind. The enum holds
 * only values, so any code that needs a kind must name its member rather than work the key out.
 */
namespace Sims3.Gameplay.Objects.Insect;

/// <summary>
/// The enum is backed by ulong because the GlowBug keys are larger than long.MaxValue and would not
/// fit a signed base type.
/// </summary>
public enum InsectType : ulong
{
	/// <summary>
	/// Zero is the default for any unset field of this type, so an uninitialised value reads as
	/// Undefined.
	/// </summary>
	Undefined = 0uL,
	/// <summary>
	/// Only some runs step by one: ButterflyMoth through BeetleRainbow are twenty consecutive keys,
	/// so Moth + 1 is Monarch. Elsewhere the gaps are irregular, and adding one to a key does not
	/// reach the next member.
	/// </summary>
	ButterflyMoth = 4146126537993194288uL,
	ButterflyMonarch = 4146126537993194289uL,
	ButterflyGold = 4146126537993194290uL,
	ButterflyRed = 4146126537993194291uL,
	ButterflyBlue = 4146126537993194292uL,
	ButterflyGreen = 4146126537993194293uL,
	ButterflyPurple = 4146126537993194294uL,
	ButterflySilver = 4146126537993194295uL,
	ButterflyZebra = 4146126537993194296uL,
	ButterflyKite = 4146126537993194297uL,
	BeetleLady = 4146126537993194298uL,
	BeetleCockroach = 4146126537993194299uL,
	BeetleJapanese = 4146126537993194300uL,
	BeetleWater = 4146126537993194301uL,
	BeetleLight = 4146126537993194302uL,
	BeetleRhino = 4146126537993194303uL,
	BeetleStag = 4146126537993194304uL,
	BeetleSpotted = 4146126537993194305uL,
	BeetleTrilobite = 4146126537993194306uL,
	BeetleRainbow = 4146126537993194307uL,
	ButterflyDart = 4146126581410688704uL,
	ButterflyBamboo = 4146126581410688705uL,
	ButterflyCrypt = 4146126581410688706uL,
	ButterflyCleopatra = 4146126581410688707uL,
	ButterflyPasha = 4146126581410688708uL,
	/// <summary>
	/// Keys are not in declaration order. ButterflyGlowy's key is far larger than BeetleScarab's
	/// below it, so Enum.GetValues, which sorts by unsigned value, lists members in a different
	/// order than they are written.
	/// </summary>
	ButterflyGlowy = 5986972941919115616uL,
	BeetleScarab = 4146126581410688709uL,
	BeetleAssassin = 4146126581410688710uL,
	BeetleCerambyx = 4146126581410688711uL,
	WillOTheWispGreen = 4146126581410685637uL,
	WillOTheWispBlue = 4146126581410685894uL,
	WillOTheWispPink = 4146126581410686151uL,
	BeetleTermite = 4146126581410686407uL,
	BeetleSpider = 4146126581410686663uL,
	GlowBugYellow = 13589330685383956224uL,
	GlowBugGreen = 13589330685791266848uL,
	GlowBugRed = 13589330685791266864uL,
	GlowBugBlue = 13589330685791266880uL,
	GlowBugPink = 13589330687415901040uL,
	GlowBugWhite = 13589330687415901056uL,
	GlowBugPurple = 13589330687415901072uL,
	GlowBugOrange = 13589330687415901088uL,
	BeetlePlasmaBug = 7533959568735214144uL,
	MosquitoStandard = 3641725621363142320uL,
	DediteNanite = 3394308206760317344uL,
	LiteNanite = 3394307107248689584uL,
	CausticNanite = 3394307107248689600uL,
	SpriteNanite = 3394307107683636000uL,
	TribbleNanite = 3394307107683636016uL,
	HeisenbergNanite = 3394307107683636032uL,
	LeptonNanite = 3394307107683636048uL,
	QuantumNanite = 3394307107683636064uL,
	CondensorNanite = 3394307107683636080uL,
	TunnellingNanite = 3394307107683636096uL,
	TorqueNanite = 3394307107683636112uL,
	AccretionNanite = 3394307107683636128uL,
	InductionNanite = 3394307107683636144uL,
	ImpedanceNanite = 3394307107683636160uL,
	DampingNanite = 3394307107683636176uL,
	DispersionNanite = 3394307107683636192uL,
	ThermopticNanite = 3394307107683636208uL,
	EntropicNanite = 3394307107683636224uL,
	DisplacementNanite = 3394307107683636240uL,
	UberNanite = 3394307107683636256uL,
	BeetlePillBug = 7551411048001278592uL,
	BeetleHoneypotAnt = 7551411048001278608uL
}
