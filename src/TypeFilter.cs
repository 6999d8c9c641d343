/*
 * Lists the types of every loaded assembly whose visibility the filter accepts and whose name or
 * container name passes the base filter's text comparison. Reset must run before MoveNext because
 * it creates the enumerator; each Reset starts a new pass over AssemblyProvider's current
 * assemblies. MoveNext returns true for every type, leaving Current null when the type does not
 * match, and returns false only when the types run out.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Reflector.Disassembler;
using Reflector.Reflection;
using Reflector.Search;

internal sealed class TypeFilter : Filter
{
	private TypeListViewItem _currentView = null;
	private IMetaDataEnumerator _enumerator = null;
	
	public TypeFilter() 
	{
	}
	
	public override Header[] GetHeaders()
	{
		Header[] headers = new Header[2];
		headers[0] = new Header("Type", 45);
		headers[1] = new Header("Namespace", 55);
		return headers;
	}
	
	public override void Reset()
	{
		_enumerator = new TypeEnumerator(AssemblyProvider.GetAssemblies());
	}
	
	public override bool MoveNext()
	{
		this._currentView = null;

		if (_enumerator.MoveNext())
		{
			Type type = (Type) _enumerator.Current;
			// A null Visibility accepts every type; the visibility check runs before the text
			// comparison.
			if (this.Visibility == null || this.Visibility.Type(type))
			{
				if (this.CompareTo(new string[] { type.Name, TypeInformation.GetContainerName(type) }))
				{
					_currentView = new TypeListViewItem(type);
				}
			}
			return true;
		}
		return false;
	}
	
	public override object Current
	{
		get
		{
			return this._currentView;
		}
	}

	public override int Progress
	{
		get 
		{
			return _enumerator.Progress;
		}
	}
}
