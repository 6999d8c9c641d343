/*
 * Fills a tool window with the IL listing of the method or constructor selected in the browser.
 * Execute creates one HTML viewer, opens it and draws the current method. Setting Site moves the
 * ActiveNodeChanged subscription to the new site, so later selections redraw the view while it is
 * shown. UpdateView resolves the method's module, reuses a ModuleReader while that module stays
 * the same, then writes the declaration through the active language, followed by locals,
 * instructions and exception clauses. Clicking a reference in the view sends the browser to that
 * member.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;
using Reflector;
using Reflector.Browser;
using Reflector.ComponentModel;
using Reflector.Disassembler;
using Reflector.Library;
using Reflector.Reflection;
using Reflector.UserInterface;

/// <summary>
/// The Disassembler: shows the IL instructions and exception clauses of the selected method or
/// constructor, and follows the selection while its window is open.
/// </summary>
internal class DisassemblerCommand : Command
{
	HtmlFormatterViewer disassemblerView = null;
	ISite activeSite = null;
	/// <summary>
	/// moduleReader is rebuilt only when the method's module differs from lastModule.
	/// </summary>
	ModuleReader moduleReader = null;
	Module lastModule = null;

	public override ISite Site
	{
		get { return base.Site; }
		set
		{
			base.Site = value;
			this.SetSite(value);
		}
	}

	public override bool IsEnabled
	{
		get
		{
			IBrowser browser = (IBrowser) this.activeSite.GetService(typeof(IBrowser));
			IBrowserNode node = browser.ActiveNode;
			// UpdateView casts the node's value to MethodBase without a check, which holds because
			// of this test; reading it needs a site to be set.
			return (node != null && node.Value is MethodBase);
		}
	}

	public override void Execute()
	{
		// The viewer is created once and reused, so its handler is attached only once.
		if (this.disassemblerView == null)
		{
			this.disassemblerView = new HtmlFormatterViewer();
			this.disassemblerView.Font = new Font("Tahoma", 8.25F);
			this.disassemblerView.Navigate += new MemberEventHandler(this.OnNavigating);
		}

		IToolWindow toolWindow = (IToolWindow) this.activeSite.GetService(typeof(IToolWindow));
		toolWindow.Open(this.disassemblerView, "Disassembler");
		this.UpdateView();
	}

	/// <summary>
	/// Resubscribes ActiveNodeChanged from the old site to the new one.
	/// </summary>
	private void SetSite(ISite value)
	{
		// The old handler is removed first so that a site change never leaves two subscriptions.
		// An equal delegate, with the same target and method, removes the earlier one.
		if (this.activeSite != null)
		{
			IBrowser browser = (IBrowser) this.activeSite.GetService(typeof(IBrowser));
			browser.ActiveNodeChanged -= new EventHandler(this.OnBrowserNodeChanged);
		}

		this.activeSite = value;

		if (this.activeSite != null)
		{
			IBrowser browser = (IBrowser) this.activeSite.GetService(typeof(IBrowser));
			browser.ActiveNodeChanged += new EventHandler(this.OnBrowserNodeChanged);
		}
	}

	private void UpdateView()
	{
		IBrowser browser = (IBrowser) this.activeSite.GetService(typeof(IBrowser));
		MethodBase method = (MethodBase) browser.ActiveNode.Value;
		HtmlFormatter formatter = new HtmlFormatter();
		try
		{
			IAssemblyLoader loader = (IAssemblyLoader) this.activeSite.GetService(typeof(IAssemblyLoader));
			Module module = MemberInformation.GetModule(method, loader.GetAssemblies());
			// The reader is kept per module, as the Decompiler does.
			if (module != this.lastModule)
			{
				this.moduleReader = new ModuleReader(module, loader);
				this.lastModule = module;
			}
			Reflector.Disassembler.MethodBody body = this.moduleReader.GetMethodBody(method);

			// The declaration is written even when there is no body to list.
			this.WriteDeclaration(formatter, method);
			formatter.WriteLine();
			if (body == null)
			{
				formatter.Write("Method body is either empty or contains native/optimized instructions.");
			}
			else
			{
				this.WriteBody(formatter, body);
			}
		}
		catch (Exception exception)
		{
			formatter.WriteBold("Message:");
			formatter.WriteLine();
			formatter.Write(exception.Message);
			formatter.WriteLine();
			formatter.WriteBold("Exception:");
			formatter.WriteLine();
			formatter.Write(exception.GetType().FullName);
			formatter.WriteLine();
			formatter.WriteBold("Method:");
			formatter.WriteLine();
			formatter.Write(MemberInformation.GetQualifiedText(method));
			formatter.WriteLine();
		}
		// The viewer gets the formatter on both paths, so an error replaces the previous listing.
		this.disassemblerView.HtmlFormatter = formatter;
	}

	private void WriteDeclaration(IFormatter formatter, MethodBase method)
	{
		ILanguageManager languageManager = (ILanguageManager) this.activeSite.GetService(typeof(ILanguageManager));
		ILanguage language = languageManager.ActiveLanguage;
		if (language == null)
		{
			// With no active language, the qualified member text is written in bold instead.
			formatter.WriteBold(MemberInformation.GetQualifiedText(method));
		}
		else if (method is ConstructorInfo)
		{
			language.ConstructorDeclaration(formatter, (ConstructorInfo) method);
		}
		else
		{
			// Anything that is not a ConstructorInfo is taken to be a MethodInfo.
			language.MethodDeclaration(formatter, (MethodInfo) method);
		}
		formatter.WriteLine();
	}

	private void WriteBody(IFormatter formatter, Reflector.Disassembler.MethodBody body)
	{
		Type[] locals = body.GetLocals();
		for (int i = 0; i < locals.Length; i++)
		{
			// Locals are numbered by slot as V_0, V_1 and so on, matching the "V_" names that
			// local operands receive in WriteOperand.
			formatter.Write(".local V_" + i.ToString(CultureInfo.InvariantCulture) + " ");
			this.WriteMember(formatter, locals[i]);
			formatter.WriteLine();
		}

		foreach (Instruction instruction in body.GetInstructions())
		{
			formatter.Write(GetLabel(instruction.Offset) + ": ");
			formatter.WriteBold(instruction.Code.Name);
			try
			{
				this.WriteOperand(formatter, instruction.Code, instruction.Operand);
			}
			catch (ModuleReaderException)
			{
				// A token that does not resolve is shown as its raw bytes.
				formatter.Write(" " + BitConverter.ToString(instruction.GetOperandData()));
			}
			formatter.WriteLine();
		}

		foreach (Reflector.Disassembler.ExceptionHandler handler in body.GetExceptions())
		{
			// The end label is offset plus length, the first instruction after the block; offset
			// 0x10 with length 0x20 gives "L_0010 to L_0030".
			formatter.Write(".try " + GetLabel(handler.TryOffset) + " to " + GetLabel(handler.TryOffset + handler.TryLength) + " ");
			// The handler kind is written as its enum name in lowercase.
			formatter.WriteBold(handler.Type.ToString().ToLower(CultureInfo.InvariantCulture));
			if (handler.Type == ExceptionHandlerType.Catch)
			{
				formatter.Write(" ");
				this.WriteMember(formatter, handler.CatchType);
			}
			if (handler.Type == ExceptionHandlerType.Filter)
			{
				formatter.Write(" " + GetLabel(handler.FilterOffset));
			}
			formatter.Write(" handler " + GetLabel(handler.HandlerOffset) + " to " + GetLabel(handler.HandlerOffset + handler.HandlerLength));
			formatter.WriteLine();
		}
	}

	private void WriteOperand(IFormatter formatter, OpCode code, object operand)
	{
		// A null operand writes nothing, not even the separating space.
		if (operand == null)
		{
			return;
		}

		formatter.Write(" ");
		switch (code.OperandType)
		{
			case OperandType.InlineBrTarget:
			case OperandType.ShortInlineBrTarget:
				formatter.Write(GetLabel((int) operand));
				return;

			case OperandType.InlineSwitch:
				// Each jump target becomes a label; for example, targets 16 and 32 give "(L_0010,
				// L_0020)".
				int[] targets = (int[]) operand;
				string[] labels = new string[targets.Length];
				for (int i = 0; i < targets.Length; i++)
				{
					labels[i] = GetLabel(targets[i]);
				}
				formatter.Write("(" + string.Join(", ", labels) + ")");
				return;

			case OperandType.InlineString:
				formatter.Write("\"" + operand + "\"");
				return;

			case OperandType.InlineVar:
			case OperandType.ShortInlineVar:
				// Argument forms hold a ParameterInfo; local forms hold the slot.
				ParameterInfo parameter = operand as ParameterInfo;
				formatter.Write((parameter != null) ? parameter.Name : "V_" + operand);
				return;

			case OperandType.InlineSig:
				// The signature is written as hex bytes separated by dashes.
				formatter.Write(BitConverter.ToString((byte[]) operand));
				return;
		}

		// Any other member operand becomes a link; all remaining operands are written as invariant
		// text.
		MemberInfo member = operand as MemberInfo;
		if (member != null)
		{
			this.WriteMember(formatter, member);
		}
		else
		{
			formatter.Write(Convert.ToString(operand, CultureInfo.InvariantCulture));
		}
	}

	/// <summary>
	/// Types and members are written as references, so a click goes to them.
	/// </summary>
	private void WriteMember(IFormatter formatter, MemberInfo member)
	{
		formatter.WriteReference(MemberInformation.GetQualifiedText(member), string.Empty, member);
	}

	private static string GetLabel(int offset)
	{
		// At least four uppercase hex digits: offset 26 gives L_001A, and larger offsets simply
		// grow wider.
		return "L_" + offset.ToString("X4", CultureInfo.InvariantCulture);
	}

	private void OnBrowserNodeChanged(object sender, EventArgs e)
	{
		// Refreshes only a visible viewer that is docked in a window, and only while enabled.
		if (this.disassemblerView != null && this.disassemblerView.Parent != null && this.disassemblerView.Visible && this.IsEnabled)
		{
			this.UpdateView();
		}
	}

	private void OnNavigating(object sender, MemberEventArgs e)
	{
		IBrowser browser = (IBrowser) this.activeSite.GetService(typeof(IBrowser));
		// Sends the browser to the member whose link was clicked in the listing.
		browser.GoToMember(e.Member);
	}
}
