/*
 * Opens the database file named by the first argument and creates the words table if it does not
 * exist. It inserts each further argument inside one transaction, then prints every stored row in
 * id order and the total row count.
 */
using System;
using System.Data;
using SQLiteCSLib;

namespace SQLiteCSLib.Example
{
    /// <summary>
    /// Stores the words of the command line in a database file and prints every row back.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // The file argument is required and the words are optional, so a run with only a file
            // just prints the rows already stored.
            if(args.Length<1)
            {
                Console.Error.WriteLine("usage: Example <database file> [word ...]");
                return 1;
            }
            using(SQLiteConnection conn=new SQLiteConnection("Data Source="+args[0]))
            {
                conn.Open();
                IDbCommand cmd=conn.CreateCommand();
                // IF NOT EXISTS lets repeated runs append to the same table.
                cmd.CommandText="CREATE TABLE IF NOT EXISTS words(id INTEGER PRIMARY KEY, word TEXT)";
                cmd.ExecuteNonQuery();

                IDbTransaction tr=conn.BeginTransaction();
                cmd.CommandText="INSERT INTO words(word) VALUES(?)";
                for(int i=1;i<args.Length;++i)
                {
                    // Clearing before each Add leaves exactly one value for the single ?
                    // placeholder, because a second value would fail to bind.
                    SQLiteParameter word=new SQLiteParameter();
                    word.Value=args[i];
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(word);
                    cmd.ExecuteNonQuery();
                }
                tr.Commit();

                // The SELECT has no placeholder, so the last word must not stay bound.
                cmd.Parameters.Clear();
                cmd.CommandText="SELECT id, word FROM words ORDER BY id";
                using(IDataReader dr=cmd.ExecuteReader())
                {
                    while(dr.Read())
                    {
                        Console.WriteLine("{0} {1}",dr.GetInt64(0),dr.GetString(1));
                    }
                }
                cmd.CommandText="SELECT COUNT(*) FROM words";
                Console.WriteLine("{0} rows",cmd.ExecuteScalar());
            }
            return 0;
        }
    }
}
