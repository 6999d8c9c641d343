/*
 * Supplies methods with known IL shapes for the module reader tests: a branch, a switch, an
 * out-parameter call, a loop, try/catch/finally nesting, a decimal conversion, and methods with no
 * IL at all. ModuleReaderTests asserts exact offsets, operands and clause bounds in these bodies.
 * Any edit to a body shifts those expected numbers.
 */
using System;
using System.Runtime.InteropServices;

namespace MethodFixtures
{
	/// <summary>
	/// Methods whose IL the reader and decompiler tests read; the project builds them optimized,
	/// so the IL stays stable.
	/// </summary>
	public abstract class Methods
	{
		/// <summary>
		/// Written by several bodies, so their IL holds a field operand; the reader tests expect
		/// this FieldInfo at Branch's offset 0x06.
		/// </summary>
		private int count;

		/// <summary>
		/// Abstract, so there is no body to read.
		/// </summary>
		public abstract void Abstract();

		/// <summary>
		/// A platform-invoke stub, so it has no IL, and "libc" becomes a module reference of this
		/// module.
		/// </summary>
		[DllImport("libc")]
		public static extern int getpid();

		public int Branch(int value)
		{
			if (value > 0)
			{
				this.count = value;
			}
			else
			{
				this.count = -value;
			}
			return this.count;
		}

		/// <summary>
		/// The four unused ints put text at argument index 4; ldarg.0 to ldarg.3 carry no operand,
		/// so loading it needs an operand that resolves to a ParameterInfo.
		/// </summary>
		public static int Parse(int a, int b, int c, int d, string text)
		{
			int result;
			int.TryParse(text, out result);
			// 100 fits a signed byte, so the constant is encoded in short form and read back as an
			// sbyte.
			return result + 100;
		}

		public string Switch(int value)
		{
			// Three consecutive cases compile to one switch instruction with three targets.
			switch (value)
			{
				case 0:
					this.count = 10;
					return "zero";
				case 1:
					this.count = 11;
					return "one";
				case 2:
					this.count = 12;
					this.count += value;
					return "two";
			}
			return "many";
		}

		public static int Sum(int[] values)
		{
			int sum = 0;
			for (int i = 0; i < values.Length; i++)
			{
				sum += values[i];
			}
			return sum;
		}

		/// <summary>
		/// The catch is nested inside the finally's try, giving two exception clauses that share a
		/// start offset.
		/// </summary>
		public string Guarded(string text)
		{
			try
			{
				return text.Trim();
			}
			catch (NullReferenceException exception)
			{
				return exception.Message;
			}
			finally
			{
				this.count++;
			}
		}

		public int Divide(int a, int b)
		{
			int result = -1;
			try
			{
				result = a / b;
			}
			catch (DivideByZeroException)
			{
				Console.WriteLine("division by zero");
				result = 0;
			}
			finally
			{
				Console.WriteLine("done");
			}
			return result;
		}

		public static int Truncate(decimal value)
		{
			return (int) value;
		}

		/// <summary>
		/// The finally body holds a loop, so a handler contains backward branches.
		/// </summary>
		public void Settle(int n)
		{
			try
			{
				this.count = n;
			}
			finally
			{
				for (int i = 0; i < n; i++)
				{
					this.count++;
				}
			}
		}
	}
}
