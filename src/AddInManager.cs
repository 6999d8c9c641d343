/*
 * Loads plug-in assemblies as AddIn objects, keeps them in a list, and saves their file paths
 * through the configuration manager. LoadAddIns reads the Location of each "AddIn" entry under the
 * "AddInManager" section and passes it to Load. SaveAddIns rewrites that section from the current
 * list, so after loads and unloads a save records exactly the add-ins still held.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Reflection;
using Reflector.ComponentModel;
using Reflector.Configuration;

internal class AddInManager : IAddInManager
{
	private IServiceProvider serviceProvider;
	private IConfigurationManager configurationManager;
	private AddInCollection addIns = new AddInCollection();
	
	public AddInManager(IConfigurationManager configurationManager, IServiceProvider serviceProvider)
	{
		this.configurationManager = configurationManager;
		this.serviceProvider = serviceProvider;
	}

	public IAddIn Load(string fileName)
	{
		// Stays null when a caught failure occurs, so callers get null rather than an exception
		// for a missing file or types that cannot be loaded.
		AddIn addIn = null;

		try
		{
			Assembly assembly = Assembly.LoadFrom(fileName);
			// The AddIn constructor creates and loads its packages; if that throws, the add-in is
			// never added to the list.
			addIn = new AddIn(fileName, assembly, this.serviceProvider);
			
			this.addIns.AddAddIn(addIn);
		}
		catch (FileNotFoundException)
		{
			MessageBox.Show("Add-in '" + fileName + "' can not be loaded.", ResourceStrings.GetString("ApplicationName"));
		}
		catch (System.Reflection.ReflectionTypeLoadException)
		{
			MessageBox.Show("Add-in '" + fileName + "' can not be loaded.", ResourceStrings.GetString("ApplicationName"));
		}

		return addIn;
	}

	public void Unload(IAddIn addIn)
	{
		// Removed before disposal, so the list never holds an add-in whose packages have been
		// unloaded.
		this.addIns.RemoveAddIn(addIn);
		addIn.Dispose();
	}

	public IAddInCollection AddIns
	{
		get { return this.addIns; }
	}

	public void LoadAddIns()
	{
		IConfiguration manager = this.configurationManager.Open("AddInManager");

		if (manager != null)
		{
			foreach(IConfiguration configuration in manager.Select("AddIn"))
			{
				if (configuration.HasProperty("Location") == true)
				{
					string location = configuration.GetProperty("Location");
					// Any other failure is reported as Load reports a missing file, and the rest
					// still load.
					try
					{
						this.Load(location);
					}
					catch (Exception)
					{
						MessageBox.Show("Add-in '" + location + "' can not be loaded.", ResourceStrings.GetString("ApplicationName"));
					}
				}
			}
		}
	}

	public void SaveAddIns()
	{
		// The section is deleted first so entries for unloaded add-ins do not remain; with no
		// add-ins the section is left absent rather than empty.
		this.configurationManager.Delete("AddInManager");
		
		if (this.AddIns.Count > 0)
		{
			IConfiguration manager = this.configurationManager.Create("AddInManager");
			IConfiguration configuration;

			foreach(IAddIn addIn in this.AddIns)
			{
				configuration = manager.Add("AddIn");
				configuration.SetProperty("Location", addIn.Location);
			}
		}
	}

	class AddInCollection : System.Collections.CollectionBase, IAddInCollection
	{
		public void AddAddIn(IAddIn value)
		{
			this.List.Add(value);
		}

		public void RemoveAddIn(IAddIn value)
		{
			this.List.Remove(value);
		}
		
		public IAddIn this[int index]
		{
			get { return (IAddIn) this.List[index]; }
		}
	}
}
