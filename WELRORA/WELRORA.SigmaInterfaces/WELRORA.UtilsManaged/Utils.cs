using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using Image = System.Drawing.Image;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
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
    public static partial class Utils
    {
        /// <summary>
        /// Raised by <see cref="ReportProgress"/> (100 %, the message) and <see cref="ClearReportProgress"/>
        /// (0 %, no message); the main window shows the message in its status line.
        /// </summary>
        public static event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Raised by <see cref="ReportError"/>; the main window adds the error to its error list.
        /// </summary>
        public static event EventHandler<ApplicationExceptionEventArgs> ApplicationExceptionOccurred;

        /// <summary>
        /// The folder the program runs from.
        /// </summary>
        public static string BaseDir => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The time of day for log lines, e.g. "14:03:59.123".
        /// </summary>
        public static string Timestamp => DateTime.Now.ToString("HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);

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
        /// Reports an error the operator must know about (e.g. a warning found by a check) to the
        /// error list of the program; without one it is written to the trace.
        /// </summary>
        public static void ReportError(Exception ex)
        {
            EventHandler<ApplicationExceptionEventArgs> handler = ApplicationExceptionOccurred;
            if (handler != null)
            {
                handler(null, new ApplicationExceptionEventArgs(ex));
            }
            else
            {
                Trace.WriteLine(ExceptionToString(ex), "Reported error");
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
        /// Logs an action the operator took.
        /// </summary>
        public static void OperatorLogSend(string message)
        {
            UtilsManaged45.Utils45.OperatorLogSend(message);
        }

        /// <summary>
        /// Logs that the caller's function runs.
        /// </summary>
        public static void LogFunctionCall(object caller, [CallerMemberName] string functionName = "")
        {
            UtilsManaged45.Utils45.LogFunctionCall(caller, functionName);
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
        /// True when both are null, or both are set and equal (T's Equals).
        /// </summary>
        public static bool Equals<T>(T a, T b) where T : class
        {
            if (a == null || b == null)
            {
                return a == null && b == null;
            }
            return a.Equals(b);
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
        /// The text stored in the bytes (UTF-8); null for null.
        /// </summary>
        public static string ByteArrayToString(this byte[] bytes)
        {
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// The text as bytes (UTF-8); null for null.
        /// </summary>
        public static byte[] StringToByteArray(this string text)
        {
            return text == null ? null : Encoding.UTF8.GetBytes(text);
        }

        /// <summary>
        /// The assemblies whose company (AssemblyCompany attribute) contains the name.
        /// </summary>
        public static List<Assembly> FilterAssemblyByCompanyName(IEnumerable<Assembly> assemblies, string companyName)
        {
            return assemblies.Where(a =>
            {
                var company = a.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false).OfType<AssemblyCompanyAttribute>().FirstOrDefault();
                return company?.Company != null && company.Company.IndexOf(companyName, StringComparison.OrdinalIgnoreCase) >= 0;
            }).ToList();
        }

        /// <summary>
        /// Date and time as written in reports and logs, e.g. "2026-12-14 13:05:00".
        /// </summary>
        public static string FormatDateTime(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The version of the program (the entry assembly); empty when there is none.
        /// </summary>
        public static string GetEntryAssemblyVersion()
        {
            return Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? string.Empty;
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
        /// The save-dialog filter of the image formats <see cref="ExportControl"/> writes.
        /// </summary>
        public const string ImageFileFilterChooseSave = "PNG image (*.png)|*.png|JPEG image (*.jpg)|*.jpg|Bitmap (*.bmp)|*.bmp|TIFF image (*.tif)|*.tif|GIF image (*.gif)|*.gif";

        public const string PdfFileFilter = "PDF document (*.pdf)|*.pdf";

        /// <summary>
        /// The one-based index (as FileDialog.FilterIndex) of the filter entry for the extension
        /// (e.g. ".png"); 1 when there is none.
        /// </summary>
        public static int GetOneBasedIndexInDlgFilter(string filter, string extension)
        {
            string[] parts = (filter ?? string.Empty).Split('|');
            for (int i = 1; i < parts.Length; i += 2)
            {
                if (parts[i].Split(';').Any(p => string.Equals(p.Trim(), "*" + extension, StringComparison.OrdinalIgnoreCase)))
                {
                    return i / 2 + 1;
                }
            }
            return 1;
        }

        /// <summary>
        /// The name of the file with the suffix before its extension ("map.txt", "_x" gives
        /// "map_x.txt"); the suffix alone when there is no file.
        /// </summary>
        public static string ProposeFileName(string fileName, string suffix)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return suffix;
            }
            return Path.GetFileNameWithoutExtension(fileName) + suffix + Path.GetExtension(fileName);
        }

        /// <summary>
        /// Lets the operator choose a file to open in the folder; null when he cancels.
        /// </summary>
        public static string GetFileDialog(string initialDirectory, string filter, string defaultExtension)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { InitialDirectory = initialDirectory, Filter = filter, DefaultExt = defaultExtension };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        /// <summary>
        /// Writes what the control shows as an image file; the format follows the extension
        /// (png, jpg, bmp, tif, gif).
        /// </summary>
        public static void ExportControl(FrameworkElement control, string fileName)
        {
            int width = (int)Math.Ceiling(control.ActualWidth), height = (int)Math.Ceiling(control.ActualHeight);
            if (width <= 0 || height <= 0)
            {
                throw new InvalidOperationException("The control has no size (is it shown?).");
            }
            var bitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            bitmap.Render(control);
            System.Windows.Media.Imaging.BitmapEncoder encoder;
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
                    break;
                case ".bmp":
                    encoder = new System.Windows.Media.Imaging.BmpBitmapEncoder();
                    break;
                case ".tif":
                case ".tiff":
                    encoder = new System.Windows.Media.Imaging.TiffBitmapEncoder();
                    break;
                case ".gif":
                    encoder = new System.Windows.Media.Imaging.GifBitmapEncoder();
                    break;
                default:
                    encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                    break;
            }
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmap));
            using (var stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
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
        /// False when the element sits in a tab item that is not selected (so it is not shown);
        /// true otherwise.
        /// </summary>
        public static bool IsParentTabItemSelected(DependencyObject element)
        {
            for (DependencyObject current = element; current != null; current = LogicalTreeHelper.GetParent(current) ?? (current is System.Windows.Media.Visual ? System.Windows.Media.VisualTreeHelper.GetParent(current) : null))
            {
                if (current is TabItem tabItem)
                {
                    return tabItem.IsSelected;
                }
            }
            return true;
        }

        /// <summary>
        /// The place, size and state of the window as text, for <see cref="RestoreWindowPlacement"/>.
        /// </summary>
        public static string SerializeWindowPlacement(Window window)
        {
            Rect bounds = window.WindowState == WindowState.Normal ? new Rect(window.Left, window.Top, window.Width, window.Height) : window.RestoreBounds;
            return string.Join(";", new[] { bounds.Left, bounds.Top, bounds.Width, bounds.Height }.Select(v => v.ToString(System.Globalization.CultureInfo.InvariantCulture)))
                + ";" + (window.WindowState == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal);
        }

        /// <summary>
        /// Puts the window where <see cref="SerializeWindowPlacement"/> found it; nothing happens for
        /// an empty or unreadable text or a place off all screens.
        /// </summary>
        public static void RestoreWindowPlacement(Window window, string placement)
        {
            string[] parts = (placement ?? string.Empty).Split(';');
            double[] values = new double[4];
            if (parts.Length != 5 || !parts.Take(4).Select((p, i) => double.TryParse(p, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out values[i])).All(ok => ok))
            {
                return;
            }
            var bounds = new Rect(values[0], values[1], values[2], values[3]);
            var screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            if (bounds.Width <= 0 || bounds.Height <= 0 || !screen.IntersectsWith(bounds))
            {
                return;
            }
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = bounds.Left;
            window.Top = bounds.Top;
            window.Width = bounds.Width;
            window.Height = bounds.Height;
            if (Enum.TryParse(parts[4], out WindowState state) && state == WindowState.Maximized)
            {
                window.WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// Message boxes shown on the UI thread of the program; each one is written to the trace.
        /// </summary>
        public static partial class MessageBoxImpl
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
