using System;
using System.Drawing;

using RenneBex.Com;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Security;
using System.Diagnostics;
using GdiPlusPixelFormat = System.Drawing.Imaging.PixelFormat;
using WindowNative;

namespace RenneBex
{
	/// <summary>
	/// The ShellItem provides access to basic properties and methods of files and folders in the Windows-Shell. 
	/// It is the base class of other fundamental classes like the ShellFile, ShellFolder and ShellLink classes.
	/// </summary>
	[DebuggerDisplay("caption={Caption} IconImageIndex={IconImageIndex}")]
	public class ShellItem : IComparable<ShellItem>
	{
		private string m_Caption;
		private readonly ItemIdList m_PIDL;
		private System.Drawing.Bitmap m_SystemImage;
		/// <summary>
		/// -1 means the index has not been looked up yet. Setting -1 forces a fresh lookup on the
		/// next read.
		/// </summary>
		private int m_IconImageIndex = -1;

		/// <summary>
		/// One helper for large icons is shared by all items. It is created lazily without locking.
		/// </summary>
		static SystemImageListHelper m_SystemImageListHelper;

		/// <summary>
		/// Constructor of the ShellItem class.
		/// </summary>
		/// <param name="p_PIDL">PIDL of the shell item i.e. folder on the desktop or a file on the harddisk.</param>
		public ShellItem(ItemIdList p_PIDL)
		{
			this.m_PIDL = p_PIDL;
		}

		/// <summary>
		/// Constructor of the ShellItem class.
		/// </summary>
		/// <param name="p_PIDL">PIDL of the shell item.</param>
		/// <param name="p_Caption">Caption of the shell item.</param>
		public ShellItem(ItemIdList p_PIDL, string p_Caption)
		{
			this.m_PIDL = p_PIDL;
			this.m_Caption = p_Caption;
		}

		/// <summary>
		/// The PIDL is a pointer to an unique pointer-list. A PIDL specifies the location of an 
		/// Windows-Shell object (i.e. a file on the disk) within the shell's namespace. The PIDL 
		/// can point to any object, including files and directories. A PIDL is also called an identifier 
		/// list, an item identifer list, and a full ID list in some other documentation.
		/// </summary>
		public ItemIdList PIDL
		{
			get { return this.m_PIDL; }
		}

		/// <summary>
		/// The Caption (Name) of the ShellItem.
		/// </summary>
		public string Caption
		{
			get
			{
				if (this.m_Caption == null)
				{
					// The caption is cached after the first read. If the PIDL yields null, it is
					// looked up again on every read.
					this.m_Caption = m_PIDL.Caption;
				}

				return this.m_Caption;
			}
		}

		/// <summary>
		/// The index of the icon of the ShellItem in the SystemImagelist (either 16X16, 32X32, 48X48 or 256X256).
		/// </summary>
		public int IconImageIndex
		{
			get
			{
				if (this.m_IconImageIndex == -1)
				{
					this.m_IconImageIndex = SystemImageList.GetIndexFromItemIdList(m_PIDL, false);
				}
				return this.m_IconImageIndex;
			}
			set
			{
				this.m_IconImageIndex = value;
			}
		}

		internal static SystemImageListHelper GetSharedImageListHelper()
		{
			if (m_SystemImageListHelper == null)
				m_SystemImageListHelper = new SystemImageListHelper(SystemImageListSize.LargeIcons, true);
			return m_SystemImageListHelper;
		}

		/// <summary>
		/// The Image of the ShellItem.
		/// </summary>
		public System.Drawing.Bitmap SystemImage
		{
			get
			{
				// The bitmap is fetched once and cached. When the icon index stays -1, null is
				// returned.
				if (this.m_SystemImage == null && this.IconImageIndex != -1)
				{
					this.m_SystemImage = GetSharedImageListHelper().GetIconAsBitmap(this.IconImageIndex);
				}
				return this.m_SystemImage;
			}
		}

		#region IComparable<ShellItem> Members

		/// <summary>
		/// Compares this instance to a specified ShellItem and returns an indication of 
		/// their relative values (based on their underlying PIDLs.
		/// </summary>
		/// <param name="other">A ShellItem to compare with this instance.</param>
		/// <returns>Returns 0 when they are the same, 1 if other > this, -1 when other is smaller than this.</returns>
		public int CompareTo(ShellItem other)
		{
			// A null other sorts as -1.
			if (other == (ShellItem)null)
				return -1;

			return this.PIDL.CompareTo(other.PIDL);
		}

		#endregion

		#region overrides

		/// <summary>
		/// Equality depends on the argument type. An ItemIdList is compared with this PIDL. A
		/// string is compared with the caption, ignoring case. A ShellItem is compared through
		/// CompareTo on the PIDLs. The casts to object avoid the overloaded operators.
		/// </summary>
		public override bool Equals(object obj)
		{
			// excplicitly cast to interface object, so that it does not call the operator overload ...
			ItemIdList li = obj as ItemIdList;
			if ((object)li != null)
			{
				if ((object)PIDL == null)
					return base.Equals(obj);

				return PIDL.Equals((ItemIdList)obj);
			}

			// non-public fields of shell items change during the lifetime, therefore we check only for PUBLIC FIELDS here
			if (obj is string)
			{
				// With an empty or null caption, a string argument falls back to reference
				// equality.
				if (string.IsNullOrEmpty(this.Caption)) // We must not compare NULL-objects!
					return base.Equals(obj);

				return Caption.Equals((string)obj, StringComparison.OrdinalIgnoreCase);
			}

			if (obj is ShellItem)
			{
				return this.CompareTo((ShellItem)obj) == 0;
			}


			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region operators

		/// <summary>
		/// Two nulls are equal. A null and a non-null are unequal.
		/// </summary>
		public static bool operator ==(ShellItem left, ShellItem right)
		{
			if (object.ReferenceEquals(left, null))
				return object.ReferenceEquals(right, null);
			return left.Equals(right);
		}

		public static bool operator !=(ShellItem left, ShellItem right)
		{
			return !(left == right);
		}

		/// <summary>
		/// A null left operand is less than any non-null right operand.
		/// </summary>
		public static bool operator <(ShellItem left, ShellItem right)
		{
			if (object.ReferenceEquals(left, null) == false)
				return left.CompareTo(right) < 0;
			else
				return object.ReferenceEquals(right, null) == false;
		}

		/// <summary>
		/// A null left operand is always less than or equal.
		/// </summary>
		public static bool operator <=(ShellItem left, ShellItem right)
		{
			if (object.ReferenceEquals(left, null) == false)
				return !(left.CompareTo(right) > 0);
			else
				return true;
		}

		/// <summary>
		/// A null left operand is never greater.
		/// </summary>
		public static bool operator >(ShellItem left, ShellItem right)
		{
			if (object.ReferenceEquals(left, null) == false)
				return left.CompareTo(right) > 0;
			else
				return false;
		}

		/// <summary>
		/// A null left operand is greater than or equal only to null.
		/// </summary>
		public static bool operator >=(ShellItem left, ShellItem right)
		{
			if (object.ReferenceEquals(left, null) == false)
				return left.CompareTo(right) >= 0;
			else
				return object.ReferenceEquals(right, null);
		}

		#endregion

		#endregion
	}
}
