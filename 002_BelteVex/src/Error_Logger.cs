/*
 * Appends error records to a plain-text log under the user's roaming AppData folder. The static
 * constructor runs once, on the first use of the class. It fixes the log path from
 * Interface.Filename and discards any previous log. It then writes a header with machine details
 * and every loaded assembly. Both LogError overloads funnel into LogInternal, which reopens the
 * file in append mode for each record. Failures in setup or writing show a message box instead of
 * throwing to the caller.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Linq;

namespace SeltaDex
{

    public static class ErrorLogger
    {
        /// <summary>
        /// Assigned only in the static constructor; if that setup fails before the assignment, it
        /// stays null and every later write fails inside LogInternal's catch.
        /// </summary>
        private static readonly string LogFilePath;

        static ErrorLogger()
        {
            try
            {
                // Gives AppData\SeltaDex\<Interface.Filename>\PluginErrorLog.txt; the folder is
                // fixed by the value Interface.Filename holds when the class is first touched.
                LogFilePath = Path.Combine(
                                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                    "SeltaDex", Interface.Filename, "PluginErrorLog.txt"
                                );
                string logDirectory = Path.GetDirectoryName(LogFilePath);
                if (!Directory.Exists(logDirectory))
                    Directory.CreateDirectory(logDirectory);

                // The previous log is removed, so the file only covers records since this type was
                // initialised in the current process.
                if (File.Exists(LogFilePath))
                    File.Delete(LogFilePath);

                using (var writer = new StreamWriter(LogFilePath, false))
                {
                    writer.WriteLine("=== Application Log Started ===");
                    writer.WriteLine($"Timestamp: {DateTime.Now}");
                    writer.WriteLine("===============================");

                    writer.WriteLine("=== Machine Info ===");
                    writer.WriteLine("Machine Name: " + Environment.MachineName);
                    writer.WriteLine($"OS Version: {Environment.OSVersion}");
                    writer.WriteLine($"Processor Count: {Environment.ProcessorCount}");
                    writer.WriteLine($"64-bit OS: {Environment.Is64BitOperatingSystem}");
                    writer.WriteLine($"64-bit Process: {Environment.Is64BitProcess}");
                    writer.WriteLine("===============================");

                    // The dependency list goes into the same writer before it is closed, so it
                    // lands directly under the machine header.
                    LogLoadedDependencies(writer);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error Log");
            }
        }

        /// <summary>
        /// Each call opens, writes and closes the file, so a record is on disk as soon as the call
        /// returns. A null or empty stack trace or detail string simply omits that line from the
        /// block.
        /// </summary>
        private static void LogInternal(string message, string stackTrace, string additionalDetails)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(LogFilePath, true))
                {
                    writer.WriteLine("=== Error Log ===");
                    writer.WriteLine($"Timestamp: {DateTime.Now}");
                    writer.WriteLine($"Error Message: {message}");

                    if (!string.IsNullOrEmpty(stackTrace))
                        writer.WriteLine($"Stack Trace: {stackTrace}");

                    if (!string.IsNullOrEmpty(additionalDetails))
                        writer.WriteLine($"Additional Details: {additionalDetails}");

                    writer.WriteLine("===============================");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to write error log: {ex.Message}");
            }
        }

        /// <summary>
        /// For messages with no exception: the stack trace is passed as null, so the record holds
        /// only the message and the optional details.
        /// </summary>
        public static void LogError(string customMessage, string additionalDetails = null)
        {
            LogInternal(customMessage, null, additionalDetails);
        }

        /// <summary>
        /// Only the top exception's message and stack trace are written; InnerException is not
        /// followed.
        /// </summary>
        public static void LogError(Exception ex)
        {
            LogInternal(ex.Message, ex.StackTrace, null);
        }

        /// <summary>
        /// Writes into a writer the caller owns and does not dispose it. Assemblies are sorted by
        /// full name so that logs from different sessions list them in the same order.
        /// </summary>
        public static void LogLoadedDependencies(StreamWriter writer)
        {
            try
            {
                writer.WriteLine("=== Dependency Log ===");
                writer.WriteLine($"Timestamp: {DateTime.Now}");
                writer.WriteLine("=======================");

                var assemblies = AppDomain.CurrentDomain.GetAssemblies()
                                            .OrderBy(asm => asm.FullName);

                foreach (var asm in assemblies)
                {
                    // Dynamic assemblies have no file Location, so only their name is written
                    // before moving to the next one.
                    if (asm.IsDynamic)
                    {
                        writer.WriteLine("Dynamic Assembly: " + asm.FullName);
                        writer.WriteLine("----------------------");
                        continue;
                    }

                    writer.WriteLine("Assembly: " + asm.FullName);
                    writer.WriteLine("Location: " + asm.Location);
                    writer.WriteLine($"Version: {asm.GetName().Version}");

                    var references = asm.GetReferencedAssemblies();
                    if (references.Length > 0)
                    {
                        writer.WriteLine("References:");
                        foreach (var reference in references)
                        {
                            writer.WriteLine("  - " + reference.FullName);
                        }
                    }

                    writer.WriteLine("----------------------");
                }
            }
            catch (Exception ex)
            {
                writer.WriteLine("Failed to log dependencies: " + ex.Message);
            }
        }
    }

}
