using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using Image = System.Drawing.Image;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// General helpers of the program: error handling, progress reports, message boxes, dialogs,
    /// temporary files and random numbers. Everything is written to System.Diagnostics.Trace.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Raised by <see cref="ReportProgress"/> (100 %, the message) and <see cref="ClearReportProgress"/>
        /// (0 %, no message); the main window shows the message in its status line.
        /// </summary>
        public static event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// The random numbers of the program (e.g. for randomised matrices).
        /// </summary>
        public static Random Random { get; } = new Random();

        /// <summary>
        /// Settings for the XML files the program writes: indented, UTF-8.
        /// </summary>
        public static XmlWriterSettings MyXmlWriterSettings => new XmlWriterSettings { Indent = true };

        #region errors

        /// <summary>
        /// Writes the exception to the trace and, when showMessage is set and the program's window runs,
        /// shows its message to the operator without waiting for the answer.
        /// </summary>
        public static void HandleException(this Exception ex, bool showMessage = true)
        {
            Trace.WriteLine(ExceptionToString(ex), "Error");
            if (showMessage && ex != null)
            {
                Dispatcher dispatcher = WpfControlExtensions.ApplicationDispatcher();
                dispatcher?.BeginInvoke(new Action(() => MessageBoxImpl.MessageBoxFail(null, ex.Message)));
            }
        }

        /// <summary>
        /// Handles an exception the code expects and gets over: it is only written to the trace
        /// (not at all when log is false; only its message when withDetails is false).
        /// </summary>
        public static void HandleExpectedException(this Exception ex, bool log = true, bool withDetails = true)
        {
            if (log)
            {
                Trace.WriteLine(withDetails ? ExceptionToString(ex) : ex?.Message, "Expected error");
            }
        }

        /// <summary>
        /// The exception with its type, message, inner exceptions and stack trace.
        /// </summary>
        public static string ExceptionToString(Exception ex)
        {
            return ex?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// The message of the exception and of its inner exception, without stack traces.
        /// </summary>
        public static string ExceptionToString2Levels(this Exception ex)
        {
            if (ex == null)
                return string.Empty;
            return ex.InnerException == null ? ex.Message : ex.Message + Environment.NewLine + ex.InnerException.Message;
        }

        #endregion

        #region progress and operator log

        public static void ReportProgress(this string message)
        {
            RaiseProgressChanged(100, message);
        }

        public static void ClearReportProgress()
        {
            RaiseProgressChanged(0, null);
        }

        private static void RaiseProgressChanged(int percentage, string message)
        {
            ProgressChangedEventHandler handler = ProgressChanged;
            if (handler != null)
            {
                handler(null, new ProgressChangedEventArgs(percentage, message));
            }
            else if (message != null)
            {
                Trace.WriteLine(message, "Progress");
            }
        }

        /// <summary>
        /// Logs a message the operator is given (e.g. an action he must perform).
        /// </summary>
        public static void OperatorLogReceive(string message)
        {
            Trace.WriteLine(message, "Operator");
        }

        #endregion

        #region collections and data

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        /// <summary>
        /// True when both arrays are null, or hold the same elements in the same order.
        /// </summary>
        public static bool ArraysEqual<T>(T[] a, T[] b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }
            return a.SequenceEqual(b);
        }

        /// <summary>
        /// The items as one text, separated by commas (empty for none).
        /// </summary>
        public static string array2a<T>(IEnumerable<T> items)
        {
            return items == null ? string.Empty : string.Join(", ", items);
        }

        /// <summary>
        /// Puts the items in a random order (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(IList<T> items)
        {
            for (int i = items.Count - 1; i > 0; i--)
            {
                int j = Random.Next(i + 1);
                T item = items[i];
                items[i] = items[j];
                items[j] = item;
            }
        }

        /// <summary>
        /// The image stored in the bytes (e.g. a PNG); null for no bytes.
        /// </summary>
        public static Image ImageFromByteArray(byte[] bytes)
        {
            if (bytes.IsNullOrEmpty())
            {
                return null;
            }
            using (var stream = new MemoryStream(bytes))
            using (Image image = Image.FromStream(stream))
            {
                return new Bitmap(image);
            }
        }

        public static void CollectGarbage()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        #endregion

        #region files

        public static string GetTempDirectory()
        {
            return Path.GetTempPath();
        }

        /// <summary>
        /// The pack URI of the root of the assembly that holds the type, e.g.
        /// "pack://application:,,,/AutomationModel;component".
        /// </summary>
        public static string TypeToResourceDirectoryInPackNotation(Type type)
        {
            return "pack://application:,,,/" + type.Assembly.GetName().Name + ";component";
        }

        /// <summary>
        /// Lets the operator choose a file to open; null when he cancels.
        /// </summary>
        public static string GetFilePathDialog(string filter, string fileName)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = filter, FileName = fileName };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        /// <summary>
        /// Lets the operator choose where to save a file; null when he cancels.
        /// </summary>
        public static string GetSaveFilePathDialog(string fileName, string filter, string defaultExtension)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { FileName = fileName, Filter = filter, DefaultExt = defaultExtension };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        #endregion

        #region windows

        /// <summary>
        /// A window sized to the content, optionally with a Close button under it. When the window
        /// closes the content is taken out of it, so the same control can be shown again later.
        /// </summary>
        public static Window GetSimpleWindowClose(string title, UIElement content, Window owner, bool closeButton = false)
        {
            var window = new Window
            {
                Title = title,
                Owner = owner,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner
            };
            if (closeButton)
            {
                var button = new Button { Content = "Close", IsCancel = true, MinWidth = 75, Margin = new Thickness(3), HorizontalAlignment = HorizontalAlignment.Right };
                button.Click += (s, e) => window.Close();
                var panel = new DockPanel();
                DockPanel.SetDock(button, Dock.Bottom);
                panel.Children.Add(button);
                panel.Children.Add(content);
                window.Content = panel;
                window.Closed += (s, e) => panel.Children.Clear();
            }
            else
            {
                window.Content = content;
                window.Closed += (s, e) => window.Content = null;
            }
            return window;
        }

        /// <summary>
        /// Like <see cref="GetSimpleWindowClose"/>, with the content in a grid and the window of the given size.
        /// </summary>
        public static Window GetSimpleWindowCloseBasedOnGrid(string title, double width, double height, UIElement content, Window owner, bool closeButton = false)
        {
            var grid = new Grid();
            grid.Children.Add(content);
            Window window = GetSimpleWindowClose(title, grid, owner, closeButton);
            window.SizeToContent = SizeToContent.Manual;
            window.Width = width;
            window.Height = height;
            window.Closed += (s, e) => grid.Children.Clear();
            return window;
        }

        /// <summary>
        /// Message boxes shown on the UI thread of the program; each one is written to the trace.
        /// </summary>
        public static class MessageBoxImpl
        {
            /// <summary>
            /// Shows the message box (owned by owner when given) and returns the answer. When log is
            /// false the message is not written to the trace.
            /// </summary>
            public static MessageBoxResult MessageBoxShow(Window owner, string text, string caption, MessageBoxButton button,
                MessageBoxImage image, MessageBoxResult defaultResult, bool log = true)
            {
                MessageBoxResult result = defaultResult;
                WpfControlExtensions.Invoke(() =>
                {
                    result = owner == null
                        ? MessageBox.Show(text, caption, button, image, defaultResult)
                        : MessageBox.Show(owner, text, caption, button, image, defaultResult);
                });
                if (log)
                {
                    Trace.WriteLine($"'{caption}': '{text}' answered {result}", "Message box");
                }
                return result;
            }

            public static MessageBoxResult MessageBoxShow(Window owner, string text, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult, bool log = true)
            {
                return MessageBoxShow(owner, text, string.Empty, button, image, defaultResult, log);
            }

            public static MessageBoxResult MessageBoxShow(Window owner, string text, bool log = true)
            {
                return MessageBoxShow(owner, text, string.Empty, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, log);
            }

            public static MessageBoxResult MessageBoxShow(string text, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
            {
                return MessageBoxShow(null, text, string.Empty, button, image, defaultResult);
            }

            public static MessageBoxResult MessageBoxShow(string text, string caption, MessageBoxButton button)
            {
                return MessageBoxShow(null, text, caption, button, MessageBoxImage.None, MessageBoxResult.None);
            }

            /// <summary>
            /// Shows an error message.
            /// </summary>
            public static void MessageBoxFail(Window owner, string text)
            {
                MessageBoxShow(owner, text, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        #endregion
    }
}
