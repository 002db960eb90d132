using System;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.Autonomy
{
	/// <summary>
	/// Summary description for PriorityQueue.
	/// </summary>
	class PriorityQueue
	{
		/// <summary>
		/// Min-heap of the highest scores: the root is the lowest kept score, so it is the one
		/// evicted first.
		/// </summary>
		int mMaxNumElements;
		InteractionCandidate[] mArray;
		int mCurrentNumElements;

		#region Variables
		#endregion

		#region Constructors

		public PriorityQueue(int maxNumElements)
		{
			mMaxNumElements = maxNumElements;
			mArray = new InteractionCandidate[mMaxNumElements];
			for (int i=0; i<mMaxNumElements; i++)
			{
				// Slots are allocated once and then overwritten in place, so references handed out
				// by Element can change on a later Add.
				mArray[i] = new InteractionCandidate();
			}
			mCurrentNumElements = 0;
		}

		#endregion

		#region Methods

        public void Clear()
        {
            // Old slot contents stay until overwritten; only the count resets.
            mCurrentNumElements = 0;
        } // Clear()

		/// <summary>
		/// Drops interaction references from every slot, including those past the count.
		/// </summary>
		public void RemoveReferences() {
			for (int i=0; i<mMaxNumElements; i++) {
				mArray[i].InteractionObjectPair = null;
			}
		} // RemoveReferences()

        #endregion

		#region Properties
		public int CurrentNumElements
		{
			get 
			{
				return mCurrentNumElements;
			}

		}
		public InteractionCandidate SmallestElement
		{
			get 
			{
				return mArray[0];
			}
		}

		public InteractionCandidate Element(int i)
		{
			return mArray[i];
		}

		#endregion
		
		#region Private_Methods
		void ReplaceTopElement(InteractionObjectPair interaction, float score)
		{
			mArray[0].InteractionObjectPair = interaction;
			mArray[0].InteractionScore = score;
			ReSortAfterReplacingTopElement();
		}

		void ReSortAfterReplacingTopElement()
        {
            int index = 0;
            // Sift down. It stops when no child is smaller, keeping the heap property.
            while ((2 * index) + 1 < mCurrentNumElements)
            {
				InteractionCandidate parent = mArray[index];
                int smallestChildIndex = SmallestChildIndex(index);
				InteractionCandidate smallestChild = mArray[smallestChildIndex];
                // if the child score is not less than the parent score, then we have inserted the
                // element in its correct place in the queue, so break out of the loop
				if (smallestChild.CompareTo(parent) >= 0)
                {
                    break;
                }
                // bubble the child up by swapping it with the parent element
                mArray[index] = smallestChild;
                mArray[smallestChildIndex] = parent;
				
                // repeat with the child as the parent if we made a swap
                index = smallestChildIndex;
            }
		}

		void InsertElement(InteractionObjectPair interaction, float score)
		{
			// This member function is for inserting a new element into the
			// highest score queue when there is still room in the queue for the new element.

			// put the new element at the end of the queue
            int index = mCurrentNumElements;
			mArray[index].InteractionObjectPair = interaction;
			mArray[index].InteractionScore = score;

			// let the score bubble its way up to its correct place in the queue
            while (index > 0)
            {
                // Parent of index i is (i - 1) / 2; for example 5 maps to 2.
                int parentIndex = (index - 1) >> 1;
				InteractionCandidate child = mArray[index];
				InteractionCandidate parent = mArray[parentIndex];
				if (child.CompareTo(parent) >= 0)
                {
                    break;
                }
				// bubble the child up by replacing it with its parent
                mArray[parentIndex] = child;
                mArray[index] = parent;
				// repeat with the parent as the child if we made a swap
                index = parentIndex;
            }

			// update the current number of elements in the queue
            mCurrentNumElements++;
		}
		
		int SmallestChildIndex(int parentIndex)
		{
			int leftIndex = (2 * parentIndex) + 1;
			InteractionCandidate leftChild = mArray[leftIndex];
			// A parent with no right child inside the count compares only its left child.
			if ((2 * parentIndex) + 2 >= mCurrentNumElements)
			{
				return leftIndex;
			}
			int rightIndex = (2 * parentIndex) + 2;
			InteractionCandidate rightChild = mArray[rightIndex];
			if (leftChild.CompareTo(rightChild) < 0)
			{
				return leftIndex;
			}
			else
			{
				return rightIndex;
			}
		}
		#endregion

		/// <summary>
		/// Add by highest values.
		/// </summary>
		/// <param name="interaction"></param>
		/// <param name="score"></param>
		public void Add(InteractionObjectPair interaction, float score)
		{
			// This member function is for inserting a new element into the
			// highest-score queue. The SmallestElement will fall out if
			// the new interaction has a higher score than it.
			if (mCurrentNumElements < mMaxNumElements)
			{
				// Fills the queue until it holds the maximum number of elements.
				InsertElement(interaction, score);
			}
			else if (score > SmallestElement.InteractionScore)
			{
				// When full, the new score replaces the lowest only if it is strictly higher;
				// equal scores are dropped.
				ReplaceTopElement(interaction, score);
			}
		}
	}
}
