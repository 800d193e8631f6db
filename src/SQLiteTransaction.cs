/*
 * Issues BEGIN when constructed with a connection, and later COMMIT or ROLLBACK, each through a
 * new statement on that connection's wrapper. The connection must therefore be open when the
 * transaction is created and when it ends. The parameterless constructor issues no BEGIN, and
 * setting Connect later does not issue one either. Dispose does nothing, so a transaction that is
 * neither committed nor rolled back stays open on the connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using SQLiteCSLib.Inner;

namespace SQLiteCSLib
{
    /// <summary>
    /// Pooling機能を実装していないトランザクション
    /// </summary>
    public class SQLiteTransaction : System.ComponentModel.Component, IDbTransaction ,IDisposable
    {
        public SQLiteTransaction()
        {
        }

        /// <summary>
        /// 対象とするコネクション
        /// </summary>
        public SQLiteConnection Connect
        {
            set
            {
                m_connect=value;
            }
            get
            {
                return m_connect;
            }
        }

        /// <summary>
        /// 元の状態に戻す
        /// </summary>
        public void Rollback()
        {
            // The outcome of ROLLBACK is not checked here, so no exception reports its failure.
            using(OSQLiteStmtWrap stmt = m_connect.OSQLiteDB.CreateStmt())
            {
                stmt.Execute("ROLLBACK");
            }
        }

        /// <summary>
        /// このトランザクションで発生した変更を確定
        /// </summary>
        public void Commit()
        {
            using(OSQLiteStmtWrap stmt = m_connect.OSQLiteDB.CreateStmt())
            {
                // A failed COMMIT, e.g. on a locked database, leaves the transaction open.
                if(!stmt.Execute("COMMIT"))
                {
                    // The exception reads its message and codes from the wrapper's last error,
                    // which COMMIT has just set.
                    throw new SQLiteException(stmt);
                }
            }
        }

        public System.Data.IDbConnection Connection
        {
            get
            {
                return m_connect;
            }
        }

        public System.Data.IsolationLevel IsolationLevel
        {
            get
            {
                // The zero value of the enum is returned whatever level was passed to
                // BeginTransaction.
                return default(System.Data.IsolationLevel);
            }
        }

        /// <summary>
        /// 何も行いません
        /// </summary>
        public void Dispose()
        {
        }
        protected SQLiteConnection m_connect=null;

        /// <summary>
        /// 指定した接続を元にインスタンスを初期化し、トランザクションを開始する
        /// </summary>
        /// <param name="connect"> 対象とするコネクションインスタンス。</param>
        public SQLiteTransaction(SQLiteConnection connect)
        {
            // The connection is kept so that Commit and Rollback run on the same wrapper that ran
            // BEGIN.
            m_connect=connect;
            using(OSQLiteStmtWrap stmt = m_connect.OSQLiteDB.CreateStmt())
            {
                stmt.Execute("BEGIN");
            }
        }

    }
}
