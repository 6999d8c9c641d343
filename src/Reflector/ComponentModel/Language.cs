/*
 * Renders reflected assemblies, modules, resources and type members, and decoded method bodies, as
 * text through an IFormatter. Each concrete language overrides the abstract declaration writers
 * and the per-node statement and expression writers, and inherits the shared helpers for custom
 * attributes, parameter flags, default values, constant field values and member listing.
 * WriteStatement and WriteExpression pick the writer for a node by its runtime type, and those
 * writers call back into the two dispatchers for child nodes. The Settings and Visibility services
 * are looked up through the component's Site, so a Language must be sited before any method that
 * reads them runs. WriteMethodBody stores the method being rendered in m_methodBase while the body
 * is written, so that WriteTargetExpression can ask expressions for their types.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

using Reflector.CodeModel;
using Reflector.Library;

namespace Reflector.ComponentModel
{
	/// <summary>
	/// Derives from Component so that it can be sited in a container; the ISettings and IVisibility
	/// services it reads come from that Site.
	/// </summary>
	public abstract class Language : Component, ILanguage
	{
		/// <summary>
		/// Selects every member the type itself declares, both static and instance, public and
		/// non-public; DeclaredOnly leaves out inherited members, so a type view shows only the
		/// type's own members.
		/// </summary>
		private const BindingFlags c_bindingFlagSplat = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>
		/// Writes the assembly-level attributes first, each bracketed and marked with the
		/// "assembly: " target, then the bold simple name, with the version and the full display
		/// name as properties.
		/// </summary>
		public virtual void AssemblyDeclaration(IFormatter formatter, Assembly assemblyInfo)
		{
			CustomAttributes(formatter, assemblyInfo, "assembly: ", true, "[", "]");
			formatter.Write("Assembly");
			formatter.Write(" ");
			AssemblyName assemblyName = assemblyInfo.GetName();
			formatter.WriteBold(assemblyName.Name);
			formatter.WriteProperty("Version", assemblyName.Version.ToString());
			formatter.WriteProperty("Name", assemblyInfo.FullName);
		}

		/// <summary>
		/// Uses the same layout as AssemblyDeclaration but writes no attributes, because only an
		/// AssemblyName is available here, not a loaded assembly.
		/// </summary>
		public virtual void AssemblyReference(IFormatter formatter, AssemblyName assemblyName)
		{
			formatter.Write("Assembly-Reference ");
			formatter.WriteBold(assemblyName.Name);
			formatter.WriteProperty("Version", assemblyName.Version.ToString());
			formatter.WriteProperty("Name", assemblyName.FullName);
		}
		
		/// <summary>
		/// Writes the module's attributes marked with the "module: " target, then its name, with
		/// the full path as the File property.
		/// </summary>
		public virtual void ModuleDeclaration(IFormatter formatter, Module moduleObj)
		{
			CustomAttributes(formatter, moduleObj, "module: ", true, "[", "]");
			formatter.Write("Module");
			formatter.Write(" ");
			formatter.WriteBold(moduleObj.Name);
			formatter.WriteProperty("File", moduleObj.FullyQualifiedName);
			// The length is read from the file's entry, so a locked file still reports it; a
			// module with no file on disk, such as one loaded from memory, reports no size.
			if (File.Exists(moduleObj.FullyQualifiedName))
			{
				formatter.WriteProperty("Size", new FileInfo(moduleObj.FullyQualifiedName).Length + " Bytes");
			}
		}

		/// <summary>
		/// The size comes from the caller and is not measured here. Filename is written only when
		/// it is non-empty, Assembly only when the resource points to another assembly, and
		/// Location only when the value differs from plain Embedded.
		/// </summary>
		public virtual void ManifestResource(IFormatter formatter, string resourceName, int resourceSize, ManifestResourceInfo manifestResourceInfo)
		{
			formatter.Write("Manifest-Resource ");
			formatter.WriteBold(resourceName);
            formatter.WriteProperty("Size", resourceSize.ToString(CultureInfo.InvariantCulture) + " Bytes");
			if ((manifestResourceInfo.FileName != null) && (manifestResourceInfo.FileName.Length != 0))
			{
				formatter.WriteProperty("Filename", manifestResourceInfo.FileName);
			}
			if (manifestResourceInfo.ReferencedAssembly != null)
			{
				formatter.WriteProperty("Assembly", manifestResourceInfo.ReferencedAssembly.FullName);
			}
			if (manifestResourceInfo.ResourceLocation != ResourceLocation.Embedded)
			{
				formatter.WriteProperty("Location", manifestResourceInfo.ResourceLocation.ToString(CultureInfo.InvariantCulture));
			}
		}
		
		/// <summary>
		/// A null value writes only the name. Otherwise the value's type is written through the
		/// language's Type writer, and its ToString text is wrapped in double quotes without
		/// escaping; an int 3, for example, shows as Value "3".
		/// </summary>
		public virtual void Resource(IFormatter formatter, string name, object value)
		{
			formatter.Write("Resource ");
			formatter.WriteBold(name);
			if (value != null)
			{
				formatter.Write(" : ");
				this.Type(formatter, value.GetType());
				formatter.WriteProperty("Value", "\"" + value.ToString() + "\"");
			}
		}
		
		/// <summary>
		/// Each language supplies its own declaration syntax. The overloads that take a
		/// StatementCollection also receive a decoded body, which WriteMethodBody can render.
		/// </summary>
		public abstract void NamespaceDeclaration(IFormatter formatter, Reflector.Reflection.NamespaceInfo namespaceInfo);
		public abstract void TypeDeclaration(IFormatter formatter, System.Type typeInfo);
		public abstract void ConstructorDeclaration(IFormatter formatter, ConstructorInfo constructorInfo);
		public abstract void ConstructorDeclaration(IFormatter formatter, ConstructorInfo constructorInfo, StatementCollection statements);
		public abstract void MethodDeclaration(IFormatter formatter, MethodInfo methodInfo);
		public abstract void MethodDeclaration(IFormatter formatter, MethodInfo methodInfo, StatementCollection statements);
		public abstract void EventDeclaration(IFormatter formatter, EventInfo eventInfo);
		public abstract void PropertyDeclaration(IFormatter formatter, PropertyInfo propertyInfo);
		public abstract void FieldDeclaration(IFormatter formatter, FieldInfo fieldInfo);
		public abstract void TypeReference(IFormatter formatter, Type typeInfo);
		public abstract void TypeView(IFormatter formatter, Type[] types);
		public abstract void Type(IFormatter formatter, Type typeInfo);

		/// <summary>
		/// Resolved from the Site on every access and never cached. TypeViewBody uses it to decide
		/// which members are written.
		/// </summary>
		protected Reflector.Reflection.IVisibility Visibility
		{
			get { return (Reflector.Reflection.IVisibility) this.Site.GetService(typeof(Reflector.Reflection.IVisibility)); }
		}

		/// <summary>
		/// Looked up from the Site on every access, like Visibility. Its Sort flag controls member
		/// ordering in TypeViewBody, and its CustomAttributes flag turns attribute output on or
		/// off.
		/// </summary>
		protected ISettings Settings
		{ 
			get { return (ISettings) this.Site.GetService(typeof(ISettings)); }
		}

		/// <summary>
		/// Writes something only for constants, meaning fields that are both static and literal;
		/// static readonly and instance fields produce no output. The text is the assignment string
		/// followed by the value, so " = " and a const int 5 give " = 5".
		/// </summary>
		protected void FieldInitialValue(IFormatter formatter, FieldInfo fieldInfo, string assignment)
		{
			if (fieldInfo.IsStatic && fieldInfo.IsLiteral)
			{
				object value = null;
				try
				{
					// For a static field the object argument to GetValue is ignored, so this call
					// reads the constant's value.
					value = fieldInfo.GetValue(fieldInfo.DeclaringType);
					// GetValue on an enum member returns a boxed enum whose ToString is the
					// member's name. Converting to Int64 shows the number instead, so a member
					// with value 2 prints " = 2". If the conversion throws, value still holds the
					// enum from the first read, so the name is printed after the error is
					// reported.
					if ((fieldInfo.DeclaringType != null) && (fieldInfo.DeclaringType.IsEnum == true))
					{
						value = Convert.ToInt64(fieldInfo.GetValue(null), CultureInfo.InvariantCulture);
					}
				}
				catch (System.Reflection.TargetInvocationException exception)
				{
					formatter.Write(exception.Message);
				}
				catch (Exception ex)
				{
                    // The error is reported and not rethrown. Output continues only if value was
                    // already set before the failure.
                    ErrorReporter.ReportException(ex);
				}
				
				if (value != null)
				{
					string text = value.ToString();
					// Only newline and NUL are turned into escape sequences. Quotes, backslashes
					// and other control characters appear as they are, so a constant "a" + newline
					// + "b" prints as "a\nb".
					if (value is string)
					{
						text = "\"" + text.Replace("\n", @"\n").Replace("\0", @"\0") + "\"";
					}
					// A NUL char prints as '\0'; any other char is printed raw between single
					// quotes, as 'A'.
					if (value is char)
					{
						char character = (char) value;
						if (character == '\0')
						{
							text = @"\0";
						}
						text = "'" + text + "'";
					}
					// Quoted strings and chars are never empty, so this check only suppresses
					// values whose ToString text is empty.
					if (text.Length > 0)
					{
						formatter.Write(assignment + text);
					}
				}
			}
		}

		/// <summary>
		/// defaultValue starts as Missing.Value, so if reading the default throws, the empty catch
		/// leaves it marked as absent and the "?" branch below handles it.
		/// </summary>
		protected void ParameterDefaultValue(IFormatter formatter, ParameterInfo parameterInfo)
		{
			object defaultValue = Missing.Value;
			try
			{
				defaultValue = parameterInfo.DefaultValue;
			}
			catch
			{
			}
			
			// A null default is written with the language's null keyword. If there is no default,
			// or reading it failed, " = ?" is written rather than nothing, which marks the default
			// as unknown.
			if ((defaultValue == null) || (defaultValue is Missing))
			{
				formatter.Write(" = ");
				if (defaultValue == null)
				{
					WriteNull(formatter);
				}
				else
				{
					formatter.Write("?");
				}
				return;
			}
			
			// A value whose ToString text is empty, as DBNull.Value's is, fails the length check
			// below, so nothing is written for it.
			string text = defaultValue.ToString();
			if (defaultValue is string)
			{
				// Unlike FieldInitialValue, string and char defaults are quoted without escaping
				// any characters.
				text = "\"" + text + "\"";
			}
			else if (defaultValue is char)
			{
				text = "'" + text + "'";
			}
			
			if (text.Length > 0)
			{
				formatter.Write(" = " + text);
			}
		}

		/// <summary>
		/// Collects the parameter's metadata flags in a fixed order: in, out, lcid, optional,
		/// retval. For example, an out and optional parameter writes "[out,optional] " with no
		/// space after the comma and a trailing space before the parameter text. A parameter with
		/// no flags writes nothing.
		/// </summary>
		protected void ParameterDeclarationAttributes(IFormatter formatter, ParameterInfo parameterInfo)
		{
			ArrayList attributes = new ArrayList();
			if (parameterInfo.IsIn)
			{
				attributes.Add("in");
			}
			if (parameterInfo.IsOut)
			{
				attributes.Add("out");
			}
			if (parameterInfo.IsLcid)
			{
				attributes.Add("lcid");
			}
			if (parameterInfo.IsOptional)
			{
				attributes.Add("optional");
			}
			if (parameterInfo.IsRetval)
			{
				attributes.Add("retval");
			}
			
			StringBuilder str = new StringBuilder();
			if (attributes.Count > 0)
			{
				str.Append("[");
				for (int c = 0; c < attributes.Count; c++)
				{
					str.Append((string) attributes[c]);
					if (c != (attributes.Count - 1))
					{
						str.Append(",");
					}
				}
				str.Append("] ");
				
				formatter.Write(str.ToString());
			}
		}

		/// <summary>
		/// Lists the type's declared members one per line. Visibility and Settings come from this
		/// instance, but every declaration is written by the given language, which can be a
		/// different ILanguage.
		/// </summary>
		protected void TypeViewBody(IFormatter formatter, Type type, ILanguage language)
		{
			// Properties and events are fetched before the branch, but only the sorted path uses
			// these arrays; the unsorted path gets them again from SafeGetMembers.
			PropertyInfo[] lPropertyInfo = Reflector.Reflection.TypeInformation.SafeGetProperties(type, c_bindingFlagSplat);
			EventInfo[] lEventInfo = Reflector.Reflection.TypeInformation.SafeGetEvents(type, c_bindingFlagSplat);
			MemberInfo[] members = new MemberInfo[0];
			if (Settings.Sort)
			{
				// Sort them out first
				ConstructorInfo[] lConstructorInfo = Reflector.Reflection.TypeInformation.SafeGetConstructors(type, c_bindingFlagSplat);
				MethodInfo[] lMethodInfo = Reflector.Reflection.TypeInformation.SafeGetMethods(type, c_bindingFlagSplat);
				FieldInfo[] lFieldInfo = Reflector.Reflection.TypeInformation.SafeGetFields(type, c_bindingFlagSplat);
				
				// Each kind is sorted separately and the kinds are then concatenated in the order
				// events, constructors, methods, properties, fields, so sorting never mixes kinds.
				IComparer comparer = new MemberInfoComparer();

				Array.Sort(lConstructorInfo, comparer);
				Array.Sort(lMethodInfo, comparer);
				Array.Sort(lEventInfo, comparer);
				Array.Sort(lPropertyInfo, comparer);
				Array.Sort(lFieldInfo, comparer);

				ArrayList sortedMembers = new ArrayList();
				sortedMembers.AddRange(lEventInfo);
				sortedMembers.AddRange(lConstructorInfo);
				sortedMembers.AddRange(lMethodInfo);
				sortedMembers.AddRange(lPropertyInfo);
				sortedMembers.AddRange(lFieldInfo);
				// Converting to a MemberInfo[] lets the loop below handle both paths the same way.
				members = (MemberInfo[]) sortedMembers.ToArray(typeof(MemberInfo));
			}
			else
			{
				members = Reflector.Reflection.TypeInformation.SafeGetMembers(type, c_bindingFlagSplat);
			}
			
				// ConstructorInfo and MethodInfo are separate classes, so a member matches at most
				// one of the checks below and is written at most once. Nested types and any other
				// member kinds match none of them and are skipped.
				foreach (MemberInfo memberInfo in members)
				{
					if (memberInfo is ConstructorInfo)
					{
						ConstructorInfo constructorInfo = (ConstructorInfo) memberInfo;
						if (this.Visibility.Method(constructorInfo))
						{
							language.ConstructorDeclaration(formatter, constructorInfo);
							formatter.WriteLine();
						}
					}

					if (memberInfo is MethodInfo)
					{
						MethodInfo methodInfo = (MethodInfo) memberInfo;
						if (this.Visibility.Method(methodInfo))
						{
							// When sorting, methods that MethodInformation reports as property or
							// event accessors are left out, because the property and event entries
							// are written separately. Unsorted output writes such accessors as
							// ordinary methods as well.
							if (!Settings.Sort || (!Reflector.Reflection.MethodInformation.IsPropertyAccessor(methodInfo, null) && !Reflector.Reflection.MethodInformation.IsEventAccessor(methodInfo, null)))
							{
								language.MethodDeclaration(formatter, methodInfo);
								formatter.WriteLine();
							}
						}
					}

					if (memberInfo is EventInfo)
					{
						EventInfo eventInfo = (EventInfo) memberInfo;
						if (this.Visibility.Event(eventInfo))
						{
							language.EventDeclaration(formatter, eventInfo);
							formatter.WriteLine();
						}
					}

					if (memberInfo is PropertyInfo)
					{
						PropertyInfo propertyInfo = (PropertyInfo) memberInfo;
						if (this.Visibility.Property(propertyInfo))
						{
							language.PropertyDeclaration(formatter, propertyInfo);
							formatter.WriteLine();
						}
					}

					if (memberInfo is FieldInfo)
					{
						FieldInfo fieldInfo = (FieldInfo) memberInfo;
						// Enums declare a special-name instance field called value__ that holds
						// the underlying value. It is skipped here so that only the enum members
						// are listed.
						if (!fieldInfo.IsSpecialName || (fieldInfo.Name != "value__"))
						{
							if (this.Visibility.Field(fieldInfo))
							{
								language.FieldDeclaration(formatter, fieldInfo);
								formatter.WriteLine();
							}
						}
					}
				}
		}

		/// <summary>
		/// Writes one attribute as a reference. The text is the type name with a trailing
		/// "Attribute" removed, so ObsoleteAttribute shows as Obsolete and a type named just
		/// Attribute shows as an empty name. The tooltip lists each declared property as Name =
		/// value, one per line.
		/// </summary>
		protected void CustomAttribute(IFormatter formatter, Object attribute)
		{
			Type attributeType = attribute.GetType();
			string name = attributeType.Name;
			if (name.EndsWith("Attribute"))
			{
				name = name.Substring(0, name.Length - "Attribute".Length);
			}

			// DeclaredOnly keeps properties inherited from base attribute classes out of the
			// tooltip; non-public declared properties are included.
			PropertyInfo[] properties = attributeType.GetProperties(c_bindingFlagSplat);

			bool firstTime = true;
			string description = string.Empty;

			foreach (PropertyInfo property in properties)
			{
				if (!firstTime)
				{
					description += Environment.NewLine;
				}
				firstTime = false;

				description += property.Name + " = ";
				
				try
				{
					// An indexed property, or a getter that throws, lands in the catch below and
					// shows as "?". The rest of the tooltip is still built.
					object propertyValue = property.GetValue(attribute, null);
					if (propertyValue != null)
					{
						// String values are wrapped in quotes, which the formatter encodes with the
						// rest of the tooltip. NUL characters become spaces so the description
						// stays printable.
						string decorator = propertyValue is string ? "\"" : string.Empty;
						description += decorator + propertyValue.ToString().Replace('\0', ' ') + decorator;
					}
					else
					{
						description += "null";
					}
				}
				catch
				{
					description += "?";
				}
			}
			formatter.WriteReference(name, description, attributeType);
		}

		/// <summary>
		/// Writes nothing unless the CustomAttributes setting is on. Otherwise it writes the open
		/// bracket, the target prefix, the attributes separated by ", ", the close bracket and a
		/// line break; for example "[assembly: Foo, Bar]". GetCustomAttributes(true) also includes
		/// inherited attributes.
		/// </summary>
		protected void CustomAttributes(IFormatter formatter, ICustomAttributeProvider provider, string prefix, bool newLine, string openBracket, string closeBracket)
		{
			if (Settings.CustomAttributes)
			{
				object[] attributes = new object[0];
				try
				{
					attributes = provider.GetCustomAttributes(true);
				}
				catch (TypeLoadException exception)
				{
					formatter.Write(exception.Message);
					return;
				}
				catch (CustomAttributeFormatException exception)
				{
					formatter.Write(exception.Message);
					return;
				}
				catch (Exception ex)
				{
                    // Any other error is reported, and attributes stays the empty array set above.
                    // The method goes on, so a P/Invoke method still gets its DllImport entry.
                    ErrorReporter.ReportException(ex);
				}

				MethodBase methodBase = provider as MethodBase;
				// Methods flagged PinvokeImpl always get a bracketed block, even when they have no
				// other attributes, so the import is visible.
				if ((attributes.Length > 0) || ((methodBase != null) && ((methodBase.Attributes & MethodAttributes.PinvokeImpl) != 0)))
				{
					formatter.Write(openBracket);
					if (prefix.Length > 0)
					{
						formatter.Write(prefix);
					}
					if ((methodBase != null) && ((methodBase.Attributes & MethodAttributes.PinvokeImpl) != 0))
					{
						// A DllImport with the placeholder library name "?" stands in for the real
						// import, whose library name is not read here. A comma follows only when
						// other attributes come after it.
						CustomAttribute(formatter, new DllImportAttribute("?"));
						if (attributes.Length > 0)
						{
							formatter.Write(", ");
						}
					}
					
					foreach (Object attribute in attributes)
					{
						CustomAttribute(formatter, attribute);
						// A separator is written after every attribute except the last one,
						// identified by reference equality with the array's last element.
						if (attribute != attributes[attributes.Length - 1])
						{
							formatter.Write(", ");
						}
					}
					formatter.Write(closeBracket);
					formatter.WriteLine();
				}
			}
		}

		/// <summary>
		/// Holds the method whose body is being written. WriteMethodBody sets it, and
		/// WriteTargetExpression reads it to resolve expression types. It is a single slot, not a
		/// stack, and is null after any WriteMethodBody call returns.
		/// </summary>
		protected MethodBase m_methodBase = null;

		/// <summary>
		/// Picks the writer from the statement's runtime type; the first matching test wins. Any
		/// other statement type throws an ArgumentException naming that type, and a null statement
		/// fails at the GetType call.
		/// </summary>
		protected void WriteStatement(IFormatter formatter, Statement statement)
		{
			if (statement is CommentStatement)
			{
				WriteCommentStatement(formatter, (CommentStatement) statement);
			}
			else if (statement is MethodReturnStatement)
			{
				WriteMethodReturnStatement(formatter, (MethodReturnStatement) statement);
			}
			else if (statement is ConditionStatement)
			{
				WriteConditionStatement(formatter, (ConditionStatement) statement);
			}
			else if (statement is IterationStatement)
			{
				WriteIterationStatement(formatter, (IterationStatement) statement);
			}
			else if (statement is TryCatchFinallyStatement)
			{
				WriteTryCatchFinallyStatement(formatter, (TryCatchFinallyStatement) statement);
			}
			else if (statement is AssignStatement)
			{
				WriteAssignStatement(formatter, (AssignStatement) statement);
			}
			else if (statement is ExpressionStatement)
			{
				WriteExpressionStatement(formatter, (ExpressionStatement) statement);
			}
			else if (statement is ThrowExceptionStatement)
			{
				WriteThrowExceptionStatement(formatter, (ThrowExceptionStatement) statement);
			}
			else if (statement is VariableDeclarationStatement)
			{
				WriteVariableDeclarationStatement(formatter, (VariableDeclarationStatement) statement);
			}
			else if (statement is AttachEventStatement)
			{
				WriteAttachEventStatement(formatter, (AttachEventStatement) statement);
			}
			else if (statement is RemoveEventStatement)
			{
				WriteRemoveEventStatement(formatter, (RemoveEventStatement) statement);
			}
			else if (statement is GotoStatement)
			{
				WriteGotoStatement(formatter, (GotoStatement) statement);
			}
			else if (statement is SwitchStatement)
			{
				WriteSwitchStatement(formatter, (SwitchStatement) statement);
			}
			else if (statement is LabeledStatement)
			{
				WriteLabeledStatement(formatter, (LabeledStatement) statement);
			}
			else
			{
				throw new ArgumentException(statement.GetType().Name + " not handled.", "statement");
			}
		}

		/// <summary>
		/// Picks the writer from the expression's runtime type in the order listed; the first
		/// matching test wins. Writers for composite nodes call back in here for their children.
		/// </summary>
		protected void WriteExpression(IFormatter formatter, Expression expression)
		{
			if (expression is ArrayCreateExpression)
			{
				WriteArrayCreateExpression(formatter, (ArrayCreateExpression) expression);
			}
			else if (expression is BaseReferenceExpression)
			{
				WriteBaseReferenceExpression(formatter, (BaseReferenceExpression) expression);
			}
			else if (expression is UnaryOperatorExpression)
			{
				WriteUnaryOperatorExpression(formatter, (UnaryOperatorExpression) expression);
			}
			else if (expression is BinaryOperatorExpression)
			{
				WriteBinaryOperatorExpression(formatter, (BinaryOperatorExpression) expression);
			}
			else if (expression is AsTypeExpression)
			{
				WriteAsTypeExpression(formatter, (AsTypeExpression) expression);
			}
			else if (expression is CastExpression)
			{
				WriteCastExpression(formatter, (CastExpression) expression);
			}
			else if (expression is ConditionExpression)
			{
				WriteConditionExpression(formatter, (ConditionExpression) expression);
			}
			else if (expression is DelegateCreateExpression)
			{
				WriteDelegateCreateExpression(formatter, (DelegateCreateExpression) expression);
			}
			else if (expression is FieldReferenceExpression)
			{
				WriteFieldReferenceExpression(formatter, (FieldReferenceExpression) expression);
			}
			else if (expression is ArgumentReferenceExpression)
			{
				WriteArgumentReferenceExpression(formatter, (ArgumentReferenceExpression) expression);
			}
			else if (expression is VariableReferenceExpression)
			{
				WriteVariableReferenceExpression(formatter, (VariableReferenceExpression) expression);
			}
			else if (expression is IndexerExpression)
			{
				WriteIndexerExpression(formatter, (IndexerExpression) expression);
			}
			else if (expression is ArrayIndexerExpression)
			{
				WriteArrayIndexerExpression(formatter, (ArrayIndexerExpression) expression);
			}
			else if (expression is MethodInvokeExpression)
			{
				WriteMethodInvokeExpression(formatter, (MethodInvokeExpression) expression);
			}
			else if (expression is MethodReferenceExpression)
			{
				WriteMethodReferenceExpression(formatter, (MethodReferenceExpression) expression);
			}
			else if (expression is EventReferenceExpression)
			{
				WriteEventReferenceExpression(formatter, (EventReferenceExpression) expression);
			}
			else if (expression is DelegateInvokeExpression)
			{
				WriteDelegateInvokeExpression(formatter, (DelegateInvokeExpression) expression);
			}
			else if (expression is ObjectCreateExpression)
			{
				WriteObjectCreateExpression(formatter, (ObjectCreateExpression) expression);
			}
			else if (expression is DirectionExpression)
			{
				WriteDirectionExpression(formatter, (DirectionExpression) expression);
			}
			else if (expression is PrimitiveExpression)
			{
				WritePrimitiveExpression(formatter, (PrimitiveExpression) expression);
			}
			else if (expression is PropertyReferenceExpression)
			{
				WritePropertyReferenceExpression(formatter, (PropertyReferenceExpression) expression);
			}
			else if (expression is PropertySetValueReferenceExpression)
			{
				WritePropertySetValueReferenceExpression(formatter, (PropertySetValueReferenceExpression) expression);
			}
			else if (expression is ThisReferenceExpression)
			{
				WriteThisReferenceExpression(formatter, (ThisReferenceExpression) expression);
			}
			else if (expression is TypeReferenceExpression)
			{
				WriteTypeReferenceExpression(formatter, (TypeReferenceExpression) expression);
			}
			else if (expression is AddressOfExpression)
			{
				WriteAddressOfExpression(formatter, (AddressOfExpression) expression);
			}
			else if (expression is AddressDereferenceExpression)
			{
				WriteAddressDereferenceExpression(formatter, (AddressDereferenceExpression) expression);
			}
			else if (expression is SizeOfExpression)
			{
				WriteSizeOfExpression(formatter, (SizeOfExpression) expression);
			}
			else if (expression is TypeOfExpression)
			{
				WriteTypeOfExpression(formatter, (TypeOfExpression) expression);
			}
			else
			{
				throw new ArgumentNullException("expression");
			}
		}

		/// <summary>
		/// Each language writes its own syntax for these statement kinds, including any terminators
		/// and line breaks.
		/// </summary>
		protected abstract void WriteCommentStatement(IFormatter formatter, CommentStatement statement);
		protected abstract void WriteMethodReturnStatement(IFormatter formatter, MethodReturnStatement statement);
		protected abstract void WriteConditionStatement(IFormatter formatter, ConditionStatement statement);
		protected abstract void WriteTryCatchFinallyStatement(IFormatter formatter, TryCatchFinallyStatement statement);
		protected abstract void WriteAssignStatement(IFormatter formatter, AssignStatement statement);
		protected abstract void WriteExpressionStatement(IFormatter formatter, ExpressionStatement statement);
		protected abstract void WriteIterationStatement(IFormatter formatter, IterationStatement statement);
		protected abstract void WriteThrowExceptionStatement(IFormatter formatter, ThrowExceptionStatement statement);
		protected abstract void WriteVariableDeclarationStatement(IFormatter formatter, VariableDeclarationStatement statement);
		protected abstract void WriteAttachEventStatement(IFormatter formatter, AttachEventStatement statement);
		protected abstract void WriteRemoveEventStatement(IFormatter formatter, RemoveEventStatement statement);
		protected abstract void WriteGotoStatement(IFormatter formatter, GotoStatement statement);
		protected abstract void WriteSwitchStatement(IFormatter formatter, SwitchStatement statement);
		protected abstract void WriteLabeledStatement(IFormatter formatter, LabeledStatement statement);

		/// <summary>
		/// Each language writes these expression kinds in its own syntax; only the unary, binary,
		/// primitive and type-reference writers have shared defaults.
		/// </summary>
		protected abstract void WriteArrayCreateExpression(IFormatter formatter, ArrayCreateExpression expression);
		protected abstract void WriteBaseReferenceExpression(IFormatter formatter, BaseReferenceExpression expression);
		/// <summary>
		/// The operator is written directly before its operand, with no space or parentheses;
		/// Negate applied to x gives "-x". Grouping of the operand comes only from its own writer.
		/// </summary>
		protected virtual void WriteUnaryOperatorExpression(IFormatter formatter, UnaryOperatorExpression expression)
		{
			WriteUnaryOperator(formatter, expression.Operator);
			WriteExpression(formatter, expression.Expression);
		}
		/// <summary>
		/// Every binary expression is fully parenthesised, so no precedence rules are needed. For
		/// example, (a + b) * c writes "(", then "(a + b)" for the left side, then " * c)", giving
		/// "((a + b) * c)".
		/// </summary>
		protected virtual void WriteBinaryOperatorExpression(IFormatter formatter, BinaryOperatorExpression expression)
		{
			formatter.Write("(");
			WriteExpression(formatter, expression.Left);
			formatter.Write(" ");
			WriteBinaryOperator(formatter, expression.Operator);
			formatter.Write(" ");
			WriteExpression(formatter, expression.Right);
			formatter.Write(")");
		}
		/// <summary>
		/// Null goes through the language's WriteNull, and strings and chars are quoted without
		/// escaping. byte, short, int and long are formatted with the invariant culture, and float,
		/// double and decimal go through overridable writers. sbyte, ushort, uint, ulong and any
		/// other type throw an ArgumentException.
		/// </summary>
		protected virtual void WritePrimitiveExpression(IFormatter formatter, PrimitiveExpression expression)
		{
			if (expression.Value == null)
			{
				WriteNull(formatter);
			}
			else if (expression.Value is string)
			{
				formatter.Write("\"" + (string) expression.Value + "\"");
			}
			else if (expression.Value is char)
			{
				formatter.Write("'" + expression.Value.ToString() + "'");
			}
			else if (expression.Value is byte)
			{
                formatter.Write(((byte)expression.Value).ToString(CultureInfo.InvariantCulture));
			}
			else if (expression.Value is short)
			{
                formatter.Write(((short)expression.Value).ToString(CultureInfo.InvariantCulture));
			}
			else if (expression.Value is int)
			{
                formatter.Write(((int)expression.Value).ToString(CultureInfo.InvariantCulture));
			}
			else if (expression.Value is long)
			{
                formatter.Write(((long)expression.Value).ToString(CultureInfo.InvariantCulture));
			}
			else if (expression.Value is float)
			{
				WriteSingle(formatter, (float) expression.Value);
			}
			else if (expression.Value is double)
			{
				WriteDouble(formatter, (double) expression.Value);
			}
			else if (expression.Value is decimal)
			{
				WriteDecimal(formatter, (decimal) expression.Value);
			}
			else if (expression.Value is bool)
			{
				// The lowercase true and false are the default; languages with other spellings
				// override this method.
				formatter.Write(((bool) expression.Value) == true ? "true" : "false");
			}
			else
			{
				throw new ArgumentException("expression");
			}
		}
		/// <summary>
		/// Hands the referenced type to the language's abstract WriteTypeReference.
		/// </summary>
		protected virtual void WriteTypeReferenceExpression(IFormatter formatter, TypeReferenceExpression expression)
		{
			WriteTypeReference(formatter, expression.Type);
		}

		protected abstract void WriteAsTypeExpression(IFormatter formatter, AsTypeExpression expression);
		protected abstract void WriteCastExpression(IFormatter formatter, CastExpression expression);
		protected abstract void WriteConditionExpression(IFormatter formatter, ConditionExpression expression);
		protected abstract void WriteDelegateCreateExpression(IFormatter formatter, DelegateCreateExpression expression);
		protected abstract void WriteFieldReferenceExpression(IFormatter formatter, FieldReferenceExpression expression);
		protected abstract void WriteArgumentReferenceExpression(IFormatter formatter, ArgumentReferenceExpression expression);
		protected abstract void WriteVariableReferenceExpression(IFormatter formatter, VariableReferenceExpression expression);
		protected abstract void WriteIndexerExpression(IFormatter formatter, IndexerExpression expression);
		protected abstract void WriteArrayIndexerExpression(IFormatter formatter, ArrayIndexerExpression expression);
		protected abstract void WriteMethodInvokeExpression(IFormatter formatter, MethodInvokeExpression expression);
		protected abstract void WriteMethodReferenceExpression(IFormatter formatter, MethodReferenceExpression expression);
		protected abstract void WriteEventReferenceExpression(IFormatter formatter, EventReferenceExpression expression);
		protected abstract void WriteDelegateInvokeExpression(IFormatter formatter, DelegateInvokeExpression expression);
		protected abstract void WriteObjectCreateExpression(IFormatter formatter, ObjectCreateExpression expression);
		protected abstract void WriteDirectionExpression(IFormatter formatter, DirectionExpression expression);
		protected abstract void WritePropertyReferenceExpression(IFormatter formatter, PropertyReferenceExpression expression);
		protected abstract void WritePropertySetValueReferenceExpression(IFormatter formatter, PropertySetValueReferenceExpression expression);
		protected abstract void WriteThisReferenceExpression(IFormatter formatter, ThisReferenceExpression expression);
		protected abstract void WriteAddressOfExpression(IFormatter formatter, AddressOfExpression expression);
		protected abstract void WriteAddressDereferenceExpression(IFormatter formatter, AddressDereferenceExpression expression);
		protected abstract void WriteSizeOfExpression(IFormatter formatter, SizeOfExpression expression);
		protected abstract void WriteTypeOfExpression(IFormatter formatter, TypeOfExpression expression);

		/// <summary>
		/// The shared code here depends on these: WriteNull is used by ParameterDefaultValue and
		/// WritePrimitiveExpression, and WriteTypeReference is used by
		/// WriteTypeReferenceExpression.
		/// </summary>
		protected abstract void WriteTypeReference(IFormatter formatter, TypeReference typeReference);
		protected abstract void WriteNull(IFormatter formatter);

		/// <summary>
		/// Sets m_methodBase before writing any statement, so that type lookups in
		/// WriteTargetExpression have a method to resolve against, and clears it once the list is
		/// written.
		/// </summary>
		protected void WriteMethodBody(IFormatter formatter, StatementCollection statements, MethodBase methodBase)
		{
			m_methodBase = methodBase;
			WriteStatementList(formatter, statements);
			m_methodBase = null;
		}

		/// <summary>
		/// Writes nothing between statements; any separators or line breaks come from the
		/// per-statement writers.
		/// </summary>
		protected virtual void WriteStatementList(IFormatter formatter, StatementCollection statements)
		{
			foreach (Statement statement in statements)
			{
				WriteStatement(formatter, statement);
			}
		}

		/// <summary>
		/// For a, b, c this writes "a, b, c" on one line, or "a," then "b," then "c" on separate
		/// lines when newLineBetweenItems is set. An empty collection writes nothing.
		/// </summary>
		protected virtual void WriteExpressionList(IFormatter formatter, ExpressionCollection expressions, bool newLineBetweenItems)
		{
			for (int i = 0; i < expressions.Count; i++)
			{
				if (i > 0)
				{
					if (newLineBetweenItems)
					{
						formatter.Write(",");
						formatter.WriteLine();
					}
					else
					{
						formatter.Write(", ");
					}
				}
				WriteExpression(formatter, expressions[i]);
			}
		}

		/// <summary>
		/// An address-of whose operand is a value type is written as the bare operand, so a target
		/// &amp;s for a struct s shows as s. Every other expression, including address-of on a
		/// reference type, is written unchanged. The type lookup uses m_methodBase, which is set
		/// only inside WriteMethodBody.
		/// </summary>
		protected virtual void WriteTargetExpression(IFormatter formatter, Expression expression)
		{
			AddressOfExpression addressOf = expression as AddressOfExpression;
			if (addressOf != null)
			{
				Type addressOfType = addressOf.Expression.GetExpressionType(m_methodBase);
				if (addressOfType.IsValueType == true)
				{
					WriteExpression(formatter, addressOf.Expression);
					return;
				}
			}
			WriteExpression(formatter, expression);
		}

		/// <summary>
		/// Only Not and Negate have symbols here; any other operator throws a NotSupportedException
		/// carrying the enum name.
		/// </summary>
		protected virtual void WriteUnaryOperator(IFormatter formatter, UnaryOperatorType operatorType)
		{
			switch (operatorType)
			{
				case UnaryOperatorType.Not:
				{
					formatter.Write("!");
					break;
				}
				case UnaryOperatorType.Negate:
				{
					formatter.Write("-");
					break;
				}
				default:
				{
					throw new NotSupportedException(operatorType.ToString());
				}
			}
		}

		/// <summary>
		/// IdentityEquality and ValueEquality both write "==", and Assign writes "=". An operator
		/// with no case here throws a NotSupportedException naming it.
		/// </summary>
		protected virtual void WriteBinaryOperator(IFormatter formatter, BinaryOperatorType operatorType)
		{
			switch (operatorType)
			{
				case BinaryOperatorType.Add:
				{
					formatter.Write("+");
					break;
				}
				case BinaryOperatorType.Subtract:
				{
					formatter.Write("-");
					break;
				}
				case BinaryOperatorType.Multiply:
				{
					formatter.Write("*");
					break;
				}
				case BinaryOperatorType.Divide:
				{
					formatter.Write("/");
					break;
				}
				case BinaryOperatorType.Modulus:
				{
					formatter.Write("%");
					break;
				}
				case BinaryOperatorType.ShiftLeft:
				{
					formatter.Write("<<");
					break;
				}
				case BinaryOperatorType.ShiftRight:
				{
					formatter.Write(">>");
					break;
				}
				case BinaryOperatorType.Assign:
				{
					formatter.Write("=");
					break;
				}
				case BinaryOperatorType.IdentityInequality:
				{
					formatter.Write("!=");
					break;
				}
				case BinaryOperatorType.IdentityEquality:
				{
					formatter.Write("==");
					break;
				}
				case BinaryOperatorType.ValueEquality:
				{
					formatter.Write("==");
					break;
				}
				case BinaryOperatorType.BitwiseOr:
				{
					formatter.Write("|");
					break;
				}
				case BinaryOperatorType.BitwiseAnd:
				{
					formatter.Write("&");
					break;
				}
				case BinaryOperatorType.BitwiseExclusiveOr:
				{
					formatter.Write("^");
					break;
				}
				case BinaryOperatorType.BooleanOr:
				{
					formatter.Write("||");
					break;
				}
				case BinaryOperatorType.BooleanAnd:
				{
					formatter.Write("&&");
					break;
				}
				case BinaryOperatorType.LessThan:
				{
					formatter.Write("<");
					break;
				}
				case BinaryOperatorType.LessThanOrEqual:
				{
					formatter.Write("<=");
					break;
				}
				case BinaryOperatorType.GreaterThan:
				{
					formatter.Write(">");
					break;
				}
				case BinaryOperatorType.GreaterThanOrEqual:
				{
					formatter.Write(">=");
					break;
				}
				default:
				{
					throw new NotSupportedException (operatorType.ToString());
				}
			}			
		}

		/// <summary>
		/// The invariant culture always uses '.' as the decimal separator, so 1.5f gives "1.5"
		/// whatever the user's locale. No type suffix is added.
		/// </summary>
		protected virtual void WriteSingle(IFormatter formatter, float s)
		{
			formatter.Write(s.ToString(CultureInfo.InvariantCulture));
		}
		protected virtual void WriteDouble(IFormatter formatter, double d)
		{
            // The "R" round-trip format produces text that parses back to the same double, using
            // the invariant culture's '.' separator.
            formatter.Write(d.ToString("R", CultureInfo.InvariantCulture));
		}
		protected virtual void WriteDecimal(IFormatter formatter, decimal d)
		{
            // A decimal keeps its scale when formatted, so 1.50m is written as "1.50" rather than
            // "1.5".
            formatter.Write(d.ToString(CultureInfo.InvariantCulture));
		}
		
		/// <summary>
		/// The default writes a declared name in bold; languages can override it to change how
		/// declarations look.
		/// </summary>
		protected virtual void WriteDeclaration(IFormatter formatter, string name)
		{
			formatter.WriteBold(name);
		}
		
		/// <summary>
		/// The default passes the name, tooltip and target straight to the formatter's reference
		/// writer; languages can override it.
		/// </summary>
		protected virtual void WriteReference(IFormatter formatter, string name, string toolTip, object reference, bool escape)
		{
			formatter.WriteReference(name, toolTip, reference);
		}
	}
}
