/*
 * Runs SQLiteDataAdapter against temporary tables. Fill tests read rows, fill parameters and
 * schema, and Update tests use triggers that log every insert, update and delete, which checks
 * that each DataTable change reaches the database once and in row order.
 */
using System;
using System.Data;
using SQLiteCSLib;
using Xunit;

namespace SQLiteCSLib.Tests
{
    public class DataAdapterTests
    {
        static SQLiteDataAdapter Adapter(TempDatabase db)
        {
            SQLiteDataAdapter adapter=new SQLiteDataAdapter();
            adapter.SelectCommand=db.Command("SELECT id, name FROM t ORDER BY id");
            // The numbered placeholders ?1 and ?2 let every statement take id as value 1 and name
            // as value 2, even where the SQL names them in another order.
            adapter.InsertCommand=db.Command("INSERT INTO t(id, name) VALUES(?1, ?2)");
            adapter.UpdateCommand=db.Command("UPDATE t SET name=?2 WHERE id=?1");
            adapter.DeleteCommand=db.Command("DELETE FROM t WHERE id=?1 AND name=?2");
            return adapter;
        }

        [Fact]
        public void FillReadsTheSelectedRows()
        {
            using(TempDatabase db=new TempDatabase())
            {
                // The name column has no declared type, so the 7 is stored and read back as an
                // integer, as Rows[0]["name"] expects.
                db.Command("CREATE TABLE t(id INTEGER PRIMARY KEY, name); INSERT INTO t VALUES(1,7),(2,'b')").ExecuteNonQuery();
                SQLiteDataAdapter adapter=Adapter(db);
                adapter.SelectCommand.CommandText="SELECT id, name FROM t WHERE id>=? ORDER BY id";
                SQLiteParameter from=new SQLiteParameter();
                from.Value=1L;
                adapter.SelectCommand.Parameters.Add(from);
                DataSet ds=new DataSet();
                Assert.Equal(2,adapter.Fill(ds));
                DataTable tbl=ds.Tables["Table"];
                Assert.Equal(2,tbl.Rows.Count);
                Assert.Equal(2L,tbl.Rows[1]["id"]);
                Assert.Equal(7L,tbl.Rows[0]["name"]);
                Assert.Equal("b",tbl.Rows[1]["name"]);
                Assert.Equal(DataRowState.Unchanged,tbl.Rows[0].RowState);
                // GetFillParameters returns the same instance that was added to SelectCommand.
                Assert.Same(from,adapter.GetFillParameters()[0]);
                // FillSchema adds columns but no rows, as a second table alongside the filled
                // "Table".
                DataTable schema=adapter.FillSchema(ds,SchemaType.Source)[0];
                Assert.Equal(0,schema.Rows.Count);
                Assert.Equal("name",schema.Columns[1].ColumnName);
                Assert.Equal(2,ds.Tables.Count);
            }
        }

        [Fact]
        public void UpdateWritesEachChangeOnce()
        {
            using(TempDatabase db=new TempDatabase())
            {
                db.Command("CREATE TABLE t(id INTEGER PRIMARY KEY, name TEXT); INSERT INTO t VALUES(1,'a'),(2,'b'),(3,'c')").ExecuteNonQuery();
                db.Command("CREATE TABLE log(op, id, name)").ExecuteNonQuery();
                db.Command("CREATE TRIGGER li AFTER INSERT ON t BEGIN INSERT INTO log VALUES('i', new.id, new.name); END;"
                    +"CREATE TRIGGER lu AFTER UPDATE ON t BEGIN INSERT INTO log VALUES('u', new.id, new.name); END;"
                    +"CREATE TRIGGER ld AFTER DELETE ON t BEGIN INSERT INTO log VALUES('d', old.id, old.name); END;").ExecuteNonQuery();
                SQLiteDataAdapter adapter=Adapter(db);
                DataSet ds=new DataSet();
                adapter.Fill(ds);
                DataTable tbl=ds.Tables[0];
                // Two inserts, one update and one delete make the four changes expected from
                // Update.
                tbl.Rows.Add(4L,"d");
                tbl.Rows.Add(5L,"e");
                tbl.Rows[1]["name"]="B";
                tbl.Rows[2].Delete();
                Assert.Equal(4,adapter.Update(ds));
                // The second call writes nothing, so no change is applied twice.
                Assert.Equal(0,adapter.Update(ds));
                string log="";
                using(IDataReader dr=db.Command("SELECT op, id, name FROM log ORDER BY rowid").ExecuteReader())
                {
                    while(dr.Read())
                    {
                        log+=dr.GetString(0)+dr.GetInt64(1)+dr.GetString(2)+" ";
                    }
                }
                // The log follows DataTable row order: row 2 updated, row 3 deleted, then the
                // added rows 4 and 5.
                Assert.Equal("u2B d3c i4d i5e ",log);
            }
        }
    }
}
