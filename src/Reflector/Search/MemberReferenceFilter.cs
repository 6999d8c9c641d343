/*
 * Finds methods whose IL refers to a chosen member or type. Setting MemberInfo expands the target
 * into the members that can appear as instruction operands. Reset then picks the narrowest set of
 * code to scan, based on the target's accessibility. MoveNext walks every member from a
 * ModuleMemberEnumerator and keeps methods that pass the text and visibility filters. It reads
 * their bodies with a ModuleReader made for the current module. Current is null for members that
 * do not match, so callers must check it on every step.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;

using Reflector;
using Reflector.Disassembler;
using Reflector.Reflection;
using MethodBody = Reflector.Disassembler.MethodBody;

namespace Reflector.Search
{
	public sealed class MemberReferenceFilter : Filter
	{
		private MemberInfo _target = null;
		/// <summary>
		/// These are what instruction operands are compared with; _target is kept as chosen, to
		/// pick the search scope and to test for a type target.
		/// </summary>
		private MemberInfo[] _targets = null;
		private ModuleMemberEnumerator _enumerator = null;
		private MemberListViewItem _currentView = null;
		/// <summary>
		/// Made for one module at a time and rebuilt whenever the enumerator reaches a member of
		/// another module.
		/// </summary>
		private ModuleReader _moduleReader = null;

		public MemberInfo MemberInfo
		{
			get 
			{
				return _target;
			}

			set
			{
				_target = value;

				ArrayList memberInfos = new ArrayList();
				if (_target is PropertyInfo) 
				{
					PropertyInfo propertyInfo = (PropertyInfo)_target;
					// Passing true includes non-public accessors, since calls to private getters
					// and setters count too.
					if (propertyInfo.GetGetMethod(true) != null)
					{
						memberInfos.Add(propertyInfo.GetGetMethod(true));
					}
					if (propertyInfo.GetSetMethod(true) != null)
					{
						memberInfos.Add(propertyInfo.GetSetMethod(true));
					}
				} 
				else if (_target is EventInfo)
				{
					EventInfo eventInfo = (EventInfo)_target;
					if (eventInfo.GetAddMethod(true) != null)
					{
						memberInfos.Add(eventInfo.GetAddMethod(true));
					}
					if (eventInfo.GetRemoveMethod(true) != null)
					{
						memberInfos.Add(eventInfo.GetRemoveMethod(true));
					}
					if (eventInfo.GetRaiseMethod(true) != null)
					{
						memberInfos.Add(eventInfo.GetRaiseMethod(true));
					}
					// An event may be backed by a field of the same name on its declaring type;
					// code that uses that field counts as referring to the event.
					FieldInfo fieldInfo = eventInfo.DeclaringType.GetField(eventInfo.Name, BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
					if (fieldInfo != null) 
					{
						memberInfos.Add(fieldInfo);
					}
				} 
				else
				{
					// Methods, fields and types are compared as they are.
					memberInfos.Add(_target);
				}
				_targets = new MemberInfo[memberInfos.Count];
				memberInfos.CopyTo(_targets, 0);
			}
		}
		
		public MemberReferenceFilter()
		{
		}

		public override Header[] GetHeaders()
		{
			Header[] headers = new Header[2];
			headers[0] = new Header("Member", 30);
			headers[1] = new Header("Type", 70);
			return headers;
		}

		public override void Reset()
		{
			// Dropping the reader makes the first comparison build one for the first module
			// scanned.
			_moduleReader = null;

			if (this._targets != null)
			{	
				Type declaringClass = _target.DeclaringType;
				// If every target is a private method or field, only its declaring class can refer
				// to it, so only that class's members are scanned. A Type target is neither, so it
				// falls through to the wider cases.
				if (IsPrivate(declaringClass) && declaringClass != null)
				{
					_enumerator = new ModuleMemberEnumerator(declaringClass);
				}
				else if (IsAssembly(declaringClass) && declaringClass != null)
				{
					_enumerator = new ModuleMemberEnumerator(new Assembly[] { declaringClass.Module.Assembly });
				}
				else if (declaringClass != null || _target is Type)
				{
					ArrayList assemblies = new ArrayList();
					AssemblyName targetAssemblyName = null;
					if (declaringClass != null)
					{
						Assembly targetAssembly = declaringClass.Module.Assembly;
						assemblies.Add(targetAssembly);
						targetAssemblyName = targetAssembly.GetName();
					}
					else
					{
						Type type = (Type) _target;
						targetAssemblyName = type.Module.Assembly.GetName();
						assemblies.Add(type.Module.Assembly);
					}
					foreach (Assembly assembly in AssemblyProvider.GetAssemblies())
					{
						AssemblyName[] assemblyNames = assembly.GetReferencedAssemblies();
						foreach (AssemblyName assemblyName in assemblyNames)
						{
							// FullName includes version, culture and public key token, so an
							// assembly that references another version of the target's assembly is
							// not scanned.
							if (assemblyName.FullName == targetAssemblyName.FullName)
							{
								// The target's own assembly may also be among the provider's
								// assemblies; this check keeps it from being added twice.
								if (assemblies.Contains(assembly))
								{
									break;
								}
								assemblies.Add(assembly);
								break;
							}
						}
					}
					
					Assembly[] preselectedAssemblies = new Assembly[assemblies.Count];
					assemblies.CopyTo(preselectedAssemblies, 0);
					
					_enumerator = new ModuleMemberEnumerator(preselectedAssemblies);
				}
				else
				{
					// A target with no declaring type that is not itself a type, such as a
					// module-level method, makes every loaded assembly be scanned.
					_enumerator = new ModuleMemberEnumerator(AssemblyProvider.GetAssemblies());
				}
			}
		}
		
		/// <summary>
		/// Returns true only when every target is a private method or private field; any other kind
		/// of target gives false right away.
		/// </summary>
		private bool IsPrivate(Type declaringClass)
		{
			foreach (MemberInfo a in _targets)
			{
				if (a is MethodBase)
				{
					MethodBase method = (MethodBase) a;
					if (method.IsPrivate)
					{
						continue;
					}
					else
					{
						return false;
					}
				}
				else if (a is FieldInfo)
				{
					FieldInfo field = (FieldInfo) a;
					if (field.IsPrivate)
					{
						continue;
					}
					else
					{
						return false;
					}
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Same test as IsPrivate but for internal access; protected internal members are not
		/// IsAssembly, so they get the wide search.
		/// </summary>
		private bool IsAssembly(Type declaringClass)
		{
			foreach (MemberInfo a in _targets)
			{
				if (a is MethodBase)
				{
					MethodBase method = (MethodBase) a;
					if (method.IsAssembly)
					{
						continue;
					}
					else
					{
						return false;
					}
				}
				else if (a is FieldInfo)
				{
					FieldInfo field = (FieldInfo) a;
					if (field.IsAssembly)
					{
						continue;
					}
					else
					{
						return false;
					}
				}
				return false;
			}
			return true;
		}
		
		
		/// <summary>
		/// Returns true for every member enumerated, matched or not; it returns false only when the
		/// enumerator runs out.
		/// </summary>
		public override bool MoveNext()
		{
			this._currentView = null;

			if (!_enumerator.MoveNext())
			{
				return false;
			}
			MemberInfo member = (MemberInfo) _enumerator.Current;
            if (_target is Type)
            {
                // For a type target, an item from the base CompareTo is used as it is, and the
                // method body is not read.
                this._currentView = this.CompareTo(member, (Type)_target);
                if (this._currentView != null)
                {
                    return true;
                }
            }
			if (member is MethodBase)
			{
				MethodBase memberMethodBase = (MethodBase) member;
				// The cheap name check on the method and its declaring type comes before the body
				// is read, so IL is read only for candidates.
				if (this.CompareTo(new string[] { memberMethodBase.Name, TypeInformation.GetFullName(memberMethodBase.DeclaringType) }))
				{
					if (this.Visibility == null || this.Visibility.Method(memberMethodBase))
					{
						// IsMemberReference can set _currentView itself for a body it cannot read,
						// even though it returns false.
						if (this.IsMemberReference(memberMethodBase))
						{
							this._currentView = new MemberListViewItem(memberMethodBase);
						}
					}
				}
			}
			return true;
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
		
		private bool IsMemberReference(MethodBase method)
		{
			// One reader per module; the old one is released and a full collection forced before
			// the next is built.
			if (_moduleReader == null || _moduleReader.Module != _enumerator.Module)
			{
				_moduleReader = null;
				GC.Collect();
				_moduleReader = new ModuleReader(_enumerator.Module, AssemblyProvider);
			}
			
			try
			{
				MethodBody methodBody = _moduleReader.GetMethodBody(method);
				// A method that yields no body counts as not referring to the target.
				if (methodBody == null)
				{
					return false;
				}
				
				// For a type target, a hit is a local of that type, a catch clause for it, an
				// operand that is the type, or an operand member declared in the type or in a type
				// nested in it.
				if (_target is Type)
				{
					Type t = (Type) _target;
					Type[] localTypes = methodBody.GetLocals();
					foreach (Type localType in localTypes)
					{
						if (TypeInformation.AreSameType(t, localType))
						{
							return true;
						}
					}
					
					ExceptionHandler[] exceptionHandler = methodBody.GetExceptions();
					foreach (ExceptionHandler e in exceptionHandler)
					{
						if (e.Type == ExceptionHandlerType.Catch)
						{
							if (TypeInformation.AreSameType(e.CatchType, t))
							{
								return true;
							}
						}
					}
					Instruction[] instructions = methodBody.GetInstructions();
					for (int index = 0; index < instructions.Length; index++) 
					{
						// Resolving an operand can throw ModuleReaderException; that instruction
						// is skipped and the scan goes on.
						try 
						{
							object operand = instructions[index].Operand;
							if (operand != null) 
							{
								if (operand is Type) 
								{
									if (TypeInformation.AreSameType(t, operand as Type)) 
									{
										return true;
									}
								} 
								else if (operand is MemberInfo) 
								{
									// This walks outward through nesting: with target Outer, an
									// operand Outer.Inner.M goes from Inner to Outer and matches.
									for (Type declaringType = (operand as MemberInfo).DeclaringType; declaringType != null; declaringType = declaringType.DeclaringType)	
									{
										if (TypeInformation.AreSameType(t, declaringType)) 
										{
											return true;
										}
									}
								}
							}
						} 
						catch (ModuleReaderException) 
						{
						}
					}
				}
				else
				{
					Instruction[] instructions = methodBody.GetInstructions();
					for (int index = 0; index < instructions.Length; index++) 
					{
						try 
						{
							object operand = instructions[index].Operand;
							if (operand != null && operand is MemberInfo) 
							{
								for (int i = 0; i < _targets.Length; i++)
								{
									// A match with any expanded target counts; for example, a call
									// to a property's setter refers to the property.
									if (MemberInformation.IsSameMember(operand as MemberInfo, _targets[i]))
									{
										return true;
									}
								}
							}
						}
						catch (ModuleReaderException) 
						{
						}
					}
				}
			}
			catch (Exception exception)
			{
				// A method whose body cannot be read is listed with the error, as it may hold a
				// reference.
				this._currentView = new MemberListViewItem(method);
				this._currentView.Text = exception.Message;
				this._currentView.ImageIndex = 138;
			}
			return false;
		}
	}
}
