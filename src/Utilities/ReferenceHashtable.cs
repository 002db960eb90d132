/*
 * Maps object references to integer indices using a chained hash table. Lookups hash with
 * GetHashCode but match only by reference through TestEquality. TryAdd hands out indices 1, 2, 3…
 * from the element counter, then links the node through Add. Add grows the table once the counter
 * reaches the bucket count. Count reports that counter, which AddDuplicateItem can raise without
 * storing anything.
 */
using System;

namespace Sims3.Gameplay.Utilities
{
    class ReferenceHashtable
    {
        private class Node
        {
            public Node mNext;
            public object mObject;
            public int mIndex;
        };
        /// <summary>
        /// Starts at 1223 buckets; Rehash grows this to 2n+1, so 1223 becomes 2447.
        /// </summary>
        Node[] mHashBuckets = new Node[1223];
        int mElementCount = 0;

        public int Count
        {
            get
            {
                return mElementCount;
            }
        }

        private bool TestEquality( object a, object b )
        {
            // == on two object-typed values compares references, so distinct but equal objects
            // never match.
            if ( a == b ) return true;

            return false;
        }

        public int this[ object obj ]
        {
            get
            {
                // Null maps to 0, a value TryAdd never hands out because its indices start at 1.
                if ( obj == null )
                    return 0;

                int hashBuckets = mHashBuckets.Length;

                int hashCode = obj.GetHashCode();
                // Casting to uint keeps negative hash codes in range: -1 becomes 4294967295, and
                // 4294967295 % 1223 is bucket 428.
                int hashBucket = ( int )( ( uint )hashCode % ( uint )hashBuckets );

                for ( Node node = mHashBuckets[hashBucket]; node != null; node = node.mNext )
                {
                    if ( TestEquality( node.mObject, obj ) )
                    {
                        return node.mIndex;
                    }
                }

                // Unlike TryGetValue, a missing object throws here instead of returning 0.
                throw new ArgumentException( "Object not found." );
            }
        }

        public void Clear()
        {
            for ( int iBucket = 0; iBucket < mHashBuckets.Length; iBucket++ )
                mHashBuckets[iBucket] = null;

            mElementCount = 0;
        }

        public bool ContainsKey( object obj )
        {
            int index;
            return TryGetValue( obj, out index );
        }

        public bool TryGetValue( object obj, out int index )
        {
            int hashBuckets = mHashBuckets.Length;

            // obj must be non-null; unlike the indexer there is no null check before GetHashCode.
            int hashCode = obj.GetHashCode();
            int hashBucket = ( int )( ( uint )hashCode % ( uint )hashBuckets );

            for ( Node node = mHashBuckets[hashBucket]; node != null; node = node.mNext )
            {
                if ( TestEquality( node.mObject, obj ) )
                {
                    index = node.mIndex;

                    return true;
                }
            }

            index = 0;

            return false;
        }

        public bool TryAdd( object obj, out int index )
        {
            int hashBuckets = mHashBuckets.Length;

            int hashCode = obj.GetHashCode();
            int hashBucket = ( int )( ( uint )hashCode % ( uint )hashBuckets );

            for ( Node node = mHashBuckets[hashBucket]; node != null; node = node.mNext )
            {
                if ( TestEquality( node.mObject, obj ) )
                {
                    index = node.mIndex;

                    return false;
                }
            }

            // Pre-increment makes the first index 1, and the counter is already raised before Add
            // compares it with the bucket count.
            index = ++mElementCount;

            Add( obj, index );

            return true;
        }

        public void Add( object obj, int index )
        {
            int hashBuckets = mHashBuckets.Length;

            int hashCode = obj.GetHashCode();

            // Add itself leaves mElementCount unchanged, so only TryAdd or AddDuplicateItem
            // advance the count that triggers growth.
            if ( mElementCount >= hashBuckets )
            {
                Rehash();

                hashBuckets = mHashBuckets.Length;
            }

            int hashBucket = ( int )( ( uint )hashCode % ( uint )hashBuckets );

            Node node = new Node();

            node.mObject = obj;
            node.mIndex = index;
            // New nodes go on the chain head, so the most recent entry in a bucket is found first.
            node.mNext = mHashBuckets[hashBucket];

            mHashBuckets[hashBucket] = node;
        }

        public void AddDuplicateItem()
        {
            // Only raises the counter, so Count and the next TryAdd index move on without a node
            // being stored.
            mElementCount++;
        }

        void Rehash()
        {
            int oldHashBuckets = mHashBuckets.Length;
            int newHashBuckets = ( mHashBuckets.Length * 2 ) + 1;

            Node[] newHashBucketArray = new Node[newHashBuckets];

            for ( int oldBucketIndex = 0; oldBucketIndex < oldHashBuckets; oldBucketIndex++ )
            {
                for ( Node node = mHashBuckets[oldBucketIndex]; node != null; )
                {
                    int newBucketIndex = ( int )( ( uint )node.mObject.GetHashCode() % ( uint )newHashBuckets );

                    // The next link must be saved before relinking, because pushing the node onto
                    // the new chain overwrites mNext.
                    Node nodeNext = node.mNext;

                    node.mNext = newHashBucketArray[newBucketIndex];
                    newHashBucketArray[newBucketIndex] = node;

                    node = nodeNext;
                }
            }

            mHashBuckets = newHashBucketArray;
        }
    }
}
