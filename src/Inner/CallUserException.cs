/*
 * Defines an exception that a user callback can throw to pass an error back through calls into
 * external code. Besides the message, it carries an error code, an error text and two flags, one
 * for too-large data and one for out-of-memory. All values are stored in protected fields that the
 * public properties read and write.
 */
using System;

namespace SQLiteCSLib.Inner
{
    /// <summary>
    /// 在调用外部代码的过程中，用户的回调异常可以通过该类来传递。
    /// </summary>
    public class CallUserException : Exception
    {
        /// <summary>
        /// ErrorCode的使能设置
        /// </summary>
        public bool ErrorCodeEnable
        {
            get
            {
                return m_errorcodeenable;
            }
        }

        /// <summary>
        /// Setting this property also sets ErrorCodeEnable to true, even when the value is 0.
        /// Nothing in this class sets the flag back to false.
        /// </summary>
        public int ErrorCode
        {
            get
            {
                return m_errorcode;
            }
            set
            {
                m_errorcode = value;
                m_errorcodeenable = true;
            }
        }

        public string ErrorText
        {
            get
            {
                return m_errortext;
            }
            set
            {
                m_errortext = value;
            }
        }
        public bool Toobig
        {
            get
            {
                return m_toobig;
            }
            set
            {
                m_toobig = value;
            }
        }
        public bool Nomem
        {
            get
            {
                return m_nomem;
            }
            set
            {
                m_nomem = value;
            }
        }

        /// <summary>
        /// By default the code is 0 and not enabled, the text is empty and both flags are false.
        /// </summary>
        protected int m_errorcode = 0;
        protected bool m_errorcodeenable = false;
        protected string m_errortext = string.Empty;
        protected bool m_toobig = false;
        protected bool m_nomem = false;
        public CallUserException()
        {
        }
        /// <summary>
        /// The text is passed to the base Message and also stored as ErrorText. Setting ErrorText
        /// later does not change Message.
        /// </summary>
        public CallUserException(string errortext)
            : base(errortext)
        {
            m_errortext = errortext;
        }
    }
}
