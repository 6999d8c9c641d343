/*
 * Represents one manifest resource of an assembly. Expandable opens the resource stream to record
 * its size and, when the bytes parse as a .NET resource file, adds a ResourceEntryNode per entry,
 * sorted by key when the Sort setting is on. The context menu either saves the raw bytes to a file
 * picked in a save dialog or opens them in a PreviewPanel inside the tool window. Format reports
 * the name, the size recorded by Expandable and the ManifestResourceInfo.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Collections;
using System.Resources;

using Reflector;
using Reflector.ComponentModel;
using Reflector.Library;
using Reflector.Reflection;
using Reflector.UserInterface;

internal sealed class ResourceNode : TreeNodeBase
{
    Assembly assembly;
    /// <summary>
    /// Taken from GetManifestResourceInfo in the constructor and passed straight to Format.
    /// </summary>
    ManifestResourceInfo resourceInfo;
    /// <summary>
    /// Set only in Expandable, so Format reports 0 until that has run; Format casts it to int.
    /// </summary>
    long streamSize;

    public string ResourceName
    {
        get
        {
            return (string) this.Value;
        }
        set
        {
            this.Value = value;
        }
    }

    public ResourceNode(Assembly assembly, string resourceName) : base()
    {
        this.assembly = assembly;
        this.resourceInfo = assembly.GetManifestResourceInfo(resourceName);

        this.ResourceName = resourceName;

        this.ImageIndex = this.SelectedImageIndex = 145;
        // Names ending in .resources get icon 146 instead of 145; the comparison is
        // case-sensitive, so .RESOURCES keeps 145.
        if (System.IO.Path.GetExtension(resourceName) == ".resources")
        {
            this.ImageIndex = this.SelectedImageIndex = 146;
        }

        this.Text = resourceName;
    }

    public override CommandBarItem[] GetContextMenu()
    {
        CommandBarItem[] commandBarItems = new CommandBarItem[2];
        commandBarItems[0] = new CommandBarButton("Save As...", new System.EventHandler(this.OnSaveAs), Keys.F12);
        commandBarItems[1] = new CommandBarButton("Resource Viewer", new System.EventHandler(this.OnActivate), Keys.Enter);
        return commandBarItems;
    }

    public override void Format(IFormatter formatter, ILanguage language)
    {
        language.ManifestResource(formatter, this.ResourceName, (int) this.streamSize, this.resourceInfo);
    }

    /// <summary>
    /// Builds entries immediately instead of adding a placeholder, so the children exist as soon as
    /// this runs and nothing is left for Populate.
    /// </summary>
    public override void Expandable()
    {
        this.needsPopulate = false;
        this.Nodes.Clear();

        ISettings settings = (ISettings) GetServiceProvider().GetService(typeof(ISettings));
        using (Stream stream = this.assembly.GetManifestResourceStream(this.ResourceName))
        {
            if (stream != null)
            {
                this.streamSize = stream.Length;

                IResourceReader resourceReader = null;
                try
                {
                    resourceReader = new System.Resources.ResourceReader(stream);
                    IDictionaryEnumerator e = resourceReader.GetEnumerator();

                    // Sorting copies every entry into a SortedList keyed by name and then replaces
                    // the enumerator, so the loop below walks the sorted copy.
                    if (settings.Sort)
                    {
                        SortedList sortedList = new SortedList();
                        while (e.MoveNext())
                        {
                            sortedList.Add((string) e.Key, e.Value);
                        }
                        e = sortedList.GetEnumerator();
                    }
                    while (e.MoveNext())
                    {
                        this.Nodes.Add(new ResourceEntryNode((string) e.Key, e.Value));
                    }
                }
                catch (ArgumentException)
                {
                    // does not contain a valid .NET resource
                }
                catch (System.BadImageFormatException exception)
                {
                    // Entries added before a failure stay; the failure is appended after them as
                    // an ExceptionNode.
                    this.Nodes.Add(new ExceptionNode(exception));
                }
                catch (TypeLoadException exception)
                {
                    this.Nodes.Add(new ExceptionNode(exception));
                }
                finally
                {
                    // The reader is closed on every path, including the swallowed
                    // ArgumentException.
                    if (resourceReader != null)
                    {
                        resourceReader.Close();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies the resource stream to the path in 1024-byte chunks until Read returns 0, creating or
    /// overwriting the file. IO and access errors are shown in a message box titled with the
    /// application name rather than thrown; both streams are closed in finally, output first.
    /// </summary>
    public void SaveToFile(string path)
    {
        Stream inputStream = null;
        FileStream outputStream = null;

        try
        {
            inputStream = this.assembly.GetManifestResourceStream(this.ResourceName);
            outputStream = new FileStream(path, FileMode.Create);

            byte[] buffer = new byte[1024];
            int length = 0;

            do
            {
                length = inputStream.Read(buffer, 0, buffer.Length);
                if (length > 0)
                {
                    outputStream.Write(buffer, 0, length);
                }
            }
            while (length > 0);
        }
        catch (IOException exception)
        {
            MessageBox.Show(exception.Message, ResourceStrings.GetString("ApplicationName"));
        }
        catch (UnauthorizedAccessException exception)
        {
            MessageBox.Show(exception.Message, ResourceStrings.GetString("ApplicationName"));
        }
        finally
        {
            if (outputStream != null)
            {
                outputStream.Close();
            }
            if (inputStream != null)
            {
                inputStream.Close();
            }
        }
    }

    public void OnActivate(object sender, System.EventArgs e)
    {
        this.Activate();
    }

    /// <summary>
    /// Suggests the resource name as file name and its extension as default; nothing is written
    /// unless the dialog returns OK.
    /// </summary>
    public void OnSaveAs(object sender, System.EventArgs e)
    {
        SaveFileDialog dialog = new SaveFileDialog();
        dialog.Title = "Save As";
        dialog.Filter = ResourceStrings.GetString("AllFilesFilter");
        dialog.FileName = this.ResourceName;
        dialog.DefaultExt = System.IO.Path.GetExtension(this.ResourceName);


        if (dialog.ShowDialog() == DialogResult.OK)
        {
            this.SaveToFile(dialog.FileName);
        }

    }

    /// <summary>
    /// The viewer is opened before the stream is read, so the tool window appears even when the
    /// stream is null; the stream is disposed as soon as ShowStream returns, so the viewer must
    /// read what it needs during that call.
    /// </summary>
    public override void Activate()
    {
        var viewer = new PreviewPanel();

        IToolWindow toolWindow = (IToolWindow) this.GetServiceProvider().GetService(typeof(IToolWindow));
        toolWindow.Open(viewer, "Resource Viewer");

        using (Stream stream = this.assembly.GetManifestResourceStream(this.ResourceName))
        {
            if (stream != null)
            {
                viewer.ShowStream(this.ResourceName, stream);
            }
        }
    }
}
