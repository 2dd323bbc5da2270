/*
 * Decodes the process command line once into a shared set of viewer settings: the log directory, a
 * system-log flag, the user level, the chamber count and optional chamber names. Settings are
 * filled in two passes, first over the split arguments and then over the raw command line text.
 * The raw pass can override the directory found in the first. The directory name is then resolved
 * by looking for it on each drive root. The single instance is built by a static initializer and
 * reached through Options.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DRADANIX.DebugLogging;

namespace LogFileViewer.Models
{
    public class CommandLineOptions
    {
        public enum CapabilityLevels
        { 
            Standard,
            Enhanced,
            Full
        }

        private String m_LogDirectory;
        private CapabilityLevels m_Capabilities;
        private int m_ChamberCount;
        bool m_SystemLogRequired;
        int m_UserLevel;
        /// <summary>
        /// Maps 1-based chamber positions from the command line to names; positions with blank
        /// names have no entry.
        /// </summary>
        Dictionary<int, string> m_ChamberNames;

        public String LogDirectory
        {
            get { return m_LogDirectory; }
            private set { m_LogDirectory = value; }
        }

        public CapabilityLevels Capabilities
        { 
            get { return m_Capabilities; }
            set { m_Capabilities = value; }
        }

        public int ChamberCount
        {
            get { return m_ChamberCount; }
            private set { m_ChamberCount = value; }
        }

        public bool SystemLogRequired
        {
            get { return m_SystemLogRequired; }
            private set { m_SystemLogRequired = value; }
        }

        public int UserLevel
        {
            get { return m_UserLevel; }
            private set { m_UserLevel = value; }
        }

        public Dictionary<int, string> ChamberNames
        {
            get { return m_ChamberNames; }
            private set { m_ChamberNames = value; }
        }

        /// <summary>
        /// Returns the first drive root, in DriveInfo.GetDrives order, that holds a directory of
        /// this name, so C:\ plus OPTSYSLG gives C:\OPTSYSLG. When no drive has it, the fixed
        /// fallback path is returned without checking that it exists.
        /// </summary>
        private String GetLogDirectory(String name)
        {
            var drives = DriveInfo.GetDrives();

            foreach (DriveInfo drive in drives)
            {
                var path = Path.Combine(drive.Name, name);

                if (Directory.Exists(path))
                {
                    Log.AddEntry("Command Line Options", "Found log directory at '{0}'", path);

                    return path;
                }
            }

            return @"c:\optsyslg";
        }

        private CommandLineOptions()
        {
            Log.AddEntry("Command Line Options", "Decoding command line options");

            var args = Environment.GetCommandLineArgs();
            var directory = "OPTSYSLG";
            var iteration = 0;
            var separatorIndex = -1;
            // Defaults that hold when the matching argument is absent: four chambers, user level 0
            // and standard capabilities.
            ChamberCount = 4;
            UserLevel = 0;
            Capabilities = CapabilityLevels.Standard;
            ChamberNames = new Dictionary<int, string>();
            
            foreach (var argument in args)
            {
                Log.AddEntry("Command Line Options", "Decoding parameter '{0}'", argument);

                if (argument.StartsWith("$"))
                {
                    directory = argument.Substring(1);
                    Log.AddEntry("Command Line Options", "Log directory name is '{0}'", directory);
                }
                else if (String.Compare(argument, "SYSTEM", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    Log.AddEntry("Command Line Options", "System Log View Mode");
                    SystemLogRequired = true;
                }
                else
                {
                    var rawValue = argument;
                    // A numeric argument may carry chamber names after '*' or '|', as in 4|Etch;
                    // only the part before the separator is parsed, giving 4.
                    separatorIndex = argument.IndexOfAny(new char[] { '*', '|' });
                    if (separatorIndex != -1)
                        rawValue = argument.Substring(0, separatorIndex);

                    int value;
                    

                    if (int.TryParse(rawValue, out value))
                    {
                        // Numeric arguments are taken by position: the first becomes the user
                        // level and the second the chamber count. Later ones are counted but not
                        // used.
                        switch (iteration)
                        {
                            case 0:
                                Log.AddEntry("Command Line Options", "User Level is {0}", value);
                                UserLevel = value;
                                break;

                            case 1:
                                Log.AddEntry("Command Line Options", "The number of chambers configured is {0}", value);
                                ChamberCount = value;
                                break;
                        }

                        ++iteration;
                    }                        
                }
            }

            var commandLine = Environment.CommandLine;
            // The raw text after the first '$' replaces any directory from the split arguments and
            // runs to the end of the line, so chamber names must come before it.
            separatorIndex = commandLine.IndexOf("$");
            if (separatorIndex != -1)
            {
                directory = commandLine.Substring(separatorIndex + 1);
                commandLine = commandLine.Substring(0, separatorIndex);
            }
            separatorIndex = commandLine.IndexOf("|");
            if (separatorIndex != -1)
            {
                var chambers = commandLine.Substring(separatorIndex + 1);
                var count = 0;

                // Names are numbered by position, and empty entries still use up a number: after
                // the first '|', the text Etch A||Etch C gives 1 = Etch A and 3 = Etch C.
                foreach (var chamber in chambers.Split(new char[] { '|' }))
                {
                    ++count;

                    if (String.IsNullOrWhiteSpace(chamber))
                        continue;

                    ChamberNames[count] = chamber.Trim();
                }
            }

            // Leading backslashes are removed because Path.Combine treats a rooted second part as
            // the whole path and would drop the drive root.
            while (directory.StartsWith(@"\"))
                directory = directory.Remove(0, 1);

            LogDirectory = GetLogDirectory(directory);
        }

        /// <summary>
        /// Built once when the type is first used, so every reader of Options sees the same values.
        /// </summary>
        private static readonly CommandLineOptions _Options = new CommandLineOptions();

        public static CommandLineOptions Options
        {
            get { return _Options; }
        }
    }
}
