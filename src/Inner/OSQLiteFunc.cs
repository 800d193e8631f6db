/*
 * Lets .NET code act as SQL scalar or aggregate functions in the native osqlite.dll. The
 * constructor wraps CallFunc, CallStep and CallFinal in delegates held by GCHandles.
 * CreateFunction registers either the scalar callback or the step/final pair, depending on which
 * interface m_callinterface implements. When native code invokes a callback, CreateParams converts
 * the raw argument values into boxed .NET objects and the user method runs. SetResultValue or
 * SetErrorResult then writes its return value or exception back to the native context.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SQLiteCSLib.Inner
{
	/// <summary>
	/// Summary description for OSQLiteFunc.
	/// </summary>
	public class OSQLiteFunc : IDisposable
	{
		protected unsafe delegate void CallFuncDelegate(IntPtr context, int argc, void** inparams);
		protected unsafe delegate void CallStepDelegate(IntPtr context, int argc, void** inparams);
		protected delegate void CallFinalDelegate(IntPtr context);

		/// <summary>
		/// Each handle keeps one callback delegate reachable, so its native function pointer stays
		/// valid until Dispose frees all three.
		/// </summary>
		GCHandle m_funcpoint;
		GCHandle m_steppoint;
		GCHandle m_finalpoint;

		protected OSQLiteDBWrap m_db;
		protected ICallUserFunction m_callinterface;

		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern int osqlite3_createfunction(IntPtr instance,string funcname,int iarg,int eTextRep,CallFuncDelegate xFunc, CallStepDelegate xStep, CallFinalDelegate xFinal);

		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern int __sqlite3_value_type(IntPtr inparam);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern Int64 __sqlite3_value_int64(IntPtr inparam);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern double __sqlite3_value_double(IntPtr inparam);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern int __sqlite3_value_bytes(IntPtr inparam);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern IntPtr __sqlite3_value_blob(IntPtr inparam);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern string __sqlite3_value_text16(IntPtr inparam);

		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern void __sqlite3_result_int(IntPtr inparam,int val);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern void __sqlite3_result_int64(IntPtr inparam,Int64 val);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern void __sqlite3_result_double(IntPtr inparam,double val);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern void __sqlite3_result_text16(IntPtr inparam,string val,int ilen);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern void __sqlite3_result_blob(IntPtr inparam,IntPtr val,int ilen);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern void __sqlite3_result_error16(IntPtr inparam,string val,int ilen);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern void __sqlite3_result_error_toobig(IntPtr inparam);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern void __sqlite3_result_error_nomem(IntPtr inparam);
		[DllImport("osqlite.dll", CharSet=CharSet.Unicode)] protected static extern void __sqlite3_result_error_code(IntPtr inparam,int icode);


		public unsafe OSQLiteFunc(OSQLiteDBWrap db,ICallUserFunction iCallinterface)
		{
			m_db = db;
			m_callinterface = iCallinterface;
			m_funcpoint = GCHandle.Alloc(new CallFuncDelegate(this.CallFunc));
			m_steppoint = GCHandle.Alloc(new CallStepDelegate(this.CallStep));
			m_finalpoint = GCHandle.Alloc(new CallFinalDelegate(this.CallFinal));
		}

		~OSQLiteFunc()
		{
			Dispose();
		}

		public void Dispose()
		{
			// m_db marks an undisposed instance, so the three handles are freed only once even
			// when the finalizer runs Dispose again.
			if(m_db != null)
			{
				m_funcpoint.Free();
				m_steppoint.Free();
				m_finalpoint.Free();
				m_db = null;
				m_callinterface = null;
			}
		}

		// 関数の作成
		public ResultEnum CreateFunction(string funcname,int inArg)
		{
			// The scalar test comes first, so an object implementing both interfaces is registered
			// as scalar. One implementing neither gets ERROR with no native call.
			if(m_callinterface is IScalarCallUserFunction)
			{
				// For a scalar, step and final are passed as null; for an aggregate, the function
				// callback is null. inArg is passed through unchanged as the argument count.
				return (ResultEnum)osqlite3_createfunction(m_db.internaldb(),funcname,inArg,4,m_funcpoint.Target as CallFuncDelegate,null,null);
			}
			else if(m_callinterface is IAggregateCallUserFunction)
			{
				return (ResultEnum)osqlite3_createfunction(m_db.internaldb(),funcname,inArg,4,null,m_steppoint.Target as CallStepDelegate,m_finalpoint.Target as CallFinalDelegate);
			}
			return ResultEnum.ERROR;
		}

		// ユーザー定義関数呼び出し
		protected virtual unsafe void CallFunc(IntPtr context,int argc,void** inparams)
		{
			IScalarCallUserFunction scalarcallback = m_callinterface as IScalarCallUserFunction;
			if(scalarcallback != null)
			{
				try
				{
					object returnval = scalarcallback.CallFunc(CreateParams(argc,inparams));
					// A null return sets no result on the context.
					if(returnval != null)
					{
						SetResultValue(context,returnval);
					}
				}
				catch(CallUserException ex)
				{
					// Exceptions from the user call are caught here so they do not propagate into
					// the native caller. A CallUserException keeps its own text, flags and code,
					// while any other exception is reduced to its message.
					SetErrorResult(context,ex);
				}
				catch(Exception ex)
				{
					SetErrorResult(context,new CallUserException(ex.Message));
				}
			}
		}

		// 集約関数のステップ処理呼び出し
		protected virtual unsafe void CallStep(IntPtr context,int argc,void** inparams)
		{
			IAggregateCallUserFunction aggregatecallback = m_callinterface as IAggregateCallUserFunction;
			if(aggregatecallback != null)
			{
				// ステップ処理呼び出し
				try
				{
					// Nothing returned from a step reaches the context; only CallFinal produces a
					// value, and an exception here is reported on the step's context.
					aggregatecallback.CallStep(CreateParams(argc,inparams));
				}
				catch(CallUserException ex)
				{
					SetErrorResult(context,ex);
				}
				catch(Exception ex)
				{
					SetErrorResult(context,new CallUserException(ex.Message));
				}
			}
		}

		// 集約関数のファイナライズ処理呼び出し
		protected virtual void CallFinal(IntPtr context)
		{
			IAggregateCallUserFunction aggregatecallback = m_callinterface as IAggregateCallUserFunction;
			if(aggregatecallback != null)
			{
				try
				{
					object returnval = aggregatecallback.CallFinal();
					if(returnval != null)
					{
						SetResultValue(context,returnval);
					}
				}
				catch(CallUserException ex)
				{
					SetErrorResult(context,ex);
				}
				catch(Exception ex)
				{
					SetErrorResult(context,new CallUserException(ex.Message));
				}
			}
		}

		// パラメータの作成(サイズ不定なパラメータを全部object扱い)
		protected unsafe object[] CreateParams(int argc,void** inparams)
		{
			// One slot per argument. A null argument pointer, or a type not matched below, leaves
			// its slot null, the same as SQL NULL. For example, arguments 42, 1.5 and 'x' become a
			// boxed long 42, a double 1.5 and the string "x".
			object[] retobj = new object[argc];
			for(int i=0;i<argc;i++)
			{
				void* o = *(inparams+i);
				if((IntPtr)o != IntPtr.Zero)
				{
					IntPtr ptr = new IntPtr(o);
					DATATYPE datatype = (DATATYPE)(__sqlite3_value_type(ptr));
					if(datatype == DATATYPE.INTEGER) // int/long
					{
						// Always boxed as Int64, even for small values, so callers must unbox as
						// long rather than int.
						retobj[i] = __sqlite3_value_int64(ptr);
					}
					else if(datatype == DATATYPE.FLOAT) // double
					{
						retobj[i] = __sqlite3_value_double(ptr);
					}
					else if(datatype == DATATYPE.BLOB) // byte[]
					{
						// The blob is copied into a new managed array of __sqlite3_value_bytes
						// length, so the array does not depend on the native value.
						IntPtr ip = __sqlite3_value_blob(ptr);
						int isize = __sqlite3_value_bytes(ptr);
						byte[] bary = new byte[isize];
						Marshal.Copy(ip,bary,0,isize);
						retobj[i] = bary;
					}
					else if(datatype == DATATYPE.DBNULL) // null
					{
						retobj[i] = null;
					}
					else if(datatype == DATATYPE.TEXT) // string
					{
						retobj[i] = __sqlite3_value_text16(ptr);
					}
				}
			}
			return retobj;
		}

		// 結果を設定
		private void SetResultValue(IntPtr context,object returnval)
		{
			// Only int, Int64, double, string and byte[] are written; any other type, such as bool
			// or decimal, sets no result.
			if(returnval is int)
			{
				__sqlite3_result_int(context,(int)returnval);
			}
			else if(returnval is Int64)
			{
				__sqlite3_result_int64(context,(Int64)returnval);
			}
			else if(returnval is double)
			{
				__sqlite3_result_double(context,(double)returnval);
			}
			else if(returnval is string)
			{
				string tmp = (string)returnval;
				System.Text.Encoder encoder = System.Text.Encoding.Unicode.GetEncoder();
				// The length passed is in bytes, not chars: UTF-16 uses two bytes per char, so
				// "abc" gives 6.
				int len = encoder.GetByteCount(tmp.ToCharArray(),0,tmp.Length,true);
				__sqlite3_result_text16(context,tmp,len);
			}
			else if(returnval is byte[])
			{
				byte[] tmp = returnval as byte[];
				int len = tmp.Length;
				IntPtr ip = IntPtr.Zero;
				try
				{
					// The unmanaged copy is freed as soon as __sqlite3_result_blob returns, so
					// that call must not keep the pointer.
					ip = Marshal.AllocHGlobal(len);
					Marshal.Copy(tmp,0,ip,len);
					__sqlite3_result_blob(context,ip,len);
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

		// エラー結果を設定
		private void SetErrorResult(IntPtr context,CallUserException ex)
		{
			// Each part is applied independently in order (text, too-big, out-of-memory, then
			// explicit code), so one exception can set several. An empty ErrorText skips only the
			// message.
			if( string.Empty != ex.ErrorText)
			{
				System.Text.Encoder encoder = System.Text.Encoding.Unicode.GetEncoder();
				int len = encoder.GetByteCount(ex.ErrorText.ToCharArray(),0,ex.ErrorText.Length,true);
				__sqlite3_result_error16(context,ex.ErrorText,len);
			}
			if(ex.Toobig)
			{
				__sqlite3_result_error_toobig(context);
			}
			if(ex.Nomem)
			{
				__sqlite3_result_error_nomem(context);
			}
			if(ex.ErrorCodeEnable)
			{
				__sqlite3_result_error_code(context,ex.ErrorCode);
			}
		}
	}
}
