using System;

namespace Sims3.Gameplay.Utilities
{
    /// <summary>
    /// A class of IComparables, maintained in a sorted binary heap as an array.
    /// Useful for tracking the best n items after processing all n items.
    /// </summary>
    class BinaryHeap {
        // Max number of elements in the array
        private int mMaxNumElements;

        // IComparables themselves
        private IComparable[] mArray;

        // Number of elements which are being used.
        private int mCurrentNumElements;

        /// <summary>
        /// Creates an instance of the binary heap.
        /// </summary>
        /// <param name="maxNumElements">Maximum number of elements to maintain in the data structure.</param>
        public BinaryHeap(int maxNumElements) {
            mMaxNumElements = maxNumElements;
            mArray = new IComparable[mMaxNumElements];
            mCurrentNumElements = 0;
        }

        /// <summary>
        /// Adds an element to the binary heap.
        /// </summary>
        /// <param name="element">The IComparable.</param>
        public void Add(IComparable element) {
            // The heap fills up before anything is thrown away, so a heap that has not yet filled
            // keeps every element it is given.
            if (mCurrentNumElements < mMaxNumElements) {
                InsertElement(element);
                return;
            }

            // Replace the top element with this element if it 
            // is larger.
            if (element.CompareTo(SmallestElement) > 0) {
                ReplaceTopElement(element);
            }

        }

        /// <summary>
        /// Empties the binary heap.
        /// </summary>
        public void Clear() {
            // Only the count is reset. The old references stay in the array until they are
            // overwritten, and SmallestElement still returns the stale root.
            mCurrentNumElements = 0;
        }

        // The number of elements.
        public int CurrentNumElements {
            get {
                return mCurrentNumElements;
            }
        }

        // The smallest element in the binary heap.
        public IComparable SmallestElement {
            get {
                // Returns null on a new heap. After Clear it returns the stale old root, so check
                // CurrentNumElements first.
                return mArray[0];
            }
        }

        /// <summary>
        /// Replaces the element at the root (the smallest element) and then
        /// re-sorts the binary heap.
        /// </summary>
        /// <param name="newElement"></param>
        private void ReplaceTopElement(IComparable newElement) {
            mArray[0] = newElement;
            ReSortAfterReplacingTopElement();
        }

        /// <summary>
        /// If the new root is larger than one of its children,
        /// switch it with the smallest child.  Continue doing this
        /// until the new root is smaller than both of its children
        /// or it is smaller than one of its children and it has no children.
        /// </summary>
        private void ReSortAfterReplacingTopElement() {
            int parentIndex = 0;

            // Left child of i is 2i+1. The loop runs while the node has at least one child. For
            // example, with 6 elements node 2 still has child 5.
            while ((parentIndex<<1)+1 < mCurrentNumElements) {
                // Get the parent element.
                IComparable parentElement = mArray[parentIndex];

                // Compute the index of the smallest child element.
                int smallestChildIndex = SmallestChildIndex(parentIndex);

                IComparable smallestChildElement = mArray[smallestChildIndex];
                // On a tie the parent stays where it is, which saves a pointless swap.
                if (smallestChildElement.CompareTo(parentElement) >= 0) {
                    // The smallest child element is larger than the parent element.
                    // The parent is smaller than both of its children.  Everything
                    // is in order.
                    break;
                }

                // Replace the parent element with the smallest child.
                mArray[parentIndex] = smallestChildElement;

                // Replace the child element with the parent element.
                mArray[smallestChildIndex] = parentElement;

                // Continue checking the next level if necessary.
                parentIndex = smallestChildIndex;
            }
        }

        /// <summary>
        /// Deletes the root element.
        /// </summary>
        private void DeleteRoot() {
            // Moves the last leaf to the root and sifts it down. The count is decremented first so
            // that the leaf is outside the range being sorted.
            mCurrentNumElements--;
            if (mCurrentNumElements > 0) {
                IComparable L = mArray[mCurrentNumElements];
                mArray[0] = L;
                ReSortAfterReplacingTopElement();
            }
        }

        /// <summary>
        /// Inserts an element, sorting it in the appropriate location.
        /// </summary>
        /// <param name="element">The element to insert.</param>
        private void InsertElement(IComparable element) {
            int index = mCurrentNumElements;
            mArray[index] = element;

            // Sifts up from the new slot. The count is only bumped afterwards, so index stays
            // valid within the array.
            while (index > 0) {
                // Get the index of the parent.
                int parentIndex = (index - 1) >> 1;

                // Compare the elements to figure out what to do.
                IComparable current = mArray[index];
                IComparable parent = mArray[parentIndex];
                // Equal elements stop the sift, so earlier equal items stay nearer the root.
                if (current.CompareTo(parent) >= 0) {
                    break;
                }
                mArray[parentIndex] = current;
                mArray[index] = parent;

                index = parentIndex;
            }

            ++mCurrentNumElements;
        }
        
        /// <summary>
        /// Compute the smallest child of a root element.
        /// </summary>
        /// <param name="parentIndex">The index of the root element.</param>
        /// <returns>The index of the smallest child.</returns>
        private int SmallestChildIndex(int parentIndex) {
            // Remember parent, left child
            int leftChildIndex = (parentIndex << 1) + 1;
            IComparable leftChildElement = mArray[leftChildIndex];
            // When the right child index (2i+2) is past the end, only the left child exists. For
            // example, with 6 elements node 2 has only child 5.
            if (((parentIndex << 1) + 2) >= mCurrentNumElements) {
                return leftChildIndex;
            }

            // Remember right child.
            int rightChildIndex = (parentIndex << 1) + 2;
            IComparable rightChildElement = mArray[rightChildIndex];

            // On a tie the right child wins.
            return (leftChildElement.CompareTo(rightChildElement) < 0)
                ? leftChildIndex
                : rightChildIndex;
        }

        #region Unit Tests
        // -------------------------------------------------------

        static BinaryHeap() {
            // The self-test runs once, the first time the type is touched. Any exception it throws
            // surfaces as a TypeInitializationException and makes the class unusable.
            DoUnitTests();
        }

        // Execute all unit tests.
        private static void DoUnitTests() {
            DoUnitTest1();
        }

        // Unit test 1 - create a 6 element heap, add 12 values.
        private static void DoUnitTest1() {
            // Capacity 6 with 11 adds forces the replace-root path. The heap should end with the
            // six largest values: 7, 8, 8, 11, 15 and 22.
            BinaryHeap bh = new BinaryHeap(6);
            bh.Add(8);
            bh.Add(5);
            bh.Add(11);
            bh.Add(3);
            bh.Add(4);
            bh.Add(15);
            bh.Add(2);
            bh.Add(7);
            bh.Add(22);
            bh.Add(5);
            bh.Add(8);
        }

        // -------------------------------------------------------
        #endregion
    }
}
