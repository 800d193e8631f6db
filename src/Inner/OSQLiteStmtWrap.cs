/*
 * Wraps one native statement handle created against a database wrapper. It offers methods to run
 * SQL, bind parameters, step and read column values and metadata. Prepate takes SQL, the bind
 * methods fill its parameters, Step advances it and the get methods read column values; Execute
 * takes SQL in a single call. Text and names come back through StringFromC.String, and blobs cross
 * the boundary as copies wrapped in, or read from, a MemoryStream.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SQLiteCSLib.Inner
{
	/// <summary>
	/// Summary description for OSQLiteStmtWrap.
	/// </summary>
	public class OSQLiteStmtWrap : IDisposable
	{
		/// <summary>
		/// Kept so DbWrap can return the owning database wrapper, and so that wrapper stays
		/// reachable while this statement object exists.
		/// </summary>
		private OSQLiteDBWrap m_dbwrap;
		protected IntPtr m_impl = IntPtr.Zero;
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern IntPtr  osqlite3_stmt_new(IntPtr dbwrap);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern void  osqlite3_stmt_delete(IntPtr instance);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern bool  osqlite3_stmt_execute(IntPtr instance, string sql);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern bool  osqlite3_stmt_prepare(IntPtr instance, string sql);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern int  osqlite3_stmt_step(IntPtr instance);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern int  osqlite3_stmt_data_count(IntPtr instance);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern int  osqlite3_stmt_column_count(IntPtr instance);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern int  osqlite3_stmt_getType(IntPtr instance,int icol);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern int  osqlite3_stmt_getInt(IntPtr instance,int icol);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern Int64  osqlite3_stmt_getInt64(IntPtr instance,int icol);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern double  osqlite3_stmt_getDouble(IntPtr instance,int icol);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern IntPtr  osqlite3_stmt_getText(IntPtr instance,int icol);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern IntPtr  osqlite3_stmt_getBlob(IntPtr instance,int icol,ref int valsize);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern IntPtr  osqlite3_stmt_getColumnName(IntPtr instance,int icol);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern IntPtr  osqlite3_stmt_getColumnTableName(IntPtr instance,int icol);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern IntPtr  osqlite3_stmt_getColumnOriginalName(IntPtr instance,int icol);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern IntPtr  osqlite3_stmt_getColumnDecltype(IntPtr instance,int icol);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern int  osqlite3_stmt_getSize(IntPtr instance,int icol);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern bool  osqlite3_stmt_reset(IntPtr instance);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern bool  osqlite3_stmt_bindBool(IntPtr instance,int icol, bool val);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern bool  osqlite3_stmt_bindInt(IntPtr instance,int icol, int val);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern bool  osqlite3_stmt_bindInt64(IntPtr instance,int icol, Int64 val);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern bool  osqlite3_stmt_bindDouble(IntPtr instance,int icol, double val);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern bool  osqlite3_stmt_bindDecimal(IntPtr instance,int icol, decimal val);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern bool  osqlite3_stmt_bindText(IntPtr instance,int icol, string val);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern bool  osqlite3_stmt_bindNull(IntPtr instance,int icol);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern bool  osqlite3_stmt_bindBlob(IntPtr instance,int icol,IntPtr val, int valsize);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern IntPtr  AllocHGlobal(int isize);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern void  FreeHGlobal(IntPtr pMem);

		public OSQLiteStmtWrap(OSQLiteDBWrap dbwrap)
		{
			m_dbwrap = dbwrap;
			// The native statement is tied to the database handle here; a database wrapper
			// disposed earlier would pass IntPtr.Zero.
			m_impl = osqlite3_stmt_new(dbwrap.internaldb());
		}

		~OSQLiteStmtWrap()
		{
			Dispose();
		}

		public void Dispose()
		{
			// IntPtr.Zero marks a released handle, so the finalizer after an explicit Dispose does
			// nothing; the database wrapper is not disposed here.
			if(m_impl != IntPtr.Zero)
			{
				osqlite3_stmt_delete(m_impl);
				m_impl = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Returns the same wrapper passed to the constructor, not a new one.
		/// </summary>
		public OSQLiteDBWrap DbWrap()
		{
			return m_dbwrap;
		}

		public bool Execute(string sql)
		{
			return osqlite3_stmt_execute(m_impl,sql);
		}

		public bool Prepate(string sql)
		{
			return osqlite3_stmt_prepare(m_impl,sql);
		}

		public ResultEnum Step()
		{
			// The native code is cast to ResultEnum without a range check, so codes missing from
			// the enum come through as raw numbers.
			return (ResultEnum)osqlite3_stmt_step(m_impl);
		}

		public int data_count()
		{
			return osqlite3_stmt_data_count(m_impl);
		}

		public int column_count()
		{
			return osqlite3_stmt_column_count(m_impl);
		}

		public DATATYPE getType(int icol)
		{
			// Cast directly, so DATATYPE values must match the native type codes.
			return (DATATYPE)(osqlite3_stmt_getType(m_impl,icol));
		}

		public int getInt(int icol)
		{
			return osqlite3_stmt_getInt(m_impl,icol);
		}

		public Int64 getInt64(int icol)
		{
			return osqlite3_stmt_getInt64(m_impl,icol);
		}

		public double getDouble(int icol)
		{
			return osqlite3_stmt_getDouble(m_impl,icol);
		}

		public string getText(int icol)
		{
			return StringFromC.String(osqlite3_stmt_getText(m_impl,icol));
		}

		public MemoryStream getBlob(int icol)
		{
			int len = 0;
			// The native call returns the data pointer and writes the byte count into len. The
			// bytes are then copied, so the MemoryStream does not depend on native memory.
			IntPtr ip = osqlite3_stmt_getBlob(m_impl,icol,ref len);
			byte[] b = new byte[len];
			Marshal.Copy(ip,b,0,len);
			return new MemoryStream(b);
		}

		/// <summary>
		/// The metadata getters share one pattern: a native pointer for column icol converted
		/// through StringFromC.String.
		/// </summary>
		public string getColumnName(int icol)
		{
			return StringFromC.String(osqlite3_stmt_getColumnName(m_impl,icol));
		}

		public string getColumnTableName(int icol)
		{
			return StringFromC.String(osqlite3_stmt_getColumnTableName(m_impl,icol));
		}

		public string getColumnOriginalName(int icol)
		{
			return StringFromC.String(osqlite3_stmt_getColumnOriginalName(m_impl,icol));
		}

		public string getColumnDecltype(int icol)
		{
			return StringFromC.String(osqlite3_stmt_getColumnDecltype(m_impl,icol));
		}

		public int getSize(int icol)
		{
			return osqlite3_stmt_getSize(m_impl,icol);
		}

		public bool Reset()
		{
			return osqlite3_stmt_reset(m_impl);
		}

		/// <summary>
		/// Each bind method forwards icol and the value unchanged and returns the native bool
		/// result.
		/// </summary>
		public bool bindBool(int icol, bool val)
		{
			return osqlite3_stmt_bindBool(m_impl,icol,val);
		}

		public bool bindInt(int icol, int val)
		{
			return osqlite3_stmt_bindInt(m_impl,icol,val);
		}

		public bool bindInt64(int icol, Int64 val)
		{
			return osqlite3_stmt_bindInt64(m_impl,icol,val);
		}

		public bool bindDouble(int icol, double val)
		{
			return osqlite3_stmt_bindDouble(m_impl,icol,val);
		}

		public bool bindDecimal(int icol, decimal val)
		{
			return osqlite3_stmt_bindDecimal(m_impl,icol,val);
		}

		public bool bindText(int icol, string val)
		{
			return osqlite3_stmt_bindText(m_impl,icol,val);
		}

		public bool bindNull(int icol)
		{
			return osqlite3_stmt_bindNull(m_impl,icol);
		}

		public bool bindBlob(int icol, MemoryStream val)
		{
			// The (int) cast limits a blob to int range. The stream is rewound and read from
			// position 0 wherever its position was, so its position is changed after the call.
			int ilen = (int)val.Length;
			val.Seek(0,SeekOrigin.Begin);
			byte[] bytes = new byte[ilen];
			val.Read(bytes,0,ilen);
			IntPtr ip = IntPtr.Zero;
			try
			{
				// The unmanaged copy is freed in finally as soon as the bind call returns, so the
				// native bind must not keep the pointer.
				ip = Marshal.AllocHGlobal(ilen);
				Marshal.Copy(bytes,0,ip,ilen);
				return osqlite3_stmt_bindBlob(m_impl,icol,ip,ilen);
			}
			finally
			{
				if(ip != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(ip);
				}
			}
		}
	}
}
