using System;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Collections;
using SQLiteCSLib.Inner;

namespace SQLiteCSLib
{
    /// <summary>
    /// sqlite3とのコネクション
    /// </summary>
    public class SQLiteConnection : System.ComponentModel.Component, IDbConnection ,IDisposable
    {
        /// <summary>
        /// m_db is null exactly when the connection is closed; State reads it that way, and Open,
        /// Close and the failure path in Open keep it so.
        /// </summary>
        protected OSQLiteDBWrap m_db=null;
        internal OSQLiteDBWrap OSQLiteDB{get{return m_db;}}
        
        /// <summary>
        /// 呼び出すファイル名シーケンス
        /// </summary>
        protected string m_connectstring="";

        /// <summary>
        ///  新しいデータベース接続用のインスタンス初期化でnew Connection()になる
        /// </summary>
        /// <remarks> 実態となるsqlite3とは close()を投げるまで切断しません</remarks>
        public SQLiteConnection()
        {
        }

        /// <summary>
        ///  新しいデータベース接続用のインスタンス初期化
        /// </summary>
        /// <param name="connectstring">接続文字列</param>
        /// <remarks> 実態となるsqlite3とは close()を投げるまで切断しません</remarks>
        public SQLiteConnection(string connectstring)
        {
            // The string is only stored here; nothing connects until Open is called.
            ConnectionString=connectstring;
        } 



        /// <summary>
        /// Does nothing, so the open file never changes; reopen with a new ConnectionString
        /// instead.
        /// </summary>
        public void ChangeDatabase(string databaseName)
        {
        }

        /// <summary>
        /// トランザクション:non Pooling
        /// </summary>
        public IDbTransaction BeginTransaction(IsolationLevel il)
        {
            // The isolation level is ignored; every transaction is a plain BEGIN on this
            // connection.
            return BeginTransaction();
        }

        /// <summary>
        /// トランザクション:non Pooling
        /// </summary>
        public IDbTransaction BeginTransaction()
        {
            // The SQLiteTransaction constructor runs BEGIN right away, so the transaction is
            // already open when this returns.
            return new SQLiteTransaction(this);
        }

        /// <summary>
        /// 状態取得
        /// </summary>
        public ConnectionState State
        {
            get 
            {
                // Closed means only that no wrapper is held, not that a file was ever opened.
                if(m_db==null)
                {
                    return ConnectionState.Closed;
                }
                return ConnectionState.Open;
            }
        }

        /// <summary>
        /// 接続文字列
        /// </summary>
        /// <remarks>Open中に設定されても影響を受けません</remarks>
        /// <example>ConnectionString = "Data Source=c:\\hogehoge.db";</example>
        public string ConnectionString
        {
            get
            {
                return m_connectstring;
            }
            set
            {
                // Takes effect at the next Open; a connection already open keeps its file.
                m_connectstring=value;
            }
        }

        /// <summary>
        /// クエリー作成
        /// </summary>
        public IDbCommand CreateCommand()
        {
            return new SQLiteCommand(this);
        }

        /// <summary>
        /// 接続
        /// </summary>
        /// <exception cref="System.Data.DataException">失敗した場合</exception>
        public void Open()
        {
            // Any earlier wrapper is closed first so that reopening never leaves two handles
            // alive.
            Close();
            m_db=new OSQLiteDBWrap();
            if(!m_db.Open(m_connectstring))
            {
                // The message is read before m_db is dropped, because it lives in the wrapper that
                // failed.
                string errmsg=m_db.getLastErrMsg();
                // Clearing m_db makes State report Closed after a failed Open.
                m_db=null;
                throw new DataException(errmsg,null);
            }
        }

        /// <summary>
        /// 切断
        /// </summary>
        public void Close()
        {
            if(m_db!=null)
            {
                m_db.Close();
                m_db=null;
            }
        }

        /// <summary>
        /// バージョン情報= "バージョン名 バージョン文字列"
        /// </summary>
        public string Database
        {
            get
            {
                // Throws NullReferenceException when closed, because m_db is null then.
                return string.Format("SQLite3 {0}", m_db.getLibVersion());
            }
        }

        /// <summary>
        /// データ読み込み中のタイムアウト値 常に０を返します
        /// </summary>
        public int ConnectionTimeout
        {
            get
            {
                return 0;
            }
        }


        /// <summary>
        /// オブジェクトの破棄(Closeを実行)
        /// </summary>
        public void Dispose()
        {
            // The database is closed before the function and collation wrappers are disposed, so
            // SQLite is no longer holding them when they are released.
            Close();

            foreach(OSQLiteFunc osf in m_userfunclist)
            {
                osf.Dispose();
            }
            foreach(OSQLiteCollation oscs in m_usercollationlist)
            {
                oscs.Dispose();
            }
        }

        /// <summary>
        /// 最後に挿入したRECORD番号（ROWID）を返す
        /// </summary>
        public long getLastInsertROWID()
        {
            // Requires an open connection; m_db is null when closed.
            return  m_db.getLastInsertROWID();
        }

        //------------------------------------------------------------------------
        // 各種ユーザーメソッドを記憶しておくリスト
        protected ArrayList m_userfunclist=new ArrayList();
        /// <summary>
        /// These lists keep the registered wrappers alive for the life of the connection, so SQLite
        /// can still call them later. They are only released in Dispose.
        /// </summary>
        protected ArrayList m_usercollationlist=new ArrayList();


        /// <summary>ユーザー定義関数の作成</summary>
        /// <param name="funcname">ユーザー定義関数の名称</param>
        ///<example>SELECT hogeman('a')</example>
        /// <param name="inArg">関数の引数の数 -1なら可変長</param>
        /// <remarks>
        /// based upon sqlite3_create_function 
        /// 導出されたICallUserFunctionの実装を格納したインスタンスを作成し、そのインスタンスをSQLiteで呼出できるようにする<br/>
        /// </remarks>
        /// <param name="iCallinterface">ユーザー関数のインターフェース</param>
        /// <returns>成功すれば,ERROR以外</returns>
        public ResultEnum CreateFunction(string funcname,int inArg, ICallUserFunction iCallinterface)
        {
            // The wrapper is bound to the current m_db, so register functions after Open; a later
            // Open makes a new handle that does not have them.
            OSQLiteFunc osf=new OSQLiteFunc(m_db,iCallinterface);
            // The wrapper is added to the list even when registration fails, so Dispose still
            // releases it.
            m_userfunclist.Add(osf);
            return osf.CreateFunction(funcname,inArg);
        }

        /// <summary>ユーザー定義照合順序のインスタンスを作成する</summary>
        /// <param name="funcname">ユーザー照合関数の名称（CREATE TABLE hogeman (index REAL COLLATE [ここ]) ）</param>
        /// <remarks>
        /// 導出されたICollationFunctionの実装を格納したインスタンスを作成し、そのインスタンスをSQLiteで呼出できるようにする
        /// </remarks>
        /// <example>
        /// CREATE TABLE "MeisiShousai228" ("dataid" TEXT PRIMARY KEY  COLLATE hinshi)
        /// </example>
        /// <param name="iCallinterface">ユーザー照合順序のインターフェース</param>
        /// <returns>成功すれば,ERROR以外</returns>
        public ResultEnum CreateCollation(string funcname,ICollationFunction iCallinterface)
        {
            // As with CreateFunction, this is bound to the current handle, and registrations are
            // lost when the connection is reopened.
            OSQLiteCollation oscs=new OSQLiteCollation(m_db,iCallinterface);
            m_usercollationlist.Add(oscs);
            return oscs.CreateFunction(funcname);
        }
    }
}
