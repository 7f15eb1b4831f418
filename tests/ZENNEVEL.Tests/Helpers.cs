using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NativeWifi;
using Xunit;
using ZENNEVEL.Properties;
using ZENNEVEL.util;
using ZENNEVEL.wlan;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZENNEVEL.Tests
{
    /// <summary>
    /// The air of the Wi-Fi stand-in. Each call names a new adapter, so no test meets the state or
    /// the handlers of another.
    /// </summary>
    static class Air
    {
        /// <summary>
        /// Each Write names its adapter test1, test2 and so on; WlanClient keeps one adapter per
        /// name for the whole process, so a fresh name gives a test fresh state and no handlers
        /// left from earlier windows.
        /// </summary>
        static int adapters;
        static readonly string file = Path.Combine(Path.GetTempPath(), "zennevel-tests-air.txt");

        public static WlanClient.WlanInterface Write(string lines, string radio = "on")
        {
            // The adapter line comes first, with a fixed MAC and the radio word, so every caller
            // line belongs to it; the third call with the default radio writes "adapter test3
            // 00:1a:2b:3c:4d:5e on" before them.
            File.WriteAllText(file, "adapter test" + Interlocked.Increment(ref adapters) + " 00:1a:2b:3c:4d:5e " + radio + "\n" + lines + "\n");
            Environment.SetEnvironmentVariable("WLAN_AIR", file);
            // ScanListener drops calls within 10 s of the last one.
            typeof(ScanListener).GetField("lastCalled", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1L);
            return new WlanClient().Interfaces[0];
        }

        public static void None()
        {
            Environment.SetEnvironmentVariable("WLAN_AIR", file + ".none");
        }

        public static void Listen(WlanClient.WlanInterface adapter)
        {
            adapter.WlanNotification += ScanListener.wlanIface_WlanNotification;
            adapter.WlanConnectionNotification += ConnectionListener.wlanIface_WlanConnectionNotification;
        }

        /// <summary>
        /// Scans and waits until the handlers subscribed before have heard the scan: a handler
        /// subscribed after them runs after them.
        /// </summary>
        public static void ScanAndWait(WlanClient.WlanInterface adapter)
        {
            var heard = new ManualResetEventSlim();
            WlanClient.WlanInterface.WlanNotificationEventHandler last = data => heard.Set();
            // Subscribing makes the stub's Listen take this interface out of the adapter's
            // listeners and append it again, so it is heard after the window's interface, whose
            // handlers came earlier; all listeners run in order in one pool work item, so Set
            // means the window's handlers have returned.
            adapter.WlanNotification += last;
            adapter.Scan();
            Assert.True(heard.Wait(10000));
            adapter.WlanNotification -= last;
        }
    }

    static class Preferences
    {
        public static void Set(string accesscode, bool active = true, bool autoConnect = true)
        {
            // Indexer writes change Settings.Default in memory only, with no Save, so a later
            // Reload brings back what was last saved.
            Settings.Default["active"] = active;
            Settings.Default["connectionAutoEnable"] = autoConnect;
            Settings.Default["accesscode"] = accesscode;
            Settings.Default["notificationEnable"] = true;
            Settings.Default["connectionRing"] = false;
            Settings.Default["logOffUrl"] = "";
        }
    }

    static class Wait
    {
        /// <summary>Pumps the window messages of this thread until the condition holds.</summary>
        public static bool Until(Func<bool> condition, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                // DoEvents lets the window's handlers and timers, Ui's message box closer among
                // them, run on this thread between checks; the condition is tested first, so one
                // that already holds returns true at once.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }
    }

    /// <summary>What SWUtil.logToFile writes to sw.log from now on.</summary>
    sealed class SwLog
    {
        /// <summary>
        /// The length of sw.log when the object is made, or 0 if there is none yet; Has reads from
        /// that offset only, so text from earlier tests does not match.
        /// </summary>
        readonly long start = File.Exists("sw.log") ? new FileInfo("sw.log").Length : 0;

        public bool Has(string text)
        {
            using (var file = new FileStream("sw.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                file.Position = start;
                return new StreamReader(file).ReadToEnd().Contains(text);
            }
        }
    }

    /// <summary>The hotspot stand-in, stubs/hotspot.py, on a free port, as the HTTP proxy.</summary>
    sealed class Hotspot : IDisposable
    {
        readonly Process process;
        readonly List<string> output = new List<string>();

        public Hotspot(params string[] options)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 makes the system choose a free port; the listener is stopped at once so
            // python3 can bind the same port.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "hotspot.py")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            var start = new ProcessStartInfo("python3", Path.Combine(dir, "stubs", "hotspot.py") + " --port " + port + " " + string.Join(" ", options))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            Assert.True(Wait.Until(() => Printed("hotspot stand-in on")));
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        public bool Printed(string text)
        {
            lock (output)
                return output.Any(line => line.Contains(text));
        }

        /// <summary>A card file of one issued card and the given free cards.</summary>
        public static string Cards(params string[] freeCards)
        {
            string file = Path.GetTempFileName();
            // Each line is a code followed by the Service, Activated, Expiration, Limit, Traffic
            // and Used fields that the Status box shows, separated by semicolons, the known card
            // first and then one line per free card with "free " before its code;
            // Cards("4000100020003000") writes two lines.
            File.WriteAllLines(file, new[] { Known + ";Premium;2026-01-01;2027-01-01;10 GB;2.4 GB;24%" }
                .Concat(freeCards.Select(card => "free " + card + ";Free;2026-12-01;2027-12-01;1 GB;0 GB;0%")));
            return file;
        }

        public const string Known = "1234567812345678";

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// The preferences window, made as Program.Main makes it. Message boxes are closed as they
    /// open, and their texts kept.
    /// </summary>
    static class Ui
    {
        public static readonly List<string> Messages = new List<string>();

        public static frmPreferences Open(int brand = 0, bool freeCard = false)
        {
            BrandUtil.brandId = brand;
            BrandUtil.freeCard = freeCard;
            Messages.Clear();
            // A WinForms timer ticks on this thread's message loop, including the loop a modal
            // message box runs, so a box opened while the form is built or a handler runs is
            // closed from inside its own loop.
            var dismiss = new System.Windows.Forms.Timer { Interval = 50 };
            dismiss.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                {
                    Messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Close();
                }
            };
            dismiss.Start();
            // Built as Program.Main builds it; a form that disposed itself in its constructor, as
            // with no adapter, is returned unshown.
            var form = new frmPreferences();
            if (!form.IsDisposed)
                form.Show();
            return form;
        }

        public static object Raise(frmPreferences form, string handler, EventArgs e = null)
        {
            MethodInfo method = typeof(frmPreferences).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
            return method.Invoke(form, method.GetParameters().Length == 0 ? new object[0] : new object[] { form, e ?? EventArgs.Empty });
        }

        public static T Control<T>(frmPreferences form, string name)
        {
            return (T)typeof(frmPreferences).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(form);
        }

        public static string Status(frmPreferences form)
        {
            return form.toolStripStatusLabel1.Text;
        }
    }
}
