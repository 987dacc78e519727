/*
 * Starts the WPF application by hand. It creates a named single-instance mutex, loads the XML
 * configuration from the user's roaming application data folder, opens the per-user registry key
 * and reads the saved address, then runs the main window. The static properties hold state that
 * the windows share. The registry key must be opened before AutoConnect is read, because that
 * property reads and writes through it. Unhandled dispatcher exceptions are written to the Windows
 * Application event log.
 */
using DevExpress.Xpf.Core;
using Microsoft.Win32;
using JalviRio.ZalveRex.Rotator.Classes;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Res = JalviRio.ZalveRex.Rotator.Properties.Settings;

namespace JalviRio.ZalveRex.Rotator
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region "Properties"
        #region "Static"
        internal static Mutex InstanceMutex { get; set; }
        internal static string IPAddress { get; set; }
        /// <summary>
        /// Reads the stored value as text and parses it as a boolean, defaulting to true when the
        /// value is absent; bool.Parse throws if the stored text is not a boolean word.
        /// </summary>
        internal static bool AutoConnect { get { return bool.Parse(Registry.GetValue("Autoconnect", true).ToString()); } set { Registry.SetValue("Autoconnect", value); } }
        public static Client.Device Device { get; set; }
        public static RegistryKey Registry { get; set; }
        internal static bool NoManual { get; set; }
        #endregion
        #endregion
        #region "Methods"
        #region "Static"
        [STAThread]
        public static void Main(params string[] args)
        {
            // OpenExisting throws when no mutex of that name exists, and the catch then creates
            // one owned by this thread; either way InstanceMutex ends up set.
            try { InstanceMutex = Mutex.OpenExisting("RotatorGeniusDesktop"); }
            catch { InstanceMutex = new Mutex(true, "RotatorGeniusDesktop"); }
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            JalviRio.ZalveRex.Rotator.Classes.Configuration.Load(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\BRATALIN Signature\\Rotator Genius\\Configuration.xml");
            Registry = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\BRATALIN Signature\\Rotator Genius");
            // The saved address is loaded only when auto-connect is enabled; otherwise IPAddress
            // stays null.
            if (AutoConnect) IPAddress = (string)Registry.GetValue("IPAddress", null);
            // Only an argument exactly equal to "-nomanual" sets the flag, and the comparison is
            // case-sensitive.
            NoManual = args.Any(it => it == "-nomanual");
            ApplicationThemeHelper.ApplicationThemeName = null;
            App app = new App();
            app.ShutdownMode = ShutdownMode.OnMainWindowClose;

            app.InitializeComponent();
            // The handler does not set e.Handled, so the exception still goes unhandled after it
            // is logged.
            app.DispatcherUnhandledException += AppObject_DispatcherUnhandledException;
            app.Run(new Main());
        }

        public static void AppObject_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                EventLog eventLog = new EventLog("Application");
                eventLog.Source = "BRATALIN Signature";
                // The exception message is logged under "Description" and its type under
                // "Exception Info", with event ID 1; any failure while writing the log is
                // swallowed by the empty catch.
                eventLog.WriteEntry(string.Format("Application: {0}\nVersion: {1}\nFramework Version: {2}\nDescription: {3}\nException Info: {4}\nStack:\n{5}", AppDomain.CurrentDomain.FriendlyName, System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion, Environment.Version, e.Exception.Message, e.Exception.GetType().ToString(), e.Exception.StackTrace), EventLogEntryType.Error, 1);
            }
            catch { }
        }
        #endregion

        #endregion

    }
}
