/*
 * Holds one query parameter with the standard IDbDataParameter fields, together with a collection
 * that stores parameters in an ArrayList and finds them by name. Setting Value also sets DbType
 * from the value's runtime type, so a DbType assigned earlier is overwritten. Order drives
 * CompareTo, so sorting a list of these parameters arranges them by Order. Precision, Scale and
 * Size accept writes but always read 0.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

namespace SQLiteCSLib
{
    /// <summary>
    /// クエリーに渡すパラメータ
    /// </summary>
    public class SQLiteParameter : IDbDataParameter, IDataParameter ,IComparable
    {
        /// <summary>パラメータの属性（入出力・戻りか）</summary>
        protected ParameterDirection m_dir=ParameterDirection.InputOutput; 
        /// <summary>パラメータの保持データ属性（型）</summary>
        protected DbType m_type=DbType.Object;
        /// <summary>パラメータの値</summary>
        protected object m_value=null;
        /// <summary>パラメータが空の場合許容するか</summary>
        protected bool m_isnull=true;
        /// <summary>パラメータが格納したデータの情報</summary>
        protected DataRowVersion m_datarowver=DataRowVersion.Current;
        /// <summary>パラメータ名</summary>
        protected string m_paraname="";
        /// <summary>対象カラム名（テーブルより引用)</summary>
        protected string m_column="";
        /// <summary>格納順序</summary>
        protected int m_order=0;

        /// <summary>
        /// Direction starts as InputOutput, DbType as Object and SourceVersion as Current.
        /// </summary>
        public SQLiteParameter()
        {
        }

        /// <summary>
        /// 精度（非対応 常に0を返します）
        /// </summary>
        public byte Precision
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public byte Scale
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }
        public int Size
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }
        public ParameterDirection Direction 
        { 
            get
            {
                return m_dir;
            }
            set
            {
                m_dir=value;
            }
        }


        public DbType DbType
        {
            get
            {
                return m_type;
            }
            set
            {
                m_type=value;
            }
        }

        public Object Value
        {
            get
            {
                return m_value;
            }
            set
            {
                // The value is stored before its type is checked. An unsupported type therefore
                // throws, yet the new value has already replaced the old one.
                m_value=value;

                //値をセットした時点で格納属性も変化させている。
                if(m_value is string)
                {
                    DbType=DbType.String;
                }
                else if(m_value is long)
                {
                    // Each test matches the exact boxed type, so an int maps to Int32 and never to
                    // Int64. Single is recorded as Double. A value such as DBNull.Value or a
                    // DateTime reaches the final else branch and throws.
                    DbType=DbType.Int64;
                }
                else if(m_value is Int32)
                {
                    DbType=DbType.Int32;
                }
                else if(m_value is Int16)
                {
                    DbType=DbType.Int16;
                }
                else if(m_value is Boolean)
                {
                    DbType=DbType.Boolean;
                }
                else if(m_value is Double||m_value is Single)
                {
                    DbType=DbType.Double;
                }
                else if(m_value is Decimal)
                {
                    DbType=DbType.Decimal;
                }
                else if(m_value is byte[])
                {
                    DbType=DbType.Binary;
                }
                else if(m_value==null)
                {
                    // Null resets the type to Object, the same as a new parameter.
                    DbType=DbType.Object;
                }
                else
                {
                    throw new System.Data.DataException(string.Format("未サポートの型です {0}",value.GetType().ToString()));
                }
            }
        }

        public Boolean IsNullable 
        {
            get
            {
                // m_isnull is never changed in this class, so this reads true.
                return m_isnull;
            }
        }

        /// <summary>
        /// Parameterが管理するデータの状態
        /// </summary>
        public DataRowVersion SourceVersion
        {
            get
            {
                return m_datarowver;
            }
            set
            {
                m_datarowver=value;
            }
        }

        public String ParameterName
        {
            get
            {
                return m_paraname;
            }
            set
            {
                m_paraname=value;
            }
        }
        public String SourceColumn 
        {
            get
            {
                return m_column;
            }
            set
            {
                m_column=value;
            }
        }

        public int Order
        {
            get
            {
                return m_order;
            }
            set
            {
                m_order=value;
            }
        }

        public int CompareTo(object obj)
        {
            SQLiteParameter obj2=obj as SQLiteParameter;
            if(m_order<obj2.m_order)
            {
                return -1;
            }
            else if(m_order>obj2.m_order)
            {
                return 1;
            }
            // Parameters with equal Order compare as 0. ArrayList.Sort does not keep their
            // existing relative order.
            return 0;
        }
    }

    /// <summary>
    /// IListインターフェースを継承しパラメータの格納をListクラスのサポートを受けて実装
    /// </summary>
    public class SQLiteParameterCollection : ArrayList ,IDataParameterCollection
    {
        public SQLiteParameterCollection()
        {
        }
        /// <summary>
        /// 指定した名称をもつパラメーターのインスタンスを返す
        /// </summary>
        public object this[string parameterName]
        {
            get
            {
                // The match is exact and case-sensitive, and the first match is returned. An
                // unknown name gives null.
                foreach(IDataParameter sp in this)
                {
                    if(sp.ParameterName==parameterName)
                    {
                        return sp;
                    }
                }
                return null;
            }
            set
            {
                // With duplicate names, the last match is the one replaced. The new value is
                // appended at the end instead of taking the old position, so indexes shift. If no
                // parameter has the name, nothing is added.
                IDataParameter haspara=null;
                foreach(IDataParameter sp in this)
                {
                    if(sp.ParameterName==parameterName)
                    {
                        haspara=sp;
                    }
                }
                if(haspara!=null)
                {
                    Remove(haspara);
                    Add(value);
                }
            }
        }

        /// <summary>
        /// 指定した名称をもつ Parameter オブジェクトを削除します
        /// </summary>
        /// <param name="parameterName">名称</param>
        public void RemoveAt(string parameterName)
        {
            // Only the last parameter with the name is removed, so earlier duplicates remain.
            IDataParameter haspara=null;
            foreach(IDataParameter sp in this)
            {
                if(sp.ParameterName==parameterName)
                {
                    haspara=sp;
                }
            }
            if(haspara!=null)
            {
                Remove(haspara);
            }
        }
        /// <summary>
        /// 指定した名称をもつ Parameter オブジェクトが存在するかを返します
        /// </summary>
        public bool Contains(string parameterName)
        {
            // This check is case-sensitive, so Contains("ID") is false for a parameter named "id".
            foreach(IDataParameter sp in this)
            {
                if(sp.ParameterName==parameterName)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 指定した名称をもつ Parameter オブジェクトのインデックスを検索
        /// </summary>
        /// <returns>インデックス番号 見つからない場合-1</returns>
        public int IndexOf(string parameterName)
        {
            for(int i=0;i<this.Count;++i)
            {
                // Entries that are not IDataParameter are skipped. Names compare without regard to
                // case, so IndexOf("ID") finds "id" even though Contains("ID") does not.
                IDataParameter sp=this[i] as IDataParameter;
                if(sp!=null)
                {
                    if(sp.ParameterName.ToUpper()==parameterName.ToUpper())
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

    }
}
