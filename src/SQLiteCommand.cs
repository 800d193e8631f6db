/*
 * Implements IDbCommand over the connection's native database object, preparing the command text
 * anew on every execution. ExecuteReader and ExecuteScalar go through PrepareStmt, which prepares
 * the text, binds Parameters through BindParameters and BindParameter, and hands the statement to
 * a SQLiteDataReader. ExecuteNonQuery runs the text directly when there are no parameters, and
 * otherwise steps a reader to the end. Transaction, timeout, command type and Prepare are accepted
 * but never change how a statement runs, and Cancel acts on the whole connection.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Collections;
using SQLiteCSLib.Inner;

namespace SQLiteCSLib
{
    /// <summary>
    /// コネクションに対して実行するクエリー
    /// </summary>
    /// <remarks>ステートメントは実行するたびに準備し、パラメータを割り当てます</remarks>
    public class SQLiteCommand : System.ComponentModel.Component, IDbCommand ,IDisposable
    {
        /// <summary>対象とするコネクション</summary>
        protected SQLiteConnection m_connect=null;
        /// <summary>トランザクション（SQLiteではコネクションに属するため保持するのみ）</summary>
        protected IDbTransaction m_transaction=null;
        /// <summary>実行するSQL</summary>
        protected string m_commandtext="";
        /// <summary>パラメータ（SQLiteParameterまたは値そのもの）</summary>
        protected SQLiteParameterCollection m_parameters=new SQLiteParameterCollection();
        /// <summary>
        /// Kept only so that UpdatedRowSource can return what was set, and nothing in this class
        /// reads it.
        /// </summary>
        protected UpdateRowSource m_updatedrowsource=UpdateRowSource.None;

        /// <summary>
        /// 指定した接続を元にインスタンスを初期化する
        /// </summary>
        /// <param name="connect"> 対象とするコネクションインスタンス。</param>
        public SQLiteCommand(SQLiteConnection connect)
        {
            m_connect=connect;
        }

        /// <summary>
        /// 対象とするコネクション
        /// </summary>
        public IDbConnection Connection
        {
            get
            {
                return m_connect;
            }
            set
            {
                // A connection of any other type leaves m_connect null.
                m_connect=value as SQLiteConnection;
            }
        }

        /// <summary>
        /// トランザクション（設定された値を返すのみ）
        /// </summary>
        public IDbTransaction Transaction
        {
            get
            {
                return m_transaction;
            }
            set
            {
                // Only stored, and the execution methods never read it.
                m_transaction=value;
            }
        }

        /// <summary>
        /// 実行するSQL
        /// </summary>
        public string CommandText
        {
            get
            {
                return m_commandtext;
            }
            set
            {
                m_commandtext=value;
            }
        }

        /// <summary>
        /// タイムアウト値 常に０を返します
        /// </summary>
        public int CommandTimeout
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        /// <summary>
        /// 常にTextを返します
        /// </summary>
        public CommandType CommandType
        {
            get
            {
                return CommandType.Text;
            }
            set
            {
            }
        }

        /// <summary>
        /// Round-trips the stored value without affecting execution.
        /// </summary>
        public UpdateRowSource UpdatedRowSource
        {
            get
            {
                return m_updatedrowsource;
            }
            set
            {
                m_updatedrowsource=value;
            }
        }

        /// <summary>
        /// パラメータ（SQLiteParameterCollection）
        /// </summary>
        public IDataParameterCollection Parameters
        {
            get
            {
                return m_parameters;
            }
        }

        /// <summary>
        /// The new parameter is not added to Parameters, so the caller must add it before
        /// executing.
        /// </summary>
        public IDbDataParameter CreateParameter()
        {
            return new SQLiteParameter();
        }

        /// <summary>
        /// 何も行いません（ステートメントは実行時に準備します）
        /// </summary>
        public void Prepare()
        {
        }

        /// <summary>
        /// 実行中のステートメントを中断させる
        /// </summary>
        public void Cancel()
        {
            // Goes through the connection's database object rather than a statement of this
            // command, so the tests can call it from inside a running user function, where the
            // current step then fails with "interrupted".
            m_connect.OSQLiteDB.Interrupt();
        }

        /// <summary>
        /// 結果セットを読むリーダーを返す（最初の行はRead()で取得）
        /// </summary>
        /// <exception cref="SQLiteException">SQLite例外</exception>
        public IDataReader ExecuteReader()
        {
            // PrepareStmt throws before any reader exists, so prepare and bind errors surface here
            // rather than on Read().
            return new SQLiteDataReader(PrepareStmt());
        }

        /// <summary>
        /// behaviorは使用しません
        /// </summary>
        public IDataReader ExecuteReader(CommandBehavior behavior)
        {
            return ExecuteReader();
        }

        /// <summary>
        /// 最後まで実行して変更された行数を返す
        /// </summary>
        /// <remarks>パラメータがなければ複数の文からなるSQLもすべて実行します</remarks>
        /// <exception cref="SQLiteException">SQLite例外</exception>
        public int ExecuteNonQuery()
        {
            // With no parameters the whole text goes to Execute, which runs every statement in it,
            // as the tests show by running two INSERTs in one call.
            if(m_parameters.Count==0)
            {
                using(OSQLiteStmtWrap stmt=m_connect.OSQLiteDB.CreateStmt())
                {
                    if(!stmt.Execute(m_commandtext))
                    {
                        throw new SQLiteException(stmt);
                    }
                }
                // The count comes from the connection, because the statement has already been
                // disposed at this point.
                return m_connect.OSQLiteDB.getChanges();
            }
            // With parameters, stepping the reader to the end is what executes the statement, and
            // RecordsAffected is read only after the last step.
            using(IDataReader dr=ExecuteReader())
            {
                while(dr.Read())
                {
                }
                return dr.RecordsAffected;
            }
        }

        /// <summary>
        /// 最初の行の最初の列を返す 行がなければnull
        /// </summary>
        /// <exception cref="SQLiteException">SQLite例外</exception>
        public object ExecuteScalar()
        {
            using(IDataReader dr=ExecuteReader())
            {
                // Only the first row is stepped, and the reader is disposed on return. With no row
                // the result is null, not DBNull.Value, as the tests expect for an empty SELECT.
                if(dr.Read())
                {
                    return dr.GetValue(0);
                }
                return null;
            }
        }

        /// <summary>
        /// 何も行いません
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// CommandTextを準備してパラメータを割り当てる 失敗した場合はステートメントを破棄して例外
        /// </summary>
        protected OSQLiteStmtWrap PrepareStmt()
        {
            OSQLiteStmtWrap stmt=m_connect.OSQLiteDB.CreateStmt();
            // If Prepate fails or binding throws, the statement is disposed before rethrowing so
            // that a failed call leaves nothing open. On success the undisposed statement is
            // returned to the caller.
            try
            {
                if(!stmt.Prepate(m_commandtext))
                {
                    throw new SQLiteException(stmt);
                }
                BindParameters(stmt);
            }
            catch
            {
                stmt.Dispose();
                throw;
            }
            return stmt;
        }

        /// <summary>
        /// パラメータを1番から割り当てる。SQLiteParameterはOrder順（ArrayList.Sort）に、
        /// 値そのもの（SQLiteDataAdapter.Update）は追加された位置に割り当てます。
        /// </summary>
        protected void BindParameters(OSQLiteStmtWrap stmt)
        {
            // Only SQLiteParameter entries are sorted, by their own comparison. The test that adds
            // them in reverse with Order set shows that the resulting order follows Order.
            ArrayList sorted=new ArrayList();
            foreach(object o in m_parameters)
            {
                if(o is SQLiteParameter)
                {
                    sorted.Add(o);
                }
            }
            sorted.Sort();
            int next=0;
            // Slot i binds to index i+1. A slot holding a SQLiteParameter takes the next one in
            // sorted order, and a raw value keeps its own slot. For example, [Order 2, "x", Order
            // 1] binds Order 1 at index 1, "x" at index 2 and Order 2 at index 3.
            for(int i=0;i<m_parameters.Count;++i)
            {
                SQLiteParameter para=m_parameters[i] as SQLiteParameter;
                if(para!=null)
                {
                    para=sorted[next++] as SQLiteParameter;
                }
                else
                {
                    // 値そのものはその型からDbTypeを決める DBNullはNULL
                    para=new SQLiteParameter();
                    para.Value=(m_parameters[i] is DBNull) ? null : m_parameters[i];
                }
                // A false return becomes a SQLiteException built from the statement, such as
                // "column index out of range" when there are more values than placeholders, and
                // PrepareStmt then disposes the statement.
                if(!BindParameter(stmt,i+1,para))
                {
                    throw new SQLiteException(stmt);
                }
            }
        }

        /// <summary>
        /// DbTypeに合わせて1つのパラメータを割り当てる
        /// </summary>
        protected bool BindParameter(OSQLiteStmtWrap stmt,int index,SQLiteParameter para)
        {
            // Each DbType maps to one bind call after Value is passed through Convert, so a Value
            // of another type is converted first and the conversion may throw. Int16 and Int32
            // share the 32-bit bind.
            switch(para.DbType)
            {
                case DbType.String:
                    return stmt.bindText(index,Convert.ToString(para.Value));
                case DbType.Int64:
                    return stmt.bindInt64(index,Convert.ToInt64(para.Value));
                case DbType.Int32:
                case DbType.Int16:
                    return stmt.bindInt(index,Convert.ToInt32(para.Value));
                case DbType.Boolean:
                    return stmt.bindBool(index,Convert.ToBoolean(para.Value));
                case DbType.Double:
                    return stmt.bindDouble(index,Convert.ToDouble(para.Value));
                case DbType.Decimal:
                    return stmt.bindDecimal(index,Convert.ToDecimal(para.Value));
                case DbType.Binary:
                    // The byte array is wrapped in a MemoryStream for bindBlob, and a Value that
                    // is not a byte[] throws InvalidCastException at this cast.
                    return stmt.bindBlob(index,new System.IO.MemoryStream((byte[])para.Value));
                case DbType.Object:
                    // Object binds NULL regardless of Value.
                    return stmt.bindNull(index);
                default:
                    // Any other DbType, such as DateTime, is rejected with a DataException.
                    throw new System.Data.DataException(string.Format("未サポートの型です {0}",para.DbType));
            }
        }
    }
}
