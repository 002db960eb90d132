/*
 * Holds one static, tunable float that sets the minimum level required for the "ever heard of me?"
 * social interaction.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Socializing
{
    [Persistable(false)]
    public static class ShowtimeSocialTunables
    {
        [Tunable]
        [TunableComment("Minimum level a sim needs to be to use the ever heard of me? interaction.")]
        public static float kLevelToSocialEverHeardOfMe = 5f;
    }
}
