/*
 * Reads the result of one statement row by row. Each Read steps the statement, and the Get methods
 * read columns of the current row from it. The reader owns the statement: Close and Dispose
 * dispose it and set it to null, after which IsClosed reports true. GetValue chooses a typed
 * getter from the storage type SQLite reports for the current value, and GetValues, both indexers
 * and GetSchemaTable build on it. GetSchemaTable consumes every row that Read has not yet returned
 * while building its DataTable.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.InteropServices;
using SQLiteCSLib.Inner;

namespace SQLiteCSLib
{
    /// <summary>
    /// クエリーの結果セットのポインタを常に指し示すインクリメンタルイテレータ
    /// </summary>
    /// <remarks> CommandのExecuteReader()は通常インスタンスを返すのが普通 </remarks>
    public class SQLiteDataReader : IDataReader ,IDisposable
    {
        protected OSQLiteStmtWrap m_stmt=null;
        protected int m_affected=0;

        /// <summary>
        ///  指定したステートメントを元にインスタンスを初期化する
        /// </summary>
        public SQLiteDataReader(OSQLiteStmtWrap stmt)
        {
            m_stmt=stmt;
        }

        /// <summary>
        /// 最後のExecuteReaderによって影響を受けた行数
        /// </summary>
        public int RecordsAffected
        {
            get
            {
                // The count is taken from the connection wrapper the statement belongs to, not
                // from the statement itself.
                return m_stmt.DbWrap().getChanges();
            }
        }

        /// <summary>
        /// このインスタンスは閉じられた状態にあるか
        /// </summary>
        /// <returns>データリーダが閉じられている場合はtrueを返します 非破壊</returns>
        /// <remarks>
        /// 同じコネクションから参照されているインスタンスであっても独立した値を返します
        /// Close（）を投げるとtrue。
        /// </remarks>

        public bool IsClosed
        {
            get
            {
                if(m_stmt==null)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 次の結果セットを示す(override)
        /// </summary>
        /// <returns> 次の結果セットが有った場合true</returns>
        /// <remarks>
        /// ステートメントの結果セットは一つだけなので、常にfalseを返します。
        /// </remarks>
        public bool NextResult()
        {
            return false;

        }

        /// <summary>
        /// リーダのインスタンスを閉じます。
        /// </summary>
        /// <remarks>
        /// 保持しているステートメントを破棄します。
        /// </remarks>
        public void Close()
        {
            // Calling Close a second time does nothing, because the statement is already null.
            if(m_stmt!=null)
            {
                m_stmt.Dispose();
                m_stmt=null;
            }
        }

        /// <summary>
        /// 次の格納行を示す(override)
        /// </summary>
        /// <returns> 次の行が有った場合true</returns>
        /// <remarks>
        /// 最初の時点でこれを使用した場合、0行目を示したところからスタートすることが出来ます。
        /// </remarks>
        /// <exception cref="SQLiteException">SQLite例外</exception>
        public bool Read()
        {
            // Each call advances by one row. ROW means a row is now current, and DONE, OK or
            // NOTFOUND mean the end has been reached. Any other result throws a SQLiteException
            // carrying the connection's last error message and codes.
            ResultEnum ret=m_stmt.Step();
            if(ret==ResultEnum.ROW)
            {
                return true;
            }
            else if(ret!=ResultEnum.DONE&&ret!=ResultEnum.OK&&ret!=ResultEnum.NOTFOUND)
            {
               throw new SQLiteException(m_stmt);
            }
            return false;
        }

        /// <summary>
        /// この行のネスト数を取得
        /// </summary>
        /// <returns>ネスト数</returns>
        /// <remarks>SQlite非対応機能</remarks>
        public int Depth
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// 格納結果のスキーマ情報
        /// </summary>
        /// <returns>スキーマ情報</returns>
        public DataTable GetSchemaTable()
        {
            DataTable data = new DataTable();
            // The value -1 marks that no columns have been created yet.
            int columncount = -1;
            // 参照先にアクセスしてみる=＞駄目なら例外を発生させる。	
            while( Read())
            {
                // Columns are built with the first row. A result with no rows gives a table with
                // no columns.
                if (columncount==-1)
                {
                    columncount=m_stmt.column_count();
                    for(int i=0;i<columncount;++i)
                    {
                        DataColumn column=new DataColumn();
                        // SQLite types each value, not the column, so one column can hold an
                        // integer in one row and text in the next; object keeps every value as read.
                        column.DataType=typeof(object);
                        column.Caption=m_stmt.getColumnName(i);
                        column.ColumnName=column.Caption;
                        data.Columns.Add( column );
                    }
                }
                // A fresh array is used for each row, sized to the column count read on the first
                // row.
                object[] values=new object[columncount];
                int getnum=GetValues(values);
                DataRow row = data.NewRow();
                // GetValues returns at most columncount, so each index stays inside both the array
                // and the table's columns.
                for(int i=0;i<getnum;++i)
                {
                    row[ data.Columns[i] ] = values[i];
                } 
                data.Rows.Add(row);
            }
            // The rows were read from the database, so they count as unchanged, not Added.
            data.AcceptChanges();
            return data;

        }
        /// <summary>
        /// 接続を閉じます
        /// </summary>
        public void Dispose()
        {
            Close();
        }
        /// <summary>
        /// カレント行の列数を返す
        /// </summary>
        public int FieldCount
        {
            get
            {
                return m_stmt.column_count();
            }
        }

        /// <summary>
        /// 指定列の列名を返す(日本語可)
        /// </summary>
        /// <param name="i">列番号</param>
        /// <returns>指定列の列名 なければstring.Empty</returns>
        public string GetName(int i)
        {
            return m_stmt.getColumnName(i);
        }

        /// <summary>
        /// 指定列が属しているテーブル名を返す(日本語可)
        /// </summary>
        /// <param name="i">列番号</param>
        /// <returns>テーブル名 なければstring.Empty</returns>
        public string GetColumnTableName(int i)
        {
            return m_stmt.getColumnTableName(i);
        }

        /// <summary>
        /// 指定列をCREATEした時の名称を返す(日本語可)
        /// </summary>
        /// <param name="i">列番号</param>
        /// <returns>列名( CREATE TABLE ... ) なければstring.Empty</returns>
        public string GetColumnOriginalName(int i)
        {
            return m_stmt.getColumnOriginalName(i);
        }

        /// <summary>
        /// 指定列のデータ属性を返す(日本語可)
        /// </summary>
        /// <param name="i">列番号</param>
        /// <returns>列が属する属性（ REAL,TEXT...) なければstring.Empty</returns>
        public string GetColumnDecltype(int i)
        {
            return m_stmt.getColumnDecltype(i);
        }

        public int GetInt32(int i)
        {
            return m_stmt.getInt(i);
        }
        public Int16 GetInt16(int i)
        {
            // The int is narrowed without a check, so out-of-range values wrap; 70000, for
            // example, becomes 4464.
            return (Int16)m_stmt.getInt(i);
        }
        public bool GetBoolean(int i)
        {
            // Any nonzero integer counts as true, so 2 and -1 both give true.
            Int64 value=m_stmt.getInt64(i);
            if(value!=0)
            {
                return true;
            }
            return false;

        }
        public float GetFloat(int i)
        {
            // Narrowing to float keeps only about seven significant digits.
            return (float)m_stmt.getDouble(i);
        }
        public string GetString(int i)
        {
            return m_stmt.getText(i);
        }
        public double GetDouble(int i)
        {
            return m_stmt.getDouble(i);
        }
        public decimal GetDecimal(int i)
        {
            // The decimal can only hold what the double already held. Conversion throws
            // OverflowException for NaN, infinities and magnitudes beyond decimal's range.
            return (decimal)(double)m_stmt.getDouble(i);
        }
        public Int64 GetInt64(int i)
        {
            return m_stmt.getInt64(i);
        }

        /// <summary>
        /// BLOBタイプのデータのみ読み込む。
        /// </summary>
        /// <param name="i">列番号</param>
        /// <param name="fieldOffset">読み込み開始位置(0)</param>
        /// <param name="buffer">読み込みバッファー nullなら取得可能サイズを返す。</param>
        /// <param name="bufferoffset">buffer設定時のみ使用</param>
        /// <param name="length">buffer設定時のみ使用 取得するバイト数</param>
        /// <returns>データサイズ（buffer=null時）取得バイト数(buffer設定時)</returns>
        public Int64 GetBytes(int i,Int64 fieldOffset,byte[] buffer,int bufferoffset,int length)
        {
            // A null buffer turns the call into a size query for the column's value.
            if(buffer==null)
            {
                return m_stmt.getSize(i);
            }
            MemoryStream s=m_stmt.getBlob(i);
            // An offset at or past the end yields 0 bytes. Otherwise the read is capped by what
            // remains and by length: for a 10-byte blob at offset 4, length 100 reads 6 bytes and
            // length 3 reads 3.
            s.Seek(fieldOffset,System.IO.SeekOrigin.Begin);
            if(s.Length<=fieldOffset)
            {
                return 0;
            }
            long readsize=s.Length-fieldOffset;
            readsize=(readsize<length)?readsize:length;
            // The result is the number of bytes actually copied into buffer at bufferoffset.
            return s.Read(buffer,bufferoffset,(int)readsize); 
        }

        /// <summary>
        /// 列のデータをobject型で取得する
        /// </summary>
        /// <param name="i">列番号</param>
        /// <returns>その時の格納属性に合わせたobject型データ</returns>
        public object GetValue(int i)
        {
            // The storage type of the current row's value decides the result: INTEGER gives long,
            // FLOAT gives double, TEXT gives string, BLOB gives byte[], and NULL gives
            // DBNull.Value. Any other type gives null.
            switch(m_stmt.getType(i))
            {
                case DATATYPE.INTEGER:
                    return GetInt64(i);
                case DATATYPE.FLOAT:
                    return GetDouble(i);
                case DATATYPE.TEXT:
                    return GetString(i);
                case DATATYPE.BLOB:
                    // The first call only asks for the size. The second call copies into an array
                    // of exactly that size, so a zero-length blob becomes an empty array.
                    Int64 len=GetBytes(i,0,null,0,0);
                    byte[] b=new byte[len];
                    GetBytes(i,0,b,0,(int)len);
                    return b;
                case DATATYPE.DBNULL:
                    return DBNull.Value;
                default:
                    return null;
            }
        }
        /// <summary>
        /// この行のデータ(列数)をobject[]へ代入して返す
        /// </summary>
        /// <param name="values">代入先</param>
        /// <returns>代入されたデータ数（列数と代入先の要素数の少ない方）</returns>
        public int GetValues(object[] values)
        {
            int num=0;
            int i_col=m_stmt.column_count();
            // Copies min(values.Length, column count) values. With 3 columns, a 5-element array is
            // filled at 0..2 and the call returns 3, while a 2-element array returns 2.
            for(int i=0;i<values.Length;++i)
            {
                if(i>=i_col)
                {
                    break;
                }
                values[i]=GetValue(i);
                ++num;
            }
            return num;
        }
        public string GetDataTypeName(int i)
        {
            // A NULL value gives "DBNull".
            return GetValue(i).GetType().Name;
        }

        public Type GetFieldType(int i)
        {
            object o=GetValue(i);
            // Both a NULL value and an unrecognised storage type give null here rather than a
            // type.
            if(o==null||o==DBNull.Value)
            {
                return null;
            }
            return o.GetType();
        }

        public object this[string name]
        {
            get
            {
                // Lookup by name is case-sensitive and returns the first matching column. An
                // unknown name gives null rather than an exception.
                for(int i=0;i<m_stmt.column_count();++i)
                {
                    if(m_stmt.getColumnName(i)==name)
                    {
                        return GetValue(i);
                    }
                }
                return null;
            }
        }

        object IDataRecord.this[int i]
        {
            get
            {
                return GetValue(i);                
            }
        }

        public bool IsDBNull(int i)
        {
            if(m_stmt.getType(i)==DATATYPE.DBNULL)
            {
                return true;
            }
            return false;
        }

        public byte GetByte(int i)
        {
            return 0;
        }
        public Guid GetGuid(int i)
        {
            return new Guid();
        }
        public DateTime GetDateTime(int i)
        {
            return new DateTime(0);
        }
        public int GetOrdinal(string name)
        {
            for(int i=0;i<m_stmt.column_count();++i)
            {
                // Unlike the string indexer, this comparison ignores case through ToUpper. An
                // unknown name gives -1.
                if(name.ToUpper()==m_stmt.getColumnName(i).ToUpper())
                {
                    return i;
                }
            }
            return -1;
        }
        public IDataReader GetData(int i)
        {
            return null;
        }
        public Int64 GetChars(int i,Int64 fieldoffset,char[] buffer,int bufferoffset,int length)
        {
            return 0;
        }
        public char GetChar(int i)
        {
            return '\0';
        }


    }
}
