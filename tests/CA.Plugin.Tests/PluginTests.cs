/*
 * Tests drive the plugin end to end as a web page would. The class fixture starts its application
 * context once, on an STA thread that runs a Windows Forms message loop. Send opens a fresh
 * WebSocket to localhost port 5987 for each call, sends one message and returns the first JSON
 * reply, which tests check by its Message, Status and Data fields. Other tests reach the tray icon
 * and its menu by reflection and click Info or Exit. Every test shares the one context, its server
 * and its loop.
 */
using EDOC.CA.Plugin.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WebSocketSharp;
using Xunit;

namespace EDOC.CA.Plugin.Tests
{
    // The application context as Program.Main and RunApplication start it, once for the run:
    // its WebSocket server holds port 5987. Its message loop runs on a thread of its own.
    public class PluginFixture
    {
        /// <summary>
        /// Context and Ui are assigned on the UI thread before ready is set, so once the
        /// constructor's wait returns, tests can read them.
        /// </summary>
        public EdocCaPluginApplicationContext Context { get; private set; }
        public SynchronizationContext Ui { get; private set; }
        public Thread UiThread { get; }

        public PluginFixture()
        {
            log4net.Config.XmlConfigurator.Configure(new FileInfo("EDOC.CA.Plugin.exe.config"));
            // The web page's origin, as a user lists it in AllowedOrigins of the program's .exe.config.
            var settings = (ApplicationSettingsBase)typeof(EdocCaPluginApplicationContext).Assembly
                .GetType("EDOC.CA.Plugin.Properties.Settings").GetProperty("Default").GetValue(null);
            // Changed in memory only, with no Save, before the context is created.
            settings["AllowedOrigins"] = "https://edoc.example";
            var ready = new ManualResetEventSlim();
            // STA, as Windows Forms and NotifyIcon need, and a background thread so the test
            // process can still exit if the loop never ends.
            UiThread = new Thread(() =>
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Context = new EdocCaPluginApplicationContext();
                // Created on the loop's own thread, so posts to it run inside Application.Run; the
                // Exit test clicks the menu through it.
                Ui = new WindowsFormsSynchronizationContext();
                ready.Set();
                Application.Run(Context);
            }) { IsBackground = true };
            UiThread.SetApartmentState(ApartmentState.STA);
            UiThread.Start();
            // Waits up to 30 seconds for Context and Ui to be assigned.
            Assert.True(ready.Wait(30000), "the application context did not start");
        }

        /// <summary>
        /// Reads the context's private trayIcon field anew on each access.
        /// </summary>
        public NotifyIcon TrayIcon => (NotifyIcon)typeof(EdocCaPluginApplicationContext)
            .GetField("trayIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Context);

        /// <summary>
        /// Single throws when no item, or more than one item, has this text, so a renamed or
        /// duplicated menu entry fails the test.
        /// </summary>
        public MenuItem Menu(string text) => TrayIcon.ContextMenu.MenuItems.Cast<MenuItem>().Single(m => m.Text == text);
    }

    public class PluginTests : IClassFixture<PluginFixture>
    {
        private readonly PluginFixture plugin;
        /// <summary>
        /// xUnit builds a new class instance per test, so this is loaded each time; only its serial
        /// and public key are used.
        /// </summary>
        private readonly X509Certificate2 testCertificate = new X509Certificate2("test.pfx", "test");

        public PluginTests(PluginFixture plugin)
        {
            this.plugin = plugin;
        }

        private static JObject Send(string path, string message, string origin = null)
        {
            // Each call uses its own connection, which is closed on dispose after the first reply.
            using (var ws = new WebSocket("ws://localhost:5987" + path) { Origin = origin })
            {
                string reply = null;
                var received = new ManualResetEventSlim();
                ws.OnMessage += (s, e) => { reply = e.Data; received.Set(); };
                ws.Connect();
                // A handshake refused by the server leaves the socket not open, and null is
                // returned without sending; the origin check in the sign test relies on this.
                if (ws.ReadyState != WebSocketState.Open) return null;
                ws.Send(message);
                // Waits up to 20 seconds for the reply.
                Assert.True(received.Wait(20000), "no reply from " + path);
                return JObject.Parse(reply);
            }
        }

        [Fact]
        public void SignHash_SignsTheHashWithTheCertificatesPrivateKey()
        {
            // The SHA-1 digest of a fixed string, sent as base64; the check below only passes if
            // the plugin signs it as a SHA-1 digest with PKCS#1 v1.5 padding.
            var hash = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes("EDOC-CA"));
            var request = new SignHashRequestDto { DataHash = Convert.ToBase64String(hash), SerialNumber = testCertificate.SerialNumber };

