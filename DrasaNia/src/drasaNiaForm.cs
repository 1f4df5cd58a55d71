/*
 * Runs as a tray-only window that, unless a self-update is taken at startup, keeps a TCP link to a
 * database server and relays the game's LAN broadcasts to other players over UDP. The constructor
 * checks for an update, builds the menu, resolves the game path, adds a UPnP mapping and calls
 * connect. connect starts databaseWorkerRun on its own thread, which logs in and then polls for
 * the player list, and starts a raw-socket capture that onReceive keeps re-arming. Both paths
 * share static fields: onReceive reads the client list the poller fills, and the poller and menu
 * read the port-forward flag onReceive sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using UPnPSharp;
using static DrasaNia.cncNetcodec.packets.decode;

namespace DrasaNia {
    /// <summary>
    /// Form that is hidden on load and never shown; the tray icon, its menu and its balloon tips
    /// are the whole interface.
    /// </summary>
    public class drasaNiaForm : Form {
        #region Components

        private IContainer components;
        private NotifyIcon drasaNiaTray;
        private ContextMenuStrip drasaNiaMenu;
        private ToolStripMenuItem Exit;
        private ToolStripMenuItem Chat;
        private ToolStripMenuItem Forums;
        private ToolStripMenuItem Forward;
        private ToolStripMenuItem How;
        private ToolStripMenuItem Launch;
        private ToolStripMenuItem Specify;
        private ToolTip drasaNiaGameNotification;

        #endregion Components

        #region Properties
        //General Variables
        public static drasaNiaXml myXMLSettings = new drasaNiaXml();
        public static bool mySpeechEnabled = false;
        //Client
        public static drasaNiaClientList myClientList = new drasaNiaClientList();
        //Server
        public static drasaNiaServerList myServerList = new drasaNiaServerList();
        //Communication
        public static Thread myDatabaseThread;
        /// <summary>
        /// TCP connection to the database server; it is replaced on every connect, and closing it
        /// in disconnect makes a blocked Receive in the worker throw.
        /// </summary>
        public static Socket myDatabaseSocket;
        public static Socket myPortCheckerSocket;
        /// <summary>
        /// UDP socket used only to send relayed broadcast payloads to each listed client.
        /// </summary>
        public static Socket mySendingSocket;
        /// <summary>
        /// Raw IP socket in receive-all mode, so it captures every IP packet on the internal
        /// address, not only those sent to a bound port.
        /// </summary>
        public static Socket myReceivingSocket;
        public static UPnPSharp.UPnPSharp myPortForwarder;
        public static IPEndPoint myReceivingEndPoint;
        public static IPAddress myExternalAddress;
        public static IPAddress myInternalAddress;
        /// <summary>
        /// The internal address as converted by methods.dotToIntIP.
        /// </summary>
        public static int myInternalAdressInt;
        /// <summary>
        /// Cleared by disconnect and by a failure in the database loop; the loop runs while it is
        /// true, and the tray double-click uses it to choose between connecting and disconnecting.
        /// </summary>
        public static bool myConnected;
        /// <summary>
        /// Set by onReceive when a port-check reply arrives and never cleared here.
        /// </summary>
        public static bool myPortForwarded;
        /// <summary>
        /// Login bytes built by getClientInfo and sent once after each successful connect.
        /// </summary>
        public static byte[] myClientDetails;
        public static byte[] myListRequest;
        /// <summary>
        /// Counts database polls so that the port warning waits until the sixth one.
        /// </summary>
        public static int myPortForwardChecks;
        /// <summary>
        /// Passed unchanged as the executable file name when the game is launched.
        /// </summary>
        public static string myGamePath;
        public static bool myGameRunning;

        #endregion Properties

        #region Main Win32 functions

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(drasaNiaForm));
            this.drasaNiaTray = new System.Windows.Forms.NotifyIcon(this.components);
            this.drasaNiaMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.How = new System.Windows.Forms.ToolStripMenuItem();
            this.Launch = new System.Windows.Forms.ToolStripMenuItem();
            this.Specify = new System.Windows.Forms.ToolStripMenuItem();
            this.Chat = new System.Windows.Forms.ToolStripMenuItem();
            this.Forums = new System.Windows.Forms.ToolStripMenuItem();
            this.Forward = new System.Windows.Forms.ToolStripMenuItem();
            this.Exit = new System.Windows.Forms.ToolStripMenuItem();
            this.drasaNiaGameNotification = new System.Windows.Forms.ToolTip(this.components);
            this.drasaNiaMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // drasaNiaTray
            // 
            this.drasaNiaTray.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.drasaNiaTray.BalloonTipTitle = "Game hosted!";
            this.drasaNiaTray.ContextMenuStrip = this.drasaNiaMenu;
            this.drasaNiaTray.Icon = ((System.Drawing.Icon)(resources.GetObject("drasaNiaTray.Icon")));
            this.drasaNiaTray.Visible = true;
            this.drasaNiaTray.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.drasaNiaTray_MouseDoubleClick);
            // 
            // drasaNiaMenu
            // 
            this.drasaNiaMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.How,
            this.Launch,
            this.Specify,
            this.Chat,
            this.Forums,
            this.Forward,
            this.Exit});
            this.drasaNiaMenu.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.drasaNiaMenu.Name = "drasaNiaMenu";
            this.drasaNiaMenu.Size = new System.Drawing.Size(169, 158);
            this.drasaNiaMenu.Opened += new System.EventHandler(this.drasaNiaMenu_Opened);
            this.drasaNiaMenu.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.drasaNiaMenu_ItemClicked);
            // 
            // How
            // 
            this.How.Name = "How";
            this.How.Size = new System.Drawing.Size(168, 22);
            this.How.Text = "How to play";
            // 
            // Launch
            // 
            this.Launch.Enabled = false;
            this.Launch.Name = "Launch";
            this.Launch.Size = new System.Drawing.Size(168, 22);
            this.Launch.Text = "Launch C&C95";
            // 
            // Specify
            // 
            this.Specify.Name = "Specify";
            this.Specify.Size = new System.Drawing.Size(168, 22);
            this.Specify.Text = "Select C&C95 path";
            // 
            // Chat
            // 
            this.Chat.Name = "Chat";
            this.Chat.Size = new System.Drawing.Size(168, 22);
            this.Chat.Text = "Chat";
            // 
            // Forums
            // 
            this.Forums.Name = "Forums";
            this.Forums.Size = new System.Drawing.Size(168, 22);
            this.Forums.Text = "Forums";
            // 
            // Forward
            // 
            this.Forward.Enabled = false;
            this.Forward.Name = "Forward";
            this.Forward.Size = new System.Drawing.Size(168, 22);
            this.Forward.Text = "Forward Port";
            // 
            // Exit
            // 
            this.Exit.Name = "Exit";
            this.Exit.Size = new System.Drawing.Size(168, 22);
            this.Exit.Text = "Exit";
            // 
            // drasaNiaGameNotification
            // 
            this.drasaNiaGameNotification.IsBalloon = true;
            // 
            // drasaNiaForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(4, 0);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "drasaNiaForm";
            this.Text = "DrasaNia";
            this.Load += new System.EventHandler(this.drasaNiaForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.drasaNiaForm_FormClosed);
            this.drasaNiaMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion Windows Form Designer generated code

        #endregion Main Win32 functions

        #region drasaNiaForm()
        public static SpeechLib.SpVoice mySpeaker = new SpeechLib.SpVoiceClass();
        /// <summary>
        /// Class constructor
        /// </summary>
        public drasaNiaForm() {
            // A true result means the new executable is already in place, so the process exits
            // with code 101 without building any UI.
            if(updateClient()) {
                Environment.Exit(101);
            }
            else {
                InitializeComponent();
                // Order matters: getClientInfo, called from initilizeComms, fills
                // myInternalAddress and myClientDetails, which connect and the worker need, and
                // myPortForwarder must exist before initilizeComms adds the mapping.
                initilizeVariables();
                initilizeObjects();
                initilizeComms();
                connect();
            }
        }

        /// <summary>
        /// Set initial variables
        /// </summary>
        private void initilizeVariables() {
            myConnected = false;
            myPortForwarded = false;
            myPortForwardChecks = 0;
            myGameRunning = false;
            drasaNiaTray.Text = "Players: " + myClientList.Count;
        }
        /// <summary>
        /// Set initial objects
        /// </summary>
        private void initilizeObjects() {
            // Maps the configured user port to the same port for UDP; the mapping is added in
            // initilizeComms and removed in disconnect.
            myPortForwarder = new UPnPSharp.UPnPSharp(myXMLSettings.DRASANIA_USER_PORT,myXMLSettings.DRASANIA_USER_PORT,"UDP",true, myXMLSettings.DRASANIA_USER_UPDATECLIENTEXE);
            //Find CnC95 if not already set
            if (myXMLSettings.DRASANIA_USER_GAMEPATH.Trim().Length.Equals(0)) {
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Westwood\\Command & Conquer Windows 95 Edition");
                if (rk != null && rk.GetValue("InstallPath") != null) {
                    myGamePath = rk.GetValue("InstallPath").ToString();
                    ToolStripItem[] tsi = drasaNiaMenu.Items.Find("Launch", true);
                    tsi[0].Enabled = true;
                }
            }
            else {
                myGamePath = myXMLSettings.DRASANIA_USER_GAMEPATH;
                ToolStripItem[] tsi = drasaNiaMenu.Items.Find("Launch", true);
                tsi[0].Enabled = true;
            }
        }
        #endregion drasaNiaForm()

        #region initilizeComms()
        /// <summary>
        /// Returns true only when the user accepted an update and the files were swapped; any
        /// exception shows a message and ends the process with code 101.
        /// </summary>
        public bool updateClient()
        {
            try
            {
                // Every running process whose name matches the update destination setting is
                // killed and waited for before anything is downloaded.
                System.Diagnostics.Process[] pname = System.Diagnostics.Process.GetProcessesByName(myXMLSettings.DRASANIA_USER_UPDATECLIENTDST);
                foreach (System.Diagnostics.Process process in pname)
                {
                    process.Kill();
                    process.WaitForExit();
                }
                WebClient web = new WebClient();
                Stream stream = web.OpenRead(myXMLSettings.DRASANIA_USER_UPDATECLIENTHOST + "version.txt");
                StreamReader sr = new StreamReader(stream);
                // Only the first line of version.txt is used, trimmed.
                string newversion = sr.ReadLine().Trim();
                string oldversion = string.Empty;
                stream.Close();
                Assembly assembly = Assembly.Load(Assembly.GetExecutingAssembly().FullName);
                // The local version is the Configuration string of the assembly's
                // AssemblyConfigurationAttribute; if several match, the last one read wins.
                foreach (Attribute a in assembly.GetCustomAttributes(true))
                {
                    if (a is AssemblyConfigurationAttribute)
                    {
                        oldversion = (a as AssemblyConfigurationAttribute).Configuration.Trim();
                    }
                }
                // Versions are compared as plain strings, not ordered, so a server version lower
                // than the local one still offers an update.
                if (oldversion != newversion)
                {
                    DialogResult doUpdate = MessageBox.Show("A new version has been detected: [" + newversion + "] - Would you like to upgrade now?", "Update Found", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (doUpdate == DialogResult.Yes)
                    {
                        web.DownloadFile(myXMLSettings.DRASANIA_USER_UPDATECLIENTSRC, myXMLSettings.DRASANIA_USER_UPDATECLIENTDST);
                        string clientFilename = Application.ExecutablePath;
                        // Removes four characters from the last dot, dropping a three-letter
                        // extension: DrasaNia.exe becomes DrasaNia, then DrasaNia.upd.
                        clientFilename = clientFilename.Remove(clientFilename.LastIndexOf('.'), 4);
                        clientFilename += ".upd";
                        // The running executable is renamed to .bak, replacing any earlier backup,
                        // and then the .upd file is moved onto the executable's path.
                        File.Delete(Application.ExecutablePath + ".bak");
                        File.Move(Application.ExecutablePath, Application.ExecutablePath + ".bak");
                        File.Move(clientFilename, Application.ExecutablePath);
                        MessageBox.Show("Update is Complete, please restart client", "Update Complete");
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                MessageBox.Show("Net/Server error, unable to update");
                Environment.Exit(101);
                return false;
            }
        }
        /// <summary>
        /// Set initial comms objects
        /// </summary>
        public void initilizeComms() {
            try {
                myDatabaseSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                getClientInfo();
                // getClientInfo exits the process on failure, so UpnpAddEntry runs only after the
                // addresses are known; an exception from either is shown only as a debug balloon.
                myPortForwarder.UpnpAddEntry();
            }
            catch (Exception ex) {
                debug("initilizeComms()-" + ex.Message);
            }
        }
        #endregion initilizeComms()

        #region connect()
        /// <summary>
        /// Reset the socket and try and connect the database.
        /// This function will start a thread and continue to do
        /// all communication with the database server.
        /// </summary>
        public void connect() {
            try {
                // The sockets of the last start or connect are closed before they are replaced.
                myDatabaseSocket.Close();
                mySendingSocket?.Close();
                myReceivingSocket?.Close();
                myDatabaseSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // The database loop runs on its own thread while the capture is started from the
                // calling thread; BeginReceive returns at once, so connect does not block.
                myDatabaseThread = new Thread (databaseWorkerRun);
                myDatabaseThread.Start ();
                myReceiveWorkerRun ();
            }
            catch (Exception ex) {
                debug("connect()-" + ex.Message);
            }
        }
        #endregion connect()

        #region disconnect()
        /// <summary>
        /// Clean all resources used and remove port frowarding
        /// </summary>
        public void disconnect() {
            try {
                // The mapping is removed first, then the flag is cleared so the worker's loop
                // condition fails, and the socket is closed so that a blocked Receive throws into
                // the worker's catch.
                myPortForwarder.UpnpRemoveEntry();
                myConnected = false;
                myDatabaseSocket.Close();
                myDatabaseThread.Abort();
            }
            catch (Exception ex) {
                debug("disconnect()-" + ex.Message);
            }
        }
        #endregion disconnect()

        #region databaseWorkerRun()
        /// <summary>
        /// Worker thread to communicate with database.
        /// This worker handles all user/game logging as well
        /// as all other database communications.
        /// </summary>
        private void databaseWorkerRun() {
            try {
                drasaNiaTray.Text = "Connecting... Please wait";
                // Host and port come from the XML settings; a failure here lands in the catch,
                // which leaves the tray text asking for a double-click to reconnect.
                myDatabaseSocket.Connect(myXMLSettings.DRASANIA_DATABASE_HOST, myXMLSettings.DRASANIA_DATABASE_PORT);
                myConnected = true;
                drasaNiaTray.Icon = new Icon(this.GetType(), "connected.ico");

                myDatabaseSocket.Send(myClientDetails);
                while (myConnected) {

                    // Each poll sends a single '8' byte as the list request and reads the reply
                    // into a fresh buffer of DRASANIA_USER_BUFFERSIZE bytes.
                    byte[] recievedClientList = new byte[ myXMLSettings.DRASANIA_USER_BUFFERSIZE ];
                    myDatabaseSocket.Send(new byte[]{(byte)'8'});
                    int received = myDatabaseSocket.Receive(recievedClientList);
                    // The list can come in several segments: read on while more of it arrives.
                    while (received < recievedClientList.Length && myDatabaseSocket.Poll(100000, SelectMode.SelectRead) && myDatabaseSocket.Available > 0) {
                        // Poll waits up to 100000 microseconds, 0.1 s, so reading stops once the
                        // reply pauses that long or the buffer is full.
                        received += myDatabaseSocket.Receive(recievedClientList, received, recievedClientList.Length - received, SocketFlags.None);
                    }
                    // fillList is given the whole buffer, including any bytes past the received
                    // count.
                    myClientList.fillList(recievedClientList);
                    drasaNiaTray.Text = "Players: " + myClientList.Count;
                    checkIfPortForwarded();
                    // Sleeps DRASANIA_USER_UPDATERATE milliseconds between polls; the same value
                    // is sent in the login line.
                    Thread.Sleep(myXMLSettings.DRASANIA_USER_UPDATERATE);
                }
            }
            catch (Exception ex) {
                // Any error, including the socket being closed by disconnect, ends the loop here
                // with myConnected false.
                myConnected = false;
                drasaNiaTray.Text = "Disconnected, double click to reconnect";
                debug("databaseWorkerRun()-" + ex.Message);
            }
        }
        #endregion databaseWorkerRun()

        #region myReceiveWorkerRun()
        /// <summary>
        /// Recieves incoming packets
        /// </summary>
        private void myReceiveWorkerRun() {
            try {
                mySendingSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                myReceivingSocket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.IP);
                // Binding to the internal address with port 0 has to come before the ReceiveAll
                // control call, which needs a bound raw socket.
                myReceivingSocket.Bind(new IPEndPoint(myInternalAddress, 0));
                myReceivingSocket.SetSocketOption (SocketOptionLevel.IP, SocketOptionName.AcceptConnection, true);
                // A four-byte value of 1 switches ReceiveAll on; byOut only takes the call's
                // output.
                byte[] byTrue = new byte[4] { 1, 0, 0, 0 };
                byte[] byOut = new byte[4] { 1, 0, 0, 0 };
                myReceivingSocket.IOControl (IOControlCode.ReceiveAll, byTrue, byOut);
                // The message object carries both sockets and the buffer into every onReceive
                // callback.
                drasaNiaMessage myMessage = new drasaNiaMessage(mySendingSocket, myReceivingSocket, myXMLSettings.DRASANIA_USER_BUFFERSIZE, new IPEndPoint(myInternalAddress, myXMLSettings.DRASANIA_USER_PORT));
                myReceivingSocket.BeginReceive(myMessage.myBuffer, 0, myMessage.myBuffer.Length, SocketFlags.None, new AsyncCallback(onReceive), myMessage);
            }
            catch (Exception ex) {
                debug("receivePacketFrom:" + ex.Message);
            }
        }
        #endregion myReceiveWorkerRun()

        #region onReceive()
        /// <summary>
        /// This function is fired when a new packet is potentially recieved.
        /// Checks is performed to follow the C&C95 packet protocol
        /// </summary>
        private void onReceive(IAsyncResult ar) {
            drasaNiaMessage myMessage = ((drasaNiaMessage)ar.AsyncState);
            // read stays -1 when EndReceive throws, and that is what keeps the capture from being
            // re-armed below.
            int read = -1;
            try {
                read = myMessage.myRecievingSocket.EndReceive(ar);

                //Normal CnC95 packet
                if (!read.Equals(0))
                {
                    // A raw-socket buffer begins with the IPv4 header, so with a 20-byte IP header
                    // and an 8-byte UDP header, offset 28 is the first UDP payload byte; the
                    // game-packet test checks payload bytes 1 and 2 against fixed marker values.
                    if (myMessage.myBuffer[29].Equals((byte)'4') && myMessage.myBuffer[30].Equals(0x12))
                    {
                        // The icon shows a receiving state while the packet is handled and returns
                        // to connected at the end, unless an exception skips that step.
                        drasaNiaTray.Icon = new Icon(this.GetType(), "recieving.ico");

                        rawCncPacket packet = new rawCncPacket(myMessage.myBuffer);
                        // The UDP length field is in network byte order and is swapped to host
                        // order before it sizes the payload.
                        cncData data = new cncData(myMessage.myBuffer, IPAddress.NetworkToHostOrder(packet.UDPLength));

                        if (packet.IPDestAddr.Equals(-1))
                        {
                            // Only broadcasts whose source is this machine are forwarded, once to
                            // each client endpoint in the list; broadcasts from other hosts are
                            // not relayed.
                            if (new IPAddress((uint)packet.IPSrcAddr).Equals(myInternalAddress))
                            {
                                foreach (drasaNiaClient myClient in myClientList.ToArray())
                                {
                                    myMessage.mySendingSocket.SendTo(data.packetData, myClient.myEndPoint);
                                }
                            }
                        }
                        else
                        {
                            // Non-broadcast packets are acted on only when their type is 1; any
                            // other type is ignored.
                            switch (packet.dataType)
                            {
                                //GamePacket
                                case 1:
                                    // Everything before the first colon of the sender text is kept
                                    // and trimmed, so a host:port value yields just the host.
                                    string ipAddr = packet.dataSender.Split(':')[0].Trim();
                                    // A true result from addServer is taken as a newly seen host
                                    // and raises a balloon; otherwise the existing entry is reset.
                                    if (myServerList.addServer(ipAddr))
                                    {
                                        alert("Game Hosted!", ipAddr + " has hosted a game");
                                    }
                                    else
                                    {
                                        myServerList.getServer(ipAddr).reset();
                                    }
                                    break;
                            }
                        }
                        drasaNiaTray.Icon = new Icon(this.GetType(), "connected.ico");
                    }
                    else if (myMessage.myBuffer[28].Equals((byte)'u') && myMessage.myBuffer[29].Equals((byte)'u') && myMessage.myBuffer[30].Equals((byte)'u') && myMessage.myBuffer[31].Equals((byte)'u') && myMessage.myBuffer[32].Equals(1))
                    {
                        // A payload of four 'u' bytes followed by a 1 is taken as the port-check
                        // reply; once it is seen, the warning and the Forward menu item stay off.
                        myPortForwarded = true;
                    }
                }
            }
            catch (Exception ex) {
                debug("OnReceive:" + ex.Message);
            }
            // A packet that fails to be handled must not end the capture; a closed socket does.
            if (read >= 0) {
                try {
                    myMessage.resetBuffer();
                    // Each completed receive starts the next one on the same message object, so
                    // one buffer is reused for every packet.
                    myMessage.myRecievingSocket.BeginReceive(myMessage.myBuffer, 0, myMessage.myBuffer.Length, SocketFlags.None, new AsyncCallback(onReceive), myMessage);
                }
                catch (Exception ex) {
                    debug("OnReceive:" + ex.Message);
                }
            }
        }
        #endregion onReceive()

        /// <summary>
        /// Sets the external address from the first line of the configured lookup URL, the internal
        /// address from DNS, and the login bytes; any failure shows a message and exits with code
        /// 101.
        /// </summary>
        private void getClientInfo()
        {
            try
            {
                WebClient webclient = new WebClient();
                Stream webstream = webclient.OpenRead(myXMLSettings.DRASANIA_USER_EXTERNALIP);
                StreamReader webreader = new StreamReader(webstream);
                myExternalAddress = IPAddress.Parse(webreader.ReadLine().Trim());
                // The first address returned is used, so on a host with several adapters it is
                // whichever one DNS lists first.
                myInternalAddress = Dns.GetHostByName(Dns.GetHostName()).AddressList[0];
                myInternalAdressInt = methods.dotToIntIP(myInternalAddress.ToString());
                webreader.Close();
                webclient.Dispose();

                // The text reads " @rate:name:password:external address:port", and its leading
                // space is then overwritten, giving "u@rate:name:...".
                myClientDetails = Encoding.ASCII.GetBytes(" @" + myXMLSettings.DRASANIA_USER_UPDATERATE + ":" + myXMLSettings.DRASANIA_USER_NAME + ":" + myXMLSettings.DRASANIA_USER_PASSWORD + ":" + myExternalAddress.ToString() + ":" + myXMLSettings.DRASANIA_USER_PORT);
                myClientDetails[0] = (byte)'u';
            }
            catch (Exception)
            {
                MessageBox.Show("Unable to get external IP, try again later");
                Environment.Exit(101);
            }
        }
        /// <summary>
        /// Display an alert if the default port has not been fowarded
        /// </summary>
        private void checkIfPortForwarded() {
            // The count rises on every poll: polls one to five stay silent, and from the sixth on
            // every poll shows the warning until a port-check reply sets myPortForwarded.
            myPortForwardChecks++;
            if (!myPortForwarded && myPortForwardChecks > 5) {
                alert("Network problem", "Port " + myXMLSettings.DRASANIA_USER_PORT.ToString() + " Has not been forwarded properly OR a firewall is blocking you. If your port is forwarded properly and you have allowed the program access through your firewall you will need to enable game mode or disable your firewall for this session");
            }
        }

        #region launchGame()
        /// <summary>
        /// Try and launch the game
        /// </summary>
        public void launchGame() {
            try {
                Process CnC95 = new Process();
                CnC95.StartInfo.Arguments = "-lan";
                CnC95.StartInfo.FileName = myGamePath;
                CnC95.Start();
            }
            catch (Exception) {
                // Any start failure, such as a missing file, is reported as a bad game directory.
                MessageBox.Show("Invalid C&C95 directory, please specify in -> Select CC95 path");
            }
        }
        #endregion launchGame()

        #region closeApplication
        /// <summary>
        /// Disconnects and then exits the application
        /// </summary>
        public void closeApplication() {
            // disconnect removes the UPnP mapping and stops the worker before the window is hidden
            // and disposed and the process ends with exit code 1.
            disconnect();
            // Mono's tray icon, left shown, hangs or crashes the exit below.
            drasaNiaTray.Visible = false;
            this.Hide();
            Dispose(true);
            Environment.Exit(1);
        }
        #endregion closeApplication

        #region Debug
        /// <summary>
        /// Debug helper function.
        /// </summary>
        /// <param name="s">Debug string</param>
        public void debug(string s) {
            // Debug balloons appear only when the debug setting is on; otherwise the text passed
            // here is dropped.
            if (myXMLSettings.DRASANIA_USER_DEBUG) {
                drasaNiaTray.ShowBalloonTip(1500, "Debug", s, ToolTipIcon.Info);
            }
        }
        #endregion Debug

        #region Alert
        /// <summary>
        /// Performs an alert
        /// </summary>
        /// <param name="title">Alert title</param>
        /// <param name="text">Alert string</param>
        public void alert(string title, string text) {
            // Alerts always show, and they stay for 3000 ms where debug balloons stay for 1500.
            drasaNiaTray.ShowBalloonTip(3000, title, text, ToolTipIcon.Info);
        }
        #endregion Alert

        #region Win32 Events

        #region Form
        private void drasaNiaForm_FormClosed(object sender, FormClosedEventArgs e) {
            // Closing the form goes through the same shutdown as the Exit menu item.
            closeApplication();
        }
        #endregion Form

        #region Tray
        private void drasaNiaTray_MouseDoubleClick(object sender, MouseEventArgs e) {
            // Double-clicking toggles: when disconnected it runs connect again, which replaces the
            // sockets and restarts both workers; when connected it disconnects.
            if (!myConnected)
            {
                connect();
            }
            else
            {
                disconnect();
                Thread.Sleep(1000);
                drasaNiaTray.Icon = new Icon(this.GetType(), "disconnected.ico");
            }
        }
        #endregion Tray

        #region Menu
        private void drasaNiaMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripItem item = e.ClickedItem;
            // Cases match the Name values set in InitializeComponent, not the display text.
            switch (item.Name)
            {
                case "Exit":
                    closeApplication();
                    break;
                case "Chat":
                    // Chat, Forums, Forward and How open web pages through Process.Start with the
                    // system's default handler.
                    Process.Start("http://www.gamecommunity.example/community/chat/index.php");
                    break;
                case "Forums":
                    Process.Start("http://www.gamecommunity.example/community/index.php?board=71.0");
                    break;
                case "Forward":
                    Process.Start("http://www.gamecommunity.example/community/index.php?topic=331.0");
                    break;
                case "How":
                    Process.Start("http://www.gamecommunity.example/community/index.php?topic=341.0");
                    break;
                case "Launch":
                    launchGame();
                    break;
                case "Specify":
                    FolderBrowserDialog fbd = new FolderBrowserDialog();
                    if (fbd.ShowDialog() == DialogResult.OK)
                    {
                        // The chosen folder is wrapped in quotes with the executable name
                        // appended, and the same string becomes the launch path.
                        myXMLSettings.DRASANIA_USER_GAMEPATH = '"' + fbd.SelectedPath + "\\C&C95.exe" + '"';
                        myGamePath = myXMLSettings.DRASANIA_USER_GAMEPATH;
                    }
                    break;
            }
        }
        private void drasaNiaMenu_Opened(object sender, EventArgs e)
        {
            ToolStripItem[] tsi = drasaNiaMenu.Items.Find("Forward", true);
            // Evaluated each time the menu opens, so Forward greys out once a port-check reply has
            // been seen.
            tsi[0].Enabled = !myPortForwarded;
        }
        #endregion
        private void drasaNiaForm_Load(object sender, EventArgs e)
        {
            // The window is hidden at load so that only the tray icon remains.
            this.FormBorderStyle = FormBorderStyle.None;
            this.Visible = false;
            this.ShowInTaskbar = false;
            this.Hide();
        }
        /// <summary>
        /// This property prevents users from ALT-TABbing to this tasklist
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x80;  // Turn on WS_EX_TOOLWINDOW
                return cp;
            }
        }
        #endregion Win32 Event
    }
}
