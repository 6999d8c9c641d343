/*
 * Two read-only event argument types: one carries a member key string, the other a MemberInfo,
 * which HtmlFormatterViewer passes with its Navigate event.
 */
using System;

#pragma warning disable 1591
namespace Reflector.UserInterface {
	public class MemberKeyEventArgs : EventArgs {
		private string memberKey;
		public MemberKeyEventArgs(string memberKey) {
			this.memberKey = memberKey;
		}
		public string MemberKey {
			get { return this.memberKey; }
		}
	}

	public class MemberEventArgs : EventArgs {
		private System.Reflection.MemberInfo member;
		public MemberEventArgs(System.Reflection.MemberInfo memberInfo) {
			this.member = memberInfo;
		}
		public System.Reflection.MemberInfo Member {
			get { return this.member; }
		}
	}
}