            var reply = Send("/sign-hash", JsonConvert.SerializeObject(request), "https://edoc.example");

            Assert.Equal("Lấy chữ ký thành công", (string)reply["Message"]);
            Assert.Equal((int)StatusEnum.Success, (int)reply["Status"]);
            var signature = Convert.FromBase64String((string)reply["Data"]);
            Assert.True(testCertificate.GetRSAPublicKey().VerifyHash(hash, signature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
            // A page of an origin that is not listed is refused at the handshake.
            Assert.Null(Send("/sign-hash", JsonConvert.SerializeObject(request), "https://other.example"));
        }

        [Fact]
        public void SignHash_EmptyMessage_IsAnsweredWithTheInputError()
        {
            // Sent with no Origin, and still answered, so a connection without an origin is
            // accepted.
            var reply = Send("/sign-hash", "");

            Assert.Equal((int)StatusEnum.Error, (int)reply["Status"]);
            Assert.Equal("Dữ liệu đầu vào không được để trống.", (string)reply["Message"]);
        }

        [Fact]
        public void SignHash_UnknownSerial_AnswersTheExceptionMessageAndLogsIt()
        {
            // Serial "00" is expected to match no certificate. Data must be JSON null, and the
            // error text the plugin returns must also appear in its log.
            var request = new SignHashRequestDto { DataHash = "AAAA", SerialNumber = "00" };

            var reply = Send("/sign-hash", JsonConvert.SerializeObject(request));

            Assert.Equal((int)StatusEnum.Error, (int)reply["Status"]);
            Assert.Equal(JTokenType.Null, reply["Data"].Type);
            // FileShare.ReadWrite lets the file open while the plugin's logger still holds it for
            // writing.
            using (var log = new FileStream(Path.Combine("logs", "edoc-ca-plugin.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Assert.Contains((string)reply["Message"], new StreamReader(log).ReadToEnd());
            }
        }

        [Fact]
        public void GetCertInfo_AnswersThePickedCertificateOfTheStore()
        {
            var reply = Send("/get-cert-info", "");

            Assert.Equal("Lấy CTS thành công", (string)reply["Message"]);
            Assert.Equal((int)StatusEnum.Success, (int)reply["Status"]);
            var data = reply["Data"];
            var picked = new X509Certificate2(Convert.FromBase64String((string)data["Base64"]));
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                // The picked certificate must come from the current user's personal store,
                // compared by thumbprint.
                Assert.Contains(store.Certificates.Cast<X509Certificate2>(), c => c.Thumbprint == picked.Thumbprint);
            }
            Assert.Equal(picked.SerialNumber, (string)data["Serial"]);
            Assert.Equal(picked.Subject, (string)data["SubjectCN"]);
            Assert.Equal(picked.Issuer, (string)data["IssuerCN"]);
            // Expiry is expected as day/month/year with leading zeros, for example 05/03/2027.
            Assert.Equal(picked.NotAfter.ToString("dd/MM/yyyy"), (string)data["NotAfter"]);
        }

        [Fact]
        public void Info_ShowsTheBoxWithNameVersionAndSupport()
        {
            string caption = null, text = null;
            var thread = new Thread(() =>
            {
                // The timer ticks on this thread while the message box's modal loop runs inside
                // PerformClick. Each tick looks for the box; once found, it stops, reads the
                // caption and the private text field, and closes the box so PerformClick returns
                // and the thread ends.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                    if (box == null) return;
                    timer.Stop();
                    caption = box.Text;
                    text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    box.Close();
                };
                timer.Start();
                plugin.Menu("Info").PerformClick();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            // Twenty seconds bound the wait for the box to be found and closed.
            Assert.True(thread.Join(20000), "the Info box was not shown");
            Assert.Equal("EDOC-CA Plugin Infomation", caption);
            Assert.Equal("Name: EDOC-CA Plugin " + Environment.NewLine + "Version: 1.0.0 " + Environment.NewLine
                + "Support: support@helpdesk.example", text);
        }

        [Fact]
        public void Exit_HidesTheTrayIconShownWithItsBalloonAndEndsTheLoop()
        {
            var trayIcon = plugin.TrayIcon;
            Assert.True(trayIcon.Visible);
            Assert.Equal("EDOC-CA Plugin 1.0.0 đã chạy.", trayIcon.BalloonTipText);

            // Posted to the loop's thread, which owns the tray icon; Exit must hide the icon and
            // end Application.Run there.
            plugin.Ui.Post(_ => plugin.Menu("Exit").PerformClick(), null);

            // Join returns only when Application.Run has returned on the fixture thread.
            Assert.True(plugin.UiThread.Join(20000), "Application.Run did not end");
            Assert.False(trayIcon.Visible);
        }
    }
}
