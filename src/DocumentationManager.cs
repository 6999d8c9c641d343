/*
 * Finds the XML documentation text for a reflected member. GetDocumentation turns the member into
 * a key and finds the loaded assembly that holds it. It then reads that assembly's documentation
 * file into a table from each member's name attribute to its outer XML, caching only the last
 * assembly's table. The file path is a remembered per-assembly path if there is one, or else the
 * .xml file beside the code base. When that path cannot be read the user is asked, and the chosen
 * path is saved to the "DocumentationManager" section, which the constructor reads back.
 */
using System.ComponentModel.Design;
using Reflector.Configuration;
using Reflector.Library;
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;

internal sealed class DocumentationManager : IDocumentationManager
{
	public DocumentationManager(IConfigurationManager configurationManager, Reflector.Reflection.IAssemblyLoader assemblyLoader)
	{
		this._AssemblyLoader = assemblyLoader;
		this._ConfigurationManager = configurationManager;
		this.LoadPreferences();
	}

	public string GetDocumentation(MemberInfo memberInfo)
	{
		string memberKey = Reflector.Reflection.MemberKey.GetMemberKey(memberInfo);
		// Each lookup failure in this method is thrown as InvalidOperationException with its own
		// message.
		if (memberKey.Length == 0)
		{
			throw new InvalidOperationException("Member to key conversion failed.");
		}

		Assembly assemblyInstance = Reflector.Reflection.MemberInformation.GetAssembly(memberInfo, this.AssemblyLoader.GetAssemblies());
		if (assemblyInstance == null)
		{
			throw new InvalidOperationException("Member not found in loaded assemblies.");
		}

		IDictionary documentation = this.GetDocumentation(assemblyInstance);
		// The key built above must equal a member element's name attribute exactly.
		if (documentation != null && documentation.Contains(memberKey))
		{
			return (string)documentation[memberKey];
		}
		throw new InvalidOperationException("No documentation available.");
	}

	private IDictionary GetDocumentation(Assembly assembly)
	{
		// This is a reference comparison, so the file is parsed again only when a different
		// assembly is asked for; alternating between two assemblies rereads each file every time.
		if ((object)assembly != (object)this._assembly)
		{
			string assemblyFullName = assembly.FullName;
			// The default is the code base URI with its extension changed, e.g. one ending in
			// a.dll becomes one ending in a.xml; a remembered path for this full name overrides
			// it.
			string xmlDocFile = Path.ChangeExtension(assembly.GetName().CodeBase, ".xml");
			if (this._XmlDocFiles.Contains(assemblyFullName))
			{
				xmlDocFile = (string)this._XmlDocFiles[assemblyFullName];
			}

			// An unreadable path sends the user to the file dialog, where an empty answer means
			// the dialog was cancelled.
			if (!this._Exists(xmlDocFile))
			{
				xmlDocFile = this._PathResolver.GetDocumentationPath(assembly);
				if (xmlDocFile.Length == 0 || !this._Exists(xmlDocFile))
				{
					throw new InvalidOperationException("XML documentation file \"" + xmlDocFile + "\" not found.");
				}

				// Only a path picked in the dialog is remembered, and it is saved at once.
				this._XmlDocFiles[assemblyFullName] = xmlDocFile;
				this.SavePreferences();
			}

			// The cached assembly is cleared first and set last, so a parse failure leaves no
			// assembly pointing at the partly filled table.
			this._assembly = null;
			this._documentation = new Hashtable();
			XmlTextReader xmlReader = new XmlTextReader(xmlDocFile);
			try
			{
				// With no resolver, external references such as a DTD are not fetched while
				// reading.
				xmlReader.XmlResolver = null;
				do
				{
					while (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.LocalName == "member")
					{
						string memberName = xmlReader.GetAttribute("name");
						// ReadOuterXml already moves past the element, so the node it stops on is
						// tested again before the loop's Read moves on.
						string memberDocumentation = xmlReader.ReadOuterXml();
						// Hashtable.Add throws ArgumentException if a name attribute repeats.
						this._documentation.Add(memberName, memberDocumentation);
					}
				} while (xmlReader.Read());
			}
			finally
			{
				xmlReader.Close();
			}

			this._assembly = assembly;
		}
		return this._documentation;
	}

	/// <summary>
	/// Treats a path as present when a reader can open it and read its first node; only
	/// file-not-found and directory-not-found give false, and other errors, such as malformed XML,
	/// propagate.
	/// </summary>
	private bool _Exists(string filename)
	{
		XmlTextReader xmlReader = null;
		try
		{
			xmlReader = new XmlTextReader(filename);
			xmlReader.XmlResolver = null;
			xmlReader.Read();
			xmlReader.Close();
			return true;
		}
		catch (FileNotFoundException) /* handled */
		{
			return false;
		}
		catch (DirectoryNotFoundException) /* handled */
		{
			return false;
		}
		finally
		{
			xmlReader.Close();
		}
	}

	public Reflector.Reflection.IAssemblyLoader AssemblyLoader
	{
		get { return this._AssemblyLoader; }
		set { this._AssemblyLoader = value; }
	}

	private void LoadPreferences()
	{
		// Called only from the constructor, so the remembered paths are those stored then, plus
		// any picked since.
		IConfiguration configuration = this._ConfigurationManager.Open("DocumentationManager");
		if (configuration != null)
		{
			foreach (IConfiguration documentationConfiguration in configuration.Select("Documentation"))
			{
				string assemblyName = documentationConfiguration.GetProperty("FullName");
				string xmlDocFile = documentationConfiguration.GetProperty("File");
				this._XmlDocFiles[assemblyName] = xmlDocFile;
			}
		}
	}

	private void SavePreferences()
	{
		// Rewrites the whole section, with one Documentation child per remembered assembly.
		this._ConfigurationManager.Delete("DocumentationManager");
		if (this._XmlDocFiles.Count != 0)
		{
			IConfiguration configuration = this._ConfigurationManager.Create("DocumentationManager");
			foreach (System.Collections.DictionaryEntry entry in this._XmlDocFiles)
			{
				IConfiguration documentationConfiguration = configuration.Add("Documentation");
				documentationConfiguration.SetProperty("FullName", (string)entry.Key);
				documentationConfiguration.SetProperty("File", (string)entry.Value);
			}
		}
	}

	private class DocumentationPathResolver
	{
		public string GetDocumentationPath(System.Reflection.Assembly assembly)
		{
			string xmlDocFile = System.IO.Path.ChangeExtension(assembly.GetName().CodeBase, ".xml");
			if (xmlDocFile.StartsWith("file:///"))
			{
				xmlDocFile = xmlDocFile.Replace("file:///", "");
				xmlDocFile = xmlDocFile.Replace(@"/", @"\");
			}
			DocumentationFileSelectorForm fileSelector = new DocumentationFileSelectorForm();
			fileSelector.AssemblyName = assembly.FullName;
			fileSelector.FilePath = xmlDocFile;
			if (fileSelector.Execute())
			{
				return fileSelector.FilePath;
			}
			return string.Empty;
		}
	}

	private Assembly _assembly = null;
	private IDictionary _documentation = null;
	private IDictionary _XmlDocFiles = new Hashtable();
	private IConfigurationManager _ConfigurationManager;
	private Reflector.Reflection.IAssemblyLoader _AssemblyLoader;
	private DocumentationPathResolver _PathResolver = new DocumentationPathResolver();
}
