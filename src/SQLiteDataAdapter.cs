/*
 * Fills a DataSet from the select command and writes changed rows back through the insert, delete
 * and update commands. Fill and FillSchema both call SelectCommand.ExecuteReader and take the
 * reader's GetSchemaTable. In SQLiteDataReader that call reads every remaining row into a table,
 * so the table added to the set holds data rather than column metadata. Each command property must
 * be set before a method uses it, and Update touches only the command that matches a row's state.
 * TableMappings, MissingSchemaAction and MissingMappingAction are stored and returned, but none of
 * these methods consults them.
 */
using System.Data;
using System.ComponentModel;
using System.Collections;

namespace SQLiteCSLib
{
    /// <summary>
    /// データセットの格納（データベース内検索結果とデータセットの代入）
    /// </summary>
    public class SQLiteDataAdapter : System.ComponentModel.Component, IDbDataAdapter, IDataAdapter
    {
        public SQLiteDataAdapter()
        {
        }

        /// <summary>
        /// The four commands stay null until they are assigned.
        /// </summary>
        protected IDbCommand m_updatecmd=null;
        protected IDbCommand m_selectcmd=null;
        protected IDbCommand m_deletecmd=null;
        protected IDbCommand m_insertcmd=null;
        protected MissingSchemaAction m_msa=MissingSchemaAction.Add;
        protected MissingMappingAction m_mma=MissingMappingAction.Passthrough;
        protected System.Data.Common.DataTableMappingCollection m_tablemappings=new System.Data.Common.DataTableMappingCollection();

        public IDbCommand UpdateCommand
        {
            get
            {
                return m_updatecmd;
            }
            set
            {
                m_updatecmd=value;
            }
        }

        public IDbCommand SelectCommand
        {
            get
            {
                return m_selectcmd;
            }
            set
            {
                m_selectcmd=value;
            }
        }

        public IDbCommand DeleteCommand
        {
            get
            {
                return m_deletecmd;
            }
            set
            {
                m_deletecmd=value;
            }
        }

        public IDbCommand InsertCommand
        {
            get
            {
                return m_insertcmd;
            }
            set
            {
                m_insertcmd=value;
            }
        }

        public int Fill(DataSet dataSet)
        {
            int rt=0;
            // GetSchemaTable steps through every row the reader has not yet returned, so the table
            // holds the query's rows with object-typed columns. The using block disposes the
            // reader once the table is built.
            using(IDataReader dr=SelectCommand.ExecuteReader())
            {
                DataTable schema=dr.GetSchemaTable();
                // The name follows the number of tables already in the set: an empty set gives
                // "Table", one existing table gives "Table1", and two give "Table2".
                if(dataSet.Tables.Count>0)
                {
                    schema.TableName="Table"+dataSet.Tables.Count;
                }
                else
                {
                    schema.TableName="Table";
                }
                // The returned count is the number of rows read from the database, not the number
                // of columns.
                rt=schema.Rows.Count;
                dataSet.Tables.Add(schema);
            }
            return rt;
        }

        public ITableMappingCollection TableMappings
        {
            get
            {
                return m_tablemappings;
            }   
        }

        public MissingSchemaAction MissingSchemaAction
        {
            get
            {
                return m_msa;
            }
            set
            {
                m_msa=value;
            }
        }

        public MissingMappingAction MissingMappingAction
        {
            get
            {
                return m_mma;
            }
            set
            {
                m_mma=value;
            }
        }

        public IDataParameter[] GetFillParameters()
        {
            // The cast works only when the select command's Parameters really is an ArrayList, as
            // SQLiteParameterCollection is. ToArray then copies the elements into a typed
            // IDataParameter array.
            ArrayList list = m_selectcmd.Parameters as ArrayList;
            return list.ToArray(typeof(IDataParameter)) as IDataParameter[];
        }

        public System.Data.DataTable[] FillSchema(System.Data.DataSet dataSet, System.Data.SchemaType schemaType)
        {
            using(SQLiteDataReader d=SelectCommand.ExecuteReader() as SQLiteDataReader)
            {
                // Only the columns of the filled table are kept, without its rows; schemaType is
                // not used.
                DataTable tbl=d.GetSchemaTable().Clone();
                dataSet.Tables.Add(tbl);
                return new DataTable[]{tbl};
            }

        }

        /// <summary>
        /// Writes every row that is not Unchanged, each through its command with only its own
        /// column values as parameters, and accepts it once written. The result is the total of
        /// the commands' affected-row counts, or 0 when nothing changed.
        /// </summary>
        public int Update(System.Data.DataSet dataSet)
        {
            int num=0;

            foreach(DataTable tbl in dataSet.Tables)
            {
                // A copy, because accepting a deleted row removes it from tbl.Rows.
                DataRow[] rows=new DataRow[tbl.Rows.Count];
                tbl.Rows.CopyTo(rows,0);
                foreach(DataRow row in rows)
                {
                    switch(row.RowState)
                    {
                        case DataRowState.Added:
                            // The collection is cleared for each row so that values from the
                            // previous row do not linger. Values are added in column ordinal
                            // order, so the command's placeholders must follow the table's column
                            // order. For example, columns (id, name) and an added row (3, "x")
                            // give parameters [3, "x"].
                            InsertCommand.Parameters.Clear();
                            foreach(DataColumn col in tbl.Columns)
                            {
                                InsertCommand.Parameters.Add(row.ItemArray[col.Ordinal]);
                            }
                            num+=InsertCommand.ExecuteNonQuery();
                            break;
                        case DataRowState.Deleted:
                            DeleteCommand.Parameters.Clear();
                            foreach(DataColumn col in tbl.Columns)
                            {
                                // A deleted row has no Current version and reading ItemArray on it
                                // throws, so the Original version of each column is read instead.
                                DeleteCommand.Parameters.Add(row[col,DataRowVersion.Original]);
                            }
                            num+=DeleteCommand.ExecuteNonQuery();
                            break;
                        case DataRowState.Modified:
                            UpdateCommand.Parameters.Clear();
                            foreach(DataColumn col in tbl.Columns)
                            {
                                // Only current values are passed. A WHERE clause in the update
                                // command therefore sees the new key values, not the ones the row
                                // was loaded with.
                                UpdateCommand.Parameters.Add( row.ItemArray[col.Ordinal]);
                            }
                            num+=UpdateCommand.ExecuteNonQuery();
                            break;
                        default:
                            // Unchanged and Detached rows skip AcceptChanges and add nothing to
                            // the count.
                            continue;
                    }
                    // AcceptChanges runs only after ExecuteNonQuery has returned. If a command
                    // throws, that row keeps its state, while rows handled before it are already
                    // accepted. Added and Modified rows become Unchanged, and Deleted rows leave
                    // the table.
                    row.AcceptChanges();
                }
            }
            return num;
        }
    }
}
