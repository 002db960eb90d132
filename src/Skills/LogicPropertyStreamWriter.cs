/*
 * Writes the Logic skill's data into a property stream in the layouts the matching reader expects:
 * a version, a count, then each entry's fields. Telescope discoveries are written as numbered
 * child streams instead. A null collection writes nothing and still returns true.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Skills
{
	internal class LogicPropertyStreamWriter : PropertyStreamWriter
	{
		private const uint kTelescopeDiscoveriesArrayId = 150311177u;
		private const uint kNameId = 150313899u;

		public bool Export( Dictionary<ulong,bool> simsTutored )
		{
			if ( simsTutored == null )
			{
				return true;
			}

			// Version 0 is the only value the reader accepts for this block.
			const int version = (int)0;
			mStream.Write( version );

			int count = simsTutored.Count;
			mStream.Write( count );
			foreach ( KeyValuePair<ulong, bool> kvp in simsTutored )
			{
				mStream.Write( kvp.Key );
				mStream.Write( kvp.Value );
			}

			return true;
		}

		public bool Export( List<ITelescopeDiscovery> telescopeDiscoveries )
		{
			if ( telescopeDiscoveries == null )
			{
				return true;
			}

			const int version = 1;
			mStream.Write( version );

			int arrayCount = telescopeDiscoveries.Count;
			mStream.Write( arrayCount );

			// Child ids start at the shared base id and rise by one per discovery, which is how
			// the reader finds them again.
			uint i = kTelescopeDiscoveriesArrayId;
			foreach ( ITelescopeDiscovery discovery in telescopeDiscoveries )
			{
				IPropertyStreamWriter writer = base.CreateChild( i++ );
				// The assembly-qualified name lets the reader rebuild the concrete type with
				// Type.GetType before it reads the fields.
				writer.WriteString( kNameId, discovery.GetType().AssemblyQualifiedName );
				discovery.Export( writer );
				// Each child is committed after its discovery has exported and before the next
				// child is created.
				base.CommitChild();
			}

			return true;
		}

		public bool Export( List<LogicSkill.PotionType> discoveredPotionTypes )
		{
			if ( discoveredPotionTypes == null )
			{
				return true;
			}

			const int version = 1;
			mStream.Write( version );
			int count = discoveredPotionTypes.Count;
			mStream.Write( count );

			foreach ( LogicSkill.PotionType discovery in discoveredPotionTypes )
			{
				// Potion types are stored as their int values and cast back to the enum on import.
				mStream.Write( (int)discovery );
			}
			return true;
		}

		public bool Export( PairedListDictionary<LogicSkill.PotionType, int> potionsMadeOfType )
		{
			if ( potionsMadeOfType == null )
			{
				return true;
			}

			const int version = 1;
			mStream.Write( version );
			int count = potionsMadeOfType.Count;
			mStream.Write( count );

			foreach ( KeyValuePair<LogicSkill.PotionType, int> discovery in potionsMadeOfType )
			{
				mStream.Write( (int)discovery.Key );
				mStream.Write( discovery.Value );
			}
			return true;
		}
	}
}
