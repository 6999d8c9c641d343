/*
 * Builds an HTML fragment from formatter calls, putting code text in one buffer and property rows
 * in another. ToHtml wraps the code in a full-width table and, when properties are allowed,
 * appends the rows as a second table. A reference becomes a link whose href is a generated
 * urn:object key, and GetObject maps that key back to the object that was passed in.
 */
using System.Net;
using System.Text;
using System.Collections;

namespace Reflector.Library
{
	public class HtmlFormatter : IFormatter
	{
		StringBuilder _Code = new StringBuilder();
		StringBuilder _Properties = new StringBuilder();
		/// <summary>
		/// Checked both when a property is written and in ToHtml, so switching it off after writing
		/// still hides rows already collected.
		/// </summary>
		bool _AllowProperties = true;
		Hashtable _Objects = new Hashtable();
		int _ObjectCount = 0;

		public string ToHtml()
		{
			StringBuilder builder = new StringBuilder();

			builder.Append("<table width='100%' style='margin-bottom: 0;' cellspacing='0' cellpadding='0'><tr>");
			builder.Append("<td colspan='2' valign='top' style='padding-left: 5; padding-top: 4; padding-right: 5; padding-bottom: 4; '>");
			builder.Append(this._Code.ToString());
			builder.Append("</td></tr>");
			builder.Append("</table>");

			if (this.AllowProperties)
			{
				builder.Append("<table width='100%' style='margin-bottom: 10;' cellspacing='0' cellpadding='0'>");
				builder.Append(this._Properties.ToString());
				builder.Append("</table>");
			}
			return builder.ToString();
		}

		public void Write(string text)
		{
			// Angle brackets become entities, so code such as List<int> shows as text.
			this._Code.Append(text.Replace("<", "&lt;").Replace(">", "&gt;"));
		}

		public void WriteBold(string text)
		{
			this._Code.Append("<b>" + text.Replace("<", "&lt;").Replace(">", "&gt;") + "</b>");
		}

		public void WriteIndent()
		{
			// Each indent opens a nested table whose first cell is a 20-wide spacer; WriteOutdent
			// closes it, so the two calls must pair.
			this._Code.Append("<table cellpadding='0' cellspacing='0'><tr>");
			this._Code.Append("<td width='20'/>");
			this._Code.Append("<td>");
		}

		public void WriteLine()
		{
			this._Code.Append("<br/>");
		}

		public void WriteOutdent()
		{
			this._Code.Append("</td></tr></table>");
		}

		public void WriteReference(string text, string toolTip, object reference)
		{
			this._Code.Append("<a ");
			// A null reference gives an anchor with a tooltip but no link.
			if (reference != null)
			{
				this._Code.Append("href=\"" + this.AddObject(reference) + "\" ");
			}
			// The tooltip is encoded, so its quotes and angle brackets stay inside the attribute.
			this._Code.Append("title=\"" + WebUtility.HtmlEncode(toolTip) + "\">" + text.Replace("<", "&lt;").Replace(">", "&gt;") + "</a>");
		}

		public void WriteProperty(string propertyName, string propertyValue)
		{
			if (this._AllowProperties)
			{
				this._Properties.Append("<tr>");
				this._Properties.Append("<td nowrap='true' width='1%' valign='top' style='font-size: 70%; padding-left: 5; padding-top: 2; padding-right: 5; padding-bottom: 2;'>");
				this._Properties.Append("<b>" + propertyName + ":</b>");
				this._Properties.Append("</td>");
				this._Properties.Append("<td valign='top' style='font-size: 70%; padding-left: 5; padding-top: 2; padding-right: 5; padding-bottom: 2;'>");
				// An empty value becomes a non-breaking space so the cell still renders.
				this._Properties.Append((propertyValue.Length == 0 ? "&nbsp;" : propertyValue.Replace("<", "&lt;").Replace(">", "&gt;")));
				this._Properties.Append("</td>");
				this._Properties.Append("</tr>");
			}
		}

		public bool AllowProperties
		{
			get { return this._AllowProperties; }
			set { this._AllowProperties = value; }
		}

		private string AddObject(object reference)
		{
			// The counter goes up first, so keys start at urn:object:1, and each call gets a new
			// key even for an object added before.
			this._ObjectCount++;
			string text = "urn:object:" + this._ObjectCount;
			this._Objects[text] = reference;
			return text;
		}

		public object GetObject(string url)
		{
			return this._Objects[url];
		}
	}
}
