using System.Collections;
using System.Reflection.Emit;

/// <summary>
/// Shared static tables that every user of this class reads and writes.
/// </summary>
internal class LookupTables
{
	internal static Hashtable NameLookup;

	internal static Hashtable KeyRegistry;

	internal static Hashtable ValueIndex;
}
