using System;

namespace Priority_Queue
{
    /// <summary>
    /// Like a normal IPriorityQueue, but with a fixed capacity that cannot be changed after its creation
    /// </summary>
    /// <typeparam name="TItem">The values in the queue.  Must implement the PriorityQueueNode interface</typeparam>
    internal interface IFixedSizePriorityQueue<TItem, in TPriority> : IPriorityQueue<TItem, TPriority>
       where TPriority : IComparable<TPriority>
    {
        /// <summary>
        /// Resize the queue so it can accept more nodes.  All currently enqueued nodes are remain.
        /// Attempting to decrease the queue size to a size too small to hold the existing nodes results in undefined behavior
        /// </summary>
        void Resize(int maxNodes);

        /// <summary>
        /// Returns the maximum number of items this priority queue can hold
        /// </summary>
        int MaxSize { get; }
    }
}
