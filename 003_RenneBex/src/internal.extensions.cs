/*
 * Static helpers for Windows Forms text and components: doubling ampersands in captions, detecting
 * a single mnemonic marker, ordinal string comparison, inclusive range checks and choosing a
 * component name. Also holds an enumerator over the first count slots of an object array, and
 * event arguments carrying a toolbar button. The helpers share no state.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace RenneBex
{
	#region Class: TextHelper

	internal static class TextHelper
	{
		#region Method: StripMnemonics

		/// <summary>
		/// Rewrites text in place so each lone '&amp;' becomes "&amp;&amp;" and an existing
		/// "&amp;&amp;" stays "&amp;&amp;"; for example "a&amp;b" and "a&amp;&amp;b" both become
		/// "a&amp;&amp;b". Null, empty or ampersand-free text is left untouched.
		/// </summary>
		internal static void StripMnemonics( ref string text)
		{
			if (text != null)
			if (text.Length != 0)
			if (text.IndexOf('&') >= 0) {
				var builder = new StringBuilder();
				var position = 0;
				while (position < text.Length) {
					if (text[position] == '&') {
						// Skips the second '&' of a pair so it is not doubled again.
						if (position < text.Length - 1 && text[position + 1] == '&')
							++position;
						builder.Append("&&");
					}
					else
						builder.Append(text[position]);
					++position;
				}
				text = builder.ToString();
			}
		}
		#endregion

		#region Method: StringEquals

		public static bool StringEquals( string first, string second, bool ignoreCase)
		{
			var comparison = ignoreCase ?
				StringComparison.OrdinalIgnoreCase:
				StringComparison.Ordinal;

			// Returns false when either string is null, even when both are.
			if (first != null)
			if (second != null)
			if (first.Length == second.Length)
				return string.Compare(first, second, comparison) == 0;

			return false;
		}
		#endregion

		#region Method: IsInRange ( extension)

		public static bool IsInRange( Enum value, int number, int minimum, int maximum)
		{
			return number >= minimum && number <= maximum;
		}
		#endregion

		#region Method: ResolveSiteName

		public static string ResolveSiteName( IComponent component, string name)
		{
			var result = string.Empty;

			// A non-empty name wins; otherwise the site name is used, else an empty string.
			if (!string.IsNullOrEmpty(name))
				result = name;
			else {
				if (component.Site != null)
				if (component.Site.Name != null)
					result = component.Site.Name;
			}

			return result;
		}
		#endregion

		#region Method: HasMnemonic

		public static bool HasMnemonic( string text)
		{
			if (text != null)
			if (text.Length != 0) {
				var length = text.Length;
				var position = text.IndexOf('&', 0);
				// True only when exactly one '&' exists and it is not the last character: "&File"
				// gives true, while "File&" and "A&&B" give false.
				if (position >= 0)
				if (position <= length - 2)
					return text.IndexOf('&', position + 1) == -1;
			}
			return false;
		}
		#endregion

		#region Class: ObjectArrayEnumerator
		public class ObjectArrayEnumerator:IEnumerator
{ 
			private readonly object[] items;
			private readonly int count;
			private int index;

			#region Constructor

			public ObjectArrayEnumerator( object[] items, int count)
			{ this.items = items;
				this.count = count;
				index = -1;
			}
			#endregion

			#region Method: MoveNext

			public bool MoveNext()
			{
				// Stops after index count - 1, so array slots at or beyond count are never
				// visited.
				var current = index;
				var last = count - 1;
				if (current >= last)
					return false;

				index++;
				return true;
			}
			#endregion

			#region Method: Reset

			public void Reset()
			{
				index = -1;
			}
			#endregion

			#region Property: Current

			public object Current
			{
				// Before the first MoveNext or after Reset, Current yields null instead of
				// throwing.
				get { return index == -1 ? null : items[index];
				}
			}
			#endregion
		}
		#endregion
	}
	#endregion

	#region ToolBarButtonClickEventArgs
	/// <summary>
	/// Summary description for ToolBarButtonClickEventArgs.
	/// </summary>
	public class ToolBarButtonClickEventArgs:EventArgs
	{
		Win32ToolBarButton button;

		public ToolBarButtonClickEventArgs(Win32ToolBarButton button)
		{ this.button = button;
		}

		public Win32ToolBarButton Button
		{
			get { return button; }
			set { button = value; }
		}
	}
	#endregion
}
