/*
 * Three shared static hashtables; each stays null until some code assigns it.
 */
using System.Collections;
using System.Reflection.Emit;

internal class LookupTables
{
	internal static Hashtable VariablePrefixKinds;

	internal static Hashtable DocumentationTagKinds;

	internal static Hashtable ValueIndex;
}
