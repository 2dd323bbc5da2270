/*
 * Maps the log index's systems, configurations, recipes, steps and cached files to SQLite tables
 * through Entity Framework, and provides a context that writes rows with parameterized raw SQL.
 * Setting DatabaseName rebuilds the static ConnectionString that the parameterless constructor
 * hands on, so a different database must be named before contexts are created. Each Add method
 * inserts one row and, when no key is given, returns the largest Key in that table as the new
 * row's key. OpenTransaction and CloseTransaction group writes into one transaction held in a
 * field of the context.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics;

namespace LogFileViewer.Models
{    
    /// <summary>
    /// The explicit table name matches the name used in the raw INSERT in AddConfiguration.
    /// </summary>
    [Table("Configurations")]    
    public class ProcessLogConfiguration
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int Key { get; set; }
        public Int64 SystemKey { get; set; }
        public string Configuration { get; set; }
        public Int64 Position { get; set; }
        public int Chamber { get; set; }
    }
    
    [Table("FilesCached")]
    public class CachedFile
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int Key { get; set; }
        public string File { get; set; }
        /// <summary>
        /// Nullable, so a cached file can be recorded before its size is known.
        /// </summary>
        public Int64? FileSize { get; set; }

    }

    [Table("Systems")]
    public class ProcessLogSystem
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Key {get;set;}
        public String SystemName { get; set; }
        public String Directory { get; set; }
        /// <summary>
        /// Nullable, so a system that has never been checked stores no date.
        /// </summary>
        public DateTime? LastDateChecked { get; set; }
    }
    
    [Table("Steps")]
    public class ProcessLogStep
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Key { get; set; }
        public Int32 Parent { get; set; }
        public Int32 Configuration { get; set; }
        public Int32 EntryType { get; set; }
        public DateTime LogTime { get; set; }
        public String Text { get; set; }
        public Int32 StepNumber { get; set; }
        public Int32 StepSeconds { get; set; }
        public Int64 Position { get; set; }
        public Int64 Line { get; set; }
        public String Filename { get; set; }
        /// <summary>
        /// UpdateStepLength writes TimeSpan.TotalSeconds here, so a step lasting 1 minute 30
        /// seconds is given 90.
        /// </summary>
        public Int32 ActualLength { get; set; }
        /// <summary>
        /// Copied into the Steps table as given; AddStep computes nothing for it.
        /// </summary>
        public string MD5 { get; set; }
    }

    [Table("Recipes")]
    public class ProcessLogRecipe
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Key { get; set; }
        public Int32 Configuration { get; set; }
        public Int32 EntryType { get; set; }
        public DateTime LogTime { get; set; }
        public String Text { get; set; }
        public String Batch { get; set; }
        public String LotID { get; set; }
        public String Source { get; set; }
        public String SearchText { get; set; }
        public Int64 Position { get; set; }
        public Int64 Line { get; set; }
        public String Filename { get; set; }
        public Int32 Chamber { get; set; }
        public Int32 SystemID { get; set; }
        public String UserName { get; set; }
        public String UserLevel { get; set; }

    }

    public partial class ProcessLogIndexerDatabaseAccess : DbContext
    {
        public const string StandardDatabaseName = "ProcessLogIndex.sqlite";
        static string _databaseName;
        DbContextTransaction _transaction;

        /// <summary>
        /// Static, so a new name affects every context created after the change.
        /// </summary>
        public static string DatabaseName
        {
            get { return _databaseName; }
            set 
            { 
                _databaseName = value; 
                // With the default name this gives "Data Source=ProcessLogIndex.sqlite;foreign
                // keys=true;OLE DB Services=-1", which also turns on foreign key checks.
                ConnectionString =
                String.Format("Data Source={0};foreign keys=true;OLE DB Services=-1", value);
            }
        
        }

        public static string ConnectionString { get; set; }
        /// <summary>
        /// Runs before the first use of the class, so ConnectionString is already set even if
        /// DatabaseName is never assigned.
        /// </summary>
        static ProcessLogIndexerDatabaseAccess()
        {
            DatabaseName = StandardDatabaseName;
        }

        /// <summary>
        /// Reads the static ConnectionString at construction, so contexts created earlier keep
        /// their old connection.
        /// </summary>
        public ProcessLogIndexerDatabaseAccess() : this(ConnectionString){}


        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Stops Entity Framework from deriving plural table names from class names, leaving
            // table naming to the Table attributes.
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.PluralizingTableNameConvention>();
        }

        public DbSet<ProcessLogSystem> Systems { get; set; }

        //Configuration Handling
        public DbSet<ProcessLogConfiguration> Configurations { get; set; }

        /// <summary>
        /// Key is left out of the column list, so the database always assigns the row's key and
        /// config.Key is ignored. A key other than -1 is only returned unchanged; it is not stored.
        /// </summary>
        public int AddConfiguration(ProcessLogConfiguration config, int key = -1)
        {
            Database.ExecuteSqlCommand("INSERT INTO [Configurations] ([Configuration],[Position],[SystemKey],[Chamber]) VALUES (@p0, @p1, @p2,@p3)", config.Configuration, config.Position, config.SystemKey, config.Chamber);
            if (key == -1)
            {// Database will automatically get a new primary key)
                // Takes MAX(Key) as the key of the row just inserted, e.g. after rows 1 to 4 the
                // new row is 5 and 5 is returned; the Int64 result is cast to int.
                List<Int64> keys = Database.SqlQuery<Int64>("SELECT MAX(Key) FROM [Configurations];").ToList();
                return (int)keys[0];
            }
            else return key;
        }

        //Recipe Handling
        public DbSet<ProcessLogRecipe> Recipes { get; set; }

        public int AddRecipe(ProcessLogRecipe recipe, int key = -1)
        {
            // The fifteen arguments bind positionally to @p0 through @p14. Reordering either list
            // stores values in the wrong columns.
            Database.ExecuteSqlCommand("INSERT INTO [Recipes] ([Configuration], [EntryType], [LogTime], [Text], [Batch], [LotID], [Source], [SearchText], [Position], [Line], [Filename], [Chamber], [SystemID], [UserName], [UserLevel]) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11,@p12, @p13, @p14)", recipe.Configuration, recipe.EntryType, recipe.LogTime, recipe.Text, recipe.Batch, recipe.LotID, recipe.Source, recipe.SearchText, recipe.Position, recipe.Line, recipe.Filename, recipe.Chamber,recipe.SystemID, recipe.UserName, recipe.UserLevel);
            // Same key handling as AddConfiguration: -1 returns the highest Key in Recipes, and
            // any other value is returned unchanged.
            if (key == -1)
            {// Database will automatically get a new primary key)
                List<Int64> keys = Database.SqlQuery<Int64>("SELECT MAX(Key) FROM [Recipes];").ToList();
                return (int)keys[0];
            }
            else return key;
        }

        //Step Handling
        public DbSet<ProcessLogStep> Steps { get; set; }

        //Transaction Control

        public void OpenTransaction()
        {
            Debug.WriteLine("Opening Transaction");
            // If a transaction is already open, it is committed before the new one starts, so only
            // one transaction is held at a time.
            if(_transaction != null) CloseTransaction();
            _transaction = Database.BeginTransaction();
        }
        public void CloseTransaction()
        {
            Debug.WriteLine("Closing Transaction");
            // The finally block disposes the transaction and clears the field even when Commit
            // throws, so a later OpenTransaction starts a new one.
            try
            {
                _transaction.Commit();
            }
            finally
            {
                _transaction.Dispose();
                _transaction = null;
            }
            Debug.WriteLine("Transaction Closed");
        }
            
        public int AddStep(ProcessLogStep step, int key = -1)
        {
            // Twelve arguments bind positionally to @p0 through @p11; Key is left to the database
            // as in the other inserts.
            Database.ExecuteSqlCommand("INSERT INTO [Steps]([Parent], [Configuration], [EntryType], [LogTime], [Text], [StepNumber], [StepSeconds], [Position], [Line], [Filename], [ActualLength], [MD5]) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)", step.Parent, step.Configuration, step.EntryType, step.LogTime, step.Text, step.StepNumber, step.StepSeconds, step.Position, step.Line, step.Filename, step.ActualLength, step.MD5);

            // With -1, returns MAX(Key) from Steps as the new row's key; any other value is
            // returned unchanged.
            if (key == -1)
            {// Database will automatically get a new primary key)
                List<Int64> keys = Database.SqlQuery<Int64>("SELECT MAX(Key) FROM [Steps];").ToList();
                return (int)keys[0];
            }
            else return key;

        }

        public void UpdateStepLength(ProcessLogStep step, TimeSpan length)
        {
            // Updates only ActualLength and finds the row by step.Key, so the step must already
            // hold its stored key, such as the value AddStep returned.
            Database.ExecuteSqlCommand("UPDATE [Steps] SET [ActualLength]=@p0 WHERE [Key]=@p1", length.TotalSeconds, step.Key);
        }

        //Files Cached Handling
        public DbSet<CachedFile> CachedFiles { get; set; }

    }
}
