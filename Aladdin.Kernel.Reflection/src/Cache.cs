/*
 * Caches objects by key through weak references, so entries do not keep their values alive; a
 * lookup whose target was collected drops that key and returns null. DocumentTypeCache adds typed
 * calls keyed by each type's SID string.
 */
using System;
using System.Collections;

namespace Aladdin.Kernel.Reflection
{
    internal class WeakRefCacheBase : IDisposable
    {
        private Hashtable _cache;
        protected object Retrieve(object key)
        {
            WeakReference r = null;
            object o = null;
            // Pruning a dead entry here lets a later Add reuse its key.
            if (_cache.Contains(key))
            {
                r = (WeakReference)_cache[key];
                o = r.Target;
                if (o != null)
                    return o;
                else
                    _cache.Remove(key);
            }
            return null;
        }
        protected WeakRefCacheBase()
        {
            _cache = new Hashtable();
        }
        protected void Add(object key, object value)
        {
            // Hashtable.Add throws if the key is present, even when its target was collected but
            // not yet pruned.
            _cache.Add(key, new WeakReference(value));
        }
        protected void Remove(object key)
        {
            _cache.Remove(key);
        }
        protected void RemoveAll()
        {
            _cache.Clear();
        }
        public void Dispose()
        {
        }
    }
    internal class DocumentTypeCache : WeakRefCacheBase
    {
        public DocumentTypeCache() { }
        public void Add(DocumentType type)
        {
            Add(type.SID, type);
        }
        public DocumentType Retrieve(string sid)
        {
            // Casting to object selects the base method rather than recursing into this overload.
            return (DocumentType)Retrieve((object)sid);
        }
        public void Remove(string sid)
        {
            Remove((object)sid);
        }
        public void Clear()
        {
            RemoveAll();
        }
    }
}
