using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace RenneBex
{
	/// <summary>
	/// List of absolute item id lists, e.g. the items of a selection or of a drag and drop
	/// operation.
	/// </summary>
	public class CysarenItemIdListCollection : Collection<ItemIdList>
	{
		/// <summary>Clipboard format of the shell's id list array (CFSTR_SHELLIDLIST).</summary>
		private const string CFSTR_SHELLIDLIST = "Shell IDList Array";

		public CysarenItemIdListCollection()
		{
		}

		/// <summary>
		/// Fills the collection from the CIDA of the data object. A data object without that
		/// format gives an empty collection.
		/// </summary>
		public CysarenItemIdListCollection(ComTypes.IDataObject pDataObject)
		{
			if (pDataObject == null)
				return;

			DataObject dataObject = new DataObject(pDataObject);
			if (!dataObject.GetDataPresent(CFSTR_SHELLIDLIST))
				return;

			MemoryStream stream = dataObject.GetData(CFSTR_SHELLIDLIST) as MemoryStream;
			if (stream == null)
				return;

			// CIDA: UINT cidl, UINT aoffset[cidl + 1]; aoffset[0] is the parent folder, the others
			// the items relative to it.
			byte[] cida = stream.ToArray();
			int count = BitConverter.ToInt32(cida, 0);
			byte[] parent = GetIdListBytes(cida, BitConverter.ToInt32(cida, 4));

			for (int i = 1; i <= count; i++)
			{
				byte[] child = GetIdListBytes(cida, BitConverter.ToInt32(cida, 4 + 4 * i));
				// The absolute id list is the parent's items followed by the child's items and
				// the two-byte terminator.
				IntPtr pidl = Marshal.AllocCoTaskMem(parent.Length + child.Length + 2);
				Marshal.Copy(parent, 0, pidl, parent.Length);
				Marshal.Copy(child, 0, pidl + parent.Length, child.Length);
				Marshal.WriteInt16(pidl, parent.Length + child.Length, 0);
				Add(new ItemIdList(pidl));
			}
		}

		/// <summary>
		/// Returns the items of the id list at the offset, without its terminator.
		/// </summary>
		private static byte[] GetIdListBytes(byte[] cida, int offset)
		{
			int end = offset;
			int cb;
			while ((cb = BitConverter.ToUInt16(cida, end)) != 0)
				end += cb;
			byte[] result = new byte[end - offset];
			Array.Copy(cida, offset, result, 0, result.Length);
			return result;
		}

		public void AddRange(ICysarenItemIdList[] pItemIdLists)
		{
			foreach (ICysarenItemIdList itemIdList in pItemIdLists)
				Add((ItemIdList)itemIdList);
		}

		public ICysarenItemIdList[] ToArray()
		{
			ICysarenItemIdList[] result = new ICysarenItemIdList[Count];
			for (int i = 0; i < Count; i++)
				result[i] = this[i];
			return result;
		}

		/// <summary>
		/// The file system paths of the items, e.g. to fill a browser's MultiObjects.
		/// </summary>
		public static implicit operator string[](CysarenItemIdListCollection pCollection)
		{
			string[] result = new string[pCollection.Count];
			for (int i = 0; i < result.Length; i++)
				result[i] = pCollection[i].Path;
			return result;
		}
	}
}
