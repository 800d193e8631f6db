/*
 * Exercises SQLiteCommand on a fresh temporary database. The tests cover the two ExecuteNonQuery
 * paths and their SQLite error messages, binding by Order with values read back per type, reader
 * metadata and partial blob reads, non-zero integers as booleans, and Cancel called from inside a
 * running statement.
 */
using System;
using System.Data;
using SQLiteCSLib;
using SQLiteCSLib.Inner;
using Xunit;

namespace SQLiteCSLib.Tests
{
    public class CommandTests
    {
        [Fact]
        public void ExecuteNonQueryRunsSqlAndReportsErrors()
        {
            using(TempDatabase db=new TempDatabase())
            {
                db.Command("CREATE TABLE t(id INTEGER PRIMARY KEY, name TEXT)").ExecuteNonQuery();
                // Without parameters the count comes from the connection. With a parameter, as in
                // the next line, the count comes from the reader's RecordsAffected, and both paths
                // give 1.
                Assert.Equal(1,db.Command("INSERT INTO t(name) VALUES('a')").ExecuteNonQuery());
                Assert.Equal(1,db.Command("INSERT INTO t(name) VALUES(?)","b").ExecuteNonQuery());
                // INTEGER PRIMARY KEY assigns rowid 1 to 'a' and 2 to 'b'.
                Assert.Equal(2L,db.Connection.getLastInsertROWID());
                SQLiteException ex=Assert.Throws<SQLiteException>(() => db.Command("SELEKT 1").ExecuteNonQuery());
                Assert.Equal("near \"SELEKT\": syntax error",ex.Message);
                // The value 1 is already used as the id of 'a', so the insert collides with the
                // key.
                ex=Assert.Throws<SQLiteException>(() => db.Command("INSERT INTO t VALUES(1,'c')").ExecuteNonQuery());
                Assert.Equal("UNIQUE constraint failed: t.id",ex.Message);
            }
        }

        [Fact]
        public void ParametersBindByOrderAndReadBack()
        {
            using(TempDatabase db=new TempDatabase())
            {
                db.Command("CREATE TABLE t(s, l, i, b, d, m, blob, n)").ExecuteNonQuery();
                IDbCommand cmd=db.Command("INSERT INTO t VALUES(?,?,?,?,?,?,?,?)");
                object[] values={"日本語 ü",1L<<40,-7,true,2.5,123.45m,new byte[]{0,1,255},null};
                // Parameters are added from last to first with Order set to i. The collection
                // therefore holds Order 7 down to 0, and sorting puts value i back at placeholder
                // i+1.
                for(int i=values.Length-1;i>=0;--i)
                {
                    SQLiteParameter p=new SQLiteParameter();
                    p.Value=values[i];
                    p.Order=i;
                    cmd.Parameters.Add(p);
                }
                Assert.Equal(1,cmd.ExecuteNonQuery());
                using(IDataReader dr=db.Command("SELECT * FROM t").ExecuteReader())
                {
                    Assert.True(dr.Read());
                    Assert.Equal("日本語 ü",dr.GetString(0));
                    Assert.Equal(1L<<40,dr.GetInt64(1));
                    Assert.Equal(-7,dr.GetInt32(2));
                    Assert.True(dr.GetBoolean(3));
                    Assert.Equal(2.5,dr.GetDouble(4));
                    Assert.Equal(123.45m,dr.GetDecimal(5));
                    Assert.Equal(new byte[]{0,1,255},dr.GetValue(6));
                    Assert.True(dr.IsDBNull(7));
                }
                Assert.Throws<DataException>(() => new SQLiteParameter().Value=DateTime.Now);
                // One placeholder and two values, so binding index 2 fails.
                SQLiteException ex=Assert.Throws<SQLiteException>(() => db.Command("SELECT ?",1,2).ExecuteReader());
                Assert.Equal("column index out of range",ex.Message);
            }
        }

