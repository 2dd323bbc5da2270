using System.Data.Entity;
using System.Data.SQLite;

namespace LogFileViewer.Models
{
    /// <summary>
    /// The index database: the process-log index (LogFileData.cs) and the statistical analysis
    /// tables, in one SQLite file.
    /// </summary>
    public partial class ProcessLogIndexerDatabaseAccess
    {
        /// <summary>
        /// EF6 does not create SQLite tables, so every table the entities name is created here
        /// when a database file is opened. Existing tables are left as they are. Keys are SQLite
        /// row ids, so the highest Key read back after an insert is the row just added. Times are
        /// stored as ISO 8601 text, so they sort and compare in time order.
        /// </summary>
        private const string Schema = @"
CREATE TABLE IF NOT EXISTS [Systems] (
    [Key] INTEGER PRIMARY KEY AUTOINCREMENT,
    [SystemName] TEXT,
    [Directory] TEXT,
    [LastDateChecked] DATETIME);
CREATE TABLE IF NOT EXISTS [Configurations] (
    [Key] INTEGER PRIMARY KEY AUTOINCREMENT,
    [SystemKey] INTEGER NOT NULL,
    [Configuration] TEXT,
    [Position] INTEGER NOT NULL,
    [Chamber] INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS [Recipes] (
    [Key] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Configuration] INTEGER NOT NULL,
    [EntryType] INTEGER NOT NULL,
    [LogTime] DATETIME NOT NULL,
    [Text] TEXT,
    [Batch] TEXT,
    [LotID] TEXT,
    [Source] TEXT,
    [SearchText] TEXT,
    [Position] INTEGER NOT NULL,
    [Line] INTEGER NOT NULL,
    [Filename] TEXT,
    [Chamber] INTEGER NOT NULL,
    [SystemID] INTEGER NOT NULL,
    [UserName] TEXT,
    [UserLevel] TEXT);
CREATE TABLE IF NOT EXISTS [Steps] (
    [Key] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Parent] INTEGER NOT NULL,
    [Configuration] INTEGER NOT NULL,
    [EntryType] INTEGER NOT NULL,
    [LogTime] DATETIME NOT NULL,
    [Text] TEXT,
    [StepNumber] INTEGER NOT NULL,
    [StepSeconds] INTEGER NOT NULL,
    [Position] INTEGER NOT NULL,
    [Line] INTEGER NOT NULL,
    [Filename] TEXT,
    [ActualLength] INTEGER NOT NULL,
    [MD5] TEXT);
CREATE INDEX IF NOT EXISTS [IX_Steps_Parent] ON [Steps] ([Parent]);
CREATE TABLE IF NOT EXISTS [FilesCached] (
    [Key] INTEGER PRIMARY KEY AUTOINCREMENT,
    [File] TEXT,
    [FileSize] INTEGER);
CREATE TABLE IF NOT EXISTS [AnalysisTasks] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Config] TEXT,
    [Chamber] INTEGER NOT NULL,
    [Recipe] TEXT,
    [MatchRecipe] BOOLEAN NOT NULL,
    [Step] TEXT,
    [MatchStepName] BOOLEAN,
    [RequireStepMatch] BOOLEAN NOT NULL,
    [MatchMD5] BOOLEAN NOT NULL,
    [MergeSameStepsInRecipe] BOOLEAN NOT NULL,
    [SkipFirst] REAL NOT NULL,
    [AfterParameter] BOOLEAN NOT NULL,
    [ParameterConditionType] INTEGER NOT NULL,
    [Parameter] TEXT,
    [GoesAbove] REAL NOT NULL,
    [MD5] TEXT);
CREATE TABLE IF NOT EXISTS [AnalysisInstance] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
    [TaskID] INTEGER NOT NULL REFERENCES [AnalysisTasks] ([ID]) ON DELETE CASCADE,
    [Recipe] TEXT,
    [Step] TEXT,
    [Batch] TEXT,
    [LotID] TEXT,
    [Source] TEXT,
    [Time] DATETIME NOT NULL,
    [Manual] BOOLEAN NOT NULL,
    [Comment] TEXT,
    [MD5] TEXT,
    [StepLength] REAL NOT NULL,
    [StepConditions] TEXT);
CREATE TABLE IF NOT EXISTS [AnalysisParameter] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Name] TEXT);
CREATE TABLE IF NOT EXISTS [AnalysisData] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
    [InstanceID] INTEGER NOT NULL REFERENCES [AnalysisInstance] ([ID]) ON DELETE CASCADE,
    [ParameterID] INTEGER NOT NULL REFERENCES [AnalysisParameter] ([ID]) ON DELETE CASCADE,
    [Min] REAL NOT NULL,
    [Max] REAL NOT NULL,
    [Average] REAL NOT NULL,
    [StandardDeviation] REAL NOT NULL);
CREATE TABLE IF NOT EXISTS [InstanceAlarms] (
    [AlarmID] INTEGER PRIMARY KEY AUTOINCREMENT,
    [InstanceID] INTEGER NOT NULL REFERENCES [AnalysisInstance] ([ID]) ON DELETE CASCADE,
    [Description] TEXT);";

        /// <summary>
        /// Opens the SQLite database that connectionString names, creating the file and its tables
        /// if they are missing. The context owns the connection and closes it when disposed.
        /// </summary>
        public ProcessLogIndexerDatabaseAccess(string connectionString)
            : base(OpenDatabase(connectionString), true)
        {
        }

        private static SQLiteConnection OpenDatabase(string connectionString)
        {
            var connection = new SQLiteConnection(connectionString);
            try
            {
                connection.Open();
                using (var command = new SQLiteCommand(Schema, connection))
                    command.ExecuteNonQuery();
                // Handed over closed, because ProcessLogs opens the context's connection itself.
                connection.Close();
                return connection;
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        //Statistical Analysis
        public DbSet<AnalysisTask> AnalysisTasks { get; set; }
        public DbSet<AnalysisInstance> AnalysisInstances { get; set; }
        public DbSet<AnalysisResult> AnalysisResults { get; set; }
        public DbSet<AnalysisParameter> AnalysisParameters { get; set; }
        public DbSet<InstanceAlarm> InstanceAlarms { get; set; }
    }
}
