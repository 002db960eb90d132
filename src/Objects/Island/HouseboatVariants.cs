/*
 * Defines six Houseboat subclasses that differ only in their Size override, each returning one
 * fixed HouseboatSize value. Because Size is overridden, code that holds any of these through a
 * Houseboat reference gets the variant's own size, so the choice of class fixes the size value and
 * nothing else.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.CAS;


namespace Sims3.Gameplay.Objects.Island
{
    public class HouseboatSmall : Houseboat
    {
        /// <summary>
        /// The getter returns a constant, so an object's reported size cannot change during its
        /// lifetime.
        /// </summary>
        public override HouseboatSize Size
        {
            get { return HouseboatSize.Small; }
        }
    }

    public class HouseboatMedium : Houseboat
    {
        public override HouseboatSize Size
        {
            get { return HouseboatSize.Medium; }
        }
    }

    public class HouseboatLarge : Houseboat
    {
        public override HouseboatSize Size
        {
            get { return HouseboatSize.Large; }
        }
    }

    public class Houseboat6x20 : Houseboat
    {
        public override HouseboatSize Size
        {
            get { return HouseboatSize.Size6x20; }
        }
    }

    public class Houseboat6x20CurvedBow : Houseboat
    {
        public override HouseboatSize Size
        {
            get { return HouseboatSize.Size6x20CurvedBow; }
        }
    }

    public class Houseboat8x18CurvedBow : Houseboat
    {
        public override HouseboatSize Size
        {
            get
            {
                return HouseboatSize.Size8x18CurvedBow;
            }
        }
    }
}
