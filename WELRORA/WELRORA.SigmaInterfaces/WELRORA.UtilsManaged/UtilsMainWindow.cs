using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The helpers the main window uses: files and directories, the log files, disposal, and the
    /// facts about this PC.
    /// </summary>
    public static partial class Utils
    {
        /// <summary>
        /// A separator line for the trace.
        /// </summary>
        public const string Separator2 = "================================================================================";

        /// <summary>
        /// The directory of the log files.
        /// </summary>
        public static string LogDir => Path.Combine(BaseDir, "Logs");

        /// <summary>
        /// The file every reported error is appended to.
        /// </summary>
        public static string PathAllErrors => Path.Combine(LogDir, "AllErrors.log");

        private static readonly object logfileLock = new object();
        private static TextWriterTraceListener logfileListener;
        private static string currentLogfile;

        #region files and directories

        /// <summary>
        /// Creates the directory and its parents when missing.
        /// </summary>
        public static void CreateDirectories(string directory)
        {
            Directory.CreateDirectory(directory);
        }

        /// <summary>
        /// Copies the file into the directory (created when missing), overwriting a file of the same name.
        /// </summary>
        public static void CopyToDirectory(string fileName, string directory)
        {
            Directory.CreateDirectory(directory);
            File.Copy(fileName, Path.Combine(directory, Path.GetFileName(fileName)), true);
        }

        /// <summary>
        /// Copies the files of the source directory to the destination (created when missing),
        /// with the subdirectories when copySubDirs; existing files are overwritten.
        /// </summary>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            var dir = new DirectoryInfo(sourceDirName);
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            Directory.CreateDirectory(destDirName);
            foreach (FileInfo file in dir.GetFiles())
            {
                file.CopyTo(Path.Combine(destDirName, file.Name), true);
            }

            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dir.GetDirectories())
                {
                    DirectoryCopy(subdir.FullName, Path.Combine(destDirName, subdir.Name), true);
                }
            }
        }

        /// <summary>
        /// The name with every character that a file name cannot hold replaced by '_', followed by
        /// the extension (e.g. ".xml") when given.
        /// </summary>
        public static string mkValidFileName(string name, string extension = "")
        {
            var invalid = Path.GetInvalidFileNameChars();
            string valid = new string((name ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c).ToArray());
            return valid + extension;
        }

        /// <summary>
        /// A new, unused file name with the extension (e.g. ".xml") in the temporary directory.
        /// </summary>
        public static string GetTempFileName(string extension)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }

        /// <summary>
        /// The time as part of a file name, e.g. "2026-12-14 13.05.09".
        /// </summary>
        public static string FormatDateTimeForFileName(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH.mm.ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Opens the file with the program Windows associates with its extension; with wait, returns
        /// when that program ends.
        /// </summary>
        public static void LaunchByExtension(string fileName, bool wait)
        {
            using (Process process = Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true }))
            {
                if (wait)
                {
                    process?.WaitForExit();
                }
            }
        }

        /// <summary>
        /// Opens the address in the web browser.
        /// </summary>
        public static void LaunchUrl(string url, bool wait)
        {
            LaunchByExtension(url, wait);
        }

        #endregion

        #region log files

        /// <summary>
        /// Ends the current log file and writes the trace to a new one in <see cref="LogDir"/>.
        /// </summary>
        public static void StartNewLogfile()
        {
            lock (logfileLock)
            {
                if (logfileListener != null)
                {
                    Trace.Listeners.Remove(logfileListener);
                    logfileListener.Dispose();
                }

                Directory.CreateDirectory(LogDir);
                currentLogfile = Path.Combine(LogDir, "Log " + FormatDateTimeForFileName(DateTime.Now) + ".log");
                logfileListener = new TextWriterTraceListener(currentLogfile);
                Trace.Listeners.Add(logfileListener);
                Trace.AutoFlush = true;
            }
            Trace.WriteLine("Started log file '" + currentLogfile + "'");
        }

        /// <summary>
        /// The log file written now: the one started last, else the newest in <see cref="LogDir"/>;
        /// null when there is none.
        /// </summary>
        private static string GetCurrentLogfile()
        {
            lock (logfileLock)
            {
                if (currentLogfile != null)
                {
                    return currentLogfile;
                }
            }
            return Directory.Exists(LogDir)
                ? new DirectoryInfo(LogDir).GetFiles("*.log").Where(f => f.FullName != PathAllErrors).OrderByDescending(f => f.LastWriteTime).FirstOrDefault()?.FullName
                : null;
        }

        /// <summary>
        /// Opens the current log file in its viewer.
        /// </summary>
        public static void ViewLogfile()
        {
            string logfile = GetCurrentLogfile();
            if (logfile == null)
            {
                ReportProgress("There is no log file in '" + LogDir + "'");
                return;
            }
            LaunchByExtension(logfile, false);
        }

        /// <summary>
        /// Opens the directory with all log files.
        /// </summary>
        public static void ViewAllLogfiles()
        {
            Directory.CreateDirectory(LogDir);
            LaunchByExtension(LogDir, false);
        }

        /// <summary>
        /// Copies the current log file (as it is now) into the directory.
        /// </summary>
        public static void CopyCurrentLogFile(string directory)
        {
            string logfile = GetCurrentLogfile();
            if (logfile == null)
            {
                return;
            }

            Directory.CreateDirectory(directory);
            // The log file is open for writing, so it is read with sharing rather than copied.
            using (var source = new FileStream(logfile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var target = File.Create(Path.Combine(directory, Path.GetFileName(logfile))))
            {
                source.CopyTo(target);
            }
        }

        /// <summary>
        /// Opens a new mail to the address naming the current log file, so the operator attaches and sends it.
        /// </summary>
        public static void SendLogfile(string address)
        {
            string logfile = GetCurrentLogfile();
            string subject = Uri.EscapeDataString("Log file of " + Environment.MachineName);
            string body = Uri.EscapeDataString("Log file: " + (logfile ?? "none"));
            LaunchUrl("mailto:" + address + "?subject=" + subject + "&body=" + body, false);
        }

        #endregion

        #region exceptions, types and disposal

        /// <summary>
        /// Reports the error as <see cref="ReportError(Exception)"/> does; an application error is
        /// first marked to be shown in a message box and to sound the buzzer as given.
        /// </summary>
        public static void ReportError(Exception ex, bool showInMessageBox, bool soundBuzzer)
        {
            if (ex is WELRORAApplicationException applicationException)
            {
                applicationException.ShowInMessageBox = showInMessageBox;
                applicationException.SoundBuzzer = soundBuzzer;
            }
            ReportError(ex);
        }

        /// <summary>
        /// The exception with its type, message, inner exceptions and stack trace, for the log.
        /// </summary>
        public static string DescribeException(this Exception ex)
        {
            var sb = new StringBuilder();
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e != ex)
                {
                    sb.AppendLine("--- inner exception:");
                }
                sb.AppendLine(e.GetType().FullName + ": " + e.Message);
                sb.AppendLine(e.StackTrace);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The type names of the objects, separated by the separator ("null" for a null entry);
        /// empty for a null list.
        /// </summary>
        public static string Types2a<T>(string separator, IList<T> objects)
        {
            return objects == null ? string.Empty : string.Join(separator, objects.Select(o => o == null ? "null" : o.GetType().Name));
        }

        /// <summary>
        /// The objects that implement T; none for a null list.
        /// </summary>
        public static IEnumerable<T> GetInterfaceImplementers<T>(IEnumerable objects) where T : class
        {
            return objects == null ? Enumerable.Empty<T>() : objects.OfType<T>().ToList();
        }

        /// <summary>
        /// Disposes each object once; an exception is logged and the others are still disposed.
        /// </summary>
        public static void SafeDispose(IEnumerable<IDisposable> disposables)
        {
            foreach (IDisposable disposable in disposables.Distinct())
            {
                try
                {
                    disposable.Dispose();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.DescribeException());
                }
            }
        }

        #endregion

        #region this PC

        /// <summary>
        /// True when this process runs as 64 bits.
        /// </summary>
        public static bool IsRunningIn64BitMode()
        {
            return Environment.Is64BitProcess;
        }

        /// <summary>
        /// The version of Windows, e.g. "Microsoft Windows NT 10.0.19045.0 (64 bit)".
        /// </summary>
        public static string GetSoftwareVersionEx()
        {
            return Environment.OSVersion.VersionString + (Environment.Is64BitOperatingSystem ? " (64 bit)" : " (32 bit)");
        }

        #endregion

        /// <summary>
        /// The pairs as "{key: 'value', …}" for the log; "null" for none.
        /// </summary>
        public static string ToString(IDictionary<string, string> dictionary)
        {
            return dictionary == null ? "null" : "{" + string.Join(", ", dictionary.Select(p => p.Key + ": '" + p.Value + "'")) + "}";
        }

        public static partial class MessageBoxImpl
        {
            /// <summary>
            /// Shows the message box with the first button as the default answer.
            /// </summary>
            public static MessageBoxResult MessageBoxShow(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image)
            {
                return MessageBoxShow(owner, text, caption, button, image, button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel ? MessageBoxResult.Yes : MessageBoxResult.OK);
            }
        }
    }
}
