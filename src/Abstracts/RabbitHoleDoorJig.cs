/*
 * Defines a hidden helper object that only survives creation through code that supplies
 * DoorJigParams. It destroys itself when created without those parameters, and when loaded while
 * the game was loaded from a world file. On startup it hides its model. It returns false from
 * content export.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;

namespace Sims3.Gameplay.Abstracts
{
    public class RabbitHoleDoorJig : GameObject
    {
        public override void OnCreation()
        {
            DoorJigParams jigParams = Simulator.GetObjectInitParameters(ObjectId) as DoorJigParams;
            if (jigParams == null)
            {
                // Destroy is called but base.OnCreation still runs afterwards.
                Destroy();
            }
            base.OnCreation();
        }

        public override void OnLoad()
        {
            if (Gameflow.sGameLoadedFromWorldFile)
            {
                Destroy();
            }
            base.OnLoad();
        }

        public override void OnStartup()
        {
            base.OnStartup();
            // Only the model is hidden; the object itself stays in the world.
            this.SetHiddenFlags(HiddenFlags.Model);
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // Always reports false, so the jig is never written out with exported content.
            return false;
        }
    }
}
