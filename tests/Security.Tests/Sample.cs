using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Resources;
using Microsoft.CSharp;

/// <summary>
/// Test helper: small assemblies compiled at test time. Lib holds a type with a field, a property
/// and an event of its own types, and three resources (an image, a text and a .resources file with
/// a string); App is an executable that uses Lib.
/// </summary>
internal static class Sample
{
	public const string LibSource =
		"namespace Shapes {" +
		" public class Box { public Tag Label; public event System.EventHandler Changed;" +
		"  public Tag Current { get { return this.Label; } } }" +
		" public class Tag : Box { public string Name; } }";

	public const string AppSource =
		"namespace App {" +
		" public class Program { public static Shapes.Box Shared;" +
		"  static void Main() { Shared = new Shapes.Box(); Shared.Label = new Shapes.Tag(); } }" +
		" public class Special : Shapes.Tag { } }";

	/// <summary>
	/// Broken.dll: Good, Bad deriving from a type of Dep.dll, which is deleted, and User, whose Hold
	/// keeps one in a local and calls Run.
	/// </summary>
	public const string BrokenSource =
		"namespace Broken { public class Good { } public class Bad : Dep.Missing { }" +
		" public class User { void Run() { } public void Hold() { Dep.Missing missing = null; System.GC.KeepAlive(missing); this.Run(); } } }";

	public static readonly string Directory = Path.Combine(Path.GetTempPath(), "security-sample-" + Guid.NewGuid().ToString("N"));
	public static readonly string Lib = Path.Combine(Directory, "Lib.dll");
	public static readonly string App = Path.Combine(Directory, "App.exe");
	public static readonly string Broken = Path.Combine(Directory, "broken", "Broken.dll");

	static Sample()
	{
		// The resource files stay out of the directory, which file dialog tests open, since images
		// there start the dialog's thumbnail thread.
		string sources = System.IO.Directory.CreateDirectory(Path.Combine(Directory, "resources")).FullName;
		string image = Path.Combine(sources, "logo.png");
		using (Bitmap bitmap = new Bitmap(24, 16))
		{
			bitmap.Save(image, ImageFormat.Png);
		}
		string text = Path.Combine(sources, "readme.txt");
		File.WriteAllText(text, "Hello from the text resource.");
		string resources = Path.Combine(sources, "Strings.resources");
		using (ResourceWriter writer = new ResourceWriter(resources))
		{
			writer.AddResource("Greeting", "Hello, resources");
		}
		Compile(Lib, LibSource, new string[] { image, text, resources });
		Compile(App, AppSource, new string[0], Lib);
		string dep = Path.Combine(System.IO.Directory.CreateDirectory(Path.GetDirectoryName(Broken)).FullName, "Dep.dll");
		Compile(dep, "namespace Dep { public class Missing { } }", new string[0]);
		Compile(Broken, BrokenSource, new string[0], dep);
		File.Delete(dep);
	}

	/// <summary>
	/// Compiles the source into the file (an .exe gets an executable), with the given embedded
	/// resource files and references beside System.dll.
	/// </summary>
	public static void Compile(string file, string source, string[] resources, params string[] references)
	{
		CompilerParameters parameters = new CompilerParameters(references, file);
		parameters.ReferencedAssemblies.Add("System.dll");
		parameters.GenerateExecutable = file.EndsWith(".exe");
		parameters.EmbeddedResources.AddRange(resources);
		CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
		if (results.Errors.HasErrors)
		{
			throw new InvalidOperationException(results.Errors[0].ToString());
		}
	}
}