        [Fact]
        public void ReaderReadsRowsAndColumnInfo()
        {
            using(TempDatabase db=new TempDatabase())
            {
                db.Command("CREATE TABLE t(id INTEGER, name TEXT, data BLOB)").ExecuteNonQuery();
                db.Command("INSERT INTO t VALUES(1,'a',x'0102030405'); INSERT INTO t VALUES(2,'b',NULL)").ExecuteNonQuery();
                // The cast gives access to the column metadata methods that IDataReader lacks.
                using(SQLiteDataReader dr=(SQLiteDataReader)db.Command("SELECT id, name AS label, data, id*2 FROM t ORDER BY id").ExecuteReader())
                {
                    Assert.Equal(4,dr.FieldCount);
                    // The name is matched without regard to case, and GetName still reports the
                    // alias as written.
                    Assert.Equal(1,dr.GetOrdinal("LABEL"));
                    Assert.Equal("label",dr.GetName(1));
                    Assert.Equal("t",dr.GetColumnTableName(1));
                    Assert.Equal("name",dr.GetColumnOriginalName(1));
                    Assert.Equal("TEXT",dr.GetColumnDecltype(1));
                    // The expression id*2 has no declared type and reports an empty string.
                    Assert.Equal("",dr.GetColumnDecltype(3));
                    Assert.True(dr.Read());
                    Assert.Equal(1L,dr.GetValue(0));
                    Assert.Equal("a",dr["label"]);
                    byte[] buffer=new byte[4];
                    // A null buffer returns the full blob length of 5. The next call copies bytes
                    // 2 to 4 (03, 04, 05) into buffer positions 1 to 3.
                    Assert.Equal(5L,dr.GetBytes(2,0,null,0,0));
                    Assert.Equal(3L,dr.GetBytes(2,2,buffer,1,3));
                    Assert.Equal(new byte[]{0,3,4,5},buffer);
                    Assert.Equal(2L,dr.GetValue(3));
                    Assert.True(dr.Read());
                    Assert.Equal(2,dr.GetInt32(0));
                    Assert.True(dr.IsDBNull(2));
                    Assert.Equal(DBNull.Value,dr.GetValue(2));
                    Assert.Equal("DBNull",dr.GetDataTypeName(2));
                    Assert.False(dr.Read());
                    Assert.False(dr.NextResult());
                }
                Assert.Equal(2L,db.Command("SELECT COUNT(*) FROM t").ExecuteScalar());
                Assert.Null(db.Command("SELECT id FROM t WHERE id>2").ExecuteScalar());
            }
        }

        [Fact]
        public void GetBooleanIsTrueForAnyNonZeroInteger()
        {
            using(TempDatabase db=new TempDatabase())
            {
                // 65536 and 4294967296 are 2^16 and 2^32, whose low 16 and 32 bits are all zero,
                // so true for these shows that GetBoolean does not truncate to a narrower integer.
                using(IDataReader dr=db.Command("SELECT 65536, 4294967296, 0").ExecuteReader())
                {
                    Assert.True(dr.Read());
                    Assert.True(dr.GetBoolean(0));
                    Assert.True(dr.GetBoolean(1));
                    Assert.False(dr.GetBoolean(2));
                }
            }
        }

        /// <summary>Cancels its own command from inside the statement.</summary>
        class CancelFunction : IScalarCallUserFunction
        {
            /// <summary>
            /// Set after registration, because the command it cancels is created afterwards.
            /// </summary>
            public IDbCommand Command;
            public object CallFunc(object[] args)
            {
                Command.Cancel();
                return args[0];
            }
        }

        [Fact]
        public void CancelInterruptsTheRunningStatement()
        {
            using(TempDatabase db=new TempDatabase())
            {
                CancelFunction f=new CancelFunction();
                db.Connection.CreateFunction("cancel",1,f);
                // The recursive query produces rows 1 to 1000, but the first call to cancel
                // interrupts its own statement.
                f.Command=db.Command("WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x+1 FROM c WHERE x<1000) SELECT cancel(x) FROM c");
                SQLiteException ex=Assert.Throws<SQLiteException>(() =>
                {
                    using(IDataReader dr=f.Command.ExecuteReader())
                    {
                        while(dr.Read())
                        {
                        }
                    }
                });
                Assert.Equal("interrupted",ex.Message);
            }
        }
    }
}
