/*
 * Raises a DataException whose message and codes come from a connection wrapper's last error, read
 * when the exception is built. The wrapper is reached either directly from a connection or through
 * a statement. With a null source the message is "Fail!!" and the codes keep their defaults, ERROR
 * and -1.
 */
using System.Data;
using System.Data.SqlClient;
using SQLiteCSLib.Inner;

namespace SQLiteCSLib
{
    /// <summary>
    /// System.Data.SqlClient.SqlException に模したSQLiteの例外クラス
    /// </summary>
    public class SQLiteException : System.Data.DataException
    {
        protected ResultEnum m_errcode=ResultEnum.ERROR;
        protected int m_extendederrcode=-1;

        /// <summary>
        /// このクラスのインスタンスを初期化し、DBワーク引数から取得したエラーメッセージで初期化する
        /// </summary>
        /// <param name="connect"> 対象DBワークを保持するクラス 発生元</param>
        public SQLiteException(SQLiteConnection connect) : base((connect!=null) ? connect.OSQLiteDB.getLastErrMsg() : "Fail!!")
        {
			if (connect!=null)
			{
				m_extendederrcode=connect.OSQLiteDB.getExtendedErrcode();
				m_errcode=connect.OSQLiteDB.getLastErr();
			}
        }
        public SQLiteException(OSQLiteStmtWrap stmt) : base((stmt != null) ? stmt.DbWrap().getLastErrMsg() : "Fail!!")
        {
            if (stmt != null)
            {
                m_extendederrcode = stmt.DbWrap().getExtendedErrcode();
                m_errcode = stmt.DbWrap().getLastErr();
            }
        }

    }
}
