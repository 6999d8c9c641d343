/*
 * Wraps the native Fusion global assembly cache API in fusion.dll to install and uninstall
 * assemblies, test whether one is present, and list the cache's contents as AssemblyName objects.
 * Each public method gets its own IAssemblyCache or IAssemblyEnum through the NativeMethods
 * imports and treats a returned HRESULT of zero as success, so no state is kept between calls.
 * Listing reads each entry's display name and one name property into unmanaged buffers, parses
 * them into an AssemblyName, then looks up the file path with a further cache query. Uninstalling
 * falls back on the presence check when the native call fails.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

internal sealed class AssemblyCacheManager
{
	/// <summary>
	/// A null or empty path throws ArgumentNullException and a path with no file throws
	/// ArgumentException; after that, failures come back as false rather than as exceptions.
	/// </summary>
	public bool InstallAssembly(string fileName)
	{
		if (fileName == null || fileName.Length == 0)
		{
			throw new ArgumentNullException("fileName");
		}
		if (!System.IO.File.Exists(fileName))
		{
			throw new ArgumentException("fileName");
		}
		NativeMethods.IAssemblyCache assemblyCache;
		// A non-zero HRESULT from creating the cache means nothing was attempted, so false is
		// returned without calling into it.
		if (NativeMethods.CreateAssemblyCache(out assemblyCache, 0u) != 0)
		{
			return false;
		}
		return assemblyCache.InstallAssembly(0u, fileName, System.IntPtr.Zero) == 0;
	}

	public bool UninstallAssembly(System.Reflection.AssemblyName assemblyName)
	{
		if (assemblyName == null)
		{
			throw new ArgumentNullException("assemblyName");
		}
		// Passes the full display name, so version, culture and public key token all take part in
		// matching the cache entry.
		return UninstallAssembly(assemblyName.FullName);
	}

	public bool UninstallAssembly(string assemblyName)
	{
		if (assemblyName == null || assemblyName.Length == 0)
		{
			throw new ArgumentNullException("assemblyName");
		}
		NativeMethods.IAssemblyCache assemblyCache;
		if (NativeMethods.CreateAssemblyCache(out assemblyCache, 0u) != 0)
		{
			return false;
		}
		uint disposition;
		// The disposition value is received but not inspected; only the HRESULT decides the first
		// outcome.
		if (assemblyCache.UninstallAssembly(0u, assemblyName, System.IntPtr.Zero, out disposition) == 0)
		{
			return true;
		}
		// When the native call fails, the result is true only if the assembly is now absent, so
		// uninstalling something that was never installed also reports success.
		return !IsAssemblyInstalled(assemblyName);
	}

	public bool IsAssemblyInstalled(System.Reflection.AssemblyName assemblyName)
	{
		if (assemblyName == null)
		{
			throw new ArgumentNullException();
		}
		return IsAssemblyInstalled(assemblyName.FullName);
	}

	public bool IsAssemblyInstalled(string assemblyName)
	{
		if (assemblyName == null || assemblyName.Length == 0)
		{
			throw new ArgumentNullException("assemblyName");
		}
		NativeMethods.IAssemblyCache assemblyCache;
		if (NativeMethods.CreateAssemblyCache(out assemblyCache, 0u) != 0)
		{
			return false;
		}
		NativeMethods.AssemblyInfo assemblyInfo;
		assemblyInfo = default(NativeMethods.AssemblyInfo);
		// A zeroed AssemblyInfo with flags 0 only asks whether the entry exists, so any zero
		// HRESULT means installed and any failure, including a failed cache creation above, means
		// not installed.
		return assemblyCache.QueryAssemblyInfo(0u, assemblyName, ref assemblyInfo) == 0;
	}

	public System.Reflection.AssemblyName[] GetAssemblyNames()
	{
		System.Collections.ArrayList list = new System.Collections.ArrayList();
		NativeMethods.IAssemblyEnum assemblyEnum;
		// If the enumerator cannot be created the loop is skipped and an empty array is returned.
		if (NativeMethods.CreateAssemblyEnum(out assemblyEnum, System.IntPtr.Zero, null, 2u, 0) == 0)
		{
			NativeMethods.IAssemblyName name = null;
			// Enumeration ends at the first non-zero HRESULT from GetNextAssembly.
			while (assemblyEnum.GetNextAssembly(System.IntPtr.Zero, out name, 0u) == 0)
			{
				uint size = 0u;
				// Called with a null buffer only to learn the required size in characters; an
				// entry that reports zero is skipped.
				name.GetDisplayName(System.IntPtr.Zero, ref size, 0u);
				if (size > 0)
				{
					System.IntPtr buffer = System.IntPtr.Zero;
					string displayName = null;
					try
					{
						// Addition binds before the shift, so this is (size + 1) * 2 bytes: one
						// extra UTF-16 character for the terminator; a size of 40 allocates 82
						// bytes.
						buffer = Marshal.AllocHGlobal((int)size + 1 << 1);
						name.GetDisplayName(buffer, ref size, 0u);
						displayName = Marshal.PtrToStringUni(buffer);
					}
					finally
					{
						if (buffer != System.IntPtr.Zero)
						{
							Marshal.FreeHGlobal(buffer);
						}
					}
					if (displayName != null)
					{
						System.Reflection.AssemblyName assemblyName = new System.Reflection.AssemblyName();
						string[] parts = displayName.Split(',');
						// The display name is expected to hold at least four comma-separated
						// parts; fewer throws and discards every name gathered so far.
						if (parts.Length < 4)
						{
							throw new InvalidOperationException();
						}
						assemblyName.Name = parts[0];
						// Takes the text after '=' in the second part; if there is no '=', IndexOf
						// returns -1 and the whole part is parsed.
						assemblyName.Version = new System.Version(parts[1].Substring(parts[1].IndexOf('=') + 1));
						string token = parts[3].Substring(parts[3].IndexOf('=') + 1);
						// The literal "null" marks a name without a public key token, so no token
						// is set.
						if (!token.Equals("null"))
						{
							// Each pair of hex digits becomes one byte, so a token "0a1b" gives {
							// 0x0a, 0x1b }; an odd trailing digit is dropped by the integer
							// division.
							byte[] tokenBytes = new byte[token.Length / 2];
							for (int i = 0; i < tokenBytes.Length; i++)
							{
								tokenBytes[i] = byte.Parse(token.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
							}
							assemblyName.SetPublicKeyToken(tokenBytes);
						}
						// GetProperty returns an empty string on failure, which CultureInfo turns
						// into the invariant culture.
						string culture = GetProperty(name, 8u);
						assemblyName.CultureInfo = new System.Globalization.CultureInfo(culture);
						// Must come after Name, Version, token and culture are set, because
						// FullName is built from them and used as the lookup key.
						assemblyName.CodeBase = GetAssemblyPath(assemblyName.FullName);
						list.Add(assemblyName);
					}
				}
			}
		}
		System.Reflection.AssemblyName[] assemblyNames = new System.Reflection.AssemblyName[list.Count];
		list.CopyTo(assemblyNames, 0);
		return assemblyNames;
	}

	/// <summary>
	/// Queries twice: the first call with an empty AssemblyInfo only fills BufferLength, and the
	/// second fills a string presized to that many characters; a length of zero returns null.
	/// </summary>
	private string GetAssemblyPath(string assemblyName)
	{
		NativeMethods.IAssemblyCache assemblyCache;
		NativeMethods.CreateAssemblyCache(out assemblyCache, 0u);
		NativeMethods.AssemblyInfo assemblyInfo;
		assemblyInfo = default(NativeMethods.AssemblyInfo);
		assemblyCache.QueryAssemblyInfo(3u, assemblyName, ref assemblyInfo);
		if (assemblyInfo.BufferLength != 0)
		{
			assemblyInfo.CurrentAssemblyPath = new string(new char[assemblyInfo.BufferLength]);
			assemblyCache.QueryAssemblyInfo(3u, assemblyName, ref assemblyInfo);
			return assemblyInfo.CurrentAssemblyPath;
		}
		return null;
	}

	/// <summary>
	/// Same two-call pattern as the display name: a null-buffer call reports the size, then a
	/// buffer of (size + 1) * 2 bytes is filled; a failed call or zero size leaves string.Empty.
	/// </summary>
	private string GetProperty(NativeMethods.IAssemblyName name, uint propertyId)
	{
		string value = string.Empty;
		uint size = 0u;
		if (name.GetProperty(propertyId, System.IntPtr.Zero, ref size) == 0 && size != 0)
		{
			System.IntPtr buffer = System.IntPtr.Zero;
			try
			{
				buffer = Marshal.AllocHGlobal((int)size + 1 << 1);
				if (name.GetProperty(propertyId, buffer, ref size) == 0)
				{
					value = Marshal.PtrToStringUni(buffer);
				}
			}
			finally
			{
				if (buffer != System.IntPtr.Zero)
				{
					Marshal.FreeHGlobal(buffer);
				}
			}
		}
		return value;
	}

	/// <summary>
	/// Holds the P/Invoke and COM declarations; the private constructor keeps it from being
	/// instantiated.
	/// </summary>
	private sealed class NativeMethods
	{
		private NativeMethods()
		{
		}

		[DllImport("fusion.dll", EntryPoint = "CreateAssemblyEnum", ExactSpelling = true)]
		public static extern int CreateAssemblyEnum(out IAssemblyEnum assemblyEnum, System.IntPtr applicationContext, IAssemblyName name, uint flags, int reserved);

		[DllImport("fusion.dll", EntryPoint = "CreateAssemblyCache", ExactSpelling = true)]
		public static extern int CreateAssemblyCache(out IAssemblyCache assemblyCache, uint reserved);

		/// <summary>
		/// PreserveSig makes every member return its raw HRESULT instead of throwing. The member
		/// order must match the native vtable, so reordering or removing members would call the
		/// wrong slot.
		/// </summary>
		[ComImport, Guid("CD193BC0-B4BC-11D2-9833-00C04FC31D2E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		internal interface IAssemblyName
		{
			[MethodImpl(MethodImplOptions.PreserveSig)]
			int SetProperty(uint propertyId, System.IntPtr value, uint size);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int GetProperty(uint propertyId, System.IntPtr value, ref uint size);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Finalize();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int GetDisplayName(System.IntPtr displayName, ref uint size, uint flags);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int BindToObject(object interfaceId, object bindSink, object applicationContext, [MarshalAs(UnmanagedType.LPWStr)] string codeBase, long flags, int reserved, uint reservedSize, out int pointer);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int GetName(out uint buffer, out int name);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int GetVersion(out uint versionHigh, out uint versionLow);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int IsEqual(IAssemblyName name, uint flags);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Clone(out IAssemblyName name);
		}

		/// <summary>
		/// Its members, like those of the other imported interfaces, must stay in vtable order.
		/// </summary>
		[ComImport, Guid("21B8916C-F28E-11D2-A473-00C04F8EF448"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		internal interface IAssemblyEnum
		{
			[MethodImpl(MethodImplOptions.PreserveSig)]
			int GetNextAssembly(System.IntPtr applicationContext, out IAssemblyName name, uint flags);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Reset();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int Clone(out IAssemblyEnum enumerator);
		}

		/// <summary>
		/// Fields are marshalled in declaration order, which must match the native structure; the
		/// code above treats BufferLength as a character count for CurrentAssemblyPath.
		/// </summary>
		internal struct AssemblyInfo
		{
			public uint Size;

			public uint Flags;

			public ulong AssemblySizeInKB;

			[MarshalAs(UnmanagedType.LPWStr)]
			public string CurrentAssemblyPath;

			public uint BufferLength;
		}

		[ComImport, Guid("e707dcde-d1cd-11d2-bab9-00c04f8eceae"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		internal interface IAssemblyCache
		{
			[MethodImpl(MethodImplOptions.PreserveSig)]
			int UninstallAssembly(uint flags, [MarshalAs(UnmanagedType.LPWStr)] string assemblyName, System.IntPtr reserved, out uint disposition);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int QueryAssemblyInfo(uint flags, [MarshalAs(UnmanagedType.LPWStr)] string assemblyName, ref AssemblyInfo assemblyInfo);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int CreateAssemblyCacheItem(uint flags, System.IntPtr pvReserved, out System.IntPtr ppAsmItem, [MarshalAs(UnmanagedType.LPWStr)] string assemblyName);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int CreateAssemblyScavenger(out object assemblyScavenger);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int InstallAssembly(uint flags, [MarshalAs(UnmanagedType.LPWStr)] string manifestFilePath, System.IntPtr reserved);
		}
	}
}
