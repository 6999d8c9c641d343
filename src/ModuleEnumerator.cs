/*
 * Walks a flat list of modules gathered from assemblies or given directly, following the
 * IMetaDataEnumerator pattern: Reset, then MoveNext before each read of Current. Progress turns
 * the position into a whole-number percentage.
 */
using System;
using System.Reflection;
using System.Collections;
using Reflector.Search;

internal sealed class ModuleEnumerator : IMetaDataEnumerator
{
    private ArrayList _modules = new ArrayList();
    private int _currentIndex = -1;

    public ModuleEnumerator(Assembly[] assemblies)
    {
        foreach (Assembly assembly in assemblies)
        {
			// An assembly whose GetModules throws is reported and adds no modules; the other
			// assemblies still add theirs.
			Module[] modules = new Module[] {};
			try
			{
				modules = assembly.GetModules();
			}
			catch (Exception exception)
			{
				ErrorReporter.ReportException(exception);
			}
            this._modules.AddRange(modules);
        }
        this.Reset();
    }
    
    public ModuleEnumerator(Module[] modules)
    {
        this._modules.AddRange(modules);
        this.Reset();
    }

    public void Reset()
    {
        this._currentIndex = -1;
    }

    public bool MoveNext()
    {
        // Once the index reaches Count it stops growing, so later calls keep returning false.
        if (this._currentIndex < this._modules.Count)
        {
            this._currentIndex++;
            return (this._currentIndex < this._modules.Count);
        }
        return false;
    }
    
    public object Current
    {
        get
        {
            // Reading this before the first MoveNext uses index -1 and throws.
            return this._modules[this._currentIndex];
        }
    }

	public int Progress
	{
		get 
		{
			if (_currentIndex < 0 || this._modules.Count == 0)
			{
				return 0;
			}
			// The result is the share of modules already passed, in whole percent: with 4 modules,
			// index 1 gives 100/4 = 25, and index 4 (past the end) gives 100.
			return (_currentIndex * 100) / this._modules.Count;
		}
	}
}
