/*
 * Carry the arguments for creating an image or painting object: the painter, the picture resource,
 * which copy number this is, canvas quality, an optional portrait subject and a style.
 * PictureFrameInitParameters is a preset for a plain picture: copy number 0, normal quality, no
 * subject and the default style. The protected and private parameterless constructors leave every
 * field at its default.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Objects.HobbiesSkills
{
    public class ImageObjectInitParameters : Simulator.ObjectInitParameters
    {
        public Sim Painter;
        public ResourceKey PictureKey;
        public int NthPainting;         // the Nth painting of this image -- for tracking originals vs. copies
        public PaintingSkill.PaintingQuality CanvasQuality;
        public SimDescription PortraitSubject;
        public PaintingStyle Style;

        protected ImageObjectInitParameters()
            : base()
        {
        }

        public ImageObjectInitParameters(Sim painter, ResourceKey pictureKey,
            int numMade, PaintingSkill.PaintingQuality q, SimDescription portraitSubject, PaintingStyle style)
            : base()
        {
            Painter = painter;
            PictureKey = pictureKey;
            NthPainting = numMade;
            CanvasQuality = q;
            PortraitSubject = portraitSubject;
            Style = style;
        }
    }

    public class PictureFrameInitParameters : ImageObjectInitParameters
    {
        private PictureFrameInitParameters() : base()
        {
        }

        /// <summary>
        /// The owner fills the Painter slot; the other painting-specific values are fixed to their
        /// neutral defaults.
        /// </summary>
        public PictureFrameInitParameters(Sim owner, ResourceKey picture)
            : base(owner, picture, 0, PaintingSkill.PaintingQuality.normal, null, default(PaintingStyle))
        {
        }
    }


}
