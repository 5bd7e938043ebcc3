/*
 * Wraps a single SQLite database file for the whole service and exposes query, scalar, non-query,
 * batch and bulk-insert helpers. The shared instance resolves the file path once and copies an
 * empty template database into place if the file is absent. Every helper either borrows the
 * connection of a caller's transaction and leaves it open, or opens its own pooled connection and
 * closes it when done. Writing methods serialize on one lock object, while the read helpers run
 * without it. Opening failures are logged and reported as a null connection, which callers turn
 * into an early return or a default result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace AlreVik.Service
{
    public class DbService
    {
        private readonly string DbName = "AlreVik.Win.App.dat";

        private readonly string EmptyDbName = "AlreVik.Win.App0.dat";

        /// <summary>
        /// Lock for the write paths (ExecuteSQL, ExecuteSQLBat, InsertIdentityRows). Monitor locks
        /// are re-entrant, so the batch method can call ExecuteSQL while already holding it.
        /// </summary>
        private object syncObj = new object();

        /// <summary>
        /// Prefix for the parameter names that GetInsertCommandString and InsertIdentityRows must
        /// agree on.
        /// </summary>
        private const string ParameterToken = "@";

        /// <summary>
        /// Backticks around column names let column names that clash with SQL keywords appear in
        /// generated INSERT statements.
        /// </summary>
        private const string ColumnTokenLeft = "`";

        private const string ColumnTokenRight = "`";

        private static DbService instance;

        private string databaseFilePath;

        /// <summary>
        /// Sets the path once; the DatabaseFilePath setter may also create the file.
        /// </summary>
        private DbService()
        {
            DatabaseFilePath = Path.Combine(ProfileService.Instance.DataDir, DbName);
        }
        /// <summary>
        /// 数据文件的绝对路径
        /// </summary>
        private string DatabaseFilePath
        {
            get { return databaseFilePath; }
            // Only the first assignment has any effect. A value not starting with BinDir is
            // combined with BinDir, and if that value is already rooted, Path.Combine returns it
            // unchanged.
            set
            {
                if (string.IsNullOrEmpty(databaseFilePath))
                {
                    if (!value.StartsWith(ProfileService.Instance.BinDir))
                    {
                        databaseFilePath = Path.Combine(ProfileService.Instance.BinDir, value);
                    }
                    else
                    {
                        databaseFilePath = value;
                    }
                    // The connection builder sets FailIfMissing, so the file must exist before any
                    // connection opens; copying the empty template here provides it.
                    if (!File.Exists(databaseFilePath))
                    {
                        File.Copy(Path.Combine(ProfileService.Instance.DataDir, EmptyDbName), databaseFilePath, true);

                    }
                }
            }
        }
        private SQLiteConnectionStringBuilder _connBuilder;
        /// <summary>
        /// Built lazily from databaseFilePath, so the path must already be set; the constructor
        /// ensures this before the instance is returned.
        /// </summary>
        private SQLiteConnectionStringBuilder GetConnBuilder
        {
            get
            {
                if (this._connBuilder == null)
                {
                    _connBuilder = new SQLiteConnectionStringBuilder();
                    _connBuilder.DataSource = this.databaseFilePath;
                    _connBuilder.Version = 3;
                    _connBuilder.Pooling = true;
                    _connBuilder.FailIfMissing = true;
                    _connBuilder.SyncMode = SynchronizationModes.Normal;
                }
                return _connBuilder;
            }
        }

        /// <summary>
        /// Returns an open connection, or null after logging when creation or opening fails. A
        /// connection that was created but failed to open is also returned, in a non-open state.
        /// </summary>
        public SQLiteConnection ConnectDB()
        {
            SQLiteConnection connection = null;
            try
            {
                connection = new SQLiteConnection(GetConnBuilder.ConnectionString);
                connection.Open();
            }
            catch (System.Exception ex)
            {
                FileService.WriteLog(ex.Message + "\r\n" + ex.StackTrace);
            }
            return connection;
        }

        /// <summary>
        /// 获取数据表
        /// </summary>
        public DataSet GetDataTable(string dataTableName)
        {
            string sql = string.Format("select * from {0}", dataTableName);
            DataSet dataSet = new DataSet();
            this.GetDataTable(dataSet, dataTableName, sql, null);
            return dataSet;
        }

        /// <summary>
        /// 获取数据表
        /// </summary>
        public void GetDataTable(DataSet dataSet, string dataTableName)
        {
            string sql = string.Format("select * from {0}", dataTableName);
            this.GetDataTable(dataSet, dataTableName, sql, null);
        }

        public void GetDataTable(DataSet dataSet, string dataTableName, string sql)
        {
            this.GetDataTable(dataSet, dataTableName, sql, null);
        }

        /// <summary>
        /// Fills dataSet[dataTableName] with the rows of sql. With a transaction, its connection is
        /// used and left open; otherwise a fresh connection is opened and closed in finally, and a
        /// failed open returns with the DataSet unchanged.
        /// </summary>
        public void GetDataTable(DataSet dataSet, string dataTableName, string sql, SQLiteTransaction transaction, params SQLiteParameter[] parameterArray)
        {
            SQLiteConnection connection = null;
            if (transaction != null)
            {
                connection = transaction.Connection;
            }
            else
            {
                connection = this.ConnectDB();
                if (connection == null)
                {
                    return;
                }
            }
            try
            {
                using (SQLiteDataAdapter sqliteDataAdapter = new SQLiteDataAdapter(sql, connection))
                {
                    // AddWithKey is set only when the table is new, so the first Fill creates
                    // columns with primary-key information and later fills reuse that schema.
                    if (!dataSet.Tables.Contains(dataTableName))
                    {
                        sqliteDataAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                    }
                    sqliteDataAdapter.SelectCommand.Parameters.AddRange(parameterArray);
                    sqliteDataAdapter.Fill(dataSet, dataTableName);
                }
            }
            finally
            {
                if (transaction == null && connection.State != ConnectionState.Closed)
                {
                    connection.Close();
                }
            }
        }

        public object GetOneItemFromSql(string sql)
        {
            return GetOneItemFromSql(sql, (SQLiteTransaction)null);
        }

        /// <summary>
        /// Runs a parameterized scalar query on its own connection and returns DBNull.Value if no
        /// connection could be opened.
        /// </summary>
        public object GetOneItemFromSql(string sql, SQLiteParameter[] parameterArray)
        {
            SQLiteConnection connection = this.ConnectDB();
            if (connection == null)
            {
                return DBNull.Value;
            }
            try
            {
                SQLiteCommand dbCommand = new SQLiteCommand(sql, connection);
                dbCommand.Parameters.AddRange(parameterArray);
                return dbCommand.ExecuteScalar();
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// With a transaction, the transaction's connection is used and left open; otherwise a new
        /// connection is closed afterwards. DBNull.Value signals a failed open, while ExecuteScalar
        /// itself returns null when the query yields no rows.
        /// </summary>
        public object GetOneItemFromSql(string sql, SQLiteTransaction transaction)
        {
            SQLiteConnection connection = null;
            if (transaction != null)
            {
                connection = transaction.Connection;
            }
            else
            {
                connection = this.ConnectDB();
                if (connection == null)
                {
                    return DBNull.Value;
                }
            }
            object objResult;
            try
            {
                // A borrowed connection may have been closed by its owner, so it is reopened
                // before use.
                bool hasConnection = connection.State != System.Data.ConnectionState.Closed;
                if (!hasConnection) connection.Open();
                SQLiteCommand dbCommand = new SQLiteCommand(sql, connection);
                objResult = dbCommand.ExecuteScalar();
            }
            finally
            {
                if (transaction == null && connection.State != ConnectionState.Closed)
                {
                    connection.Close();
                }
            }
            return objResult;
        }

        public int ExecuteSQL(string sql)
        {
            return ExecuteSQL(sql, (SQLiteTransaction)null);
        }

        public int ExecuteSQL(string sql, SQLiteParameter[] parameterArray)
        {
            return ExecuteSQL(sql, parameterArray, null);
        }

        /// <summary>
        /// Returns the affected-row count, or 0 when no connection could be opened, so a failed
        /// open cannot be told apart from a statement that changed nothing.
        /// </summary>
        public int ExecuteSQL(string sql, SQLiteTransaction transaction)
        {
            lock (syncObj)
            {
                int result = default(int);
                SQLiteConnection connection = null;
                if (transaction != null)
                {
                    connection = transaction.Connection;
                }
                else
                {
                    connection = this.ConnectDB();
                    if (connection == null)
                    {
                        return result;
                    }
                }
                try
                {
                    SQLiteCommand dbCommand = new SQLiteCommand(sql, connection);
                    result = dbCommand.ExecuteNonQuery();
                }
                finally
                {
                    if (transaction == null && connection.State != ConnectionState.Closed)
                    {
                        connection.Close();
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Same as the overload above, but with bound parameters; a null parameterArray reaches
        /// AddRange unchanged.
        /// </summary>
        public int ExecuteSQL(string sql, SQLiteParameter[] parameterArray, SQLiteTransaction transaction)
        {
            lock (syncObj)
            {
                int result = default(int);
                SQLiteConnection connection = null;
                if (transaction != null)
                {
                    connection = transaction.Connection;
                }
                else
                {
                    connection = this.ConnectDB();
                    if (connection == null)
                    {
                        return result;
                    }
                }
                try
                {
                    SQLiteCommand dbCommand = new SQLiteCommand(sql, connection);
                    dbCommand.Parameters.AddRange(parameterArray);
                    result = dbCommand.ExecuteNonQuery();
                }
                finally
                {
                    if (transaction == null && connection.State != ConnectionState.Closed)
                    {
                        connection.Close();
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// 同时执行多条sql
        /// </summary>
        /// <param name="sqlList"></param>
        /// <param name="dictionaryParameterArray"></param>
        public void ExecuteSQLBat(List<string> sqlList, Dictionary<int, SQLiteParameter[]> dictionaryParameterArray)
        {
            // A null or empty list returns at once, and so does a failed connect, without any
            // signal to the caller.
            if (sqlList == null || sqlList.Count <= 0) return;
            lock (syncObj)
            {
                SQLiteConnection connection = null;
                SQLiteTransaction transaction = null;
                try
                {
                    connection = ConnectDB();
                    if (connection == null) { return; }
                    if (sqlList.Count > 1)
                    {
                        transaction = connection.BeginTransaction();
                    }
                    for (int i = 0; i < sqlList.Count; i++)
                    {
                        string sqlStr = sqlList[i];
                        SQLiteCommand dbCommand = new SQLiteCommand(sqlStr, connection);
                        dbCommand.Parameters.AddRange(dictionaryParameterArray[i]);
                        dbCommand.ExecuteNonQuery();
                    }
                    if (transaction != null)
                    {
                        transaction.Commit();
                    }
                }
                catch (System.Exception ex)
                {
                    if (transaction != null)
                    {
                        transaction.Rollback();
                    }
                    throw ex;
                }
                finally
                {
                    if (connection != null && connection.State != ConnectionState.Closed)
                    {
                        connection.Close();
                    }
                }
            }
        }
        /// <summary>
        /// 同时执行多条sql
        /// </summary>
        /// <param name="sqlList"></param>
        public void ExecuteSQLBat(List<string> sqlList)
        {
            if (sqlList == null || sqlList.Count <= 0) return;
            lock (syncObj)
            {
                SQLiteConnection connection = null;
                SQLiteTransaction transaction = null;
                try
                {
                    connection = ConnectDB();
                    if (connection == null) { return; }
                    // For exactly one statement the transaction stays null, so ExecuteSQL opens
                    // its own second connection and the one opened here goes unused before being
                    // closed.
                    if (sqlList.Count > 1)
                    {
                        transaction = connection.BeginTransaction();
                    }
                    for (int i = 0; i < sqlList.Count; i++)
                    {
                        string sqlStr = sqlList[i];
                        ExecuteSQL(sqlStr, transaction);
                    }
                    if (transaction != null)
                    {
                        transaction.Commit();
                    }
                }
                catch (System.Exception ex)
                {
                    if (transaction != null)
                    {
                        transaction.Rollback();
                    }
                    throw ex;
                }
                finally
                {
                    if (connection != null && connection.State != ConnectionState.Closed)
                    {
                        connection.Close();
                    }
                }
            }
        }

        public int InsertIdentityRows(DataTable dataTable, DataRow[] dataRows, string[] columns)
        {
            return InsertIdentityRows(dataTable, dataRows, columns, null);
        }
        /// <summary>
        /// Inserts each row's values for the given columns with one reused command and returns
        /// last_insert_rowid(), the rowid of the last row inserted on that connection, or 0 if no
        /// connection opened.
        /// </summary>
        public int InsertIdentityRows(DataTable dataTable, DataRow[] dataRows, string[] columns, SQLiteTransaction transaction)
        {
            int result = 0;
            lock (syncObj)
            {
                SQLiteConnection connection = null;
                if (transaction != null)
                {
                    connection = transaction.Connection;
                }
                else
                {
                    connection = this.ConnectDB();
                    if (connection == null)
                    {
                        return result;
                    }
                }
                try
                {
                    string commandString = GetInsertCommandString(dataTable.TableName, columns);
                    SQLiteCommand dbCommand = new SQLiteCommand(commandString, connection, transaction);

                    foreach (DataRow row in dataRows)
                    {
                        // The same command is reused for each row, so parameters from the previous
                        // row are cleared before binding the current one.
                        dbCommand.Parameters.Clear();
                        foreach (string columnName in columns)
                        {
                            // Each column's CLR type picks the DbType through GetDbType, and the
                            // column must exist in dataTable or the lookup fails.
                            AddInParameter(dbCommand, ParameterToken + columnName, GetDbType(dataTable.Columns[columnName].DataType), row[columnName]);
                        }
                        dbCommand.ExecuteNonQuery();
                    }

                    // Runs on the same connection as the inserts, since last_insert_rowid() is
                    // tracked per connection.
                    dbCommand.CommandText = "SELECT last_insert_rowid()";
                    result = Convert.ToInt32(dbCommand.ExecuteScalar());
                }
                finally
                {
                    if (transaction == null && connection.State != ConnectionState.Closed)
                    {
                        connection.Close();
                    }
                }
                return result;
            }
        }

        private string GetInsertCommandString(string tableName, string[] columns)
        {
            if ((columns == null) || (columns.Length == 0))
            {
                return string.Empty;
            }

            // Build Insert command 
            // Insert into TABLENAME (...) values (...)
            string insertCommand = "INSERT INTO " + tableName + "(";
            for (int i = 0; i < columns.Length; i++)
            {
                insertCommand = insertCommand + ColumnTokenLeft + columns[i] + ColumnTokenRight;
                if (i < columns.Length - 1)
                {
                    insertCommand += ", ";
                }
            }
            insertCommand += ") VALUES(";

            for (int i = 0; i < columns.Length; i++)
            {
                insertCommand += ParameterToken;
                insertCommand += columns[i];
                if (i < columns.Length - 1)
                {
                    insertCommand = insertCommand + ", ";
                }
            }
            insertCommand += ")";
            return insertCommand;
        }

        private int AddInParameter(SQLiteCommand command, string name, DbType dbType, object value)
        {
            return AddParameter(command, name, dbType, 0, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Default, value);
        }

        /// <summary>
        /// Binds the parameter to a source column and row version instead of a value, the form a
        /// data adapter uses when it reads values from rows.
        /// </summary>
        private void AddInParameter(SQLiteCommand command, string name, DbType dbType, string sourceColumn, DataRowVersion sourceVersion)
        {
            AddParameter(command, name, dbType, 0, ParameterDirection.Input, true, 0, 0, sourceColumn, sourceVersion, null);
        }

        private int AddParameter(SQLiteCommand command, string name, DbType dbType, int size, ParameterDirection direction, bool nullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value)
        {
            SQLiteParameter parameter = CreateParameter(command, name, dbType, size, direction, nullable, precision, scale, sourceColumn, sourceVersion, value);
            return command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Creates the parameter through the command's own factory and copies every attribute onto
        /// it.
        /// </summary>
        private SQLiteParameter CreateParameter(SQLiteCommand command, string name, DbType type, int size, ParameterDirection direction, bool nullable,
                                     byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value)
        {
            SQLiteParameter param = command.CreateParameter();

            param.ParameterName = name;
            // DateTime is sent as DbType.Date, while Int32 and all other types pass through
            // unchanged.
            if (type == DbType.DateTime)
            {
                param.DbType = DbType.Date;
            }
            else if (type == DbType.Int32)
            {
                param.DbType = DbType.Int32;
            }
            else
            {
                param.DbType = type;
            }
            param.Size = size;
            param.Direction = direction;
            param.IsNullable = nullable;
            param.SourceColumn = sourceColumn;
            param.SourceVersion = sourceVersion;
            // A null value is stored as DBNull.Value, which ADO.NET needs in order to write SQL
            // NULL.
            param.Value = value == null ? DBNull.Value : value;

            return param;
        }

        /// <summary>
        /// Maps a column's CLR type to a DbType. Types not listed fall back to String, for example
        /// bool or long map to DbType.String.
        /// </summary>
        public static DbType GetDbType(Type type)
        {
            DbType dbType = DbType.String;
            if (type == typeof(int))
            {
                dbType = DbType.Int32;
            }
            else if (type == typeof(Int16))
            {
                dbType = DbType.Int16;
            }
            else if (type == typeof(decimal))
            {
                dbType = DbType.Decimal;
            }
            else if (type == typeof(DateTime))
            {
                dbType = DbType.DateTime;
            }
            else if (type == typeof(byte[]))
            {
                dbType = DbType.Binary;
            }
            else if (type == typeof(Double))
            {
                dbType = DbType.Double;
            }

            return dbType;
        }

        public void DiaconnectDB()
        {
        }

        #region 初始化DB实例
        /// <summary>
        /// Created on the first read; the constructor resolves the path and may copy the template
        /// database at that moment.
        /// </summary>
        public static DbService Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DbService();
                }
                return instance;
            }
        }
        #endregion
    }
}
