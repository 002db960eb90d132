/*
 * Gives the terrible-movie buff a genre-specific name. On addition, if the actor's current
 * interaction is an AttendShow, the instance's mBuffName becomes kLocalizationKey followed by the
 * show's genre name. Otherwise the name is left unchanged.
 */
using static Sims3.Gameplay.Abstracts.ShowVenue;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
   public class BuffSawATerribleGenreMovie : Buff
   {
      private const string kLocalizationKey = "Gameplay/Objects/RabbitHoles/ShowVenue/AttendShow:SawATerrible";

      public BuffSawATerribleGenreMovie(Buff.BuffData info)
         : base(info)
      {
      }

      public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
      {
         if (bm.Actor.CurrentInteraction != null)
         {
            AttendShow show = bm.Actor.CurrentInteraction as AttendShow;
            if (show != null)
            {
               // Plain concatenation, so the genre name follows SawATerrible with no separator.
               // base.OnAddition is not called in this override.
               bi.mBuffName = kLocalizationKey + show.GetGenreName();
            }
         }
      }
   }
}
