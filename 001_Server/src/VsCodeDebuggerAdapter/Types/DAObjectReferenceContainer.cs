using System.Collections.Generic;

namespace QuaveVel.VsCodeDebuggerAdapter.Types
{
    /// <summary>
    /// An object the client refers to by a number (frame id, variables reference)
    /// </summary>
    internal abstract class DAReferencedObject
    {
        internal int ReferenceID { get; set; }
    }

    /// <summary>
    /// Hands out the reference numbers of the objects of one kind and finds them back.
    /// Numbers are never reused within a session, so a stale reference from the client finds nothing.
    /// </summary>
    internal class DAObjectReferenceContainer<T> where T : DAReferencedObject
    {
        private readonly object _lock = new object();
        private readonly Dictionary<int, T> _objects = new Dictionary<int, T>();
        private readonly List<T> _ordered = new List<T>();
        private int _nextId = 1;

        internal int Count
        {
            get { lock (_lock) { return _objects.Count; } }
        }

        internal int AddReferencedObject(T obj)
        {
            lock (_lock)
            {
                obj.ReferenceID = _nextId++;
                _objects[obj.ReferenceID] = obj;
                _ordered.Add(obj);
                return obj.ReferenceID;
            }
        }

        internal bool GetReferencedObject(int id, out T obj)
        {
            lock (_lock)
            {
                return _objects.TryGetValue(id, out obj);
            }
        }

        /// <summary>
        /// The objects in the order they were added
        /// </summary>
        internal IEnumerable<T> GetAllReferencedObjects()
        {
            lock (_lock)
            {
                return _ordered.ToArray();
            }
        }

        internal void RemoveAllReferencedObjects()
        {
            lock (_lock)
            {
                _objects.Clear();
                _ordered.Clear();
            }
        }
    }
}
