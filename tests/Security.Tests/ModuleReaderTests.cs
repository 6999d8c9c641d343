/*
 * Checks ModuleReader, which reads a method's IL from its module into a MethodBody of
 * instructions, exception clauses and local types. Branch targets are turned into absolute
 * offsets, and token operands are resolved into reflection objects when read. Failures surface as
 * ModuleReaderException. When the runtime cannot find a referenced assembly, the reader asks an
 * IAssemblyProvider. Read and At fetch a fixture body and one of its instructions by offset, so
 * the expected numbers assume MethodFixtures as built.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Reflector.Disassembler;
using Xunit;
using ExceptionHandler = Reflector.Disassembler.ExceptionHandler;
using MethodBody = Reflector.Disassembler.MethodBody;

public class ModuleReaderTests
{
	private static readonly Type methods = typeof(MethodFixtures.Methods);

	/// <summary>
	/// Loads an assembly from a fixed directory by simple name and records the name it was asked
	/// for.
	/// </summary>
	private class DirectoryProvider : IAssemblyProvider
	{
		public string Directory;
		public string Asked;

		public Assembly Load(string assemblyName)
		{
			this.Asked = assemblyName;
			// The requested display name, such as "ReaderLib, Version=...", is cut to its simple
			// name, giving <Directory>/ReaderLib.dll.
			return Assembly.LoadFrom(Path.Combine(this.Directory, new AssemblyName(assemblyName).Name + ".dll"));
		}

		public Assembly[] GetAssemblies()
		{
			return new Assembly[0];
		}
	}

	internal static MethodBody Read(string name)
	{
		// No provider is needed, since everything the fixtures refer to is found by the runtime.
		return new ModuleReader(methods.Module, null).GetMethodBody(methods.GetMethod(name));
	}

	private static Instruction At(MethodBody body, int offset)
	{
		// Single fails unless exactly one instruction starts at the offset, so a misaligned
		// expected offset fails loudly.
		return body.GetInstructions().Single(instruction => instruction.Offset == offset);
	}

	[Fact]
	public void InstructionsComeInOffsetOrderWithAbsoluteTargets()
	{
		MethodBody body = Read("Branch");
		// Offsets rise by each instruction's encoded size; the last, 0x1B, is a one-byte
		// instruction, so the code size is 0x1B + 1 = 28.
		Assert.Equal(new int[] { 0x00, 0x01, 0x02, 0x04, 0x05, 0x06, 0x0B, 0x0D, 0x0E, 0x0F, 0x10, 0x15, 0x16, 0x1B }, body.GetInstructions().Select(instruction => instruction.Offset));
		Assert.Equal(28, body.CodeSize);
		Assert.Equal(OpCodes.Ble_S, At(body, 0x02).Code);
		// Absolute target: the short branch at 0x02 is two bytes, so the next instruction is at
		// 0x04, and 0x0D is 9 bytes past it.
		Assert.Equal(0x0D, At(body, 0x02).Operand);
		Assert.Equal(0x15, At(body, 0x0B).Operand);
		// An instruction without an operand reports null.
		Assert.Null(At(body, 0x0F).Operand);

		body = Read("Switch");
		Assert.Equal(OpCodes.Switch, At(body, 0x01).Code);
		// A switch operand is an int array holding one absolute target per case.
		Assert.Equal(new int[] { 0x14, 0x22, 0x30 }, (int[]) At(body, 0x01).Operand);
		Assert.Equal(0x4C, At(body, 0x12).Operand);
	}

	[Fact]
	public void OperandsTakeTheFormsTheTranslatorCasts()
	{
		MethodBody body = Read("Parse");
		// Operands come back as reflection objects, a string literal as the string, and the short
		// constant as an sbyte.
		Assert.Same(methods.GetMethod("Parse").GetParameters()[4], At(body, 0x00).Operand);
		Assert.Equal(0, At(body, 0x02).Operand);
		Assert.Equal(typeof(int).GetMethod("TryParse", new Type[] { typeof(string), typeof(int).MakeByRefType() }), At(body, 0x04).Operand);
		Assert.Equal((sbyte) 100, At(body, 0x0B).Operand);
		Assert.Equal(new Type[] { typeof(int) }, body.GetLocals());

		Assert.Equal(methods.GetField("count", BindingFlags.NonPublic | BindingFlags.Instance), At(Read("Branch"), 0x06).Operand);
		Assert.Equal("zero", At(Read("Switch"), 0x1C).Operand);
	}

	[Fact]
	public void ExceptionClausesComeInMetadataOrder()
	{
		MethodBody body = Read("Guarded");
		ExceptionHandler[] handlers = body.GetExceptions();
		Assert.Equal(2, handlers.Length);
		Assert.Equal(ExceptionHandlerType.Catch, handlers[0].Type);
		Assert.Equal(typeof(NullReferenceException), handlers[0].CatchType);
		// The catch guards 0x00 to 0x08 and runs from 0x09 for 10 bytes; the finally's try spans
		// both (0x13 bytes), and its handler ends at 0x13 + 0x0F = 0x22.
		Assert.Equal(new int[] { 0x00, 0x09, 0x09, 0x0A }, new int[] { handlers[0].TryOffset, handlers[0].TryLength, handlers[0].HandlerOffset, handlers[0].HandlerLength });
		// Inner clause first, as metadata stores it; the finally, enclosing the catch, comes
		// second.
		Assert.Equal(ExceptionHandlerType.Finally, handlers[1].Type);
		Assert.Equal(new int[] { 0x00, 0x13, 0x13, 0x0F }, new int[] { handlers[1].TryOffset, handlers[1].TryLength, handlers[1].HandlerOffset, handlers[1].HandlerLength });
		Assert.Equal(new Type[] { typeof(string), typeof(NullReferenceException) }, body.GetLocals());
	}

	[Fact]
	public void MethodsWithoutILHaveNoBody()
	{
		Assert.Null(Read("Abstract"));
		Assert.Null(Read("getpid"));
		// A delegate's Invoke is supplied by the runtime, so it also has no IL body.
		Assert.Null(new ModuleReader(typeof(Action).Module, null).GetMethodBody(typeof(Action).GetMethod("Invoke")));
	}

	[Fact]
	public void FailuresBecomeModuleReaderExceptions()
	{
		ModuleReader reader = new ModuleReader(methods.Module, null);
		MethodBase method = methods.GetMethod("Branch");
		// A hand-built instruction with a token this module cannot resolve; the failure shows only
		// when Operand is read, and the reflection error is wrapped.
		Instruction unresolvable = new Instruction(reader, method, 0, OpCodes.Call, 0x0A7FFFFF, null);
		Assert.IsType<ArgumentOutOfRangeException>(Assert.Throws<ModuleReaderException>(() => unresolvable.Operand).InnerException);
		// A method of another module cannot be read through this module's reader.
		Assert.Throws<ModuleReaderException>(() => reader.GetMethodBody(typeof(string).GetMethod("Trim", Type.EmptyTypes)));
		// GetMethodBody with no module throws, while the listing calls below return empty results.
		Assert.Throws<ModuleReaderException>(() => new ModuleReader(null, null).GetMethodBody(method));
	}

	[Fact]
	public void ReferencesAreListedWithoutThrowing()
	{
		ModuleReader reader = new ModuleReader(methods.Module, null);
		Assert.Contains("mscorlib", reader.GetReferencedAssemblies().Select(name => name.Name));
		// The DllImport target appears as a referenced module.
		Assert.Contains("libc", reader.GetReferencedModules());
		MemberInfo[] members = reader.GetReferencedMembers();
		Assert.Contains(typeof(NullReferenceException), members);
		Assert.Contains(typeof(string).GetMethod("Trim", Type.EmptyTypes), members);

		reader = new ModuleReader(null, null);
		Assert.Empty(reader.GetReferencedAssemblies());
		Assert.Empty(reader.GetReferencedModules());
		Assert.Empty(reader.GetReferencedMembers());
	}

	[Fact]
	public void AssembliesTheRuntimeCannotFindAreAskedOfTheProvider()
	{
		// ReaderUser.dll refers, by ldtoken, to a type of ReaderLib.dll, which lies in a directory
		// the runtime does not probe.
		string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		string libDirectory = Path.Combine(directory, "lib");
		Directory.CreateDirectory(libDirectory);
		// Save access writes the dynamic assembly to disk, into the lib subdirectory the runtime
		// does not probe.
		AssemblyBuilder lib = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("ReaderLib"), AssemblyBuilderAccess.Save, libDirectory);
		TypeBuilder libType = lib.DefineDynamicModule("ReaderLib.dll", "ReaderLib.dll").DefineType("Lib", TypeAttributes.Public);
		libType.CreateType();
		lib.Save("ReaderLib.dll");
		AssemblyBuilder user = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("ReaderUser"), AssemblyBuilderAccess.Save, directory);
		TypeBuilder userType = user.DefineDynamicModule("ReaderUser.dll", "ReaderUser.dll").DefineType("User", TypeAttributes.Public);
		ILGenerator il = userType.DefineMethod("M", MethodAttributes.Public | MethodAttributes.Static).GetILGenerator();
		// ldtoken on the lib type stores a reference to ReaderLib in ReaderUser's metadata.
		il.Emit(OpCodes.Ldtoken, libType);
		il.Emit(OpCodes.Pop);
		il.Emit(OpCodes.Ret);
		userType.CreateType();
		user.Save("ReaderUser.dll");
		MethodBase method = Assembly.LoadFrom(Path.Combine(directory, "ReaderUser.dll")).GetType("User").GetMethod("M");

		DirectoryProvider provider = new DirectoryProvider { Directory = libDirectory };
		// Reading the operand resolves the type token, which fails in the runtime and so goes to
		// the provider.
		Type type = (Type) new ModuleReader(method.Module, provider).GetMethodBody(method).GetInstructions()[0].Operand;
		// The provider gets the full display name, not a file path.
		Assert.StartsWith("ReaderLib,", provider.Asked);
		// The type really came from the provider's directory.
		Assert.Equal(Path.Combine(libDirectory, "ReaderLib.dll"), type.Assembly.Location);
		Directory.Delete(directory, true);
	}
}
