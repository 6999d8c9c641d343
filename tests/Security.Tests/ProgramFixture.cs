using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Reflector.Browser;

/// <summary>
/// Test helper: the program as ApplicationHost joins it, its main window shown (under Xvfb),
/// starting from a fresh or a given Security.cfg beside the program.
/// </summary>
internal sealed class ProgramFixture : IDisposable
{
	public static readonly string ConfigurationFile = Path.ChangeExtension(typeof(ApplicationHost).Module.FullyQualifiedName, ".cfg");

	public readonly ApplicationHost Host;
	public readonly Form Window;

	public ProgramFixture() : this(true)
	{
	}

	public ProgramFixture(bool fresh)
	{
		if (fresh)
		{
			File.Delete(ConfigurationFile);
		}
		this.Host = new ApplicationHost();
		this.Window = ((Control) this.Get<IBrowser>()).FindForm();
		this.Window.Show();
		Application.DoEvents();
	}

	/// <summary>
	/// Starts fresh, opens the test assembly as File > Open does with the chosen file, and goes
	/// to the member.
	/// </summary>
	public ProgramFixture(MemberInfo member) : this(true)
	{
		Driver.Open(this, typeof(ProgramFixture).Assembly.Location);
		this.Get<IBrowser>().GoToMember(member);
	}

	public T Get<T>()
	{
		return (T) this.Host.GetService(typeof(T));
	}

	/// <summary>
	/// Closes the window as File > Exit does, which writes Security.cfg. The loader's resolver
	/// stays hooked to the test process, so it is turned off: it would ask for files later tests
	/// make the runtime look for.
	/// </summary>
	public void Dispose()
	{
		this.Window.Close();
		this.Window.Dispose();
		((AssemblyLoader) this.Get<Reflector.Reflection.IAssemblyLoader>()).UseResolver = false;
	}
}
