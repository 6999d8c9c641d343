/*
 * Holds the top-level named configurations and reads or writes them as XML whose root element is
 * named after this assembly. Each child of the root becomes a top-level configuration, its
 * attributes become properties and its nested elements become child configurations, recursively.
 * Save writes the same shape, so a saved stream loads back into the same tree. Create replaces any
 * entry with the same name, which keeps names unique for Open.
 */
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Reflector.Configuration;

internal sealed class ConfigurationManager : IConfigurationManager
{
    ConfigurationCollection configurations = new ConfigurationCollection();

    public IConfigurationCollection Configurations
    {
        get
        {
            return configurations;
        }
    }
    /// <summary>
    /// Deleting first means at most one entry per name is left after each Create.
    /// </summary>
    public IConfiguration Create(string name)
    {
        this.Delete(name);
        IConfiguration c = new ConfigurationNode(name);
        this.configurations.AddConfiguration(c);
        return c;
    }
    public void Delete(string name)
    {
        // Walking backward keeps RemoveAt from shifting entries not yet checked, so every entry
        // with the name is removed.
        for (int i = this.configurations.Count - 1; i >= 0; i--)
        {
            if (this.configurations[i].Name == name)
            {
                this.configurations.RemoveAt(i);
            }
        }
    }
    public IConfiguration Open(string name)
    {
        ArrayList result = new ArrayList();
        foreach (IConfiguration c in this.configurations)
        {
            if (name == c.Name)
            {
                result.Add(c);
            }
        }
        // Returns null both when no entry has the name and when more than one does.
        return (result.Count == 1) ? (IConfiguration)result[0] : null;
    }

    public void Load(Stream stream)
    {
        try
        {
            XmlTextReader xmlTextReader = new XmlTextReader(stream);
            // With no resolver, external references in the document are not fetched.
            xmlTextReader.XmlResolver = null;
            xmlTextReader.MoveToContent();
            // An empty root such as <Name/> has no end tag, so only the start element is consumed.
            if (xmlTextReader.IsEmptyElement)
            {
                // ReadStartElement throws XmlException when the root name differs from the
                // assembly's simple name, and the catch below then reports it.
                xmlTextReader.ReadStartElement(this.GetType().Assembly.GetName().Name);
            }
            else
            {
                xmlTextReader.ReadStartElement(this.GetType().Assembly.GetName().Name);
                while (xmlTextReader.IsStartElement())
                {
                    // Load adds to the existing entries rather than clearing them; a name in the
                    // file replaces the entry of that name through Create.
                    IConfiguration c = this.Create(xmlTextReader.LocalName);
                    this.ReadConfiguration(c, xmlTextReader);
                }
                xmlTextReader.ReadEndElement();
            }
            xmlTextReader.Close();
        }
        catch (XmlException ex)
        {
            // Configurations read before the error stay in place.
            MessageBox.Show("Invalid XML configuration file. " + ex.Message, ResourceStrings.GetString("ApplicationName"));
        }
    }
    public void Save(Stream stream)
    {
        // There is no WriteStartDocument call, so no XML declaration is written. The stream is
        // flushed but left open for the caller.
        XmlTextWriter xmlTextWriter = new XmlTextWriter(stream, null);
        xmlTextWriter.Formatting = Formatting.Indented;
        xmlTextWriter.WriteStartElement(this.GetType().Assembly.GetName().Name);
        foreach (IConfiguration c in this.Configurations)
        {
            this.WriteConfiguration(xmlTextWriter, c);
        }
        xmlTextWriter.WriteEndElement();
        xmlTextWriter.Flush();
    }

    private IConfiguration ReadConfiguration(IConfiguration configuration, XmlTextReader reader)
    {
        if (reader.IsEmptyElement)
        {
            // Attributes must be read before ReadStartElement moves past the element.
            // ReadStartElement first moves the reader from the last attribute back to its element.
            this.ReadProperties(reader, configuration);
            reader.ReadStartElement();
        }
        else
        {
            this.ReadProperties(reader, configuration);
            reader.ReadStartElement();
            while (reader.IsStartElement())
            {
                // Each nested element becomes a child of the current configuration and is read
                // recursively before the parent's end tag.
                IConfiguration c = configuration.Add(reader.LocalName);
                this.ReadConfiguration(c, reader);
            }
            reader.ReadEndElement();
        }
        return configuration;
    }
    private void ReadProperties(XmlTextReader reader, IConfiguration configuration)
    {
        if (reader.HasAttributes)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                configuration.SetProperty(reader.LocalName, reader.Value);
            }
        }
    }
    private void WriteConfiguration(XmlTextWriter writer, IConfiguration configuration)
    {
        writer.WriteStartElement(configuration.Name);
        // Properties are written as attributes before any child element, since an element's
        // attributes must come before its content.
        foreach (IConfigurationProperty property in configuration.Properties)
        {
            writer.WriteAttributeString(property.Name, property.Value);
        }
        foreach (IConfiguration c in configuration.Configurations)
        {
            this.WriteConfiguration(writer, c);
        }
        writer.WriteEndElement();
    }
}
