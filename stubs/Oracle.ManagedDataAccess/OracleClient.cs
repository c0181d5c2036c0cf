// Stand-in for Oracle's ODP.NET client (Oracle.ManagedDataAccess.Client). No Oracle server can be had
// here, so every statement is handed to PostgreSQL 15 (with orafce) through Npgsql, after the rewrites of
// OracleSql.cs. Only the classes and members the project calls, in ODP.NET's shapes, with the ODP.NET
// behaviour the jobs rely on: every command runs in the connection's open transaction, Close() rolls back
// what was not committed, a failed statement is undone alone, ArrayBindCount = N runs a statement once per
// array element, BindByName binds :name (a name may repeat) or else binds by position, '' is NULL, NUMBER
// columns come back as decimal, and database errors surface as OracleException.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// ODP.NET's OracleDbType has many more members, such as Blob, Clob and RefCursor; this stub
    /// has only these ten. Decimal, and any type without its own case in RowValue, binds as
    /// decimal.
    /// </summary>
    public enum OracleDbType { Char, NChar, Varchar2, NVarchar2, Double, Decimal, Int16, Int32, Int64, Date }

    // A DbConnection, as ODP.NET's is (callers cast it to DbConnection).
    public sealed class OracleConnection : DbConnection
    {
        internal NpgsqlConnection moConn;
        internal NpgsqlTransaction moTran;

        public OracleConnection(string tcConnectionstring)
        {
            moConn = new NpgsqlConnection(tcConnectionstring);
        }

        public override string ConnectionString
        {
            get { return moConn.ConnectionString; }
            set { moConn.ConnectionString = value; }
        }

        public override string Database => moConn.Database;
        public override string DataSource => moConn.DataSource;
        public override string ServerVersion => moConn.ServerVersion;

        public override ConnectionState State
        {
            get { return moConn.State == ConnectionState.Open ? ConnectionState.Open : ConnectionState.Closed; }
        }

        public override void ChangeDatabase(string tcDatabase)
        {
            moConn.ChangeDatabase(tcDatabase);
        }

        /// <summary>
        /// In ODP.NET, BeginTransaction called through a DbConnection reference returns an
        /// OracleTransaction; this stub throws, and only the OracleConnection.BeginTransaction
        /// below works.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel tnLevel)
        {
            throw new NotSupportedException("BeginTransaction() returns an OracleTransaction");
        }

        /// <summary>
        /// In ODP.NET this returns an OracleCommand; this stub throws, so a caller holding only a
        /// DbConnection cannot create commands through it.
        /// </summary>
        protected override DbCommand CreateDbCommand()
        {
            throw new NotSupportedException("CreateCommand() returns an OracleCommand");
        }

        // Each Open starts a new Oracle session: a new number in oracle.sessionid (userenv('sessionid')), under
        // which the session's rows of the global temporary tables are kept (db/schema.sql, oracle_temporary).
        public override void Open()
        {
            try
            {
                moConn.Open();
                new NpgsqlCommand("SELECT set_config('oracle.sessionid', nextval('oracle_session_seq')::text, false)", moConn).ExecuteNonQuery();
            }
            catch (NpgsqlException loException)
            {
                throw new OracleException(loException);
            }
        }

        public override void Close()
        {
            if (moTran != null && State == ConnectionState.Open)
            {
                moTran.Rollback();
            }
            moTran = null;
            moConn.Close();
        }

        protected override void Dispose(bool tlDisposing)
        {
            if (tlDisposing)
            {
                Close();
                moConn.Dispose();
            }
            base.Dispose(tlDisposing);
        }

        public new OracleCommand CreateCommand()
        {
            return new OracleCommand(null, this);
        }

        public new OracleTransaction BeginTransaction()
        {
            moTran = moConn.BeginTransaction();
            return new OracleTransaction(this);
        }
    }

    public sealed class OracleTransaction : IDisposable
    {
        private OracleConnection moConnection;

        internal OracleTransaction(OracleConnection toConnection)
        {
            moConnection = toConnection;
        }

        // As in ODP.NET, null once the transaction is committed or rolled back.
        public OracleConnection Connection
        {
            get { return moConnection.moTran != null ? moConnection : null; }
        }

        public void Commit()
        {
            moConnection.moTran.Commit();
            moConnection.moTran = null;
        }

        public void Rollback()
        {
            moConnection.moTran.Rollback();
            moConnection.moTran = null;
        }

        public void Dispose()
        {
            if (moConnection.moTran != null && moConnection.State == ConnectionState.Open)
            {
                Rollback();
            }
        }
    }

    /// <summary>
    /// ODP.NET's OracleException carries the ORA error code in Number and the error list in Errors.
    /// This one has neither, and its message is the PostgreSQL SQLSTATE and text rather than an
    /// ORA- message.
    /// </summary>
    public sealed class OracleException : DbException
    {
        internal OracleException(Exception toInner) : base(toInner is PostgresException loPg ? loPg.SqlState + ": " + loPg.MessageText : toInner.Message, toInner)
        {
        }
    }

    public sealed class OracleParameter : IDisposable
    {
        public OracleParameter(string tcName, OracleDbType tnType)
        {
            ParameterName = tcName;
            OracleDbType = tnType;
            mlTyped = true;
        }

        public OracleParameter(string tcName, OracleDbType tnType, int tnSize) : this(tcName, tnType)
        {
            Size = tnSize;
        }

        public OracleParameter(string tcName, OracleDbType tnType, object toValue, ParameterDirection tnDirection) : this(tcName, tnType)
        {
            Value = toValue;
            Direction = tnDirection;
        }

        public OracleParameter(string tcName, object toValue)
        {
            ParameterName = tcName;
            Value = toValue;
        }

        private bool mlTyped;
        public string ParameterName { get; set; }
        public OracleDbType OracleDbType { get; set; }
        public object Value { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public int Size { get; set; }

        public void Dispose()
        {
        }

        // The value bound for array row tnRow, converted as Oracle converts it to the declared type.
        internal object RowValue(int tnRow, bool tlArraybind)
        {
            object loValue = Value;
            if (tlArraybind && loValue is Array loArray && !(loValue is byte[]))
            {
                loValue = loArray.GetValue(tnRow);
            }
            if (loValue == null || loValue is DBNull || (loValue is string lcValue && lcValue.Length == 0))
            {
                return DBNull.Value;
            }
            if (!mlTyped)
            {
                return loValue;
            }
            switch (OracleDbType)
            {
                case OracleDbType.Char:
                case OracleDbType.NChar:
                case OracleDbType.Varchar2:
                case OracleDbType.NVarchar2:
                    return Convert.ToString(loValue, CultureInfo.InvariantCulture);
                case OracleDbType.Date:
                    return Convert.ToDateTime(loValue, CultureInfo.InvariantCulture);
                case OracleDbType.Double:
                    return Convert.ToDouble(loValue, CultureInfo.InvariantCulture);
                case OracleDbType.Int16:
                case OracleDbType.Int32:
                case OracleDbType.Int64:
                    return Convert.ToInt64(loValue, CultureInfo.InvariantCulture);
                default:
                    return Convert.ToDecimal(loValue, CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>
    /// This collection offers only Add, Clear and Count; unlike ODP.NET, parameters cannot be read
    /// back by name or index.
    /// </summary>
    public sealed class OracleParameterCollection
    {
        internal List<OracleParameter> maItems = new List<OracleParameter>();

        public OracleParameter Add(OracleParameter toParameter)
        {
            maItems.Add(toParameter);
            return toParameter;
        }

        public OracleParameter Add(string tcName, OracleDbType tnType)
        {
            return Add(new OracleParameter(tcName, tnType));
        }

        public OracleParameter Add(string tcName, object toValue)
        {
            return Add(new OracleParameter(tcName, toValue));
        }

        public void Clear()
        {
            maItems.Clear();
        }

        public int Count
        {
            get { return maItems.Count; }
        }
    }

    /// <summary>
    /// Only ExecuteNonQuery is offered; ODP.NET's ExecuteReader and ExecuteScalar are absent here,
    /// so queries can run only through OracleDataAdapter.Fill.
    /// </summary>
    public sealed class OracleCommand : IDisposable
    {
        public OracleCommand()
        {
        }

        public OracleCommand(string tcCommandtext, OracleConnection toConnection)
        {
            CommandText = tcCommandtext;
            Connection = toConnection;
        }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public OracleConnection Connection { get; set; }
        // As in ODP.NET, a command always runs in its connection's transaction; this changes nothing.
        public OracleTransaction Transaction { get; set; }
        public bool BindByName { get; set; }
        public int ArrayBindCount { get; set; }
        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        public int ExecuteNonQuery()
        {
            int lnRows = 0;
            Run(loCommand =>
            {
                lnRows += Math.Max(loCommand.ExecuteNonQuery(), 0);
                return 0;
            });
            return lnRows;
        }

        public void Dispose()
        {
        }

        // Runs the statement once, or once per array row, inside the connection's transaction (or one of its
        // own when an array is bound without one); a failed statement is rolled back alone, as Oracle does.
        internal void Run(Func<NpgsqlCommand, int> toRun)
        {
            bool llArraybind = ArrayBindCount > 0;
            int lnCount = llArraybind ? ArrayBindCount : 1;
            NpgsqlTransaction loTran = Connection.moTran;
            bool llOwntran = loTran == null && lnCount > 1;
            if (llOwntran)
            {
                loTran = Connection.moConn.BeginTransaction();
            }
            try
            {
                loTran?.Save("oracle_statement");
                for (int lnRow = 0; lnRow < lnCount; lnRow++)
                {
                    using (NpgsqlCommand loCommand = Build(lnRow, llArraybind))
                    {
                        loCommand.Transaction = loTran;
                        toRun(loCommand);
                    }
                }
                loTran?.Release("oracle_statement");
                if (llOwntran)
                {
                    loTran.Commit();
                }
            }
            catch (NpgsqlException loException)
            {
                if (llOwntran)
                {
                    loTran.Rollback();
                }
                else if (loTran != null)
                {
                    loTran.Rollback("oracle_statement");
                }
                throw new OracleException(loException);
            }
        }

        private NpgsqlCommand Build(int tnRow, bool tlArraybind)
        {
            NpgsqlCommand loCommand = new NpgsqlCommand();
            loCommand.Connection = Connection.moConn;
            List<OracleParameter> laParameters = Parameters.maItems;
            // Stored procedures are called by position with CALL, and every parameter is sent as
            // an input whatever its name, Direction or Size. Unlike ODP.NET, output parameters
            // never get values back.
            if (CommandType == CommandType.StoredProcedure)
            {
                List<string> laArgs = new List<string>();
                for (int i = 0; i < laParameters.Count; i++)
                {
                    laArgs.Add("$" + (i + 1));
                    loCommand.Parameters.Add(Npgsql(laParameters[i].RowValue(tnRow, tlArraybind)));
                }
                loCommand.CommandText = "CALL " + CommandText + "(" + string.Join(", ", laArgs) + ")";
                return loCommand;
            }
            bool llBlock = OracleSql.IsBlock(CommandText);
            int lnPosition = 0;
            string lcSql = OracleSql.ReplaceBinds(CommandText, lcName =>
            {
                OracleParameter loParameter = null;
                if (BindByName)
                {
                    loParameter = laParameters.Find(p => string.Equals(p.ParameterName.TrimStart(':'), lcName, StringComparison.OrdinalIgnoreCase));
                }
                else if (lnPosition < laParameters.Count)
                {
                    loParameter = laParameters[lnPosition];
                }
                lnPosition++;
                if (loParameter == null)
                {
                    throw new OracleException(new InvalidOperationException("ORA-01008: not all variables bound (" + lcName + ")"));
                }
                object loValue = loParameter.RowValue(tnRow, tlArraybind);
                if (llBlock)
                {
                    return OracleSql.Literal(loValue);
                }
                int lnIndex = laParameters.IndexOf(loParameter);
                while (loCommand.Parameters.Count <= lnIndex)
                {
                    loCommand.Parameters.Add(new NpgsqlParameter { Value = DBNull.Value, NpgsqlDbType = NpgsqlDbType.Unknown });
                }
                loCommand.Parameters[lnIndex] = Npgsql(loValue);
                return "$" + (lnIndex + 1);
            });
            loCommand.CommandText = OracleSql.ToPostgres(lcSql);
            return loCommand;
        }

        // Text goes untyped, so PostgreSQL gives it the type its place needs, as Oracle converts implicitly.
        private static NpgsqlParameter Npgsql(object toValue)
        {
            NpgsqlParameter loParameter = new NpgsqlParameter { Value = toValue };
            if (toValue is string || toValue is DBNull)
            {
                loParameter.NpgsqlDbType = NpgsqlDbType.Unknown;
            }
            return loParameter;
        }
    }

    /// <summary>
    /// Unlike ODP.NET's adapter, this one offers only Fill(DataTable): there is no Fill(DataSet),
    /// no Update, and no insert, update or delete commands.
    /// </summary>
    public sealed class OracleDataAdapter : IDisposable
    {
        public OracleDataAdapter(string tcSelect, OracleConnection toConnection) : this(new OracleCommand(tcSelect, toConnection))
        {
        }

        public OracleDataAdapter(OracleCommand toCommand)
        {
            SelectCommand = toCommand;
        }

        public OracleCommand SelectCommand { get; set; }

        // Adds the rows to the table (columns it lacks are added, a repeated name gets 1, 2...), as Fill does.
        public int Fill(DataTable toTable)
        {
            int lnRows = 0;
            SelectCommand.Run(loCommand =>
            {
                using (NpgsqlDataReader loReader = loCommand.ExecuteReader())
                {
                    DataColumn[] laColumns = new DataColumn[loReader.FieldCount];
                    HashSet<string> laNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < loReader.FieldCount; i++)
                    {
                        string lcName = loReader.GetName(i);
                        for (int lnSuffix = 1; !laNames.Add(lcName); lnSuffix++)
                        {
                            lcName = loReader.GetName(i) + lnSuffix;
                        }
                        Type loType = loReader.GetFieldType(i);
                        if (loType == typeof(short) || loType == typeof(int) || loType == typeof(long) || loType == typeof(double) || loType == typeof(float))
                        {
                            loType = typeof(decimal);
                        }
                        else if (loType == typeof(DateOnly))
                        {
                            loType = typeof(DateTime);
                        }
                        laColumns[i] = toTable.Columns.Contains(lcName) ? toTable.Columns[lcName] : toTable.Columns.Add(lcName, loType);
                    }
                    toTable.BeginLoadData();
                    while (loReader.Read())
                    {
                        object[] laValues = new object[toTable.Columns.Count];
                        for (int i = 0; i < laColumns.Length; i++)
                        {
                            object loValue = loReader.IsDBNull(i) ? DBNull.Value : laColumns[i].DataType == typeof(DateTime) ? loReader.GetDateTime(i) : loReader.GetValue(i);
                            laValues[laColumns[i].Ordinal] = loValue is string lcValue && lcValue.Length == 0 ? DBNull.Value : loValue;
                        }
                        toTable.LoadDataRow(laValues, true);
                        lnRows++;
                    }
                    toTable.EndLoadData();
                }
                return 0;
            });
            return lnRows;
        }

        public void Dispose()
        {
        }
    }
}
