/*
 * Keeps an ordered, index-addressable list of configurations backed by an ArrayList, and passes
 * counting, enumeration, removal and copying straight through to it.
 */
using System;
using System.Collections;
using Reflector.Configuration;

internal class ConfigurationCollection : IConfigurationCollection, ICollection, IEnumerable
{
    public int Count
    {
        get
        {
            return this.items.Count;
        }
    }
    public IEnumerator GetEnumerator()
    {
        return this.items.GetEnumerator();
    }
    public void AddConfiguration(IConfiguration configuration)
    {
        this.items.Add(configuration);
    }
    public void RemoveConfiguration(IConfiguration configuration)
    {
        // Removes only the first matching entry, and does nothing if the configuration is absent.
        this.items.Remove(configuration);
    }

    public void RemoveAt(int index)
    {
        this.items.RemoveAt(index);
    }
    public void Clear()
    {
        this.items.Clear();
    }
    public bool IsSynchronized
    {
        get
        {
            return false;
        }
    }
    public object SyncRoot
    {
        get
        {
            return null;
        }
    }
    public void CopyTo(Array array, int index)
    {
        this.items.CopyTo(array, index);
    }
    ArrayList items = new ArrayList();
    public IConfiguration this[int index]
    {
        get
        {
            // An out-of-range index throws ArgumentOutOfRangeException from the ArrayList.
            return (IConfiguration)this.items[index];
        }
    }
}
