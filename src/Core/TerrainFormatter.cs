/*
 * Persistence formatter for the terrain that never builds a new object and reads or writes no data
 * of its own.
 */
using System;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.RealEstate;
using Sims3.UI;

namespace Sims3.Gameplay.Core
{
    public class TerrainFormatter : IPersistFormatter
    {
        public object Precreate(FastStreamReader reader, IPersistReader persistReader, Type type)
        {
            // Every load resolves to the existing singleton, so saved references point at the live
            // terrain rather than a copy.
            return Terrain.Singleton;
        }

        /// <summary>
        /// Nothing is read back, so this formatter restores none of the terrain's state.
        /// </summary>
        public void Read(ref object obj, FastStreamReader reader, IPersistReader persistReader, Type type)
        {
            // nothing to do!
        }

        public void Write(object obj, FastStreamWriter writer, IPersistWriter persistWriter)
        {
            // nothing to do!
        }
    }
}
