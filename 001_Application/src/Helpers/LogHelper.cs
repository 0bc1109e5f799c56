/*
 * Configures NLog for the app and wraps it in tagged logging calls that can carry extra
 * parameters. SetupLogs has to run first. It stores the file-name prefix in static state and
 * prepares the logs folder, either creating it or pruning old prefixed files once the folder
 * reaches 20 MB. It then writes or refreshes a system-information header at the top of the day's
 * file and installs a file target for Info and above plus a coloured console target for all
 * levels. GetLogger refuses to work until a configuration exists. Every Log* extension goes
 * through ComposeLog, which builds a single event.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text;
using System;
using System.Collections.Generic;
using System.Reflection;
using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Targets.Wrappers;

namespace Application.Helpers
{
public static class LogHelper
{
    /// <summary>
    /// Set only at the end of SetupLogs; nothing here resets it.
    /// </summary>
    public static bool IsSetUp { get; private set; } 
    /// <summary>
    /// Stored by SetupLogs so that ClearDirIfNeed deletes only files whose names contain this
    /// prefix.
    /// </summary>
    private static string _prefix;
    /// <summary>
    /// Threshold in whole megabytes, compared against the truncated result of GetDirSize.
    /// </summary>
    private const int LOGGER_FOLDER_SIZE_MB = 20;

    public static LoggingConfiguration SetupLogs(string loggsFolder, string loggsFilePrefix = "loggs", bool isMac = false)
    {
        _prefix = loggsFilePrefix;
        var configuration = new LoggingConfiguration();
        // Writes the long date with the K time-zone suffix, then the upper-case level, the logger
        // name and the message. An exception, if present, follows on a new line.
        string layout = $"${{longdate}}${{date:format= K}}|${{level:uppercase=true}}|${{logger}}|${{message}}${{onexception: ${{newline}}\\: ${{exception}}";
        
        // There is one file per calendar day, named prefix, underscore, the date as
        // year_month_day, then .txt. The folder is prepared and the header written before NLog
        // ever opens the file.
        var logFile = new FileTarget("File logger")
        {
            FileName = InitLogFile(Path.Combine(EnsureLogsFolderExists(loggsFolder), $"{loggsFilePrefix}_{DateTime.Now:yyyy_MM_dd}.txt"), isMac),
            Layout = layout,
        };

        configuration.AddTarget(logFile);
        // The file only receives Info through Fatal, so LogDebug output reaches just the console
        // target added below.
        configuration.AddRule(LogLevel.Info, LogLevel.Fatal, "File logger", "*");

        ColoredConsoleTarget logConsole = new ColoredConsoleTarget() {Layout = layout};

        configuration.AddRuleForAllLevels(logConsole, "*");

        // Setting LogManager.Configuration is what lets the null check in GetLogger pass.
        LogManager.Configuration = configuration;

        IsSetUp = true;

        return configuration;
    }

    private static string EnsureLogsFolderExists(string loggsFolder)
    {
        // A newly created folder needs no pruning. For an existing one, the trailing separator
        // makes GetParent return the logs folder itself, so that folder is the one measured and
        // pruned.
        if (!Directory.Exists(loggsFolder))
            Directory.CreateDirectory(loggsFolder);
        else ClearDirIfNeed(Directory.GetParent(loggsFolder+"/"));
        
        return loggsFolder;
    }

    /// <summary>
    /// Deletes the oldest file by creation time whose name contains the prefix, then repeats with a
    /// fresh size reading. It stops once the folder is under 20 MB, when no prefixed file is left,
    /// or when the listing taken before a deletion held seven files or fewer.
    /// </summary>
    private static void ClearDirIfNeed(DirectoryInfo dirInfo)
    {
        long dirSize = GetDirSize(dirInfo);

        if (dirSize >= LOGGER_FOLDER_SIZE_MB)
        {
            // Count() below re-enumerates this ordered query over the array read here, so its
            // total still includes the file just deleted.
            var files = dirInfo.GetFiles().AsEnumerable().OrderBy(x => x.CreationTime);

            var oldestLogFile = files.FirstOrDefault(x => x.Name.Contains(_prefix));
            oldestLogFile?.Delete();

            if (oldestLogFile != null && files.Count() > 7)
                ClearDirIfNeed(dirInfo);
        }
    }

    private static long GetDirSize(DirectoryInfo dirInfo)
    {
        // Adds file lengths at this level to each subfolder's recursive result, then converts to
        // megabytes by integer division. For example, 20,971,519 bytes in a flat folder gives 19,
        // so no pruning happens.
        long size = dirInfo.GetFiles().Sum(fi => fi.Length);

        var dirInfos = dirInfo.GetDirectories();

        size += dirInfos.Sum(GetDirSize);

        return size / 1024 / 1024;
    }

    /// <summary>
    /// Runs before NLog writes to the file, so its header stays at the top. It returns the path
    /// unchanged so the result can be assigned as the target's FileName.
    /// </summary>
    private static string InitLogFile(string logFileName, bool isMac = false)
    {
        if (isMac)
        {
            if (!File.Exists(logFileName))
            {
                using (StreamWriter sw = new StreamWriter(logFileName))
                {
                    sw.Write("------------------" + Environment.NewLine +
                             "System information" + Environment.NewLine +
                             "------------------" + Environment.NewLine);

                    // The embedded \n breaks plus WriteLine place the OS version, architecture,
                    // user/machine, monitor count and connector version at array indexes 3 to 7.
                    sw.WriteLine($"MacOs {AppSettings.MacOsVersion}\n" +
                    $"OS/Process architecture {RuntimeInformation.OSArchitecture}/{RuntimeInformation.ProcessArchitecture}\n" +
                    $"User/Machine name {Environment.UserName}/{Environment.MachineName}\n" +
                    $"Count of monitors {AppSettings.MacCountOfMonitors}\n" +
                    $"Connector version {AppSettings.MacConnectorVersion}\n");
                }
            }
            else
            {
                // An existing day file is expected to hold at least that eight-line header, since
                // the indexing below relies on it.
                var lines = File.ReadAllLines(logFileName);

                // A line 3 containing "Is64BitOperatingSystem" or "IsOS64" means the header was written in
                // another layout, so the file is recreated with the Mac header.
                if (lines[3].Contains("Is64BitOperatingSystem") || lines[3].Contains("IsOS64"))
                {
                    File.Delete(logFileName);
                    // The recursive call finds no file and takes the branch that writes a fresh
                    // Mac header.
                    InitLogFile(logFileName, isMac);
                    return logFileName;
                }

                // Only the OS version, monitor count and connector version are refreshed. The
                // architecture and user lines keep their first values, and every later log line is
                // written back as read.
                lines[3] = $"MacOs {AppSettings.MacOsVersion}";
                lines[6] = $"Count of monitors {AppSettings.MacCountOfMonitors}";
                lines[7] = $"Connector version {AppSettings.MacConnectorVersion}";

                File.WriteAllLines(logFileName, lines);
            }

            return logFileName;
        }

        // On other platforms an existing file is left alone, so the header is written once per day
        // file.
        if (!File.Exists(logFileName))
        {
            using (StreamWriter sw = new StreamWriter(logFileName))
            {
                sw.Write("------------------" + Environment.NewLine +
                         "System information" + Environment.NewLine +
                         "------------------" + Environment.NewLine);

                // The anonymous object's ToString renders as "{ OS = ..., Net = ..., IsOS64 = ...,
                // ... }", which is the marker the Mac branch checks at index 3.
                sw.WriteLine($"{new {OS = Environment.OSVersion, Net = Environment.Version,IsOS64 = Environment.Is64BitOperatingSystem, MachineName = Environment.MachineName, User = Environment.UserName, Domain = Environment.UserDomainName}}");
                sw.WriteLine($"{{ Assembly version = {Assembly.GetEntryAssembly().GetName().Version} }}{Environment.NewLine}");
            }
        }

        return logFileName;
    }

    /// <summary>
    /// Walks the InnerException chain from the outermost exception, appending each Message followed
    /// by a pipe. For example, outer "A" wrapping "B" gives "A|B|". ex must not be null.
    /// </summary>
    public static string ConstructExceptionMessage(Exception ex)
    {
        Exception exception = ex;
        string msg = string.Empty;
        do
        {
            msg = msg + exception.Message.ToString() + "|";
            exception = exception.InnerException;
        } while (exception != null);

        return msg;
    }

    /// <summary>
    /// Same walk as ConstructExceptionMessage, but it appends each exception's ToString, which
    /// includes the type and stack trace.
    /// </summary>
    public static StringBuilder ConstructLogMessage(this Exception ex)
    {
        Exception exception = ex;
        StringBuilder message = new StringBuilder();
        do
        {
            message.Append(exception?.ToString() + "|");
            exception = exception.InnerException;
        } while (exception != null);

        return message;
    }

    /// <summary>
    /// CallerFilePath fills loggerName with the caller's source path, so the logger is named after
    /// that file without its extension; a call from MachinesService.cs yields "MachinesService". It
    /// throws until a configuration has been set.
    /// </summary>
    public static Logger GetLogger([System.Runtime.CompilerServices.CallerFilePath]string loggerName = "")
    {
        if (LogManager.Configuration == null) throw new InvalidOperationException("Logger has to be initialized before use");

        try
        {
            return LogManager.GetLogger(Path.GetFileNameWithoutExtension(loggerName));
        }
        catch (ArgumentException e)
        {
            // Path methods reject invalid characters with ArgumentException, which is rethrown
            // here naming the parameter and keeping the original as inner.
            throw new ArgumentException("Logger name must be a valid file path", nameof(loggerName), e);
        }
    }

    /// <summary>
    /// Each Log* overload builds one event through ComposeLog, so level filtering is left to NLog's
    /// rules. Overloads with a message send "tag|message"; the exception-only overloads send the
    /// tag alone with the exception attached.
    /// </summary>
    public static void LogWarn(this Logger logger, string tag, string message, IEnumerable<KeyValuePair<string, object>> additionalParams = null)
    {
        logger.Log(ComposeLog(logger.Name,LogLevel.Warn, tag + "|" + message, null, additionalParams));
    }

    public static void LogWarn(this Logger logger, string tag, Exception exception, IEnumerable<KeyValuePair<string, object>> additionalParams = null)
    {
        logger.Log(ComposeLog(logger.Name, LogLevel.Warn, tag, exception, additionalParams));
    }

    public static void LogWarn(this Logger logger, string tag, string message, Exception exception, IEnumerable<KeyValuePair<string, object>> additionalParams = null)
    {
        logger.Log(ComposeLog(logger.Name, LogLevel.Warn, tag + "|" + message, exception, additionalParams));
    }

    public static void LogError(this Logger logger, string tag, Exception exception, IEnumerable<KeyValuePair<string, object>> additionalParams = null)
    {
        logger.Log(ComposeLog(logger.Name, LogLevel.Error, tag, exception, additionalParams));
    }

    public static void LogError(this Logger logger, string tag, Exception exception, string message, IEnumerable<KeyValuePair<string, object>> additionalParams = null)
    {
        logger.Log(ComposeLog(logger.Name, LogLevel.Error, tag + "|" + message, exception, additionalParams));
    }

    public static void LogError(this Logger logger, string tag, string message, IEnumerable<KeyValuePair<string, object>> additionalParams = null)
    {
        logger.Log(ComposeLog(logger.Name, LogLevel.Error, tag + "|" + message, null, additionalParams));
    }

    public static void LogInfo(this Logger logger, string tag, string message, IEnumerable<KeyValuePair<string, object>> additionalParams = null)
    {
        logger.Log(ComposeLog(logger.Name, LogLevel.Info, tag + "|" + message, null, additionalParams));
    }

    public static void LogDebug(this Logger logger, string tag, string message, IEnumerable<KeyValuePair<string, object>> additionalParams = null)
    {
        logger.Log(ComposeLog(logger.Name, LogLevel.Debug, tag + "|" + message, null, additionalParams));
    }

    private static LogEventInfo ComposeLog(string logger, LogLevel level, string message, Exception exception = null, IEnumerable<KeyValuePair<string, object>> additionalParams = null)
    {
        var logEvent = new LogEventInfo(level, logger, message)
        {
            Exception = exception
        };

        // The property is set only for a non-empty collection, and FormatLogParams relies on that
        // when it trims the text.
        if (additionalParams != null && additionalParams.Any())
            logEvent.Properties["arguments"] = FormatLogParams(additionalParams);

        return logEvent;
    }

    private static string FormatLogParams(IEnumerable<KeyValuePair<string, object>> additionalParams)
    {
        var argumentsBuilder = new StringBuilder();

        // Flow_ID comes from NLog's logical context, which flows across async calls; when present
        // it leads the text.
        object flowId = MappedDiagnosticsLogicalContext.GetObject("Flow_ID");
        if (flowId != null)
        { 
            argumentsBuilder.Append($"Flow_ID -> {flowId}|");
        }
        
        argumentsBuilder.Append("arguments: ("); 

        foreach (var param in additionalParams)
            argumentsBuilder.Append($"{param.Key} = {param.Value}, ");
        
        // Drops the final ", ". For example, pairs a=1 and b=2 produce "arguments: (a = 1, b =
        // 2)".
        argumentsBuilder.Remove(argumentsBuilder.Length - 2, 2); 
        
        argumentsBuilder.Append(')');

        return argumentsBuilder.ToString();
    }
}
}
