/*
 * Registers a .NET ICollationFunction with the native osqlite.dll as a named collation. The
 * constructor wraps CallCollation in a delegate held by a GCHandle. CreateFunction registers that
 * delegate under a name on the wrapped database handle. The native side then calls CallCollation
 * with raw key bytes, which are decoded and passed to Compare.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SQLiteCSLib.Inner
{
	/// <summary>
	/// Summary description for OSQLiteCollation.
	/// </summary>
	public class OSQLiteCollation : IDisposable
	{
		protected unsafe delegate int CallCollationDelegate(void* NotUsed,int nKey1,IntPtr pKey1,int nKey2,IntPtr pKey2);

		/// <summary>
		/// Keeps the callback delegate reachable, so the function pointer given to native code
		/// stays valid until Dispose frees it.
		/// </summary>
		protected GCHandle m_callbackpoint;

		protected OSQLiteDBWrap m_db;
		protected ICollationFunction m_callinterface;

	
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern int osqlite3_createcollation(IntPtr instance,string funcname,int eTextRep, CallCollationDelegate xCompare );

		public unsafe OSQLiteCollation(OSQLiteDBWrap db,ICollationFunction iCallinterface)
		{

			m_db = db;
			m_callinterface = iCallinterface;
			m_callbackpoint = GCHandle.Alloc(new CallCollationDelegate(this.CallCollation));
		}

		~OSQLiteCollation()
		{
			Dispose();
		}

		public void Dispose()
		{
			// m_db doubles as the not-yet-disposed flag, so an explicit Dispose followed by the
			// finalizer frees the handle only once.
			if(m_db != null)
			{
				m_callbackpoint.Free();
				m_db = null;
				m_callinterface = null;
			}
		}

		// 関数の作成
		public ResultEnum CreateFunction(string funcname)
		{
			return (ResultEnum)osqlite3_createcollation(m_db.internaldb(),funcname,4,m_callbackpoint.Target as CallCollationDelegate);
		}

		// 関数呼び出し
		protected virtual unsafe int CallCollation(void* NotUsed,int nKey1,IntPtr pKey1,int nKey2,IntPtr pKey2)
		{
			byte[] b1 = new byte[nKey1+2];
			byte[] b2 = new byte[nKey2+2];
			Marshal.Copy(pKey1,b1,0,nKey1);
			Marshal.Copy(pKey2,b2,0,nKey2);
			System.Text.Decoder decoder = System.Text.Encoding.Unicode.GetDecoder();
			// Each key is decoded as UTF-16 over exactly nKey bytes, so nKey1 = 6 yields three
			// chars.
			int key1len = decoder.GetCharCount(b1,0,nKey1);
			char[] ch1 = new char[key1len];
			decoder.GetChars(b1,0,nKey1,ch1,0);
			string key1 = new String(ch1);
			int key2len = decoder.GetCharCount(b2,0,nKey2);
			char[] ch2 = new char[key2len];
			decoder.GetChars(b2,0,nKey2,ch2,0);
			string key2 = new String(ch2);
			return m_callinterface.Compare(key1,key2);
		}
	}
}
