/*
 * Holds process-wide application state behind a lazily created singleton: the auto-close and
 * auto-record flags, the current main window, a pending rename title for a history item, and a
 * captured list of display items. DataInit starts a background thread that serves a named pipe,
 * and each connection that sends a line opens a new MainWindow on the UI thread. LoadTheme chooses
 * a brush dictionary by high-contrast mode and swaps it into the application's resources.
 * OnHighContrastChanged later swaps it again and tells the window to refresh, and it relies on the
 * dictionary reference that LoadTheme caches.
 */
using BraveVel.Resource;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using Evritra.Voice.Addin.Utilities;
using BraveVel.Utilities;
using System.IO.Pipes;
using System.IO;
using System.Text.RegularExpressions;

// <summary>
// Class Helper. wrap some basic funcation implements
// </summary>
namespace BraveVel
{
    public class Helper
    {
        private static readonly string TAG = "Helper";
        private static Helper mInstance = null;
        private MainWindow mWindow;
        // spaceStr is used to widen the title
        private string spaceStr = "".PadLeft(100, ' ');
        private string mTitle;
        private string mNewTitle;
        private bool autoClose = false;
        private bool autoRecord = false;
        private int mDirLen = 0;
        private ResourceDictionary mAppResourceDictionary;
        private List<DisplayUtil.DisplayItem> displayList;

