/*
 * Reads the Logic skill's saved data back from a property stream, using the same layouts the
 * writer produces. Each Import overload is chosen by its out parameter and reads a version, a
 * count and then that many entries from mStream. Telescope discoveries are stored differently, as
 * numbered child streams. Each child holds a type name that is resolved by reflection and
 * instantiated, and the new object then imports its own fields. Every overload returns false when
 * the stream is missing, the version is rejected or an entry fails.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Skills
{
	internal class LogicPropertyStreamReader : PropertyStreamReader
	{
		/// <summary>
		/// Base id for the discovery child streams; the nth discovery is stored at this id plus n,
		/// matching the writer's numbering.
		/// </summary>
		private const uint kTelescopeDiscoveriesArrayId = 150311177u;
		private const uint kNameId = 150313899u;

		public bool Import( out Dictionary<ulong, bool> simsTutored )
		{
			simsTutored = null;
			if ( mStream == null )
			{
				return false;
			}

			int version = mStream.ReadInt32();
			// Only version 0 is accepted; any newer version returns false and leaves simsTutored
			// null.
			if ( version > (int)0 )
			{
				return false;
			}

			int count = mStream.ReadInt32();
			simsTutored = new Dictionary<ulong, bool>();
			for ( int i = 0; i < count; ++i )
			{
				ulong id = mStream.ReadUInt64();
				bool status = mStream.ReadBoolean();
				// Assigning through the indexer lets a repeated id overwrite the earlier entry
				// instead of throwing.
				simsTutored[id] = status;
			}

			return true;
		}

		public bool Import( IPropertyStreamReader reader, out ITelescopeDiscovery data )
		{
			data = null;

			string assemblyQualifiedName;
			reader.ReadString( kNameId, out assemblyQualifiedName, string.Empty );

			Type classType = Type.GetType( assemblyQualifiedName );
			if ( classType == null )
			{
				return false;
			}

			if ( !typeof( ITelescopeDiscovery ).IsAssignableFrom( classType ) )
			{
				return false;
			}

			object[] parameters = new object[] { };
			// An empty argument array yields an empty Type[], so this looks up the public
			// parameterless constructor.
			ConstructorInfo constructor = classType.GetConstructor( Type.GetTypeArray( parameters ) );
			if ( constructor == null )
			{
				return false;
			}

			data = constructor.Invoke( null ) as ITelescopeDiscovery;
			if ( data == null )
			{
				return false;
			}

			// The new instance reads its own fields from the same child reader, and its result
			// becomes this method's result.
			return data.Import( reader );
		}

		public bool Import( out List<ITelescopeDiscovery> telescopeDiscoveries )
		{
			telescopeDiscoveries = new List<ITelescopeDiscovery>();

			if ( mStream == null )
			{
				return false;
			}

			uint version = mStream.ReadUInt32();
			if ( version < 1u )
			{
				return false;
			}

			uint count = mStream.ReadUInt32();
			// Child ids run upward from the base id, so a count of 3 visits base, base+1 and
			// base+2.
			for ( uint i = kTelescopeDiscoveriesArrayId;
				i < kTelescopeDiscoveriesArrayId + count; ++i )
			{
				ITelescopeDiscovery discovery;
				IPropertyStreamReader reader = base.GetChild( i );
				// The first missing child or failed entry returns false, and the entries already
				// added stay in the list.
				if ( ( reader == null ) || ( !Import( reader, out discovery ) ) )
				{
					return false;
				}

				telescopeDiscoveries.Add( discovery );
			}

			return true;
		}

		public bool Import( out List<LogicSkill.PotionType> discoveredPotionTypes )
		{
			discoveredPotionTypes = new List<LogicSkill.PotionType>();

			if ( mStream == null )
			{
				return false;
			}

			int version = mStream.ReadInt32();
			if ( version > 1 )
			{
				return false;
			}

			int count = mStream.ReadInt32();

			for ( int i = 0; i < count; ++i )
			{
				int discoveredPotionType = mStream.ReadInt32();
				discoveredPotionTypes.Add( (LogicSkill.PotionType)discoveredPotionType );
			}

			return true;
		}

		public bool Import( out PairedListDictionary<LogicSkill.PotionType, int> potionsMadeOfType )
		{
			potionsMadeOfType = new PairedListDictionary<LogicSkill.PotionType, int>();

			if ( mStream == null )
			{
				return false;
			}

			int version = mStream.ReadInt32();
			if ( version > 1 )
			{
				return false;
			}

			int count = mStream.ReadInt32();

			for ( int i = 0; i < count; ++i )
			{
				LogicSkill.PotionType discoveredPotionType = (LogicSkill.PotionType)mStream.ReadInt32();
				int discoveredCount = mStream.ReadInt32();
				potionsMadeOfType[discoveredPotionType] = discoveredCount;
			}

			return true;
		}
	}
}
