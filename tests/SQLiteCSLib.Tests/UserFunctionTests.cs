/*
 * Registers a scalar function, an aggregate and a collation on a temporary database and checks
 * them from SQL. The checks cover argument conversion (Int64, Double, String, Byte[], null),
 * exceptions from user code surfacing as SQLiteException with their message, per-group aggregate
 * results, and ORDER BY following Compare.
 */
using System;
using System.Data;
using SQLiteCSLib;
using SQLiteCSLib.Inner;
using Xunit;

namespace SQLiteCSLib.Tests
{
    public class UserFunctionTests
    {
        /// <summary>Describes its arguments' types and values; throws on "fail", and on "cast" when the second is not an int.</summary>
        class DescribeFunction : IScalarCallUserFunction
        {
            public object CallFunc(object[] args)
            {
                if("fail".Equals(args[0]))
                {
                    // CallUserException turns into an SQL error whose message is this text.
                    throw new CallUserException("failed on purpose");
                }
                if("cast".Equals(args[0]))
                {
                    // The argument arrives as a boxed Int64, so unboxing it as int throws
                    // InvalidCastException. That exception also reaches SQL as an error carrying
                    // its message.
                    return (int)args[1];
                }
                string s="";
                foreach(object o in args)
                {
                    // Byte arrays are shown as hex through BitConverter, so x'01ff' appears as
                    // 01-FF.
                    s+=(o==null) ? "null;" : o.GetType().Name+":"+(o is byte[] ? BitConverter.ToString((byte[])o) : o.ToString())+";";
                }
                return s;
            }
        }

        class JoinAggregate : IAggregateCallUserFunction
        {
            /// <summary>
            /// One instance serves every group, so the running string lives here between steps.
            /// </summary>
            string m_joined=null;
            public void CallStep(object[] args)
            {
                // The first value is cast to string, so a non-text argument throws on the first
                // step. SELECT joined(g) relies on this to fail.
                m_joined=(m_joined==null) ? (string)args[0] : m_joined+"+"+args[0];
            }
            public object CallFinal()
            {
                string joined=m_joined;
                // Resetting before returning lets the next group start empty. Without the reset,
                // group 2 would yield "a+b+c".
                m_joined=null;
                return joined;
            }
        }

        class ReverseCollation : ICollationFunction
        {
            public int Compare(string key1,string key2)
            {
                // Negating the ordinal result reverses the order, so 'a','b','c' sort as "cba".
                return -string.CompareOrdinal(key1,key2);
            }
        }

        [Fact]
        public void ScalarFunctionGetsConvertedArgumentsAndReportsErrors()
        {
            using(TempDatabase db=new TempDatabase())
            {
                // An argument count of -1 registers the function for any number of arguments.
                Assert.Equal(ResultEnum.OK,db.Connection.CreateFunction("describe",-1,new DescribeFunction()));
                Assert.Equal("Int64:3;Double:1.5;String:é;Byte[]:01-FF;null;",
                    db.Command("SELECT describe(3, 1.5, 'é', x'01ff', NULL)").ExecuteScalar());
                SQLiteException ex=Assert.Throws<SQLiteException>(() => db.Command("SELECT describe('fail')").ExecuteScalar());
                Assert.Equal("failed on purpose",ex.Message);
                ex=Assert.Throws<SQLiteException>(() => db.Command("SELECT describe('cast', 1)").ExecuteScalar());
                Assert.Contains("Unable to cast",ex.Message);
            }
        }

        [Fact]
        public void AggregateFunctionRunsPerGroup()
        {
            using(TempDatabase db=new TempDatabase())
            {
                db.Command("CREATE TABLE t(g, x); INSERT INTO t VALUES(1,'a'),(1,'b'),(2,'c')").ExecuteNonQuery();
                Assert.Equal(ResultEnum.OK,db.Connection.CreateFunction("joined",1,new JoinAggregate()));
                using(IDataReader dr=db.Command("SELECT g, joined(x) FROM t GROUP BY g ORDER BY g").ExecuteReader())
                {
                    Assert.True(dr.Read());
                    Assert.Equal("a+b",dr.GetString(1));
                    Assert.True(dr.Read());
                    Assert.Equal("c",dr.GetString(1));
                }
                Assert.Throws<SQLiteException>(() => db.Command("SELECT joined(g) FROM t").ExecuteScalar());
            }
        }

        [Fact]
        public void CollationOrdersByCompare()
        {
            using(TempDatabase db=new TempDatabase())
            {
                db.Command("CREATE TABLE t(x); INSERT INTO t VALUES('b'),('c'),('a')").ExecuteNonQuery();
                Assert.Equal(ResultEnum.OK,db.Connection.CreateCollation("reverse",new ReverseCollation()));
                using(IDataReader dr=db.Command("SELECT x FROM t ORDER BY x COLLATE reverse").ExecuteReader())
                {
                    string order="";
                    while(dr.Read())
                    {
                        order+=dr.GetString(0);
                    }
                    Assert.Equal("cba",order);
                }
            }
        }
    }
}
