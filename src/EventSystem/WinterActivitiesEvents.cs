/*
 * Two activity events. A bowling event carries a score and a turkey flag, and a street art event
 * carries either the artist or a tip. Each takes its event id from the caller.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.EventSystem
{
    public class BowlingEvent : Event
    {
        private int mScore;
        private bool mTurkey;

        public int Score
        {
            get
            {
                return mScore;
            }
        }

        public bool Turkey
        {
            get
            {
                return mTurkey;
            }
        }

        private BowlingEvent()
        {
        }

        /// <summary>
        /// The actor is any IActor and the target any IGameObject, not necessarily Sims.
        /// </summary>
        public BowlingEvent(EventTypeId typeid, IActor actor, IGameObject target, int score, bool turkey)
            : base(typeid, actor, target)
        {
            mScore = score;
            mTurkey = turkey;
        }
    }

    public class StreetArtEvent : Event
    {
        private Sim mArtist;
        private int mTip;

        public Sim Artist
        {
            get
            {
                return mArtist;
            }
        }

        public int Tip
        {
            get
            {
                return mTip;
            }
        }
        

        private StreetArtEvent()
        {
        }

        /// <summary>
        /// This form sets only the artist, so Tip stays 0.
        /// </summary>
        public StreetArtEvent(EventTypeId eventType, Sim Actor, IGameObject Target, Sim Artist)
            : base(eventType, Actor, Target)
        {
            mArtist = Artist;
        }

        /// <summary>
        /// This form sets only the tip, so Artist stays null; a reader has to know which form was
        /// raised.
        /// </summary>
        public StreetArtEvent(EventTypeId eventType, Sim Actor, IGameObject Target, int tip)
            : base(eventType, Actor, Target)
        {
            mTip = tip;
        }
    }
}
