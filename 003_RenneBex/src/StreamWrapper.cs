/*
 * Exposes a .NET Stream through the COM IStream interface. Read, Write, Seek, SetSize and Stat
 * forward to the wrapped stream, and the remaining IStream methods throw NotSupportedException.
 * Counts and positions are written through the native out-pointers only when the caller passes a
 * non-null pointer.
 */
using System.Runtime.InteropServices.ComTypes;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.IO;

namespace RenneBex
{
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	internal class StreamWrapper : System.Runtime.InteropServices.ComTypes.IStream
	{
		private Stream m_InnerStream;
		
		public StreamWrapper(Stream inner)
		{
			m_InnerStream = inner;
		}
		
		public void Clone(out System.Runtime.InteropServices.ComTypes.IStream ppstm)
		{
			throw (new NotSupportedException());
		}
		
		public void Commit(int grfCommitFlags)
		{
			throw (new NotSupportedException());
		}
		
		public void CopyTo(System.Runtime.InteropServices.ComTypes.IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
		{
			throw (new NotSupportedException());
		}
		
		public void LockRegion(long libOffset, long cb, int dwLockType)
		{
			throw (new NotSupportedException());
		}
		
		/// <summary>
		/// Reads up to cb bytes into pv from offset 0. The count actually read, which can be
		/// smaller, for example 0 at the end of the stream, is written to pcbRead.
		/// </summary>
		public void Read(byte[] pv, int cb, IntPtr pcbRead)
		{
			int red = default(int);
			red = m_InnerStream.Read(pv, 0, cb);
			
			if ( pcbRead != IntPtr.Zero )
			{
				Marshal.WriteInt32(pcbRead, red);
			}
		}
       		
		public void Revert()
		{
			throw (new NotSupportedException());
		}
		
		/// <summary>
		/// dwOrigin is cast directly to SeekOrigin, so 0, 1 and 2 select Begin, Current and End.
		/// The resulting absolute position is written as a 64-bit value.
		/// </summary>
		public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
		{
			long ret = default(long);

			ret = m_InnerStream.Seek(dlibMove, (System.IO.SeekOrigin)dwOrigin);
			
			if ( plibNewPosition != IntPtr.Zero )
			{
               Marshal.WriteInt64(plibNewPosition, ret);
			}
		}
		

		public void SetSize(long libNewSize)
		{
			m_InnerStream.SetLength(libNewSize);
		}
        
		/// <summary>
		/// Fills only the size, type and mode fields. grfStatFlag is ignored, and the other fields
		/// keep their defaults.
		/// </summary>
		public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
		{
			pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG();
			
			pstatstg.cbSize = m_InnerStream.Length;
			pstatstg.type = 2;
			pstatstg.grfMode = 0;
		}
		
		public void UnlockRegion(long libOffset, long cb, int dwLockType)
		{
			throw (new NotSupportedException());
		}
		
		/// <summary>
		/// Writes all cb bytes from pv starting at offset 0, then reports cb as the number of bytes
		/// written.
		/// </summary>
		public void Write(Byte[] pv, int cb, IntPtr pcbWritten)
		{
			m_InnerStream.Write(pv, 0, cb);
			
			if ( pcbWritten != IntPtr.Zero )
			{
               Marshal.WriteInt32(pcbWritten, cb);
			}
		}
	}
}
