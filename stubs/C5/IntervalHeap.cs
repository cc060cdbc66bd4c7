// Stand-in for the C5 generic collection library (C5.dll), not served by NuGet.
// Only the members the callers use: a priority queue with handles (IntervalHeap).
using System;
using System.Collections;
using System.Collections.Generic;

namespace C5
{
    /// <summary>
    /// A handle to an entry of a priority queue, used to delete that entry later.
    /// </summary>
    public interface IPriorityQueueHandle<T>
    {
    }

    /// <summary>
    /// A priority queue: DeleteMin hands out the least item first.
    /// </summary>
    public interface IPriorityQueue<T> : IEnumerable<T>
    {
        int Count { get; }
        bool Add(T item);
        bool Add(ref IPriorityQueueHandle<T> handle, T item);
        T DeleteMin();
        T Delete(IPriorityQueueHandle<T> handle);
    }

    /// <summary>
    /// A heap ordered by the items' IComparable; handles follow their entries as the heap moves them.
    /// </summary>
    public class IntervalHeap<T> : IPriorityQueue<T>
    {
        private sealed class Handle : IPriorityQueueHandle<T>
        {
            internal int Index = -1;
            internal T Item;
        }

        private readonly List<Handle> _Heap = new List<Handle>();
        private readonly IComparer<T> _Comparer;

        public IntervalHeap()
            : this(Comparer<T>.Default)
        {
        }

        public IntervalHeap(IComparer<T> comparer)
        {
            _Comparer = comparer;
        }

        public int Count
        {
            get { return _Heap.Count; }
        }

        public bool Add(T item)
        {
            IPriorityQueueHandle<T> handle = null;
            return Add(ref handle, item);
        }

        /// <summary>
        /// Adds the item; a null handle is given a new handle, an existing handle must not be in use.
        /// </summary>
        public bool Add(ref IPriorityQueueHandle<T> handle, T item)
        {
            Handle h = handle as Handle;
            if (handle != null && h == null)
            {
                // A handle from another queue raises ArgumentException in this stub, whereas C5
                // throws InvalidPriorityQueueHandleException.
                throw new ArgumentException("Handle is not of this queue", "handle");
            }
            if (h == null)
            {
                h = new Handle();
                handle = h;
            }
            else if (h.Index >= 0)
            {
                throw new ArgumentException("Handle is in use", "handle");
            }
            h.Item = item;
            h.Index = _Heap.Count;
            _Heap.Add(h);
            SiftUp(h.Index);
            return true;
        }

        public T DeleteMin()
        {
            if (_Heap.Count == 0)
            {
                // An empty queue raises InvalidOperationException in this stub, whereas C5 throws
                // NoSuchItemException.
                throw new InvalidOperationException("Priority queue is empty");
            }
            return RemoveAt(0);
        }

        public T Delete(IPriorityQueueHandle<T> handle)
        {
            Handle h = handle as Handle;
            if (h == null || h.Index < 0 || h.Index >= _Heap.Count || _Heap[h.Index] != h)
            {
                // A stale or foreign handle raises ArgumentException in this stub, whereas C5
                // throws InvalidPriorityQueueHandleException.
                throw new ArgumentException("Invalid handle", "handle");
            }
            return RemoveAt(h.Index);
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (Handle h in _Heap.ToArray())
            {
                yield return h.Item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private T RemoveAt(int index)
        {
            Handle removed = _Heap[index];
            int last = _Heap.Count - 1;
            if (index != last)
            {
                Place(_Heap[last], index);
            }
            _Heap.RemoveAt(last);
            if (index < _Heap.Count)
            {
                SiftDown(index);
                SiftUp(index);
            }
            removed.Index = -1;
            return removed.Item;
        }

        private void Place(Handle h, int index)
        {
            _Heap[index] = h;
            h.Index = index;
        }

        private void SiftUp(int index)
        {
            while (index > 0)
            {
                int parent = (index - 1) / 2;
                if (_Comparer.Compare(_Heap[index].Item, _Heap[parent].Item) >= 0)
                {
                    break;
                }
                Swap(index, parent);
                index = parent;
            }
        }

        private void SiftDown(int index)
        {
            while (true)
            {
                int left = 2 * index + 1;
                if (left >= _Heap.Count)
                {
                    break;
                }
                int least = left;
                int right = left + 1;
                if (right < _Heap.Count && _Comparer.Compare(_Heap[right].Item, _Heap[left].Item) < 0)
                {
                    least = right;
                }
                if (_Comparer.Compare(_Heap[least].Item, _Heap[index].Item) >= 0)
                {
                    break;
                }
                Swap(index, least);
                index = least;
            }
        }

        private void Swap(int a, int b)
        {
            Handle ha = _Heap[a];
            Handle hb = _Heap[b];
            Place(hb, a);
            Place(ha, b);
        }
    }
}
