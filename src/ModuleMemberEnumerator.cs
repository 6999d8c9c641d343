/*
 * Yields every declared member, instance or static and public or not, of a queue of items: either
 * the modules of the given assemblies or a single type. Items are loaded one at a time. When the
 * current item's members run out, MoveNext moves to the next item, which refills the shared
 * _members list and resets _memberIndex. The Module property reports the module the current member
 * came from. For a module, its global methods and fields come first, followed by the members of
 * each of its types.
 */
using System;
using System.Reflection;
using System.Collections;
using Reflector.Reflection;
using Reflector.Search;

internal sealed class ModuleMemberEnumerator : IMetaDataEnumerator
{
	private Module _module = null;
	private ArrayList _members = new ArrayList();
	private int _memberIndex = -1;
	private ArrayList _items = new ArrayList();
	private int _itemIndex = -1;

	public ModuleMemberEnumerator(Assembly[] assemblies)
	{
		foreach (Assembly assembly in assemblies)
		{
			foreach (Module module in assembly.GetModules())
			{
				_items.Add(module);
			}
		}
	}

	public ModuleMemberEnumerator(Type type)
	{
		_items.Add(type);
	}

	private bool MoveNextItem()
	{
		// After the last item, the index stays at Count, so later calls keep failing instead of
		// running past the end.
		if (_itemIndex >= _items.Count)
		{
			return false;
		}
		_itemIndex++;
		if (_itemIndex >= _items.Count)
		{
			return false;
		}
		// Items are only ever Types or Modules; each load replaces _members and sets _memberIndex
		// back to -1.
		if (_items[_itemIndex] is Type)
		{
			this.LoadType();
		}
		if (_items[_itemIndex] is Module)
		{
			this.LoadModule();
		}
		return true;
	}

	private void LoadType()
	{
		Type type = (Type) _items[_itemIndex];
		_module = type.Module;
		_members.Clear();
		_members.AddRange(type.GetMembers(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));
		_memberIndex = -1;
	}

	private void LoadModule()
	{
		_module = (Module) _items[_itemIndex];
		_members.Clear();
		// These GetMethods and GetFields calls are not guarded, so a failure here escapes
		// MoveNext.
		_members.AddRange(_module.GetMethods());
		_members.AddRange(_module.GetFields());
		Type[] types;
		try
		{
			types = _module.GetTypes();
		}
		catch (ReflectionTypeLoadException exception)
		{
			// The members of the types that did load are kept.
			types = TypeInformation.GetLoadedTypes(exception);
		}
		foreach (Type type in types)
		{
			_members.AddRange(type.GetMembers(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));
		}
		_memberIndex = -1;
	}

	public void Reset()
	{
		// The last item's members go too, so they are not yielded again before the first item's.
		_members.Clear();
		_memberIndex = -1;
		_itemIndex = -1;
	}

	public bool MoveNext()
	{
		// Once the members are used up, _memberIndex sits at Count, which makes this return false
		// on every later call.
		if (_memberIndex >= _members.Count)
		{
			return false;
		}
		_memberIndex++;
		// At the start _members is empty, so index 0 goes past its end: the first item is loaded,
		// its index becomes -1 and then 0. An item with no members keeps the loop going on to the
		// next item.
		while (_memberIndex >= _members.Count)
		{
			if (!this.MoveNextItem())
			{
				return false;
			}
			_memberIndex++;
		}
		return true;
	}

	public object Current
	{
		get
		{
			return _members[_memberIndex];
		}
	}

	public int Progress
	{
		get
		{
			if (_itemIndex == -1)
			{
				return 0;
			}
			// This guesses that every item has as many members as the current one. For example,
			// with 3 items, item 1 holding 10 members and member 4 current, position = 14 and
			// total = 30, giving 46.
			int position = _members.Count * _itemIndex + _memberIndex;
			int total = _members.Count * _items.Count;
			if (position >= total)
			{
				position = total;
			}
			// No members in the last item loaded means the enumeration has ended.
			if (total == 0)
			{
				return 100;
			}
			return position * 100 / total;
		}
	}

	/// <summary>
	/// This is the module of the current item; for a single type, it is that type's module.
	/// </summary>
	public Module Module
	{
		get
		{
			return _module;
		}
	}
}
