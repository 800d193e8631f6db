/*
 * Owns one native database handle from osqlite.dll and exposes its open, close, error, interrupt,
 * change-count and last-rowid calls as thin methods. The constructor creates the handle. Each
 * method reads it, and the statement, function and collation wrappers read it through internaldb.
 * Dispose or the finalizer releases it once.
 */
using System;
using System.Runtime.InteropServices;

namespace SQLiteCSLib.Inner
{
	/// <summary>
	/// Summary description for OSQLiteDBWrap.
	/// </summary>
	public class OSQLiteDBWrap : IDisposable
	{
		/// <summary>
		/// Native handle; IntPtr.Zero means it has been released, after which Dispose does nothing.
		/// </summary>
		protected IntPtr m_impl = IntPtr.Zero;
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern IntPtr  osqlite3_new();
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern void  osqlite3_delete(IntPtr instance);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern bool  osqlite3_open(IntPtr instance,string filename);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern void  osqlite3_close(IntPtr instance);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern IntPtr  osqlite3_libversion(IntPtr instance);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern int  osqlite3_getLastErr(IntPtr instance);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern int  osqlite3_getExtendedErrcode(IntPtr instance);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern IntPtr  osqlite3_getLastErrMsg(IntPtr instance);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern void  osqlite3_interrupt(IntPtr instance);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern int  osqlite3_changes(IntPtr instance);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern void  osqlite3_last_insert_rowid(IntPtr instance,ref long val);

		// 内部向けアクセス
		internal IntPtr internaldb()
		{
			// Raw handle that the other wrappers in this assembly pass to their own native calls;
			// it is IntPtr.Zero after Dispose.
			return m_impl;
		}

		public OSQLiteDBWrap()
		{
			m_impl = osqlite3_new();
		}

		~OSQLiteDBWrap()
		{
			Dispose();
		}

		public void Dispose()
		{
			if(m_impl != IntPtr.Zero)
			{
				osqlite3_delete(m_impl);
				m_impl = IntPtr.Zero;
			}
		}

		public bool Open(string filename)
		{
			return osqlite3_open(m_impl,filename);
		}

		public void Close()
		{
			// Only closes the connection; in this class the handle itself is released solely by
			// Dispose.
			osqlite3_close(m_impl);
		}

		public string getLibVersion()
		{
			// Version text is read with the ANSI helper, while error messages go through
			// StringFromC.String.
			return StringFromC.StringAnsi(osqlite3_libversion(m_impl));
		}

		public ResultEnum getLastErr()
		{
			return (ResultEnum)osqlite3_getLastErr(m_impl);
		}

		public int getExtendedErrcode()
		{
			return osqlite3_getExtendedErrcode(m_impl);
		}

		public string getLastErrMsg()
		{
			return StringFromC.String(osqlite3_getLastErrMsg(m_impl));
		}

		public OSQLiteStmtWrap CreateStmt()
		{
			return new OSQLiteStmtWrap(this);
		}

		public void Interrupt()
		{
			osqlite3_interrupt(m_impl);
		}

		public int getChanges()
		{
			return osqlite3_changes(m_impl);
		}

		public Int64 getLastInsertROWID()
		{
			Int64 val = new Int64();
			// The native call writes the rowid into val through the ref argument instead of
			// returning it.
			osqlite3_last_insert_rowid(m_impl,ref val);
			return val;
		}
	}
}
