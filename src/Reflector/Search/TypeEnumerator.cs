/*
 * Yields every type of a set of modules, asking a ModuleEnumerator for the next module whenever
 * the current module's type array is used up. A module whose types only partly load contributes
 * the types that did load. Any other failure is reported, and that module contributes no types.
 */
using System;
using System.Reflection;
using System.Collections;
using Reflector.Reflection;

namespace Reflector.Search
{
	public sealed class TypeEnumerator : IMetaDataEnumerator
	{
		private IMetaDataEnumerator _moduleEnumerator = null;
		private IEnumerator _typeEnumerator = null;

		public TypeEnumerator(Assembly[] assemblies)
		{
			this._moduleEnumerator = new ModuleEnumerator(assemblies);
			this.Reset();
		}
		
		public TypeEnumerator(Module rootModule)
		{
			Module[] modules = new Module[] { rootModule };
			// No Reset call is needed: ModuleEnumerator's constructor already resets, and
			// _typeEnumerator starts null.
			this._moduleEnumerator = new ModuleEnumerator(modules);			
		}

		public void Reset()
		{
			this._moduleEnumerator.Reset();
			this._typeEnumerator = null;
		}

		public bool MoveNext()
		{
			// A module with no types makes the loop go straight on to the next module.
			while (this._typeEnumerator == null || !this._typeEnumerator.MoveNext())
			{
				if (!this._moduleEnumerator.MoveNext())
				{
					return false;
				}
				Module module = (Module) this._moduleEnumerator.Current;

				Type[] types = new Type[] {};
				try
				{
					types = module.GetTypes();
				}
				catch (ReflectionTypeLoadException exception)
				{
					// The types that did load are searched.
					types = TypeInformation.GetLoadedTypes(exception);
				}
				catch (System.Threading.ThreadAbortException)
				{
					return false;
				}
				catch (Exception exception)
				{
					ErrorReporter.ReportException(exception);
				}


				// After a reported failure, types is still the empty array, so this module yields
				// nothing.
				this._typeEnumerator = types.GetEnumerator();
			}
			return true;
		}

		public object Current
		{
			get
			{
				return this._typeEnumerator.Current;
			}
		}
		
		public int Progress
		{
			get 
			{
				// Counts modules only, so a single-module enumerator reports 0 until it has gone
				// past its one module.
				return this._moduleEnumerator.Progress;
			}
		}
	}
}
