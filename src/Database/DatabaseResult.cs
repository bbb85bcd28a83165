/*
 * Holds what a database command returned: a success or handled-error classification, output
 * variables, a result DataSet and any exception, all marked for data-contract serialization.
 * Assigning ResultSet renames its tables when the first table is a single-column directory of
 * names. TimeStamp and the HasRows, UniqueRow and Rows helpers read from these members, and
 * Dispose releases the DataSet.
 */
using System;
using System.Collections;
using System.Data;
using System.Runtime.Serialization;

namespace Infrastructure.Core.Database
{
    /// <summary>
    /// The data returned from a database command.
    /// </summary>
    [DataContract]
    public class DatabaseResult : IDataBaseResult, IDisposable
    {
        /// <summary>
        /// Filled by DatabaseCommand.ReadOutputVariables; set to null by Dispose, after which
        /// TimeStamp falls back to the current time.
        /// </summary>
        private Hashtable myOutputVariables;

        // True if Dispose has been called
        private Boolean disposed = false;

        private Exception myException;
        private eDatabaseResultType myDatabaseResultType;
        private DataSet myResultSet;

        /// <summary>
        /// Constructor.
        /// </summary>
        public DatabaseResult()
        {
            myOutputVariables = new Hashtable();
        }

        [DataMember]
        public eDatabaseResultType DatabaseResultType
        {
            get { return myDatabaseResultType; }
            set { myDatabaseResultType = value; }
        }

        [DataMember]
        public Hashtable OutputVariables
        {
            get { return myOutputVariables; }
            set { myOutputVariables = value; }
        }

        [DataMember]
        public DataSet ResultSet
        {
            get { return myResultSet; }
            set
            {
                myResultSet = value;
                // Renaming runs on every assignment, so the names are always derived from the
                // DataSet just set.
                AssignTableNames();
            }
        }

        [DataMember]
        public Exception Exception
        {
            get { return myException; }
            set { myException = value; }
        }

        public DateTime TimeStamp
        {
            get
            {
                if (myOutputVariables == null)
                    return DateTime.Now;
                // The key keeps its @ prefix, matching the stored parameter name; a missing or
                // null entry yields the current local time.
                if (myOutputVariables["@TimeStamp"] != null)
                    return (DateTime)myOutputVariables["@TimeStamp"];
                return DateTime.Now;
            }
        }

        public bool HasRows(string tableName)
        {
            // IndexOf returns -1 for an unknown name, so an absent table reports false rather than
            // throwing.
            return myResultSet != null && myResultSet.Tables.Count > 0 && 
                   myResultSet.Tables.IndexOf(tableName) >= 0 && myResultSet.Tables[tableName].Rows.Count > 0;
        }

        public bool HasRows(byte tableIndex)
        {
            // With two tables, index 1 is checked for rows while index 2 returns false.
            return myResultSet != null && myResultSet.Tables.Count > tableIndex &&
                   myResultSet.Tables[tableIndex].Rows.Count > 0;
        }

        private void AssignTableNames()
        {
            if (myResultSet == null) return;
            if (myResultSet.Tables.Count == 0) return;

            //the first table contains the names of the tables...so just rename everything.
            if (myResultSet.Tables.Count > 1)
                AssignMappingTableNames(myResultSet.Tables[0]);
        }

        private void AssignMappingTableNames(DataTable names)
        {
            if (names.Columns.Count > 1) return;
            // The directory must be a single column whose name is "tablename" in any letter case.
            if (names.Columns[0].ColumnName.ToLower() != "tablename") return;

            for (int i = 0; i < names.Rows.Count; ++i)
            {
                // Row i names table i + 1: with rows "Orders" and "Lines" over three tables,
                // tables 1 and 2 become Orders and Lines; surplus rows are ignored.
                if (myResultSet.Tables.Count > i + 1)
                    myResultSet.Tables[i + 1].TableName = names.Rows[i]["TableName"].ToString();
            }
        }

        public DataRow UniqueRow()
        {
            // Precondition: ResultSet is set and its first table has a row; HasRows(0) tests
            // exactly this.
            return ResultSet.Tables[0].Rows[0];
        }

        public DataRowCollection Rows()
        {
            return ResultSet.Tables[0].Rows;
        }

        #region Public Methods

        /// <summary>
        /// Disposes resources used by this class.
        /// </summary>
        public void Dispose()
        {
            // The flag makes a second Dispose call a no-op.
            if (!disposed)
            {
                if (myResultSet != null)
                    myResultSet.Dispose();
                myOutputVariables = null;
                disposed = true;
            }
        }

        #endregion
    }
}
