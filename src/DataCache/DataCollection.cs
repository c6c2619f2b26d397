/*
 * Wraps a string-keyed dictionary that the cache uses for satellites and layers.
 */
using System.Collections.Generic;

namespace BackgroundControl.DataCache
{
    public class DataCollection<T>
    {
        private Dictionary<string, T> items;

        public T this[string index] {
            // An unknown ID throws KeyNotFoundException rather than returning default(T).
            get { return items[index]; }
        }

        public Dictionary<string, T>.ValueCollection Items
        {
            get
            {
                return items.Values;
            }
        }



        public DataCollection() {
            items = new Dictionary<string, T>();
        }

        public void Add(string ID,T item) {
            // Adding an ID that is already present throws ArgumentException, while Remove of a
            // missing ID does nothing.
            items.Add(ID,item);
        }

        public void Remove(string ID)
        {
            items.Remove(ID);
        }

        public T[] ToArray()
        {
            List<T> list = new List<T>();
            foreach (T item in items.Values)
                list.Add(item);
            return list.ToArray();
        }

    }
}
