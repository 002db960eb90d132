namespace Sims3.Gameplay.Socializing
{
    // How two Sims greet each other. The value goes to the "GreetType" parameter of the
    // social_greet state machine, which picks its clips by the name of the value.
    public enum GreetType
    {
        kGreetTypeHandshake,
        kGreetTypeFastHandshake,
        kGreetTypeKiss,
        kGreetTypeDoubleCheekKiss,
        kGreetTypeAwkwardDoubleCheekKiss,
        kGreetTypeBow,
        kGreetTypeAlternateBow,
        kGreetTypeAlternateCuratsy,
        // The greeting a Sim gives a pet or its owner when adopting.
        Friendly,
    }
}
