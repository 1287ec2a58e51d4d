/*
 * Runs a WPF tool that keeps one EnOcean-BACnet gateway model and a document wrapping it, and
 * replaces both when a HID device connects. Startup registers the debug log, takes a named mutex,
 * builds a device-less default document, loads settings, then creates the HID communicator. On
 * connect a device-backed gateway replaces the current one, and its configuration is loaded and
 * polling started on a worker thread. Disconnect only stops polling. Dispatcher exceptions are
 * shown with their inner-exception chain and marked handled.
 */
using Device.Net;
using Nortaza.Configuration;
using Nortaza.Documents;
using Nortaza.Gateway.EnOcean.BacNet;
using Nortaza.Gateway.IO;
using Nortaza.Info;
using Nortaza.IO.Communication;
using EnOceanBacNetTool.Documents;
using EnOceanBacNetTool.Properties;

using Hid.Net.Windows;

using Gateway = Nortaza.Gateway;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace EnOceanBacNetTool {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        /// <summary>
        /// Static, so the mutex stays referenced for the whole process lifetime.
        /// </summary>
        private static Mutex appMutex;

        private IAboutProvider _about;
        private Gateway.IGateway _gateway;
        private GatewayDocument _document;
        private IDocumentContainer _documentContainer;

        public static App CurrentApp { get { return Current as App; } }

        public IAboutProvider AboutProvider { get { return _about; } }
        internal Settings SettingsProvider { get; private set; }
        public ICommunicator Communicator { get; private set; }
        internal Gateway.IGateway Gateway {
            get { return _gateway; }
            // Stops the outgoing gateway's poller before replacing it. This needs a pollable
            // gateway already stored, which InitData provides at startup.
            private set {
                ((Gateway.IPollable)_gateway).GetPoller().StopPolling();
                _gateway = value;

                void UpdateValue() {
                    Document = (GatewayDocument)CreateDocument(value).Document;
                }

                // The connect handler may run off the UI thread, so the document rebuild is
                // invoked synchronously on the dispatcher. Document's setter touches MainWindow,
                // which needs that thread.
                bool isInvokeRequired = !Current.Dispatcher.CheckAccess();
                if (isInvokeRequired) {
                    Current.Dispatcher.Invoke(UpdateValue);
                } else {
                    UpdateValue();
                }

            }
        }
        internal GatewayDocument Document {
            get { return _document; }
            // MainWindow must already be a MainWindow, because the as-cast yields null otherwise
            // and the assignment would throw.
            set {
                _document = value;
                (MainWindow as MainWindow).Document = value;
            }
        }

        internal GatewayDocument DefaultDocument { get; private set; }

        public static IDocumentContainer CreateDocument() {
            return CreateDocument(CreateData());
        }
        public static IDocumentContainer CreateDocument(Gateway.IO.IDevice Device) {
            return CreateDocument(CreateData(Device));
        }
        /// <summary>
        /// Only EnOcean-BACnet gateways can back a GatewayDocument; any other gateway gets an
        /// ArgumentException.
        /// </summary>
        public static IDocumentContainer CreateDocument(Gateway.IGateway data) {
            if (!(data is Gateway.IEnOceanBacNetGateway)) {
                throw new ArgumentException($"The data must be an {typeof(Gateway.IEnOceanBacNetGateway).Name}.", nameof(data));
            }

            return new GatewayDocumentContainer(new GatewayDocument((Gateway.IEnOceanBacNetGateway)data));
        }
        public static IDocumentContainer CreateDocument(string fileName, Gateway.IGateway data) {
            if (!(data is Gateway.IEnOceanBacNetGateway)) {
                throw new ArgumentException($"The data must be an {typeof(Gateway.IEnOceanBacNetGateway).Name}.", nameof(data));
            }

            return new GatewayDocumentContainer(new GatewayDocument(fileName, (Gateway.IEnOceanBacNetGateway)data));
        }
        /// <summary>
        /// The model is built from saved data with a null device, so a document opened this way has
        /// no hardware behind it.
        /// </summary>
        public static IDocumentContainer CreateDocument(string fileName, EnOceanBacNetGatewayData data) {
            var model = new Gateway.GatewayFactory().CreateEnOceanBacNet(data, (Gateway.IO.IDevice)null);

            return new GatewayDocumentContainer(new GatewayDocument(fileName, model));
        }

        public static Gateway.IGateway CreateData() {
            return CreateData(null);
        }
        public static Gateway.IGateway CreateData(Gateway.IO.IDevice Device) {
            var model = new Gateway.GatewayFactory().CreateEnOceanBacNet(Device);
            // Every model created here gets the same polling interval, set before any polling
            // starts.
            model.GetPoller().PollingInterval = 1000;

            return model;
        }

        public void FlushDebugOutput() {
            // Trace and Debug share their listeners, and Trace.Flush is kept in release builds.
            Trace.Flush();
        }

        protected override void OnExit(ExitEventArgs e) {
            // Settings are saved and the trace flushed after the base exit work, so the log file
            // also receives output produced during shutdown.
            base.OnExit(e);

            SettingsProvider.Save();
            FlushDebugOutput();
        }
        protected override void OnStartup(StartupEventArgs e) {
            _about = AboutProviders.AssemblyAboutProvider;
            RegisterDebugListener();
            Nortaza.Wpf.TextboxSelectAllOnFocus.TurnOn();
            base.OnStartup(e);

            // Order matters here. InitData sets the gateway that the Gateway setter later stops,
            // and InitSettings must run before InitCommunication because the communicator is given
            // SettingsProvider.
            CreateMutex();
            InitData();
            InitSettings();
            InitCommunication();
        }
        private void CreateMutex() {
            // Requests initial ownership of a mutex named from the about title, so every instance
            // of this tool uses the same system-wide name.
            appMutex = new Mutex(true, $"Nortaza.{_about.Title}", out bool mutexAdded);
        }
        private void InitCommunication() {
            var logger = new DebugLogger();
            var tracer = new DebugTracer();
            WindowsHidDeviceFactory.Register(logger, tracer);

            Communicator = new HidCommunicator(SettingsProvider);
            Communicator.OnConnected += async (object sender, EventArgs eA) => {
                // Assigning Gateway stops the old poller and rebuilds the document first.
                // Configuration loading and polling then run on the thread pool so the handler
                // does not block the caller while they run.
                Gateway = CreateData(Communicator as Gateway.IO.IDevice);
                await System.Threading.Tasks.Task.Run(() => {
                    // Loads the configuration before polling starts, as the factory reset does.
                    ((Gateway.IEnOceanBacNetGateway)Gateway).LoadConfig(CancellationToken.None);
                    ((Gateway.IPollable)Gateway).GetPoller().StartPolling();
                });
            };
            // Only polling stops; the device-backed gateway and its document stay current until
            // the next connect.
            Communicator.OnDisconnected += (object sender, EventArgs eA) => {
                ((Gateway.IPollable)Gateway).GetPoller().StopPolling();
            };
        }
        private void InitData() {
            _documentContainer = CreateDocument();
            DefaultDocument = (GatewayDocument)_documentContainer.Document;
            _document = DefaultDocument;
            _gateway = _document.Content;
        }
        private void InitSettings() {
            SettingsProvider = Settings.Default;
            var portableSettings = new PortableSettings(SettingsProvider);
            SettingsProvider.Reload();
        }
        private void RegisterDebugListener() {
            // The log path comes from resources. Registering first in OnStartup lets later debug
            // output reach this file.
            var logListener = new TextWriterTraceListener(EnOceanBacNetTool.Properties.Resources.DebugLogFilePath);
            Debug.Listeners.Add(logListener);
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
            // Recursively appends the InnerException of the list's last entry until it is null. An
            // exception with one inner yields a two-item list, giving message lines "[0]: outer
            // message" and "[1]: inner message".
            void GetInnerExceptions(IList<Exception> exList) {
                var ex = exList.Last().InnerException;
                if (ex != null) {
                    exList.Add(ex);
                    GetInnerExceptions(exList);
                }
            }
            var exceptionList = new List<Exception>() { e.Exception };
            GetInnerExceptions(exceptionList);
            var message = "An unhandled exception just occurred.\n";
            for (int i = 0; i < exceptionList.Count; i++) {
                message += $"[{i}]: { exceptionList[i].Message }\n";
            }
            // Uses the main window as owner when one exists, so the box stays in front of it.
            if (this.MainWindow != null) {
                MessageBox.Show(this.MainWindow, message, _about.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            } else {
                MessageBox.Show(message, _about.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
            // Marking the exception handled keeps WPF from terminating the application after the
            // message box closes.
            e.Handled = true;
        }
    }
}
