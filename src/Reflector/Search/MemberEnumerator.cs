/*
 * Turns assemblies into a stream of reflection members. A ModuleEnumerator supplies the modules,
 * and a TypeEnumerator supplies the types of each module. For each type, it yields the type itself
 * followed by its declared members. When a module has no more types, it yields that module's
 * global methods and fields, then goes on to the next module. The array constructor simply walks
 * the given members. _memberEnumerator always holds the list being yielded, and _currentEnumerator
 * is non-null while a module's types are still being read.
 */
using System;
using System.Reflection;
using System.Collections;

namespace Reflector.Search
{
	public sealed class MemberEnumerator : IMetaDataEnumerator
	{
		private IMetaDataEnumerator _rootEnumerator = null;
		private IMetaDataEnumerator _currentEnumerator = null;
		private IEnumerator _memberEnumerator = null;
		
		public MemberEnumerator(Assembly[] assemblies)
		{
			_rootEnumerator = new ModuleEnumerator(assemblies);
			this.Reset();
		}

		public MemberEnumerator(MemberInfo[] members)
		{
			// With no root enumerator, this is array mode: Reset only rewinds the array, and
			// Progress reports 100.
			_memberEnumerator = members.GetEnumerator();
		}

		public void Reset()
		{
			if (_rootEnumerator != null)
			{
				_rootEnumerator.Reset();
				_currentEnumerator = null;
				_memberEnumerator = null;
			}
			else
			{
				_memberEnumerator.Reset();
				_currentEnumerator = null;
			}
		}

		public bool MoveNext()
		{
			// Each pass of the loop does one of three things: it starts a new module, yields the
			// next type with its members, or yields the finished module's global methods and
			// fields.
			while (_memberEnumerator == null || !(_memberEnumerator.MoveNext()))
			{
				if (_currentEnumerator == null)
				{
					if (_rootEnumerator != null && _rootEnumerator.MoveNext())
					{
						// ModuleEnumerator only yields Module objects, so this cast does not give
						// null.
						_currentEnumerator = new TypeEnumerator(_rootEnumerator.Current as Module);
					}
					else
					{
						return false;
					}
				}
				else
				{
					if (_currentEnumerator.MoveNext())
					{
						Type type = (Type) _currentEnumerator.Current;
						MemberInfo[] members = new MemberInfo[] {};
						try
						{
							members = type.GetMembers(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
						}
						catch (System.Security.SecurityException)
						{
						}
						catch (Exception exception)
						{
							ErrorReporter.ReportException(exception);
						}

						// The type is yielded first even when its members could not be read; a
						// SecurityException is skipped without a report.
						ArrayList memberInfos = new ArrayList();
						memberInfos.Add(type);
						memberInfos.AddRange(members);
						_memberEnumerator = memberInfos.GetEnumerator();
					}
					else
					{
						// Clearing this means the next time the global list runs out, the root
						// moves on to another module.
						_currentEnumerator = null;

						ArrayList memberInfos = new ArrayList();
						// The root has not moved since this module's TypeEnumerator was made, so
						// Current is still the module whose types just ran out.
						Module module = (Module) _rootEnumerator.Current;

						MethodInfo[] methodInfos = new MethodInfo[] {};
						try
						{
							methodInfos = module.GetMethods();
						}
						catch (Exception exception)
						{
							ErrorReporter.ReportException(exception);
						}

						FieldInfo[] fieldInfos = new FieldInfo[] {};
						try
						{
							fieldInfos = module.GetFields();
						}
						catch (Exception exception)
						{
							ErrorReporter.ReportException(exception);
						}

						memberInfos.AddRange(methodInfos);
						memberInfos.AddRange(fieldInfos);
						
						_memberEnumerator = memberInfos.GetEnumerator();
					}
				}
			}
			return true;
		}


		public object Current
		{
			get
			{
				return _memberEnumerator.Current;
			}
		}

		public int Progress
		{
			get
			{
				if (_rootEnumerator != null)
				{
					// This counts whole modules only, so the figure does not change while a
					// module's many types and members are read.
					return _rootEnumerator.Progress;
				}
				return 100;
			}
		}
	}
}
