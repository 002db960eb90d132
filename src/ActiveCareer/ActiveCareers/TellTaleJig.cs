/*
 * Marks out a space where a story is told, and lets the teller and the listening sims overlap it
 * in hand-tool intersection tests. Callers set these sims through SetStoryTeller and
 * SetStoryListeners. Every other object falls back to the base Jig rule.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public class TellTaleJig : Jig
    {
        public TellTaleJig()
        {
        }

        /// <summary>
        /// The sim telling the story. It is matched by reference in HandToolAllowIntersection and
        /// stays null until SetStoryTeller is called.
        /// </summary>
        private Sim mStoryTeller;

        public void SetStoryTeller(Sim storyTeller)
        {
            mStoryTeller = storyTeller;
        }

        /// <summary>
        /// Holds the caller's list itself, not a copy, so later changes to that list affect
        /// intersection checks. A null list is allowed and matches no one.
        /// </summary>
        private List<Sim> mStoryListeners;

        public void SetStoryListeners(List<Sim> listeners)
        {
            mStoryListeners = listeners;
        }

        public override bool HandToolAllowIntersection(IGameObject objectToIntersect, Matrix44 testMatrix, bool bThisObjectShifted)
        {
            // The teller and the listeners may intersect the jig while a story is told.
            if (objectToIntersect == mStoryTeller)
            {
                return true;
            }
            else
            {
                if (mStoryListeners != null)
                {
                    foreach (Sim sim in mStoryListeners)
                    {
                        if (sim == objectToIntersect)
                        {
                            return true;
                        }
                    }
                }
            }

            return base.HandToolAllowIntersection(objectToIntersect, testMatrix, bThisObjectShifted);
        }
    }
}
