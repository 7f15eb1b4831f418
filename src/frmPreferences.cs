/*
 * Runs the tray-resident preferences window for a hotspot login client, tying stored settings,
 * WLAN notifications and hotspot web calls together. Load checks the .NET version and WiFi radio
 * state and closes the app on fatal failures, then fills in a free card, reads settings into the
 * controls and attaches listeners. The toolbar, the tray context menu and the tray icon all lead
 * into the same handlers, so scan, status, log-off and disconnect behave the same from either
 * place. The form hides to the tray instead of closing unless `_close` is set first. Other threads
 * update the log-off buttons through `changeLogoffButtons`, which marshals onto the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Collections.Specialized;
using NativeWifi;
using ZENNEVEL.wlan;
using ZENNEVEL.util;
using ZENNEVEL.Properties;
using System.Threading;

namespace ZENNEVEL
{
    public partial class frmPreferences : Form
    {

        /// <summary>
        /// Set only by the two Close actions (toolbar and tray menu) just before calling Close();
        /// while false, FormClosing cancels the close and minimizes to the tray.
        /// </summary>
        private bool _close = false;
        /// <summary>
        /// Used only on Windows XP, where no scan notifications are subscribed; created once by
        /// addListeners when the app is active and disposed and nulled when it is not.
        /// </summary>
        private System.Threading.Timer scanTimer;
        // The client whose interfaces hold the listeners, kept so that they can be removed and
        // keep getting notifications.
        private WlanClient wlanClient;

        public frmPreferences()
        {
            InitializeComponent();   
        }

        /// <summary>
        /// The order matters: branding is applied before any dialog, the two fatal checks come
        /// before anything touches settings, and checkFreeCard runs before readSettings so a newly
        /// saved free card already shows in the fields.
        /// </summary>
        private void frmPreferences_Load(object sender, EventArgs e)
        {
            //detect all errors and redirect to MyHandler
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // The handler only logs the exception message; it does not keep the process running
            // after an unhandled exception.
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(MyHandler);

            changeBrand();
            
            //check if we have the right framework
            if (!checkForFramework())
            {
                // tsbClose_Click sets `_close` first, so FormClosing lets this close go through
                // instead of minimizing; the return stops the rest of Load from running.
                tsbClose_Click(sender, e);
                return;
            }

            //Check if WiFi card is disabled
            if (isWiFiEnabled() == 2)
            {
                // Only the fatal result 2 closes the app; result 1 (a radio switched off) lets
                // startup continue with the Scan button disabled.
                tsbClose_Click(sender, e);
                return;
            }
            
            //showing any OS messages
            showOSMessage();
        
            //Check for free cards and save
            checkFreeCard();

            //read settings
            readSettings();

            //add tooltips
            addTooltips();

            //add listeners
            addListeners();
            
            // Add menu
            notifyIcon1.ContextMenuStrip = contextMenuStrip1;

        }

        //changes the brand name and logo
        private void changeBrand()
        {
            // Brand 0 keeps the images and title from the designer resources; any other brand
            // replaces the title, the window and tray icons and the logo.
            if (BrandUtil.brandId != 0)
            {
                Text = BrandUtil.getFormTitle();
                Icon = BrandUtil.getIcon();
                pbLogo.Image = BrandUtil.getLogo();
                notifyIcon1.Icon = BrandUtil.getIcon();
            }
        }

        //Check for .NET framework
        private bool checkForFramework()
        {
            // Any exception in this block, such as a missing NDP key or a subkey name that does
            // not parse as a number, falls to the catch and returns true, so startup continues.
            try
            {
                RegistryKey installedVersions = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP");
                string[] nameSubKeys = installedVersions.GetSubKeyNames();
                installedVersions.Close();
                // The last subkey name loses its first character and is parsed with the invariant
                // culture; for example "v3.5" becomes 3.5, fails the 4.0 test and shows the error,
                // while "v4" becomes 4.0 and passes.
                double largestVersion = Convert.ToDouble(nameSubKeys[nameSubKeys.Length - 1].Remove(0, 1),
                    System.Globalization.CultureInfo.InvariantCulture);
                SWUtil.logToFile("Found .NET framework version: " + largestVersion);

                if (largestVersion >= 4.0)
                {
                    return true;
                }
                else
                {
                    MessageBox.Show("You need .NET Framework 4.0 to run the application.\n" +
                    "You can download .NET Framework 4.0 from http://www.microsoft.com/download/en/details.aspx?displaylang=en&id=17851 \n" +
                        "The application will now close!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            catch
            {
                return true;
            }
        }


        //checks if wi-fi is on
        private int isWiFiEnabled()
        {
            // Result codes: 0 means every radio is on, 1 means a radio is switched off, and 2
            // means no usable adapter, which makes Load close the app. Each interface can
            // overwrite the value, so the last one that sets it decides.
            int retVal = 0;
            try
            {

                // Retrieve the Wi-Fi interfaces
                WlanClient client = new WlanClient();
                // Only the first entry of PhyRadioState is read for each interface.
                if (client.Interfaces.Length > 0)
                {
                    SWUtil.logToFile("Found interfaces count: " + client.Interfaces.Length);
                    foreach (WlanClient.WlanInterface wlanIface in client.Interfaces)
                    {

                        /* WinXP doesn't have this fields */
                        if (!OSUtil.isWinXP())
                        {
                            SWUtil.logToFile("Found interface. HardwareState: " +
                                wlanIface.RadioState.PhyRadioState[0].dot11HardwareRadioState);
                            SWUtil.logToFile("Found interface. SoftwareState: " +
                                wlanIface.RadioState.PhyRadioState[0].dot11SoftwareRadioState);

                            /* values can be On and Off */
                            if (wlanIface.RadioState.PhyRadioState[0].dot11HardwareRadioState == Wlan.Dot11RadioState.Unknown ||
                                wlanIface.RadioState.PhyRadioState[0].dot11SoftwareRadioState == Wlan.Dot11RadioState.Unknown)
                            {
                                SWUtil.logToFile("Found interface. State Unknown");
                                // Unknown is not Off, so the next test also takes the continue
                                // branch and the value 2 stays unless a later interface overwrites
                                // it.
                                retVal = 2;
                                MessageBox.Show("No WiFi Adapter detected. The application will close!",
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }

                            if (wlanIface.RadioState.PhyRadioState[0].dot11HardwareRadioState != Wlan.Dot11RadioState.Off &&
                                wlanIface.RadioState.PhyRadioState[0].dot11SoftwareRadioState != Wlan.Dot11RadioState.Off)
                            {
                                continue;
                            }
                            else
                            {
                                SWUtil.logToFile("Found interface. State Off");
                                retVal = 1;
                                MessageBox.Show("Please enable your WiFi Adapter and restart the application!", "Disabled", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                // Scan is disabled here because the app keeps running with result
                                // 1.
                                tsbScan.Enabled = false;
                            }
                        }
                        else
                        {
                            SWUtil.logToFile("WinXP Interface State: " + wlanIface.InterfaceState.ToString());
                            // On XP the radio-state fields are not read; an interface in the
                            // NotReady state counts as no adapter.
                            if (wlanIface.InterfaceState == Wlan.WlanInterfaceState.NotReady)
                            {
                                retVal = 2;
                                MessageBox.Show("Error starting the application. Please check these and try again.\n" +
                                    "  You have .NET Framework 4.0 installed.\n  " +
                                    "You have WinXP SP3 installed.\n  " +
                                    "You have active and enabled WiFi adapter.\n", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }                        
                    }
                }
                else
                {
                    SWUtil.logToFile("No interface found");
                    retVal = 2;
                    MessageBox.Show("No WiFi Adapter detected. The application will close!",
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Win32Exception ex)
            {
                SWUtil.logToFile("isWiFiEnabled caught Win32Exception: " + ex.Message);
                if (SWUtil.logSW)
                    Console.WriteLine("isWiFiEnabled caught : " + ex.Message);
                retVal = 2;
                MessageBox.Show("No WiFi Adapter detected. The application will close!",
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                SWUtil.logToFile("isWiFiEnabled caught Exception: " + ex.Message);
                if (SWUtil.logSW)
                    Console.WriteLine("isWiFiEnabled caught : " + ex.Message);
                retVal = 2;
                MessageBox.Show("Error starting the application. Please check these and try again.\n" +
                                    "  You have .NET Framework 4.0 installed.\n" +
                                    "  Your OS is WinXP SP3 and up.\n" +
                                    "  You have active and enabled WiFi adapter.\n", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return retVal;
        }

        /// <summary>
        /// Static, and registered in Load on the current AppDomain, so it receives unhandled
        /// exceptions from every thread in the app.
        /// </summary>
        static void MyHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            if (SWUtil.logSW)
                Console.WriteLine("MyHandler caught : " + e.Message);
            SWUtil.logToFile("MyHandler caught : " + e.Message);
        }

        private void showOSMessage()
        {
            // 0 means an unsupported OS and 1 means XP without SP3; any other value shows nothing.
            // Either message is only a warning, and Load carries on afterwards.
            int os_check = OSUtil.checkOsVersion();
            if (os_check == 0)
            {
                MessageBox.Show("Your OS version is not supported!",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (os_check == 1)
            {
                MessageBox.Show("Only WindowsXP Service Pack 3 is supported! \n"+
                "You can download WinXP SP3 from http://www.microsoft.com/download/en/details.aspx?id=24",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #region logic

        //Check for a free card
        private void checkFreeCard()
        {
            // Runs only for brands that hand out free cards, and only when the stored access code
            // is empty or whitespace, so an existing code is never replaced.
            if (BrandUtil.freeCard)
            {
                String accesscode = Settings.Default["accesscode"].ToString();
                if (accesscode == null || accesscode.Trim().Length == 0)
                {
                    //we have a free card, lets get it and enable connecting and settings saving.
                    accesscode = getFreeCardNumber();
                    // "-1" and "0" are result codes from getFreeCardNumber and the server, not
                    // card numbers; any other reply is stored as the code.
                    if ("-1".Equals(accesscode))
                    {
                        MessageBox.Show("Error getting the free card number!",
                                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else if ("0".Equals(accesscode))
                    {
                        MessageBox.Show("No more available free cards!",
                                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        // Activation and auto connect are turned on together with the code and
                        // saved at once, so readSettings, which runs next in Load, shows them
                        // checked.
                        Settings.Default["accesscode"] = accesscode;
                        Settings.Default["active"] = true;
                        Settings.Default["connectionAutoEnable"] = true;
                        Settings.Default.Save();
                        MessageBox.Show("Your free card number is saved!",
                                        "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
        }

        private String getFreeCardNumber()
        {
            // Stays "-1" when no MAC address is found or the request throws, which checkFreeCard
            // reports as an error.
            String accesscode = "-1";
            String macpc = "";

            WlanClient client = new WlanClient();
            // The loop overwrites macpc on each pass, so with several adapters the MAC of the last
            // interface is sent.
            foreach (WlanClient.WlanInterface wlanIface in client.Interfaces)
            {
                macpc = SWUtil.GetMacFromString( wlanIface.NetworkInterface.GetPhysicalAddress().ToString() );
            }

            if (macpc != null && macpc.Trim().Length > 0)
            {
                try
                {
                    // The server reply is returned as is; checkFreeCard reads "0" as no cards
                    // left.
                    accesscode = HttpUtils.getUrl(HttpUtils.FREE_CARD_URL + "?mac=" + macpc);
                }
                catch (Exception ex)
                {
                    if (SWUtil.logSW)
                        Console.WriteLine("WindowsWISPr.getFreeCardNumber: error:" + ex.Message);
                }
            }
            return accesscode;
        }

        #endregion logic

        /// <summary>
        /// Stored values are objects; the flags go through Convert.ToBoolean and the code through
        /// ToString, so a missing access code setting would throw here.
        /// </summary>
        private void readSettings()
        {
            //read current settings
            cbActive.Checked = Convert.ToBoolean(Settings.Default["active"]);
            mbAccessCode.Text = Settings.Default["accesscode"].ToString();
            cbAutoConnect.Checked = Convert.ToBoolean(Settings.Default["connectionAutoEnable"]);
            cbNotifications.Checked = Convert.ToBoolean(Settings.Default["notificationEnable"]);
            cbSound.Checked = Convert.ToBoolean(Settings.Default["connectionRing"]);
        }

        private void addTooltips()
        {
            //set the tooltips
            toolTip1.SetToolTip(cbActive, "Check to activate automatic MITEVEX Login");
            toolTip1.SetToolTip(label1, "Your 16 digit MITEVEX access code");
            toolTip1.SetToolTip(mbAccessCode, "Your 16 digit MITEVEX access code");
            toolTip1.SetToolTip(cbAutoConnect, "Automatically connect to any available MITEVEX Hot Spot");
            toolTip1.SetToolTip(cbNotifications, "Receive notifications when you connect to MITEVEX Hot Spot");
            toolTip1.SetToolTip(cbSound, "Play sound when you connect to MITEVEX Hot Spot");
            toolTip1.SetToolTip(btnSave, "Save these preferences");
        }

        /// <summary>
        /// Called from Load, after Save and after every log-off, so it must be safe to repeat: each
        /// handler is removed before it is added, and the XP timer is created only while scanTimer
        /// is null.
        /// </summary>
        private void addListeners()
        {
            // Add event listeners to each interface on this system.
            bool winXP = OSUtil.isWinXP();
            if (wlanClient == null)
                wlanClient = new WlanClient();
            foreach (WlanClient.WlanInterface wlanIface in wlanClient.Interfaces)
            {
                // Listeners are attached only when the saved active flag is on and the interface
                // is not NotReady; otherwise they are detached from that interface.
                if (Convert.ToBoolean(Settings.Default["active"]) && wlanIface.InterfaceState != Wlan.WlanInterfaceState.NotReady)
                {
                    // The handlers are static methods, so a -= with a new delegate removes an
                    // equal one added before; removing first keeps a repeated call from adding
                    // it twice.
                    wlanIface.WlanConnectionNotification -= new WlanClient.WlanInterface.WlanConnectionNotificationEventHandler(ConnectionListener.wlanIface_WlanConnectionNotification);
                    wlanIface.WlanConnectionNotification += new WlanClient.WlanInterface.WlanConnectionNotificationEventHandler(ConnectionListener.wlanIface_WlanConnectionNotification);
                    if (winXP)
                    {
                        if (OSUtil.isWinXP() && scanTimer == null)
                        {
                            SWUtil.logToFile("Scan timer setup");
                            TimerCallback callBackObj = new TimerCallback(ScanListener.scanXP);
                            // Due time 0 runs the XP scan callback at once, and then it repeats
                            // every 15000 ms (15 s) on a thread-pool thread.
                            scanTimer = new System.Threading.Timer(callBackObj, null, 0, 15000);
                        }
                    }
                    else
                    {
                        wlanIface.WlanNotification -= new WlanClient.WlanInterface.WlanNotificationEventHandler(ScanListener.wlanIface_WlanNotification);
                        wlanIface.WlanNotification += new WlanClient.WlanInterface.WlanNotificationEventHandler(ScanListener.wlanIface_WlanNotification);
                    }
                    SWUtil.logToFile("Added Listeners");
                }
                else
                {
                    wlanIface.WlanConnectionNotification -= new WlanClient.WlanInterface.WlanConnectionNotificationEventHandler(ConnectionListener.wlanIface_WlanConnectionNotification);
                    if (winXP)
                    {
                        // A single timer serves every interface, so one inactive or NotReady
                        // interface stops scanning for all of them.
                        if (scanTimer != null)
                        {
                            scanTimer.Dispose();
                            scanTimer = null;
                        }
                    }
                    else
                    {
                        wlanIface.WlanNotification -= new WlanClient.WlanInterface.WlanNotificationEventHandler(ScanListener.wlanIface_WlanNotification);
                    }
                    SWUtil.logToFile("Removed Listeners");
                }
                //Update the status button
                Boolean no_wifi = false;
                if (winXP)
                {
                    SWUtil.logToFile("WinXP Interface State: " + wlanIface.InterfaceState.ToString());
                    if (wlanIface.InterfaceState == Wlan.WlanInterfaceState.NotReady)
                    {
                        no_wifi = true;
                    }
                }
                else
                {
                    SWUtil.logToFile("HardwareState: " +
                        wlanIface.RadioState.PhyRadioState[0].dot11HardwareRadioState);
                    SWUtil.logToFile("SoftwareState: " +
                        wlanIface.RadioState.PhyRadioState[0].dot11SoftwareRadioState);
                    // The radio counts as off if either the software or the hardware switch
                    // reports Off.
                    if (wlanIface.RadioState.PhyRadioState[0].dot11SoftwareRadioState == Wlan.Dot11RadioState.Off ||
                        wlanIface.RadioState.PhyRadioState[0].dot11HardwareRadioState == Wlan.Dot11RadioState.Off)
                    {
                        no_wifi = true;
                    }
                }

                if (no_wifi)
                {
                    toolStripStatusLabel1.Text = "Please enable WiFi!";
                    toolStripStatusLabel1.ForeColor = Color.DarkRed;
                }
                else
                {
                    toolStripStatusLabel1.Text = "Active";
                    toolStripStatusLabel1.ForeColor = Color.Black;
                }

            }
        }

        /// <summary>
        /// Minimizing swaps the window for the tray icon; returning to Normal, also triggered by
        /// the tray actions that set WindowState, hides the icon again.
        /// </summary>
        private void frmPreferences_Resize(object sender, EventArgs e)
        {
            if (FormWindowState.Minimized == this.WindowState)
            {
                notifyIcon1.Visible = true;
                //Hide system taskbar entry for minimized form
                notifyIcon1.ShowBalloonTip(200);
                this.Hide();
            }

            else if (FormWindowState.Normal == this.WindowState)
            {
                notifyIcon1.Visible = false;
                this.Show();
                this.Focus();
            }
        }

        /// <summary>
        /// The title-bar close button only minimizes to the tray; a real close needs `_close` set
        /// by one of the Close actions.
        /// </summary>
        private void frmPreferences_FormClosing(object sender, FormClosingEventArgs e)
        {
            //reduce the chance of unexpected close
            e.Cancel = !_close;
            if (_close)
            {
                try
                {
                    // A real close first logs off and disconnects; any exception is logged and
                    // swallowed so that the window still closes.
                    tsbDisconnect_Click(sender, e);
                }
                catch (Win32Exception ex)
                {
                    SWUtil.logToFile("FormClose caught Win32Exception: " + ex.Message);
                    if (SWUtil.logSW)
                        Console.WriteLine("FormClose caught : " + ex.Message);
                }
                catch (Exception ex)
                {
                    SWUtil.logToFile("FormClose caught Exception: " + ex.Message);
                    if (SWUtil.logSW)
                        Console.WriteLine("FormClose caught : " + ex.Message);
                }
            }
            else
            {
                this.WindowState = FormWindowState.Minimized;
            }
        }

        /// <summary>
        /// The five settings are saved before addListeners runs because it reads the active flag
        /// from Settings, not from the checkbox.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            //save settings
            Settings.Default["active"] = cbActive.Checked;
            Settings.Default["accesscode"] = mbAccessCode.Text;
            Settings.Default["connectionAutoEnable"] = cbAutoConnect.Checked;
            Settings.Default["notificationEnable"] = cbNotifications.Checked;
            Settings.Default["connectionRing"] = cbSound.Checked;
            Settings.Default.Save();

            //remove/add listeners
            addListeners();

            //disconnect if disabled the app or the auto connect is disabled and we are logged off
            if ( (!cbActive.Checked) 
                || ( (!cbAutoConnect.Checked) && WISPrUtil.getLogOffUrl() != null) )
            {
                WlanClient client = new WlanClient();
                foreach (WlanClient.WlanInterface wlanIface in client.Interfaces)
                {
                    // Each interface has its own try, so one failing Disconnect does not stop the
                    // others, though each failure shows its own dialog.
                    try
                    {
                        wlanIface.Disconnect();
                    }
                    catch (Win32Exception ex)
                    {
                        SWUtil.logToFile("Save caught Win32Exception: " + ex.Message);
                        if (SWUtil.logSW)                            
                            Console.WriteLine("Save caught : " + ex.Message);
                        MessageBox.Show("Disconnect not supported!",
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    catch (Exception ex)
                    {
                        SWUtil.logToFile("Save caught Exception: " + ex.Message);
                        if (SWUtil.logSW)                            
                            Console.WriteLine("Save caught : " + ex.Message);
                        MessageBox.Show("Disconnect not supported!",
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }                
            }
        }

        /// <summary>
        /// Also called by Load when a startup check fails.
        /// </summary>
        private void tsbClose_Click(object sender, EventArgs e)
        {
            _close = true;
            Close();
        }

        /// <summary>
        /// A fresh WlanClient is used here rather than the wlanClient field; each interface is
        /// asked to scan separately, and a failure on one shows a dialog and moves on to the next.
        /// </summary>
        private void tsbScan_Click(object sender, EventArgs e)
        {
            if (SWUtil.logSW)
                Console.WriteLine("Scan Button Clicked");
            WlanClient client = new WlanClient();
            foreach (WlanClient.WlanInterface wlanIface in client.Interfaces)
            {
                try
                {
                    wlanIface.Scan();
                }
                catch (Win32Exception ex)
                {
                    SWUtil.logToFile("Scan caught Win32Exception: " + ex.Message);
                    if (SWUtil.logSW)
                        Console.WriteLine("Scan caught : " + ex.Message);
                    MessageBox.Show("Scan not supported!",
                            "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception ex)
                {
                    SWUtil.logToFile("Scan caught Exception: " + ex.Message);
                    if (SWUtil.logSW)
                        Console.WriteLine("Scan caught : " + ex.Message);
                    MessageBox.Show("Scan not supported!",
                            "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            if (SWUtil.logSWL)
                Console.WriteLine("Scan Button Clicked");
        }

        /// <summary>
        /// Shows the status for the stored access code, not the unsaved text in the box, together
        /// with the connected network name or "Not connected."
        /// </summary>
        private void tsbStatus_Click(object sender, EventArgs e)
        {
            String accesscode = Settings.Default["accesscode"].ToString();

            // If the request fails, getCardStatus returns an unparsed bean, and the dialog still
            // shows whatever its getters give.
            StatusBean status = getCardStatus(accesscode);

            /* get the ssid */
            String network = WISPrUtil.getConnectedNetworkName();
            String message = "";

            if (network != null)
            {
                message = message + "Connected to: " + network + "\n\n";
            }
            else
            {
                message = message + "Not connected.\n\n";
            }

            message = message + "Card:       " + accesscode + "\n";
            message = message + "Service:    " + status.getService() + "\n";
            message = message + "Activated:  " + status.getActivation() + "\n";
            message = message + "Expiration: " + status.getExpiration() + "\n";
            message = message + "Limit:      " + status.getLimit() + "\n";
            message = message + "Traffic:    " + status.getTraffic() + "\n";
            message = message + "Used:       " + status.getUsed() + "\n";        
            
            MessageBox.Show(message, "Status",
                                    MessageBoxButtons.OK, MessageBoxIcon.Information);
        }


        #region logic

        /*
         * We know this is flawed since anyone can get the status of any card
         * by the card number, but it is what it is.
         * This is good when you login on the same card from multiple computers.
         */
        private StatusBean getCardStatus(String username)
        {
            // The card number is posted as the username field, with the default retry count.
            NameValueCollection postVariables = new NameValueCollection();
            postVariables.Add("username", username);

            StatusBean status = new StatusBean();
            try
            {
                // Any failure, network or parse, is swallowed and only written to the console when
                // logSW is on, so callers always get a bean back.
                String response = HttpUtils.getUrlByPost(HttpUtils.CARD_STATUS_URL, postVariables, null, HttpUtils.DEFAULT_MAX_RETRIES);
                status.parseString(response);
            }
            catch (Exception ex)
            {
                if (SWUtil.logSW)
                    Console.WriteLine("getCardStatus: error:" + ex.Message);
            }

            return status;
        }

        #endregion logic

        /// <summary>
        /// With no log-off URL no request is sent, but the buttons are still reset and the
        /// listeners re-applied.
        /// </summary>
        private void tsbLogoff_Click(object sender, EventArgs e)
        {
            string logoffUrl = WISPrUtil.getLogOffUrl();
            if (SWUtil.logSW)
                Console.WriteLine("Logoff Button Clicked:" + logoffUrl);

            if (logoffUrl != null)
            {
                // This call is not wrapped in a try, so a failed request throws to the caller
                // before the buttons are reset; FormClosing catches it, but the toolbar and menu
                // paths do not.
                HttpUtils.getUrl(logoffUrl);
                if (SWUtil.logSWL)
                    Console.WriteLine("Logoff Button Clicked");
                WISPrUtil.logoffSettings();
                notifyIcon1.ShowBalloonTip(1000, "LogOff", "You have logged off.", ToolTipIcon.Info);
            }
        
            //always disable, someone could have disabled from context
            tsbLogoff.Enabled = false;
            // Only the toolbar buttons are reset here; the tray menu items keep their state until
            // changeLogoffButtons is called.
            tsbDisconnect.Enabled = false;
            tsbScan.Enabled = true;
            addListeners();
        }

        private void frmPreferences_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Hides the tray icon so it does not stay in the notification area after the app
            // exits.
            notifyIcon1.Visible = false;
        }

        /// <summary>
        /// Each tray menu item forwards to the matching toolbar handler, so both places share one
        /// behavior; Close sets `_close` just like tsbClose_Click.
        /// </summary>
        private void contextMenuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem == tsmiClose)
            {
                _close = true;
                Close();
            }
            if (e.ClickedItem == tsmiRestore)
            {
                this.Show();
                this.WindowState = FormWindowState.Normal;
                this.Focus();
            }
            if (e.ClickedItem == tsmiScan)
            {
                tsbScan_Click(sender, e);
            }
            if (e.ClickedItem == tsmiLogOff)
            {
                tsbLogoff_Click(sender, e);
            }
            if (e.ClickedItem == tsmiInfo)
            {
                tsbStatus_Click(sender, e);
            }
            if (e.ClickedItem == tsmiDisconnect)
            {
                tsbDisconnect_Click(sender, e);
            }
        }

        /// <summary>
        /// Wired to both click and double-click; only the left button restores the window, and the
        /// right button is left to the context menu assigned in Load.
        /// </summary>
        private void notifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.Show();
                this.WindowState = FormWindowState.Normal;
                this.Focus();
            }

        }

        /// <summary>
        /// The log-off step runs first, so a failed log-off request throws and WISPrUtil.disconnect
        /// is never reached.
        /// </summary>
        private void tsbDisconnect_Click(object sender, EventArgs e)
        {
            //Disconnect but save username and password for auto reconnect.
            tsbLogoff_Click(sender, e);

            WISPrUtil.disconnect();
        }

        /// <summary>
        /// Public entry for code outside the form, possibly on other threads; true enables LogOff
        /// and Disconnect and disables Scan in both the toolbar and the tray menu, and false does
        /// the reverse.
        /// </summary>
        public void changeLogoffButtons(bool enabled)
        {
            ChangeLogoffButtonsToolStrip(enabled);
            ChangeLogoffButtonsMenu(enabled);
        }

        public void ChangeLogoffButtonsToolStrip(bool enabled)
        {
            // Invoke is synchronous: the calling thread waits until the UI thread has run the same
            // method again with the same argument.
            if (this.toolStrip1.InvokeRequired)
            {
                ChangeLogoffButtonsToolStripCallback d = new ChangeLogoffButtonsToolStripCallback(ChangeLogoffButtonsToolStrip);
                this.Invoke(d, new object[] { enabled });
            }
            else
            {
                tsbLogoff.Enabled = enabled;
                tsbDisconnect.Enabled = enabled;
                tsbScan.Enabled = !enabled;
            }
        }

        public void ChangeLogoffButtonsMenu(bool enabled)
        {
            // Tests toolStrip1 rather than the menu for InvokeRequired, the same check the toolbar
            // half uses.
            if (this.toolStrip1.InvokeRequired)
            {
                ChangeLogoffButtonsMenuCallback d = new ChangeLogoffButtonsMenuCallback(ChangeLogoffButtonsMenu);
                this.Invoke(d, new object[] { enabled });
            }
            else
            {
                tsmiLogOff.Enabled = enabled;
                tsmiDisconnect.Enabled = enabled;
                tsmiScan.Enabled = !enabled;
            }
        }

        /// <summary>
        /// These delegate types match the two public methods so that they can be passed to Invoke.
        /// </summary>
        private delegate void ChangeLogoffButtonsMenuCallback(bool enabled);
        private delegate void ChangeLogoffButtonsToolStripCallback(bool enabled);

    }        
}
