/*
 * Typed collection of ShellSystemListItem objects owned by one ShellSystemList; the constructor
 * starts it with an empty list and keeps its owner for the ShellSystemList property.
 */
using System.Collections.Generic;

namespace RenneBex
{
	public class ShellSystemListItemCollection
		: SystemShellListItemCollection<ShellSystemListItem>
	{
		internal ShellSystemListItemCollection( ShellSystemList p_ShellSystemList )
			: base( true )
		{
			m_Items = new List<ShellSystemListItem>();
			m_ShellSystemList = p_ShellSystemList;
		}


		#region Properties (1) 

		public ShellSystemList ShellSystemList
		{
			get { return m_ShellSystemList; }
		}

		#endregion Properties 
	}
}
