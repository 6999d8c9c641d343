using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("Security")]
[assembly: AssemblyDescription("Assembly browser")]
[assembly: AssemblyCopyright("Copyright (C) Security developers")]
[assembly: AssemblyVersion("4.0.0.0")]
[assembly: InternalsVisibleTo("Security.Tests")]
