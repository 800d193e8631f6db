/*
 * Static helpers that read a native string from a raw or IntPtr pointer and return it as a managed
 * string. They use Marshal's Auto or Ansi conversion.
 */
using System;
using System.Runtime.InteropServices;
namespace SQLiteCSLib.Inner
{
    public class StringFromC
    {
        public static unsafe String String(void* str)
        {
            return Marshal.PtrToStringAuto(new IntPtr(str));
        }
        public static string String(IntPtr ValPtr)
        {
            return Marshal.PtrToStringAuto(ValPtr);
        }
        public static string StringAnsi(IntPtr ValPtr)
        {
            return Marshal.PtrToStringAnsi(ValPtr);
        }

        /// <summary>
        /// isize is the number of characters to read, not a byte count. The result has exactly that
        /// length, so no terminator is needed.
        /// </summary>
        public static unsafe String String(void* str, int isize)
        {
            return Marshal.PtrToStringAuto(new IntPtr(str), isize);
        }
        public static string String(IntPtr ValPtr, int isize)
        {
            return Marshal.PtrToStringAuto(ValPtr, isize);
        }
    }
}
