/*
 * Indexes interaction and target pairs by the commodities their tradeoffs output, so callers can
 * ask which interactions satisfy a commodity. Pairs are added from objects, postures or single
 * definitions, and each is filed under every output commodity that passes
 * ValidForCommodityInteractionMap. Removal walks the same outputs and deletes lists that become
 * empty. Every map registers itself in sAllMaps when constructed; Dispose unregisters it, while
 * CleanUpCommodityInteractionMaps and ClearStatics prune or empty that registry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interfaces;


namespace Sims3.Gameplay.Autonomy
{
    [Persistable(false)]
    public class CommodityInteractionMap : ICommodityInteractionMap, IDisposable
    {
        /// <summary>
        /// Set to null by an explicit Dispose; a null Source makes CleanUpCommodityInteractionMaps
        /// drop the map, and GetName calls ToString on it.
        /// </summary>
        public object Source;
        public string Name;
        public static List<CommodityInteractionMap> sAllMaps = new List<CommodityInteractionMap>();

        /// <summary>
        /// Keys are CommodityKind values cast to ulong. Removal deletes a key whose list empties,
        /// but StreamOut empties lists and keeps their keys.
        /// </summary>
        private Dictionary<ulong, List<InteractionObjectPair>> mTable = new Dictionary<ulong, List<InteractionObjectPair>>();

        public CommodityInteractionMap( object source, string name )
        {
            Source = source;
            Name = name;
            sAllMaps.Add( this );
        }

        ~CommodityInteractionMap()
        {
            Dispose( true );
        }

        public virtual void Dispose()
        {
            Dispose( false );
        }

        /// <summary>
        /// The explicit path (false) removes the map from sAllMaps, nulls Source and suppresses
        /// finalization; the finalizer path (true) does nothing.
        /// </summary>
        private void Dispose( bool bFromDtor )
        {

            if ( !bFromDtor && sAllMaps.Contains( this ) )
            {
                sAllMaps.Remove( this );
                this.Source = null;
            }

            if ( !bFromDtor )
            {
                GC.SuppressFinalize( this );
            }
        }

        /// <summary>
        /// Source must be non-null; after Dispose it is null and this call would throw.
        /// </summary>
        public string GetName()
        {
            return Source.ToString() + " " + Name;
        }

        /// <summary>
        /// Lists do not check for existing pairs, so adding the same object twice files its
        /// interactions twice.
        /// </summary>
        public void AddObject( IGameObject x)
        {
            foreach ( InteractionObjectPair io in x.Interactions )
            {
                AddInteractionsForObject(io);
            }
        }

        /// <summary>
        /// List.Remove drops one matching pair per commodity, matched by InteractionObjectPair
        /// equality.
        /// </summary>
        public void RemoveObject( IGameObject x )
        {
            foreach( InteractionObjectPair io in x.Interactions)
            {
                RemoveInteractionForObject(io);
            }
        }

        /// <summary>
        /// A posture already owned by any map is ignored, so a posture belongs to at most one map.
        /// Once claimed, its interactions are filed, and a container, if present, gets a proxy
        /// interaction for the posture.
        /// </summary>
        public void AddPosture( Posture posture )
        {
            if ( posture.CommodityInteractionMap != null )
            {
                return;
            }
            posture.CommodityInteractionMap = this;
            foreach ( InteractionObjectPair io in posture.Interactions )
            {
                AddInteractionsForObject( io );
            }

            if(posture.Container != null)
            {
                PostureInteractionProxyForObjects.Definition proxyInteraction = new PostureInteractionProxyForObjects.Definition( posture );
                posture.Container.Interactions.Add(new InteractionObjectPair(proxyInteraction, posture.Container));
            }
        }

        /// <summary>
        /// Only the owning map removes the posture. The proxy is removed through a newly built
        /// pair, so this depends on InteractionObjectPair equality matching the pair added in
        /// AddPosture.
        /// </summary>
        public void RemovePosture( Posture posture )
        {
            if ( posture.CommodityInteractionMap != this )
            {
                return;
            }

            foreach ( InteractionObjectPair io in posture.Interactions )
            {
                RemoveInteractionForObject( io );
            }

            if(posture.Container != null)
            {
                PostureInteractionProxyForObjects.Definition proxyInteraction = new PostureInteractionProxyForObjects.Definition( posture );
                posture.Container.Interactions.Remove(new InteractionObjectPair(proxyInteraction, posture.Container));
            }
            posture.CommodityInteractionMap = null;
        }

        /// <summary>
        /// A pair filed under several commodities has AddTuning called once for each list it is in.
        /// </summary>
        public void UpdateAllTuning()
        {
            foreach(KeyValuePair<ulong, List<InteractionObjectPair>> pair in mTable)
            {
                List<InteractionObjectPair> objects = pair.Value;
                foreach(InteractionObjectPair io in objects)
                {
                    io.AddTuning();
                }
            }
        }

        /// <summary>
        /// True only when the commodity has a non-empty list; after StreamOut the key can remain
        /// with an empty list and this returns false.
        /// </summary>
        public bool SatisfiesCommodity( CommodityKind commodity )
        {
            List<InteractionObjectPair> objects;
            if(mTable.TryGetValue((ulong)commodity, out objects))
            {
                return objects.Count > 0;
            }
            return false;
        }

        /// <summary>
        /// True as soon as one pair's definition is not an IMetaInteractionDefinition; a list
        /// holding only meta definitions returns false.
        /// </summary>
        public bool SatisfiesCommodityUsingLocalAutonomy( CommodityKind commodity )
        {
            List<InteractionObjectPair> objects;
            if(mTable.TryGetValue((ulong)commodity, out objects))
            {
                foreach(InteractionObjectPair pair in objects)
                {
                    if ( !( pair.InteractionDefinition is IMetaInteractionDefinition ) )
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Writes each commodity name, then its pairs as definition(target) on tab-indented lines,
        /// with a blank line after each commodity.
        /// </summary>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            foreach ( KeyValuePair<ulong, List<InteractionObjectPair>> pair in this.mTable )
            {
                CommodityKind kind = (CommodityKind)pair.Key;
                str.Append( kind.ToString() + ": " + System.Environment.NewLine );
                foreach ( InteractionObjectPair i in pair.Value )
                {
                    str.Append( "\t" + i.InteractionDefinition.ToString() + "(" + i.Target.ToString() + ")" + System.Environment.NewLine );
                }
                str.Append( System.Environment.NewLine );
            }

            return str.ToString();
        }

        #region ICommodityInteractionMap

        /// <summary>
        /// Returns the dictionary's live key view, so it reflects later additions and removals.
        /// </summary>
        public ICollection<ulong> CommoditiesSatisfied
        {
            get
            {
                return this.mTable.Keys;
            }
        }

        /// <summary>
        /// The values view hands out the stored lists themselves, so changes made through them
        /// alter the map.
        /// </summary>
        public ICollection<List<InteractionObjectPair>> Interactions
        {
            get
            {
                return this.mTable.Values;
            }
        }

        #endregion

        public void AddInteraction( InteractionDefinition i, GameObject x)
        {
            InteractionObjectPair iop = new InteractionObjectPair(i,x);
            AddInteractionsForObject(iop);
        }

        /// <summary>
        /// Adds the interaction to the map under each commodity its tradeoff outputs.
        /// </summary>
        /// <param name="i">An interaction and its target</param>
        public void AddInteractionsForObject( InteractionObjectPair i )
        {
            Tradeoff t = i.Tradeoff;
            // A pair without a tradeoff is not filed under any commodity.
            if ( t != null )
            {
                foreach ( CommodityChange c in t.mOutputs )
                {
                    if ( c.ValidForCommodityInteractionMap() )
                    {
                        AddInteractionForCommodity( c.Commodity, i );
                    }
                }
            }
        }

        /// <summary>
        /// Returns the list of InteractionObjectPairs stored for the commodity.
        /// May return null if no interaction can match.
        /// </summary>
        /// <param name="c">The commodity to query</param>
        public List<InteractionObjectPair> InteractionsForCommodity( CommodityKind c )
        {
            List<InteractionObjectPair> outList;
            if(mTable.TryGetValue((ulong)c, out outList))
            {
                return outList;
            }
            return null;
        }

        /// <summary>
        /// Creates and registers the list the first time a commodity is used.
        /// </summary>
        private void AddInteractionForCommodity( CommodityKind c, InteractionObjectPair i )
        {
            List<InteractionObjectPair> interactions = InteractionsForCommodity( c );
            if ( interactions == null )
            {
                interactions = new List<InteractionObjectPair>();
                this.mTable.Add( (ulong)c, interactions );
            }
            interactions.Add( i );
        }

        private bool RemoveInteractionForCommodity( CommodityKind c, InteractionObjectPair p )
        {
            List<InteractionObjectPair> interactions = InteractionsForCommodity( c );
            if ( interactions != null )
            {
                bool removed = interactions.Remove( p );
                if ( interactions.Count == 0 )
                {
                    this.mTable.Remove( (ulong)c ); //have to get rid of the entry
                }
                return removed;
            }
            return false;
        }

        /// <summary>
        /// Keeps every key while emptying its list, so CommoditiesSatisfied still reports the
        /// commodity but SatisfiesCommodity returns false.
        /// </summary>
        internal void StreamOut()
        {
            foreach ( KeyValuePair<ulong,List<InteractionObjectPair>> pair in mTable)
            {
                pair.Value.Clear();
            }
            return;
        }

        /// <summary>
        /// Drops maps with no Source, or whose Source is an Inventory lacking an owner or owner
        /// proxy. After each removal the foreach breaks and a new scan starts, because changing
        /// sAllMaps mid-enumeration would throw. The loop ends after a full pass without removals.
        /// Removed maps are not disposed, and the count is returned.
        /// </summary>
        public static int CleanUpCommodityInteractionMaps()
        {
            int numRemoved = 0;
            bool changed;
            do
            {
                changed = false;
                foreach ( CommodityInteractionMap map in CommodityInteractionMap.sAllMaps )
                {
                    bool markAsRemove = false;
                    if ( map == null || map.Source == null )
                    {
                        markAsRemove = true;
                    }
                    else
                    {
                        Inventory inventoryItem = map.Source as Inventory;
                        if ( inventoryItem != null )
                        {
                            if ( inventoryItem.Owner == null || inventoryItem.Owner.Proxy == null )
                            {
                                markAsRemove = true;
                            }
                        }
                    }

                    if ( markAsRemove )
                    {
                        CommodityInteractionMap.sAllMaps.Remove( map );
                        changed = true;
                        numRemoved++;
                        break;
                    }
                }
            } while ( changed );
            return numRemoved;
        }

        /// <summary>
        /// Each Dispose removes sAllMaps[0] from the list, and that removal is what moves the loop
        /// forward.
        /// </summary>
        public static void ClearStatics()
        {
            while ( CommodityInteractionMap.sAllMaps.Count > 0 )
            {
                CommodityInteractionMap.sAllMaps[0].Dispose();
            }
        }

        public void LogDumpSummary()
        {
        }

        public void LogDumpDetails()
        {
        }

        /// <summary>
        /// Mirrors AddInteractionsForObject, removing the pair from each valid output commodity's
        /// list.
        /// </summary>
        public void RemoveInteractionForObject( InteractionObjectPair iop )
        {
            Tradeoff t = iop.Tradeoff;
            if ( t != null )
            {
                foreach ( CommodityChange c in t.mOutputs )
                {
                    if ( c.ValidForCommodityInteractionMap() )
                    {
                        RemoveInteractionForCommodity( c.Commodity, iop );
                    }
                }
            }
        }
    }
}
