/*
 * Stores one named configuration node: an ordered list of name/value string properties, a
 * collection of named child nodes, and a PropertyChanged event. Properties are immutable pairs, so
 * setting a value replaces the pair. The event fires with the property name after a replacement or
 * a clear.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Reflector.Configuration;

internal class ConfigurationNode : IConfiguration
{
    public event PropertyChangedEventHandler PropertyChanged;

    string name;
    /// <summary>
    /// Holds at most one property per name, since SetProperty removes the old pair before adding
    /// the new one.
    /// </summary>
    ArrayList properties = new ArrayList();
    ConfigurationCollection configurations = new ConfigurationCollection();
    public ConfigurationNode(string name)
    {
        this.name = name;
    }
    public string Name
    {
        get
        {
            return this.name;
        }
    }
    /// <summary>
    /// Removes child nodes only; properties stay.
    /// </summary>
    public void Clear()
    {
        this.configurations.Clear();
    }
    public IConfiguration Add(string name)
    {
        IConfiguration c = new ConfigurationNode(name);
        this.configurations.AddConfiguration(c);

        return c;
    }
    public void Remove(IConfiguration configuration)
    {
        this.configurations.RemoveConfiguration(configuration);
    }
    /// <summary>
    /// Returns every child with the name, in collection order, or an empty array if there are none.
    /// </summary>
    public IConfiguration[] Select(string name)
    {
        ArrayList result = new ArrayList();
        foreach (IConfiguration c in this.configurations)
        {
            if (name == c.Name)
            {
                result.Add(c);
            }
        }

        IConfiguration[] configurations = new IConfiguration[result.Count];
        result.CopyTo(configurations, 0);

        return configurations;
    }
    public IConfigurationCollection Configurations
    {
        get
        {
            return this.configurations;
        }
    }
    public void ClearProperty(string name)
    {
        // Raises PropertyChanged even when no property had the name, since removing null from the
        // list does nothing.
        IConfigurationProperty property = this.FindProperty(name);
        properties.Remove(property);
        this.OnPropertyChanged(new PropertyChangedEventArgs(name));
    }
    public void SetProperty(string name, string value)
    {
        IConfigurationProperty property = this.FindProperty(name);
        // Setting the same value again does nothing and raises no event.
        if ((property == null) || (property.Value != value))
        {
            if (property != null)
            {
                // The new pair goes to the end of the list. For example, properties [a, b] become
                // [b, a] after SetProperty("a", "2"), which changes the attribute order on save.
                properties.Remove(property);
            }
            properties.Add(new ConfigurationProperty(name, value));
            this.OnPropertyChanged(new PropertyChangedEventArgs(name));
        }
    }
    public string GetProperty(string name)
    {
        IConfigurationProperty property = this.FindProperty(name);
        // A missing property and a property stored with a null value both give null; HasProperty
        // tells them apart.
        return (property != null) ? property.Value : null;
    }
    public bool HasProperty(string name)
    {
        IConfigurationProperty property = this.FindProperty(name);
        return property != null;
    }
    public IEnumerable Properties
    {
        get
        {
            // This is the live list, so calling SetProperty or ClearProperty while enumerating it
            // throws InvalidOperationException.
            return properties;
        }
    }

    private IConfigurationProperty FindProperty(string name)
    {
        foreach (IConfigurationProperty property in this.properties)
        {
            // Returns the first match by ordinal string equality.
            if (property.Name == name)
            {
                return property;
            }
        }
        return null;
    }
    protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        if (this.PropertyChanged != null)
        {
            this.PropertyChanged(this, e);
        }
    }

    /// <summary>
    /// Name and value never change after construction.
    /// </summary>
    private class ConfigurationProperty : IConfigurationProperty
    {
        private string name;
        private string value;

        public ConfigurationProperty(string propertyName, string propertyValue)
        {
            this.name = propertyName;
            this.value = propertyValue;
        }
        public string Name
        {
            get
            {
                return this.name;
            }
        }
        public string Value
        {
            get
            {
                return this.value;
            }
        }
    }
}
