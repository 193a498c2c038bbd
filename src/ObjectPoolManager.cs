/*
 * Pools ObjectCacheItem subclasses on a stack. Get reuses a stored item or builds a new one bound
 * to this pool, the item's Release pushes it back, and Reset leaves the pool empty.
 */
using System.Collections.Generic;

public class ObjectPoolManager<T> : IObjectPoolManager where T : ObjectCacheItem, new()
{
    private readonly Stack<T> m_Stack = new Stack<T>();

    /// <summary>
    /// Mirrors m_Stack.Count so that Get can choose between popping and creating.
    /// </summary>
    private int stackCount = 0;

    public ObjectPoolManager(int presetAmount = 0)
    {
        stackCount = presetAmount;
        while (presetAmount-- > 0)
        {
            T item = new T();
            item.SetPool(this);
            m_Stack.Push(item);
        }
    }

    public T Get()
    {
        T item;
        if (stackCount == 0)
        {
            item = new T();
            item.SetPool(this);
        }
        else
        {
            item = m_Stack.Pop();
            --stackCount;
        }
        return item;
    }

    public int GetStackSize()
    {
        return m_Stack.Count;
    }

    public void Release(ObjectCacheItem element)
    {
        // The element must be a T, or the cast throws.
        m_Stack.Push((T)element);
        ++stackCount;
    }

    public void Reset()
    {
        int count = m_Stack.Count;
        
        while (count-- > 0)
        {
            m_Stack.Pop().SafeRelease();
        }   
        
        m_Stack.Clear();

        // With the stack cleared and the count at zero, later Get calls create fresh items.
        stackCount = 0;
    }
}
