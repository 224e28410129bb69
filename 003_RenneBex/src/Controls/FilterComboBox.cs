/*
 * Splits a filter of alternating description and pattern entries into "Description (Pattern)"
 * combo box items whenever Filter gets a non-empty value.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RenneBex.Controls
{
	/// <summary>
	/// ComboBox control that lists the entries of a file filter string
	/// ("Description|Pattern|...") as "Description (Pattern)" items.
	/// </summary>
	[ToolboxItem(false)]
	public class FilterComboBox : CustomFolderComboBox
	{
		private string m_Filter;
		
		public string Filter
		{
			get { return m_Filter; }
			set { m_Filter = value; if (!string.IsNullOrEmpty(m_Filter)) AddFilterItems(); }
		}

		public void AddFilterItems()
		{
			// The appended pipe lets the final pattern be found; each pass consumes one pair, so
			// "Text|*.txt" yields "Text (*.txt)" and leaves m_Filter empty.
			m_Filter = m_Filter + "|";
			int num = m_Filter.IndexOf('|');
			while(num > 0)
			{
				string str1 = m_Filter.Substring(0, num) + " (";
				m_Filter = m_Filter.Remove(0, num + 1);
				num = m_Filter.IndexOf('|');
				str1 = str1 + m_Filter.Substring(0, num) + ")";
				m_Filter = m_Filter.Remove(0, num + 1);
				num = m_Filter.IndexOf('|');
				Items.Add(str1);
				// Selecting each item in turn leaves the last pair selected.
				SelectedItem = str1;
			}
		}

		internal override void ActivateSelectedItem(string item)
		{
			throw new NotSupportedException();
		}	
	}
}
