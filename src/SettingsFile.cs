/*
 * Reads key=value lines from a stream into a table, and GetSetting returns null for a key that is
 * absent.
 */
using System;
using System.Collections;
using System.IO;

internal sealed class SettingsFile
{
	IDictionary _Names = new Hashtable();

	public SettingsFile(Stream stream)
	{
		using (StreamReader streamReader = new StreamReader(stream))
		{
			while (streamReader.Peek() != -1)
			{
				string line = streamReader.ReadLine();
				// Splits at the first '=', so "a=b=c" gives key "a" and value "b=c", and a
				// repeated key keeps its last value; every line must contain '='.
				int index = line.IndexOf("=");
				string key = line.Substring(0, index);
				string value = line.Substring(index + 1);
				this._Names[key] = value;
			}
		}
	}

	public string GetSetting(string key)
	{
		return (string)this._Names[key];
	}
}