        /// <summary>
        /// get singleton Instance of Helper.
        /// </summary>
        public static Helper Instance
        {
            get
            {
                // The lock is taken on the static TAG string on every access, so two threads
                // reading Instance at the same time still get one shared object.
                lock (TAG)
                {
                    if (mInstance == null)
                    {
                        mInstance = new Helper();
                    }
                }

                return mInstance;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Helper"/> class.
        /// </summary>
        public Helper() { }

        /// <summary>
        /// PipeRec.
        /// </summary>
        private void PipeRec()
        {
            while (true)
            {
                // Each loop pass builds a fresh two-way server on the same name, and the using
                // block disposes it before the next pass, which frees the name for reuse.
                using (var pipe = new NamedPipeServerStream("testpipe", PipeDirection.InOut))
                {
                    Console.WriteLine("NamedPipeServerStream object created.");

                    // Wait for a client to connect

                    Console.Write("Waiting for client connection...");

                    // Blocks this thread until a client connects, so nothing below runs until
                    // then.
                    pipe.WaitForConnection();

                    Console.WriteLine("Client connected.");

                    // An IOException while reading, such as the client dropping the connection, is
                    // written to the console, and the loop then waits on a new pipe.
                    try
                    {

                        using (StreamReader sr = new StreamReader(pipe))
                        {

                            string line;

                            // A client that connects and closes without sending a line ends this
                            // loop at once, and no window opens.
                            while ((line = sr.ReadLine()) != null)
                            {

                                Console.WriteLine("Received from server: {0}", line);

                                Logger.Debug("help","receve msg");

                                Logger.Debug("help", "new window and show");
                                // Invoke runs the lambda on the UI thread and waits for it,
                                // because WPF windows must be created on the dispatcher's thread.
                                // The new window replaces mWindow, so GetWindow and
                                // OnHighContrastChanged act on the newest one.
                                Application.Current.Dispatcher.Invoke(() =>
                                  {
                                      mWindow = new MainWindow();
                                      mWindow.Show();
                                  });
                                Logger.Debug("help", "after window and show");

                                // Only the first line of each connection is read. Leaving the loop
                                // disposes the reader and the pipe, and the outer loop then
                                // listens again.
                                break;

                            }
                        }

                    }

                    catch (IOException e)
                    {

                        Console.WriteLine("ERROR: {0}", e.Message);

                    }

                }

            }
        }

        /// <summary>
        /// DataInit.
        /// </summary>
        public void DataInit() {
            // A second call constructs another server on the same pipe name, which the default
            // one-instance limit refuses with an IOException outside the try. The listener is a
            // background thread, so it does not keep the process alive once the windows close.
            Thread thread = new Thread(PipeRec);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Method SetAutoClose. Description.
        /// </summary>
        /// <param name="isAutoClose">Param isAutoClose</param>
        public void SetAutoClose(bool isAutoClose)
        {
            autoClose = isAutoClose;
        }

        /// <summary>
        /// Method GetAutoClose. Description.
        /// </summary>
        /// <returns>  return bool </returns>
        public bool GetAutoClose()
        {
            return autoClose;
        }
        /// <summary>
        /// Method SetAutoRecord. Description.
        /// </summary>
        /// <param name="isAutoRecord">param isAuotRecord</param>
        public void SetAutoRecord(bool isAutoRecord)
        {
            autoRecord = isAutoRecord;
        }
        /// <summary>
        /// Method GetAutoRecord. Description.
        /// </summary>
        /// <returns>return value bool</returns>
        public bool GetAutoRecord()
        {
            return autoRecord;
        }

        /// <summary>
        /// Method SetWindow. Description.
        /// </summary>
        /// <param name="window">MainWindow</param>
        public void SetWindow(MainWindow window)
        {
            mWindow = window;
        }

        /// <summary>
        /// Method GetWindow. Description.
        /// </summary>
        /// <returns> MainWindow</returns>
        public MainWindow GetWindow()
        {
            return mWindow;
        }

        /// <summary>
        /// Method GetTitle.Get Title string.
        /// </summary>
        /// <returns> return string</returns>
        public string GetTitle()
        {
            // The result is the title resource, then the 100 spaces of spaceStr, then the
            // application's base directory.
            return StringResources.Title + spaceStr + AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        }

        /// <summary>
        /// Method SetHistoryEditItemNewTitle.
        /// </summary>
        /// <param name="title"/>
        public void SetHistoryEditItemNewTitle(string title)
        {
            mNewTitle = title;
        }

        /// <summary>
        /// Method SetHistoryEditItemTitle.
        /// </summary>
        /// <param name="title">param title</param>
        /// <param name="pathLen">param pathLen</param>
        public void SetHistoryEditItemTitle(string title, int pathLen)
        {
            // Setting the new title to the same value as the stored one makes
            // GetHistoryEditItemTitle return false until SetHistoryEditItemNewTitle supplies a
            // different name.
            mDirLen = pathLen;
            mTitle = title;
            mNewTitle = title;
        }

        /// <summary>
        /// Method GetHistoryEditItemTitle.
        /// </summary>
        /// <param name="title">param title</param>
        /// <returns>return bool</returns>
        public bool GetHistoryEditItemTitle(out string title)
        {
            // The out value is always the pending title, even when the method returns false.
            title = mNewTitle;

            // The checks run in this order. For example, with a stored title of "Notes", a new
            // title of "Notes" gives false for being unchanged, "Notes:1" gives false for the
            // colon, and "Notes 2" gives true if it fits the length limit.
            if (mTitle == mNewTitle)
            {
                return false;
            }

            if (string.IsNullOrEmpty(title))
            {
                return false;
            }

            if (IfExistIllegalChar(title))
            {
                return false;
            }

            // The length is counted in UTF-16 characters, and a title exactly at
            // FileUtil.MaxTitleLength is accepted.
            if (title.Length > FileUtil.MaxTitleLength)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Method IfExistIllegalChar.
        /// </summary>
        /// <param name="checkText">param checkText </param>
        /// <returns>return bool</returns>
        public bool IfExistIllegalChar(string checkText)
        {
            bool ret = false;
            // The set is < > / \ | : " * ?. A null checkText throws, which the caller's empty
            // check prevents.
            Regex regex = new Regex("[<>/\\\\|:\"*?]");

            if (regex.IsMatch(checkText))
            {
                ret = true;
            }

            return ret;
        }

        public void SetScreenShot() {
            // Takes a snapshot at call time. GetScreenShot returns this same list object, or null
            // before the first call.
            displayList = DisplayUtil.GetDisplayItems();
        }

        public List<DisplayUtil.DisplayItem> GetScreenShot() { 
            return displayList;
        }
        public void LoadTheme()
        {
            try {
                // Cached on the first call, so later calls and OnHighContrastChanged work on this
                // same nested dictionary.
                if (mAppResourceDictionary == null)
                {
                    mAppResourceDictionary = Application.Current.Resources.MergedDictionaries[0];
                }
                Logger.Debug(TAG, "Begin and IsHighcontrast = {0}", System.Windows.SystemParameters.HighContrast);
                if (SystemParameters.HighContrast)
                {
                    // Two front entries are removed and one is inserted, so this expects at least
                    // two entries and leaves the list one shorter. With fewer entries RemoveAt
                    // throws, and the catch below logs it.
                    mAppResourceDictionary.MergedDictionaries.RemoveAt(0);
                    mAppResourceDictionary.MergedDictionaries.RemoveAt(0);
                    ResourceDictionary dict = new ResourceDictionary()
                    {
                        Source = new Uri("pack://application:,,,/BraveVel;component/Views/Styles/HighContrastSolidBrushes.xaml", UriKind.RelativeOrAbsolute)
                    };
                    mAppResourceDictionary.MergedDictionaries.Insert(0, dict);
                }
                else
                {
                    mAppResourceDictionary.MergedDictionaries.RemoveAt(0);
                    mAppResourceDictionary.MergedDictionaries.RemoveAt(0);
                    ResourceDictionary dict = new ResourceDictionary()
                    {
                        Source = new Uri("pack://application:,,,/BraveVel;component/Views/Styles/SolidBrushes.xaml", UriKind.RelativeOrAbsolute)
                    };
                    mAppResourceDictionary.MergedDictionaries.Insert(0, dict);
                }
                Logger.Debug(TAG, "End");
            } catch (Exception ex) {
                Logger.Error(TAG, "Failed for {0}", ex.Message);
            }
        }

        public void OnHighContrastChanged() {
            try
            {
                Logger.Debug(TAG, "Begin and IsHighcontrast = {0}", System.Windows.SystemParameters.HighContrast);
                if (SystemParameters.HighContrast)
                {
                    // Only index 0 is replaced here: the brush dictionary that LoadTheme or an
                    // earlier call inserted there.
                    mAppResourceDictionary.MergedDictionaries.RemoveAt(0);
                    ResourceDictionary dict = new ResourceDictionary()
                    {
                        Source = new Uri("pack://application:,,,/BraveVel;component/Views/Styles/HighContrastSolidBrushes.xaml", UriKind.RelativeOrAbsolute)
                    };
                    mAppResourceDictionary.MergedDictionaries.Insert(0, dict);
                }
                else
                {
                    mAppResourceDictionary.MergedDictionaries.RemoveAt(0);
                    ResourceDictionary dict = new ResourceDictionary()
                    {
                        Source = new Uri("pack://application:,,,/BraveVel;component/Views/Styles/SolidBrushes.xaml", UriKind.RelativeOrAbsolute)
                    };
                    mAppResourceDictionary.MergedDictionaries.Insert(0, dict);
                }

                // If LoadTheme never ran or no window is set, a null reference throws, either here
                // or earlier at the dictionary. The catch logs it, and any dictionary swap already
                // made stays in place.
                mWindow.HighContrastSwitch();
                Logger.Debug(TAG, "End");
            }
            catch (Exception ex)
            {
                Logger.Error(TAG, "Failed for {0}", ex.Message);
            }
        }
    }
}
