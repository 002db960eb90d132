/*
 * Gives each service its own bit in a 64-bit [Flags] set, so one ulong can hold any mix of
 * services. It also adds two named combinations that share the Butler bit.
 */
using System;

namespace Sims3.Gameplay.Services
{
    [Flags]
    public enum ServiceType : ulong
    {
        None                        = 0,
        Maid                        = 1 << 0,
        PizzaDelivery               = 1 << 1,
        Babysitter                  = 1 << 2,
        Repairman                   = 1 << 3,
        Burglar                     = 1 << 4,
        FakeMetaAutonomy            = 1 << 5,
        NewspaperDelivery           = 1 << 6,
        MailCarrier                 = 1 << 7,
        GrimReaper                  = 1 << 8,
        Police                      = 1 << 9,
        Repoman                     = 1 << 10,
        Firefighter                 = 1 << 11,
        SocialWorkerChildProtection = 1 << 12,
        SocialWorkerAdoption        = 1 << 13,
        Magician                    = 1 << 14,
        ScienceGeek                 = 1 << 15,

        TutorialNpcFisherman        = 1 << 16,
        TutorialNpcBugCollector     = 1 << 17,
        TutorialNpcSeedCollector    = 1 << 18,
        TutorialNpcGemCollector     = 1 << 19,

        Butler                      = 1 << 20,
        Bartender                   = 1 << 21,
        Dancer                      = 1 << 22,

        SocialWorkerPetPutUp        = 1 << 23,
        SocialWorkerPetAdoption     = 1 << 24,                

        SingAGram          			= 1 << 25,

        Singer                      = 1 << 26,
        PerformanceArtist           = 1 << 27,
        DJ                          = 1 << 28,

        UniversityMascot            = 1U << 29,
        
        Resortworker                = 1U << 30,
        
        /// <summary>
        /// From bit 31 on, the literal must be 1UL. An int 1 &lt;&lt; 31 is negative and cannot
        /// convert to this ulong constant, and an int 1 &lt;&lt; 32 would wrap to 1, the Maid bit,
        /// because int shift counts are taken mod 32.
        /// </summary>
        ResortMaintenanceLow        = 1UL << 31,
        
        ResortMaintenanceMedium     = 1UL << 32,
        
        ResortMaintenanceHigh       = 1UL << 33,

        ResortworkerBar             = 1UL << 34,

        TimeTraveler                = 1UL << 35,

        /// <summary>
        /// Shift binds tighter than |, so this is 4 | 0x100000 = 0x100004, the Babysitter and
        /// Butler bits. A value with either bit set gives a nonzero AND with it, while HasFlag
        /// needs both bits.
        /// </summary>
        ChildCareServices          = 4 | 1UL << 20,     // Babysitter, Butler
        /// <summary>
        /// Likewise 1 | 0x100000 = 0x100001, the Maid and Butler bits.
        /// </summary>
        CleaningServices           = 1 | 1UL << 20,     // Maid, Butler,
        /// <summary>
        /// Psychic takes bit 36, the next free single bit after TimeTraveler (35), and is not part
        /// of either combination.
        /// </summary>
        Psychic = 1UL << 36
    }
}
