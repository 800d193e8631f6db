/*
 * Copies a managed string into unmanaged HGlobal memory when constructed and exposes it as a raw
 * pointer for native calls. The memory is freed by Dispose, or by the finalizer if Dispose was
 * never called.
 */
using System;
using System.Runtime.InteropServices;
namespace SQLiteCSLib.Inner
{
    public class StringToC : IDisposable
    {
        protected IntPtr m_cstr = IntPtr.Zero;
        public StringToC(string str)
        {
            m_cstr = Marshal.StringToHGlobalAuto(str);
        }
        /// <summary>
        /// C外部代码调用时可以使用的指针,返回类型为 char *
        /// </summary>
        public unsafe void* CStr
        {
            get
            {
                // Once Dispose has run, this returns a null pointer, because m_cstr has been reset
                // to zero.
                return m_cstr.ToPointer();
            }
        }

        /// <summary>
        /// 在Gc进行释放以防止用户忘记关闭操作而造成的内存泄露。
        /// </summary>
        ~StringToC()
        {
            Dispose();
        }
        #region IDisposable 成员
        /// <summary>
        /// 释放内存
        /// </summary>
        public void Dispose()
        {
            // Resetting the handle to zero after freeing it turns any later Dispose call into a
            // no-op, including the one from the finalizer.
            if (m_cstr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(m_cstr);
                m_cstr = IntPtr.Zero;
            }
        }

        #endregion
    }
}
