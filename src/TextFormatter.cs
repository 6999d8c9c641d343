using Reflector.Library;
using System;
using System.Text;

internal class TextFormatter : IFormatter
{
	StringBuilder _Code = new StringBuilder();
	bool _AllowProperties = false;
	int _Indents = 0;

	public override string ToString()
	{
		return this._Code.ToString();
	}

	public void Write(string text)
	{
		this._Code.Append(text);
	}

	public void WriteBold(string text)
	{
		this._Code.Append(text);
	}

	public void WriteIndent()
	{
		// The line already holds the padding of the levels below, so only the new level's four
		// spaces are added.
		this._Indents++;
		this._Code.Append("    ");
	}

	public void WriteLine()
	{
		// A newline starts the next line at the current indent level.
		this._Code.Append("\n");
		for (int index = 0; index < this._Indents; index++)
		{
			this._Code.Append("    ");
		}
	}

	public void WriteOutdent()
	{
		this._Indents--;
	}

	public void WriteReference(string text, string toolTip, object reference)
	{
		this._Code.Append(text);
	}

	public void WriteProperty(string propertyName, string propertyValue)
	{
		if (this._AllowProperties)
		{
			// Properties cannot be shown in plain text, so AllowProperties starts false and
			// WriteProperty throws only for a caller that turns it on.
			throw new NotSupportedException();
		}
	}

	public bool AllowProperties
	{
		get { return this._AllowProperties; }
		set { this._AllowProperties = value; }
	}
}
