using System;
using System.Data;
using System.IO;

namespace SQLiteCSLib.Tests
{
    /// <summary>
    /// An open connection on a new temp database file, deleted on Dispose.
    /// </summary>
    public class TempDatabase : IDisposable
    {
        public readonly string File=Path.Combine(Path.GetTempPath(),Guid.NewGuid()+".db");
        public readonly SQLiteConnection Connection;

        public TempDatabase()
        {
            Connection=new SQLiteConnection("Data Source="+File);
            Connection.Open();
        }

        /// <summary>Runs sql through CreateCommand with the values as parameters.</summary>
        public IDbCommand Command(string sql,params object[] values)
        {
            IDbCommand cmd=Connection.CreateCommand();
            cmd.CommandText=sql;
            foreach(object value in values)
            {
                cmd.Parameters.Add(value);
            }
            return cmd;
        }

        public void Dispose()
        {
            Connection.Dispose();
            System.IO.File.Delete(File);
        }
    }
}
