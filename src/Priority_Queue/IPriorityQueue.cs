/*
 * Defines the contract for a priority queue whose items are dequeued in order of a comparable
 * priority and can also be enumerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Priority_Queue
{
    /// <summary>
    /// TPriority is contravariant, so priorities are only ever passed in.
    /// </summary>
    public interface IPriorityQueue<TItem, in TPriority> : IEnumerable<TItem>
       where TPriority : IComparable<TPriority>
    {
        void Enqueue(TItem node, TPriority priority);
        TItem Dequeue();
        void Clear();
        bool Contains(TItem node);
        void Remove(TItem node);
        void UpdatePriority(TItem node, TPriority priority);
        TItem First { get; }
        int Count { get; }
    }
}
