/*
 * Covers the SQLiteConnection life cycle on temporary files: Open creates the file and Close
 * returns the connection to Closed, and a failed Open keeps SQLite's message and leaves the state
 * Closed. It also shows that Commit and Rollback keep or drop rows, and that a failed Commit
 * leaves the transaction open to retry.
 */
using System;
using System.Data;
using System.IO;
using SQLiteCSLib;
using Xunit;

namespace SQLiteCSLib.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void OpenCreatesTheFileAndCloseClosesIt()
        {
            string file=Path.Combine(Path.GetTempPath(),Guid.NewGuid()+".db");
            try
            {
                SQLiteConnection conn=new SQLiteConnection("Data Source="+file);
                Assert.Equal(ConnectionState.Closed,conn.State);
                conn.Open();
                Assert.True(File.Exists(file));
                Assert.Equal(ConnectionState.Open,conn.State);
                // Database reports a version string here, not a file name.
                Assert.StartsWith("SQLite3 3.",conn.Database);
                conn.Close();
                Assert.Equal(ConnectionState.Closed,conn.State);
                Assert.Equal(ConnectionState.Closed,new SQLiteConnection().State);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void OpenInAMissingFolderThrowsSQLitesMessage()
        {
            // The random folder does not exist, so SQLite cannot create the file.
            string file=Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString(),"x.db");
            SQLiteConnection conn=new SQLiteConnection("Data Source="+file);
            DataException ex=Assert.Throws<DataException>(() => conn.Open());
            Assert.Equal("unable to open database file",ex.Message);
            // The failed Open leaves the state Closed.
            Assert.Equal(ConnectionState.Closed,conn.State);
        }

        [Fact]
        public void CommitKeepsRowsAndRollbackDropsThem()
        {
            using(TempDatabase db=new TempDatabase())
            {
                db.Command("CREATE TABLE t(x)").ExecuteNonQuery();
                IDbTransaction tr=db.Connection.BeginTransaction();
                db.Command("INSERT INTO t VALUES(1)").ExecuteNonQuery();
                tr.Commit();
                tr=db.Connection.BeginTransaction();
                db.Command("INSERT INTO t VALUES(2)").ExecuteNonQuery();
                tr.Rollback();
                tr=db.Connection.BeginTransaction();
                db.Command("INSERT INTO t VALUES(3)").ExecuteNonQuery();
                // A second connection to the same file is used to hold a read lock.
                using(SQLiteConnection other=new SQLiteConnection("Data Source="+db.File))
                {
                    other.Open();
                    IDbCommand read=other.CreateCommand();
                    read.CommandText="SELECT x FROM t";
                    using(IDataReader dr=read.ExecuteReader())
                    {
                        // The open reader holds a lock, so COMMIT cannot write.
                        Assert.True(dr.Read());
                        // Commit fails while the other reader is open, but the transaction stays
                        // open, so the Commit after the using blocks succeeds.
                        Assert.Equal("database is locked",Assert.Throws<SQLiteException>(() => tr.Commit()).Message);
                    }
                }
                tr.Commit();
                // Rows 1 and 3 remain and row 2 was rolled back, giving 1+3=4.
                Assert.Equal(4L,db.Command("SELECT SUM(x) FROM t").ExecuteScalar());
            }
        }
    }
}
