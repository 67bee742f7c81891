/*
 * Profiles the queries run against one SQL Server database through a server-side Extended Events
 * session that writes post-execution showplan events to files, then reads those files back and
 * turns each event into a query statement record. Calls must come in order: StartSession, then
 * StopSession, then AnalyzeSession, which reads the stopwatch that StartSession creates. Events
 * are loaded through a connection-scoped temp table, scanned as plain text into key/value pairs,
 * and cut down to the executed statement using the tsql_stack offsets. Each statement is then
 * matched against the tables and columns of the given DatabaseWpfEntity and grouped by a SHA-256
 * hash of its text.
 */
using SharedComponents.Common.Helpers;
using SharedComponents.DataContainers.SqlContainers;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace DataLoaders.Sql
{
    public class SqlProfiler
    {
        /// <summary>
        /// Fixed session and temp table names; starting a session drops any existing session of the
        /// same name on the server, so only one of these sessions can run per server at a time.
        /// </summary>
        private const string PROFILER_SESSION_NAME = "DatageneratorProfilingSession";
        private const string PROFILER_TEMP_TABLE = "DatageneratorProfilingTempTable";
        /// <summary>
        /// Tag fragments matched as literal text by the scanner in GetValuesFromTraceData, so the
        /// event XML must contain them in exactly this spelling and quoting.
        /// </summary>
        private const string DATA_TAG = "<data name=\"";
        private const string DATA_CLOSING_TAG = "</data>";
        private const string ACTION_TAG = "<action name=\"";
        private const string ACTION_CLOSING_TAG = "</action>";
        private const string EMPTY_VALUE_TAG = "<value />";
        private const string VALUE_TAG = "<value>";
        private const string VALUE_CLOSING_TAG = "</value>";
        private const string TEXT_TAG = "<text>";
        private const string TEXT_CLOSING_TAG = "</text>";
        private const string TIMESTAMP_ATTR = "timestamp=\"";
        /// <summary>
        /// Statements of this many characters or more are shortened to this length plus " ..." for
        /// the header.
        /// </summary>
        private const int SQL_TEXT_HEADER_LENGTH = 100;

        /// <summary>
        /// Created and started in StartSession, stopped when starting or stopping the session
        /// fails, and read by AnalyzeSession for the result duration.
        /// </summary>
        private Stopwatch _sessionClock;
        private readonly ProfilerOptionsWpfEntity _options;

        public SqlProfiler(ProfilerOptionsWpfEntity options)
        {
            this._options = options;
        }

        /// <summary>
        /// Clears the trace directory, looks up the target database id used in the event filter,
        /// recreates the directory and runs the session script; on any failure the clock is stopped
        /// and the exception is rethrown.
        /// </summary>
        public void StartSession()
        {

            _sessionClock = new Stopwatch();
            _sessionClock.Start();
            try
            {
                // Removing leftover trace files first keeps the wildcard read in CreateTempTable
                // from picking up events of an earlier run.
                DeleteDirectoryFromSqlServer();
                var databaseId = DataLoader.GetDatabaseId(_options.ConnectionString);
                var cmdText = GetStartSessionQuery(databaseId);
                using (var dataAccesssLayer = new ExecutionDal(_options.ConnectionString))
                {
                    // The directory is created before the session starts because the event_file
                    // target writes into it as soon as the session is running.
                    dataAccesssLayer.CreateDirectory(_options.TracesPath);
                    dataAccesssLayer.ExecuteNoResultQuery(cmdText);
                }
            }
            catch (Exception)
            {
                _sessionClock.Stop();
                throw;
            }


        }

        /// <summary>
        /// Stops and drops the session; the trace files stay on disk so AnalyzeSession can still
        /// read them.
        /// </summary>
        public void StopSession()
        {
            try
            {
                var cmdText = GetStopSessionQuery();
                using (var dataAccesssLayer = new ExecutionDal(_options.ConnectionString))
                {
                    dataAccesssLayer.ExecuteNoResultQuery(cmdText);
                }
            }
            catch (Exception)
            {
                _sessionClock.Stop();
                throw;
            }

        }

        /// <summary>
        /// Duration is the time elapsed on the clock when this method reads it.
        /// </summary>
        public ProfilingResultWpfEntity AnalyzeSession(DatabaseWpfEntity db)
        {
            ProfilingResultWpfEntity result = new ProfilingResultWpfEntity();
            result.Duration = _sessionClock.Elapsed;
            Dictionary<string, int> queryGroups = new Dictionary<string, int>();

            // Trace records are read fully into memory before the directory is deleted, so the
            // deletion can run on a background task that is not awaited.
            List<string> traces = this.GetTraceRecords();
            Task.Run(() =>
            {
                DeleteDirectoryFromSqlServer();
            });
            result.AllQueries = this.GetQueriesDataFromTrace(traces);

            // FillQueryTablesAndColumns must run before FillQueryGroupInformations, because the
            // hash depends on the matched Tables and on NotAnalyzedCompletly; the shared
            // queryGroups dictionary numbers groups across all statements.
            foreach (ProfilingQueryStatementWpfEntity queryStatementData in result.AllQueries)
            {
                var queryAnalyzeer = new SqlQueryPlanXmlAnalyzer(queryStatementData.Plan);
                queryStatementData.TablesFoundByAnalyzer = queryAnalyzeer.GetTables().Values.ToList();
                FillQueryTablesAndColumns(db, queryStatementData);
                FillQueryGroupInformations(queryGroups, queryStatementData);
                // The plan XML is no longer needed once the analyzer has read it, so it is dropped
                // to free memory.
                queryStatementData.Plan = null;
            }
            result.GruppedQueries = GetGruppedQueries(result);
            result.NumberOfNotAnalyzedCompletly = result.AllQueries.Count(x => x.NotAnalyzedCompletly);
            result.NumberOfQueryStatements = result.AllQueries.Count;
            result.NumberOfQueryGroups = GetNumberOfQueryGroups(result);
            result.NumberOfUniqueTables = GetNumberOfUniqueTables(result);

            return result;
        }

        /// <summary>
        /// Counts distinct analyzer table names across only the fully analyzed statements.
        /// </summary>
        private int GetNumberOfUniqueTables(ProfilingResultWpfEntity result)
        {
            return result.AllQueries.Where(x => !x.NotAnalyzedCompletly)
                .SelectMany(x => x.TablesFoundByAnalyzer).Select(x => x.FullName).Distinct().Count();
        }

        /// <summary>
        /// Group numbers are assigned from 1 upward, so the Key &gt; 0 filter keeps only statements
        /// that received a group; each group starts checked.
        /// </summary>
        private ObservableCollection<ProfilingGrouppedQueryWpfEntity> GetGruppedQueries(ProfilingResultWpfEntity result)
        {
            List<ProfilingGrouppedQueryWpfEntity> groups = result.AllQueries.GroupBy(x => x.QueryGroup).Where(g => g.Key > 0)
                .Select(g => new ProfilingGrouppedQueryWpfEntity() { IsChecked = true, QueryStatements = g.ToList() }).ToList();
            foreach (ProfilingGrouppedQueryWpfEntity group in groups)
            {
                group.Tables = GetGrouppedTablesFromQueryStatements(group);
            }
            return new ObservableCollection<ProfilingGrouppedQueryWpfEntity>(groups);
        }

        /// <summary>
        /// Merges the table dictionaries of a group's statements; the first statement that contains
        /// a table key supplies its entry, so that table's column usage flags come from that
        /// statement.
        /// </summary>
        private Dictionary<string, ProfilingTableWpfEntity> GetGrouppedTablesFromQueryStatements(ProfilingGrouppedQueryWpfEntity group)
        {
            if (group.QueryStatements == null)
                return null;

            var tables = new Dictionary<string, ProfilingTableWpfEntity>();
            foreach (var query in group.QueryStatements)
            {
                foreach (var table in query.Tables)
                {
                    if (!tables.ContainsKey(table.Key))
                    {
                        tables.Add(table.Key, table.Value);
                    }
                }
            }
            return tables;
        }

        /// <summary>
        /// Each distinct non-null hash receives exactly one group number in
        /// FillQueryGroupInformations, so this count matches the number of groups.
        /// </summary>
        private int GetNumberOfQueryGroups(ProfilingResultWpfEntity result)
        {
            return result.AllQueries.Where(x => x.QueryHash != null).Select(x => x.QueryHash).Distinct().Count();
        }

        /// <summary>
        /// Tables from the plan that are missing in the database, and columns missing from a
        /// matched table, mark the statement as not analyzed completely; matched tables are added
        /// under their own FullName, without the database prefix.
        /// </summary>
        private void FillQueryTablesAndColumns(DatabaseWpfEntity db, ProfilingQueryStatementWpfEntity queryData)
        {
            // The plan analyzer names tables with the database in front, so database tables are
            // re-keyed to match; a database named Shop with a table whose FullName is
            // [dbo].[Orders] gives the key [Shop].[dbo].[Orders].
            var dbTablesWithFullName = GetTablesWithDbInFullName(db);

            foreach (var analyzerTable in queryData.TablesFoundByAnalyzer)
            {
                if (!dbTablesWithFullName.ContainsKey(analyzerTable.FullName))
                {
                    queryData.NotAnalyzedCompletly = true;
                    analyzerTable.NotFoundInCurrentDb = true;
                    continue;
                }
                // Each statement gets a fresh profiling table, so column usage flags are set per
                // statement.
                var profilingTable = GetProfillingTable(dbTablesWithFullName[analyzerTable.FullName]);
                queryData.Tables.Add(profilingTable.Table.FullName, profilingTable);

                foreach (var column in analyzerTable.Columns)
                {
                    if (!dbTablesWithFullName[analyzerTable.FullName].Columns.ContainsKey(column.Column))
                    {
                        queryData.NotAnalyzedCompletly = true;
                        continue;
                    }
                    profilingTable.Columns[column.Column].IsUsedByQuery = true;
                }
            }
        }

        private Dictionary<string, TableWpfEntity> GetTablesWithDbInFullName(DatabaseWpfEntity db)
        {
            Dictionary<string, TableWpfEntity> dbTablesWithFullName = new Dictionary<string, TableWpfEntity>(db.Tables.Count);
            foreach (TableWpfEntity table in db.Tables.Values)
            {
                string fullName = $"[{db.Name}].{table.FullName}";
                dbTablesWithFullName.Add(fullName, table);
            }
            return dbTablesWithFullName;
        }

        /// <summary>
        /// The first new hash gets group 1, the next new one group 2, and a repeated hash reuses
        /// its earlier number; statements without a hash get no group.
        /// </summary>
        private void FillQueryGroupInformations(Dictionary<string, int> queryGroups, ProfilingQueryStatementWpfEntity queryData)
        {
            queryData.QueryHash = CalculateQueryHash(queryData);
            if (queryData.QueryHash == null)
            {
                return;
            }
            if (queryGroups.ContainsKey(queryData.QueryHash))
            {
                queryData.QueryGroup = queryGroups[queryData.QueryHash];
                return;
            }
            queryData.QueryGroup = queryGroups.Count + 1;
            queryGroups.Add(queryData.QueryHash, queryData.QueryGroup);
        }

        /// <summary>
        /// Wraps every column of the table, keyed by column name, so FillQueryTablesAndColumns can
        /// flag the used ones by name.
        /// </summary>
        private ProfilingTableWpfEntity GetProfillingTable(TableWpfEntity table)
        {
            ProfilingTableWpfEntity profilingtable = new ProfilingTableWpfEntity();
            profilingtable.Table = table;
            foreach (ColumnWpfEntity column in table.Columns.Values)
            {
                ProfilingColumnWpfEntity profillingColumn = new ProfilingColumnWpfEntity();
                profillingColumn.Column = column;
                profilingtable.Columns.Add(column.Name, profillingColumn);
            }
            return profilingtable;
        }

        /// <summary>
        /// TracesPath serves as a file name prefix, so its parent directory is what gets removed.
        /// </summary>
        private void DeleteDirectoryFromSqlServer()
        {
            string directory = Path.GetDirectoryName(_options.TracesPath);
            using (var dataAccesssLayer = new ExecutionDal(_options.ConnectionString))
            {
                dataAccesssLayer.DeleteDirectory(directory);
            }
        }

        private SqlCommand GetSqlCommand(string cmdText, SqlConnection connection)
        {
            return new SqlCommand(cmdText, connection)
            {
                CommandTimeout = DataLoader.Timeout
            };
        }

        /// <summary>
        /// Ids are counted over every trace record, including ones later dropped, so kept
        /// statements can have gaps in their ids; the result is sorted by event time.
        /// </summary>
        private List<ProfilingQueryStatementWpfEntity> GetQueriesDataFromTrace(List<string> traceData)
        {
            int id = 1;
            List<ProfilingQueryStatementWpfEntity> result = new List<ProfilingQueryStatementWpfEntity>();
            foreach (string trace in traceData)
            {
                var resultRow = new ProfilingQueryStatementWpfEntity();
                resultRow.Id = id;

                var values = GetValuesFromTraceData(trace);

                if (values.ContainsKey("sql_text"))
                {
                    resultRow.SqlText = GetSqlText(values);
                }
                if (values.ContainsKey("timestamp"))
                {
                    resultRow.EventTime = DateTime.Parse(values["timestamp"]);
                }
                if (values.ContainsKey("showplan_xml"))
                {
                    resultRow.Plan = values["showplan_xml"];
                }
                if (values.ContainsKey("source_database_id"))
                {
                    resultRow.DatabaseId = int.Parse(values["source_database_id"]);
                }
                if (values.ContainsKey("duration"))
                {
                    // The event reports duration in microseconds, so 2500 becomes 2.5
                    // milliseconds.
                    resultRow.Duration = TimeSpan.FromMilliseconds(int.Parse(values["duration"]) / 1000.0);
                }
                if (values.ContainsKey("object_name"))
                {
                    resultRow.ObjectName = values["object_name"];
                }
                if (values.ContainsKey("object_type"))
                {
                    resultRow.ObjectType = values["object_type"];
                }
                if (values.ContainsKey("client_pid"))
                {
                    resultRow.ClientProcessId = int.Parse(values["client_pid"]);
                }
                if (values.ContainsKey("session_nt_username"))
                {
                    resultRow.SessionNTUserName = values["session_nt_username"];
                }
                if (values.ContainsKey("nt_username"))
                {
                    resultRow.NTUserName = values["nt_username"];
                }
                if (values.ContainsKey("client_hostname"))
                {
                    resultRow.ClientHostName = values["client_hostname"];
                }
                if (values.ContainsKey("client_app_name"))
                {
                    resultRow.ClientAppName = values["client_app_name"];
                }
                if (values.ContainsKey("username"))
                {
                    resultRow.UserName = values["username"];
                }
                if (values.ContainsKey("is_system"))
                {
                    // Compared without regard to case, so both "true" and "True" give true.
                    resultRow.IsSystem = values["is_system"].ToLower() == "true";
                }
                if (values.ContainsKey("query_hash"))
                {
                    resultRow.QueryHash = values["query_hash"];
                }
                if (values.ContainsKey("tsql_stack"))
                {
                    resultRow.TSqlStack = values["tsql_stack"];
                }

                id++;
                // Statements whose text could not be cut from the stack are left out of the
                // result.
                FillSqlTextAndStatements(resultRow);

                if (!string.IsNullOrEmpty(resultRow.SqlTextStatement))
                {
                    result.Add(resultRow);
                }
            }
            return result.OrderBy(x => x.EventTime).ToList();
        }

        /// <summary>
        /// Walks the stack frames from last to first and uses the first frame with usable offsets.
        /// The offsets count bytes of UTF-16 text, so they are halved to get character positions.
        /// </summary>
        private void FillSqlTextAndStatements(ProfilingQueryStatementWpfEntity result)
        {
            List<XElement> frames = XElement.Parse(result.TSqlStack).Elements("frame").ToList();
            for (int i = frames.Count - 1; i >= 0; i--)
            {
                int offsetStart = int.Parse(frames[i].Attribute("offsetStart").Value) ;
                // An unknown start offset means the statement cannot be located, so the whole
                // statement is marked incomplete.
                if (offsetStart == -1)
                {
                    result.NotAnalyzedCompletly = true;
                    return;
                }

                int offsetEnd = int.Parse(frames[i].Attribute("offsetEnd").Value);
                // A frame with both offsets zero carries no position, so the next frame is tried.
                if (offsetStart == 0 && offsetEnd == 0)
                {
                    continue;
                }

                // An end offset of -1 means the statement runs to the end of the text.
                if (offsetEnd == -1)
                {
                    offsetEnd = result.SqlText.Length;
                    result.SqlTextStatement = result.SqlText.Substring(offsetStart / 2);
                }
                else
                {
                    // Example: offsets 20 and 58 give start 10 and length 19, and the substring
                    // takes 20 characters from position 10, because the end offset points at the
                    // last character rather than past it.
                    int length = (offsetEnd - offsetStart) / 2;
                    offsetStart = offsetStart / 2;
                    result.SqlTextStatement = result.SqlText.Substring(offsetStart, length + 1);
                }
                result.SqlTextHeader = this.GetSqlTextHeader(result);
                break;
            }
        }

        /// <summary>
        /// Incomplete statements and statements without matched columns get no hash and therefore
        /// never join a group; the hash covers the whole batch text, not only the statement.
        /// </summary>
        private string CalculateQueryHash(ProfilingQueryStatementWpfEntity queryData)
        {
            if (queryData.NotAnalyzedCompletly)
            {
                return null;
            }
            if (IsQueryWithoutColumns(queryData))
            {
                return null;
            }
            return CommonHelper.GetStringSha256Hash(queryData.SqlText);
        }

        /// <summary>
        /// Every matched table carries all of its columns, so this is true only when nothing
        /// matched or every matched table has no columns.
        /// </summary>
        private bool IsQueryWithoutColumns(ProfilingQueryStatementWpfEntity query)
        {
            if (query.Tables.Count == 0)
            {
                return true;
            }
            return query.Tables.Values.All(t => t.Columns.Count == 0);
        }

        /// <summary>
        /// The scanner keeps values exactly as they appear in the XML, so entities such as &amp;lt;
        /// are decoded back to characters here.
        /// </summary>
        private string GetSqlText(Dictionary<string, string> values)
        {
            return System.Net.WebUtility.HtmlDecode(values["sql_text"]);
        }

        /// <summary>
        /// A 150-character statement gives its first 100 characters plus " ..."; a 99-character one
        /// is returned whole.
        /// </summary>
        private string GetSqlTextHeader(ProfilingQueryStatementWpfEntity result)
        {
            if (string.IsNullOrEmpty(result.SqlTextStatement))
            {
                return result.SqlTextStatement;
            }
            if (result.SqlTextStatement.Length < SQL_TEXT_HEADER_LENGTH)
            {
                return result.SqlTextStatement;
            }
            return result.SqlTextStatement.Substring(0, SQL_TEXT_HEADER_LENGTH) + " ...";
        }

        /// <summary>
        /// Scans the event XML as text, starting after the timestamp. At each data or action
        /// opening tag it reads the name up to the next quote, skips past the closing '&gt;' of the
        /// tag, then searches forward for either an empty value, which adds no entry, or the
        /// closing tag, which ends the captured text; a repeated name makes Add throw.
        /// </summary>
        private Dictionary<string, string> GetValuesFromTraceData(string trace)
        {
            var result = new Dictionary<string, string>();
            int index = FillEventTimestamp(trace, result);
            for (int i = index; i < trace.Length; i++)
            {
                if (trace[i] == '<')
                {
                    if (CommonHelper.IsMatchingTag(trace, i, DATA_TAG))
                    {
                        i += DATA_TAG.Length;
                    } 
                    else if(CommonHelper.IsMatchingTag(trace, i, ACTION_TAG))
                    {
                        i += ACTION_TAG.Length;
                    }
                    else
                    {
                        // Any other tag is skipped character by character.
                        continue;
                    }
                    index = trace.IndexOf('"', i);
                    string key = trace.Substring(i, index - i);

                    index = trace.IndexOf('>', i) + 1;
                    for (int j = index; j < trace.Length; j++)
                    {
                        if (CommonHelper.IsMatchingTag(trace, j, EMPTY_VALUE_TAG))
                        {
                            i = j + EMPTY_VALUE_TAG.Length;
                            break;
                        }
                        if (CommonHelper.IsMatchingTag(trace, j, DATA_CLOSING_TAG) || CommonHelper.IsMatchingTag(trace, j, ACTION_CLOSING_TAG))
                        {
                            string value = trace.Substring(index, j - index);
                            int tag = value.IndexOf(TEXT_TAG);
                            // When a text element appears after the start of the captured value,
                            // only the text part is kept and its tags are stripped; otherwise the
                            // value tags are stripped.
                            if (tag > 0)
                            {
                                value = value.Substring(tag).Replace(TEXT_TAG, string.Empty).Replace(TEXT_CLOSING_TAG, string.Empty);
                            }
                            else
                            {
                                value = value.Replace(VALUE_TAG, string.Empty).Replace(VALUE_CLOSING_TAG, string.Empty);
                            }

                            result.Add(key, value);
                            // The outer loop's increment moves past the '<' of the closing tag, so
                            // the scan resumes inside it and finds the next opening tag.
                            i = j + 1;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the timestamp attribute of the event element and returns the position of its
        /// closing quote, where the field scan begins.
        /// </summary>
        private int FillEventTimestamp(string trace, Dictionary<string, string> values)
        {
            int index = trace.IndexOf(TIMESTAMP_ATTR) + TIMESTAMP_ATTR.Length;
            int secondQuote = trace.IndexOf('"', index + 1);
            string timestampValue = trace.Substring(index, secondQuote - index);
            values.Add("timestamp", timestampValue);
            return secondQuote;
        }

        /// <summary>
        /// The temp table exists only for the connection that creates it, so it is filled and read
        /// over one open connection.
        /// </summary>
        private List<string> GetTraceRecords()
        {
            List<string> result = new List<string>();
            var mainQuery = this.GetQueryForGettingTraceData();

            using (SqlConnection connection = new SqlConnection(_options.ConnectionString))
            {
                connection.Open();
                CreateTempTable(connection);
                using (SqlCommand command = this.GetSqlCommand(mainQuery, connection))
                {
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(reader.GetString(0));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Drops any temp table left on this connection, then loads every rollover file that
        /// matches the trace prefix, with each event converted to XML.
        /// </summary>
        private void CreateTempTable(SqlConnection connection)
        {
            using (var command = new SqlCommand($@"
                IF OBJECT_ID('tempdb..#{PROFILER_TEMP_TABLE}') IS NOT NULL 
                    DROP TABLE #{PROFILER_TEMP_TABLE}

                SELECT event_data = CONVERT(XML, event_data)
                INTO #{PROFILER_TEMP_TABLE}
                FROM sys.fn_xe_file_target_read_file
                (
                  @xelPath,
                  @xemPath, NULL, NULL
                );
            ", connection) { CommandTimeout = DataLoader.Timeout })
            {
                // The wildcard matches the numbered files the event_file target creates from the
                // base name.
                command.Parameters.AddWithValue("@xelPath", _options.TracesPath + "*.xel");
                command.Parameters.AddWithValue("@xemPath", _options.TracesPath + "*.xem");
                command.ExecuteNonQuery();
            }
        }

        private string GetQueryForGettingTraceData()
        {
            return $@"
                SELECT event_data FROM #{PROFILER_TEMP_TABLE}
            ";
        }

        /// <summary>
        /// Doubles single quotes so the path can sit inside an N'...' literal; a'b becomes a''b,
        /// and null stays null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Builds the session script: it drops an existing session of the same name, captures
        /// post-execution showplans with the listed actions, and limits events to non-system work
        /// of the given database by users outside NT SERVICE. The action names become the keys read
        /// by the scanner; the event_file target writes files from TracesPath with 100 MB per file,
        /// and the session is started at the end.
        /// </summary>
        private string GetStartSessionQuery(int dbId)
        {
            return $@"
                IF EXISTS(SELECT * FROM sys.server_event_sessions WHERE name='{PROFILER_SESSION_NAME}')  
                    DROP EVENT SESSION {PROFILER_SESSION_NAME} ON SERVER;  

                CREATE EVENT SESSION {PROFILER_SESSION_NAME} ON SERVER
                ADD EVENT sqlserver.query_post_execution_showplan
                (
                 ACTION
                 (
                   sqlserver.sql_text,
                   sqlserver.username,
                   sqlserver.client_app_name,
                   sqlserver.client_hostname,
                   sqlserver.nt_username,
                   sqlserver.session_nt_username,
                   sqlserver.query_hash,
                   sqlserver.client_pid,
                   sqlserver.is_system,
                   sqlserver.database_id,
                   sqlserver.tsql_stack,
                   sqlserver.tsql_frame

                 )
                 WHERE
	                sqlserver.username NOT LIKE N'NT SERVICE%'
                    AND sqlserver.is_system = 0
                    AND sqlserver.database_id = {dbId}
                )
                ADD TARGET package0.event_file
                (
                    SET filename = N'{EscapeSqlLiteral(_options.TracesPath)}.xel',
                        max_file_size = 100,
                        max_rollover_files = 0
                )
                WITH (EVENT_RETENTION_MODE = NO_EVENT_LOSS, MAX_MEMORY = 10MB);
                
                ALTER EVENT SESSION {PROFILER_SESSION_NAME} ON SERVER STATE = START;
            ";
        }

        /// <summary>
        /// Stopping first flushes the session's buffered events to the file target before the
        /// session definition is removed.
        /// </summary>
        private string GetStopSessionQuery()
        {
            return $@"
                ALTER EVENT SESSION {PROFILER_SESSION_NAME} ON SERVER STATE = STOP;

                DROP EVENT SESSION {PROFILER_SESSION_NAME} ON SERVER;  
            ";
        }
    }
}
