using System;
using System.IO;
using Extensibility;
using System.Data;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;
using Office = Microsoft.Office.Core;
using System.Security.Cryptography.X509Certificates;
using System.Timers;
using Npgsql;

namespace GarsaNix
{
    /// <summary>
    ///   The object for implementing an Add-in.
    ///   The goal is to enable GestorParaOutlook Synchronization with Outlook Contacts.
    /// </summary>
    [GuidAttribute("8653F7A0-BB10-49D8-B4BD-ECEBC84A40FF"), ProgIdAttribute("GarsaNix.Connect")]
    public partial class Connect : Object, Extensibility.IDTExtensibility2
    {
        /// <summary>
        /// The current user's roaming application-data folder. The paths below call GetFolderPath
        /// again rather than reading this field.
        /// </summary>
        private string profilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// Folder that OnConnection creates when it is missing. Each run's log file is written
        /// directly inside it, not in directoryPathLog.
        /// </summary>
        private string directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\GarsaNix";
        private string filePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\GarsaNix\server.txt";
        private string filePathA = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\GarsaNix\assistente.txt";
        private string filePathL = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\GarsaNix\login.txt";
        private string filePathIcs = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\GarsaNix\ics.ics";
        /// <summary>
        /// Unlike the paths around it, this one is built from the Documents folder, not from
        /// application data, so it points into a different GarsaNix folder than directoryPath.
        /// </summary>
        private string filePathOft = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\GarsaNix\ipconector.oft";
        private string filePathtimesinco = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\GarsaNix\timesincro.txt";
        private string filePathespacotempo = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\GarsaNix\espacotempo.txt";
        /// <summary>
        /// Also under Documents. The log files that OnConnection opens go to directoryPath under
        /// application data instead.
        /// </summary>
        private string directoryPathLog = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\GarsaNix";
        private string filePathLog = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\GarsaNix\log.txt";
        /// <summary>
        /// Helper object that supplies the stored settings (login, assistant, server, sync
        /// interval), the conversions between DateTime and the integer date and time values the
        /// server uses, and the escreve calls that report errors to the user.
        /// </summary>
        Utilitarios u = new Utilitarios();
        /// <summary>
        /// The one database connection shared by every handler. Handlers call disconect and then
        /// connect before they use it, and the settings form receives this field by reference, so
        /// the form can put a different object in its place.
        /// </summary>
        BdPostgres bd = new BdPostgres();
        public Microsoft.Office.Core.CommandBar newToolBar = null;
        public Microsoft.Office.Core.CommandBarButton firstButton;
        public Microsoft.Office.Core.CommandBarButton secondButton;
        public Microsoft.Office.Core.CommandBar newToolBarInspector = null;
        public Microsoft.Office.Core.CommandBarButton firstButtonInspector;
        public Microsoft.Office.Core.CommandBarButton secondButtonInspector;
        public Outlook.Explorers selectExplorers;
        private object applicationObject;
        private object addInInstance;
        public MAPI.Session MAPISession;
        public Outlook.MAPIFolder oUserContacts = null;
        public Outlook.MAPIFolder oUserContactsUsers = null;
        public Outlook.Application myOlApp = null;
        /// <summary>
        /// 1 while the add-in itself is changing items (timer syncs, the restore button, rebuilding
        /// an item). ItemChange, ItemRemove and AppointmentItem_BeforeDelete do their server work
        /// only while it is 0, so the add-in's own edits are not sent back as user edits.
        /// </summary>
        public int del = 0;
        /// <summary>
        /// Set by Explorer_BeforeItemCopy and read once by Explorer_BeforeItemPaste, which resets
        /// it to false. The paste handler therefore only acts on a paste that follows a copy.
        /// </summary>
        public bool ev_copy = false;
        /// <summary>
        /// True only after the latest connect attempt succeeded. Item events and sync methods only
        /// report an error when it is false, so a failed reconnect stops all server work until a
        /// later attempt succeeds.
        /// </summary>
        public bool logonOk = false;
        /// <summary>
        /// Login for which the calendar folders were last generated. Restaurar_Total regenerates
        /// them only when the stored login differs from this value.
        /// </summary>
        public string loginC = "";
        /// <summary>
        /// Width of the sync window: each unit is subtracted from the server date as 30 days. With
        /// 2 the window starts 60 days before the server's date.
        /// </summary>
        public int espacotempo = 0;
        /// <summary>
        /// Minutes between regular syncs. startTimer reads it again before every cycle, so a
        /// changed setting takes effect on the next tick.
        /// </summary>
        public int timesincro = 0;
        /// <summary>
        /// Not read in the code shown here.
        /// </summary>
        public int folderitens = 0;
        /// <summary>
        /// Item count of each calendar folder, in the same order as myMAPIFolders, filled by
        /// getFolderItems. ItemRemove subtracts the folder's current count from its stored count to
        /// know how many items were just removed.
        /// </summary>
        public int[] itensCount;
        /// <summary>
        /// Assistant name for each calendar folder, in the same order as myMAPIFolders.
        /// gerarPastasContactos writes the login into index 0, so the array must already be
        /// allocated when it runs.
        /// </summary>
        public string[] assistentes;
        public int PDel = 0;
        /// <summary>
        /// Permission of the login over the current assistant's calendar: "WALL" when they are the
        /// same person, otherwise the trimmed text the server returns. The code tests for "WALL",
        /// "WOWN" and "READ", and the value also ends each calendar folder's name.
        /// </summary>
        public string permi = "";
        /// <summary>
        /// Number of open explorers as counted here. Explorer_Close decrements it and releases
        /// everything when it reaches 0.
        /// </summary>
        public int ExplorerCount;

        /// <summary>
        /// Root of the store holding the add-in's folders. Calendars are looked up in it by
        /// "Calendar_iPC &lt;assistant&gt; &lt;permi&gt;", and contact folders by "Contacts_iPC
        /// &lt;login&gt;" or "ContactsUsers_iPC &lt;login&gt;".
        /// </summary>
        public Outlook.MAPIFolder MAPIRoot;
        public Outlook.Folders folders;
        public Outlook.Explorer explorer;
        public Outlook.Explorers explorers;
        public Outlook.Inspector inspector;
        public Outlook.Inspectors inspectors;

        /// <summary>
        /// Explorer objects collected for event handling. explorerEvents_Activate treats the last
        /// entry as the explorer that was just activated.
        /// </summary>
        private System.Collections.ArrayList eventSinks;
        public Outlook.AppointmentItem appointmentItem;
        public Outlook.Items[] myOlItems;
        /// <summary>
        /// One calendar folder per assistant, in the same order as assistentes and itensCount. The
        /// sync, restore and count loops run over its Length, so the other two arrays must be at
        /// least as long.
        /// </summary>
        public Outlook.MAPIFolder[] myMAPIFolders;
        /// <summary>
        /// Once OnConnection has run it is never null: when the log file cannot be opened it writes
        /// to Stream.Null, so the WriteLine calls elsewhere need no check. OnDisconnection closes
        /// it.
        /// </summary>
        private System.IO.StreamWriter log_debug = null;
        FormConnector f;
        ProgressBarForm pBarForm = null;

        /// <summary>
        /// Regular sync timer. Every startTimer call makes a new instance, and it is null until the
        /// startup tick has run for the first time.
        /// </summary>
        private System.Timers.Timer Clock = null;
        /// <summary>
        /// One-shot timer that runs the first sync 30 seconds after startTimerIni and then hands
        /// over to Clock.
        /// </summary>
        private System.Timers.Timer Clockini = null;
        /// <summary>
        /// Made on Outlook's thread at the start; the timers tick on that thread through it.
        /// </summary>
        private System.Windows.Forms.Control outlookThread;
        /// <summary>
        ///		Implements the constructor for the Add-in object.
        ///   Place your initialization code within this method.
        /// </summary>
        public Connect()
        {
        }
        #region Eventos
        /// <summary>
        ///      Implements the OnConnection method of the IDTExtensibility2 interface.
        ///      Receives notification that the Add-in is being loaded.
        /// </summary>
        /// <param term='application'>
        ///      Root object of the host application.
        /// </param>
        /// <param term='connectMode'>
        ///      Describes how the Add-in is being loaded.
        /// </param>
        /// <param term='addInInst'>
        ///      Object representing this Add-in.
        /// </param>
        /// <seealso class='IDTExtensibility2' />
        public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
        {

            try
            {
                // File.AppendText creates the file but not its folder, so the folder must exist
                // first.
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
                DateTime datalog = DateTime.Now;
                // The log file is named from the integer date and time that u returns for the
                // moment of loading. A start that produces the same name as an existing file
                // deletes that file first, so every log starts empty.
                string nameLog = directoryPath + @"\log_" + u.retornaData(datalog).ToString() + "_" + u.retornaTime(datalog).ToString() + ".txt";
                if (File.Exists(nameLog))
                {
                    File.Delete(nameLog);
                }
                log_debug = File.AppendText(nameLog);
                // AutoFlush writes each line through at once, so the log is complete up to its
                // last line even if Outlook ends abruptly.
                log_debug.AutoFlush = true;
                log_debug.WriteLine("DateTime=" + DateTime.Now.ToString());
                log_debug.WriteLine("-------------------OnConnection-------------------");
            }
            catch (Exception e)
            {
                // If the log cannot be opened, the error goes through u.escreve instead, and the
                // log lines go nowhere.
                u.escreve("log_debug erro=" + e.Message);
                log_debug = new System.IO.StreamWriter(System.IO.Stream.Null);
            }
            // The as cast leaves myOlApp null when the host is not an Outlook application.
            // applicationObject keeps the untyped reference, which other methods cast again with
            // as.
            myOlApp = application as Outlook.Application;
            this.applicationObject = application;
            this.addInInstance = addInInst;

        }
        /// <summary>
        ///     Implements the OnDisconnection method of the IDTExtensibility2 interface.
        ///     Receives notification that the Add-in is being unloaded.
        /// </summary>
        /// <param term='disconnectMode'>
        ///      Describes how the Add-in is being unloaded.
        /// </param>
        /// <param term='custom'>
        ///      Array of parameters that are host application specific.
        /// </param>
        /// <seealso class='IDTExtensibility2' />
        public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
        {
            // Shutdown order: timers first, then the database, then the log, then every reference,
            // and last the forced collections.
            log_debug.WriteLine("-------------------OnDisconnection-------------------");
            // Both timers stop before the connection closes, so no later tick starts against a
            // closed connection.
            // Clock is null within 30 s of the start, and after Explorer_Close or myOlApp_Quit.
            if (Clock != null)
            {
                Clock.Enabled = false;
                Clock.Stop();
                Clock.Dispose();
            }
            // Clockini is used without a null check, so startTimerIni must have run before the
            // add-in unloads; otherwise this line throws before anything below runs.
            Clockini.Enabled = false;
            Clockini.Stop();
            Clockini.Dispose();
            try
            {
                // Disconnect errors are swallowed so that the log still closes and the references
                // are still released.
                bd.disconect();
            }
            catch{ }
            try
            {
                log_debug.Flush();
                log_debug.Close();
            }
            catch { }
            // Dropping these references lets the wrappers around Outlook's COM objects be
            // collected, which Outlook needs before it can finish unloading the add-in.
            this.addInInstance = null;
            this.applicationObject = null;
            this.assistentes = null;
            this.bd = null;
            this.Clock = null;
            this.explorer = null;
            this.explorers = null;
            this.f = null;
            this.filePath = null;
            this.filePathA = null;
            this.filePathL = null;
            this.folders = null;
            this.itensCount = null;
            this.loginC = null;
            this.MAPIRoot = null;
            this.MAPISession = null;
            this.myMAPIFolders = null;
            this.myOlItems = null;
            this.pBarForm = null;
            this.permi = null;
            this.u = null;
            this.myOlApp = null;
            // Each collect-and-wait pair finalizes the released wrappers. The second pair collects
            // what became unreachable only once the first round of finalizers had run.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

        }
        /// <summary>
        ///      Implements the OnAddInsUpdate method of the IDTExtensibility2 interface.
        ///      Receives notification when the collection of Add-ins has changed.
        /// </summary>
        /// <param term='custom'>
        ///      Array of parameters that are host application specific.
        /// </param>
        /// <seealso class='IDTExtensibility2' />
        public void OnAddInsUpdate(ref System.Array custom)
        {
        }
        public void startTimer()
        {
            try
            {
                // The interval is read as a setting through u and converted to an int. A value
                // that does not convert throws, is logged and shown, and no timer is armed, so
                // regular syncs stop until something calls startTimer again.
                timesincro = Convert.ToInt32(u.getTimesincroHKCU());
                // Interval in milliseconds: 15 minutes gives 15 * 60 * 1000 = 900000. The product
                // is an int, so values above 35791 minutes overflow. A value of 0 or less makes the
                // Timer constructor throw, and the error is shown.
                Clock = new System.Timers.Timer(timesincro * 60 * 1000);
            }
            catch (Exception e)
            {
                log_debug.WriteLine("erro startTimer: " + e.Message);
                u.escreve("erro startTimer: " + e.Message);
                return;
            }
            // With the hidden control as SynchronizingObject, Elapsed is marshalled onto Outlook's
            // thread instead of a pool thread. This is needed because the handlers call Outlook's
            // COM objects and show forms.
            Clock.SynchronizingObject = this.outlookThread;
            Clock.Elapsed += new System.Timers.ElapsedEventHandler(Clock_Elapsed);
            // AutoReset false makes each timer fire once. Clock_Elapsed calls startTimer at its
            // end, so the next interval starts only after a sync has finished, and syncs never
            // overlap.
            Clock.AutoReset = false;
            Clock.Start();
        }
        public void startTimerIni()
        {
            // 30 * 1000 ms = 30 seconds of delay before the first sync after loading.
            Clockini = new System.Timers.Timer(30 * 1000);
            Clockini.SynchronizingObject = this.outlookThread;
            Clockini.Elapsed += new System.Timers.ElapsedEventHandler(Clock_Elapsed_Ini);
            Clockini.AutoReset = false;
            Clockini.Start();
        }
        /// <summary>
        /// Runs on Outlook's thread, through the SynchronizingObject, so no edit of the user's runs
        /// while it works. It reconnects, rebuilds the contact folders and syncs, then disposes
        /// this timer and arms the regular one.
        /// </summary>
        private void Clock_Elapsed_Ini(object sender, ElapsedEventArgs e)
        {
           
            log_debug.WriteLine("-------------------Clock_Elapsed_Ini-------------------");
            // Raising del first means the item events set off by the sync's own creates, updates
            // and deletes are ignored.
            this.del = 1;

            try
            {
                // The getters return "error" when a setting is missing. All three of login,
                // assistant and server must be present before a connection is tried.
                if (u.getLoginHKCU() != "error" && u.getAssistenteHKCU() != "error" && u.getServerHKCU() != "error")
                {

                    try
                    {
                        // Any earlier connection is closed first so that connect starts fresh.
                        // Failing to close is ignored, since there may be nothing open.
                        try { bd.disconect(); }
                        catch { }
                        try
                        {
                            // A failed connect is logged and reported, and leaves logonOk false,
                            // which skips the sync below but still re-arms the timer.
                            bd.connect();
                            logonOk = true;
                        }
                        catch (Exception e1)
                        {
                            log_debug.WriteLine("Restaura bdconnect: " + e1.Message);
                            u.escreve("Restaura bdconnect: " + e1.Message);
                            logonOk = false;
                        }
                    }
                    catch
                    {
                        log_debug.WriteLine("Did not connect to the server, verifies if TalbeNex settings are correct!3");
                        u.escreve("Did not connect to the server, verifies if TalbeNex settings are correct!3");
                        logonOk = false;
                    }
                }
                else
                {
                    logonOk = false;
                }
                if (logonOk == true)
                {
                    string user = u.getLoginHKCU();

                    // gerarPastasContactos must come first: it recreates the contact folders and
                    // sets oUserContacts and oUserContactsUsers, which sincroTotal's contact step
                    // writes into.
                    gerarPastasContactos();
                    sincroTotal();
                }
                else
                {
                    u.escreve("Configure TalbeNex Settings");
                }
            }
            catch (Exception e1)
            {
                log_debug.WriteLine("erro MyButtonRestaurar: " + e1.Message + " ex.Source: " + e1.Source.ToString());
                u.escreve("erro MyButtonRestaurar: " + e1.Message + " e.Source: " + e1.Source.ToString());
            }
            // del returns to 0 even when the sync threw, because the catch above takes every
            // exception.
            this.del = 0;
            // The startup timer has done its single job, so it is released before the regular
            // timer takes over.
            Clockini.Close();
            Clockini.Dispose();
            // Reached whether or not the connection or the sync succeeded, so the regular cycle
            // always starts and later ticks retry.
            startTimer();

        }
        /// <summary>
        /// Tick handler of the regular timer. It runs the same reconnect, folder rebuild and full
        /// sync as the startup tick, then calls startTimer to build the next one-shot Clock, which
        /// rereads the interval setting.
        /// </summary>
        private void Clock_Elapsed(object sender, ElapsedEventArgs e)
        {
            

            log_debug.WriteLine("-------------------Clock_Elapsed-------------------");
            // Marks the sync's own item changes so that the item event handlers skip them.
            this.del = 1;

            try
            {
                // All three settings must be present; any one returning "error" skips the
                // connection and the sync.
                if (u.getLoginHKCU() != "error" && u.getAssistenteHKCU() != "error" && u.getServerHKCU() != "error")
                {
                    try
                    {
                        try { bd.disconect(); }
                        catch { }

                        try
                        {
                            bd.connect();
                            logonOk = true;
                        }
                        catch (Exception e1)
                        {
                            log_debug.WriteLine("Restaura bdconnect: " + e1.Message);
                            u.escreve("Restaura bdconnect: " + e1.Message);
                            logonOk = false;
                        }
                    }
                    catch
                    {
                        log_debug.WriteLine("Did not connect to the server, verifies if TalbeNex settings are correct!3");
                        u.escreve("Did not connect to the server, verifies if TalbeNex settings are correct!3");
                        logonOk = false;
                    }
                }
                else
                {
                    logonOk = false;
                }
                if (logonOk == true)
                {
                    string user = u.getLoginHKCU();

                    // The contact folders are recreated before the sync fills them, so every cycle
                    // starts from empty contact folders.
                    gerarPastasContactos();
                    sincroTotal();
                }
                else
                {
                    u.escreve("Configure TalbeNex Settings");
                }
            }
            catch (Exception e1)
            {
                log_debug.WriteLine("erro MyButtonRestaurar: " + e1.Message + " ex.Source: " + e1.Source.ToString());
                u.escreve("erro MyButtonRestaurar: " + e1.Message + " e.Source: " + e1.Source.ToString());
            }
            this.del = 0;
            // Re-arming at the end, not on a fixed schedule, keeps one full interval between the
            // end of one sync and the start of the next.
            startTimer();
        }
        /// <summary>
        ///      Implements the OnBeginShutdown method of the IDTExtensibility2 interface.
        ///      Receives notification that the host application is being unloaded.
        /// </summary>
        ///<param term='custom'>
        ///      Array of parameters that are host application specific.
        /// </param>
        /// <seealso class='IDTExtensibility2' />
        public void OnBeginShutdown(ref System.Array custom)
        {
            log_debug.WriteLine("-------------------OnBeginShutdown-------------------");
            //processo de terminar o outlook
            try
            {
                // The database is closed when Outlook starts to shut down. Failures are ignored
                // because Outlook is closing in any case.
                bd.disconect();
            }
            catch
            {
            }
            this.explorer = null;
            this.explorers = null;
            // newToolBar is used without a null check, so the toolbar must have been created
            // before shutdown; otherwise this line throws.
            this.newToolBar.Delete();
        }
        #endregion

        #region Eventos_Botoes
        /// <summary>
        ///    Implements the Configurar method of the CommandBarButton object.
        /// </summary>
        /// <param term='Ctrl'>
        ///      The clicked CommandBarButton object.
        /// </param>
        /// <param term='CancelDefault'>
        ///      Flag to cancel the next event.
        /// </param>
        private void MyButtonSettings_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref System.Boolean CancelDefault)
        {
            // The settings form receives bd by reference, so whatever connection object the form
            // puts in that field is the one used afterwards.
            log_debug.WriteLine("-------------------MyButtonSettings_Click-------------------");
            f = new FormConnector(ref bd);
            f.Show();
        }
        /// <summary>
        ///    Implements the Participantes method of the CommandBarButton object.
        /// </summary>
        /// <param term='Ctrl'>
        ///      The clicked CommandBarButton object.
        /// </param>
        /// <param term='CancelDefault'>
        ///      Flag to cancel the next event.
        /// </param>
        private void MyButtonGerirCalendario_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref System.Boolean CancelDefault)
        {
            try
            {

                // All three stored settings must be present before a connection is tried.
                if (u.getLoginHKCU() != "error" && u.getAssistenteHKCU() != "error" && u.getServerHKCU() != "error")
                {

                    try
                    {
                        // A failed disconnect is logged but does not stop the connect that
                        // follows.
                        try { bd.disconect(); }
                        catch (Exception e1)
                        {
                            log_debug.WriteLine(e1.Message);
                            u.escreve(e1.Message);
                        }
                        // A failure here jumps to the catch below, which reports it and leaves
                        // logonOk false.
                        bd.connect();
                        logonOk = true;

                    }
                    catch
                    {
                        log_debug.WriteLine("Did not connect to the server, verifies if TalbeNex settings are correct!2");
                        u.escreve("Did not connect to the server, verifies if TalbeNex settings are correct!2");
                        logonOk = false;
                    }
                }
                else
                {
                    logonOk = false;
                }
                if (logonOk == true)
                {
                    string login = u.getLoginHKCU();

                    //verifcar se o login e assistente de outro utulizador
                    DataTable dt = bd.getAssistente(login);
                    if (dt.Rows.Count > 0)
                    {//outlook login e assistente

                        Assist assist = new Assist(login, "strP");
                        assist.Show();
                    }
                    else
                    {
                        permi = "WALL";
                        u.setAssistenteHKCU(login);
                    }
                }
                else
                {
                    log_debug.WriteLine("Configure TalbeNex Settings");
                    u.escreve("Configure TalbeNex Settings");
                }
            }
            catch (Exception e1)
            {
                log_debug.WriteLine(e1.Message);
                u.escreve(e1.Message);
            }

        }
        /// <summary>
        ///    Implements the Restaurar method of the CommandBarButton object.
        /// </summary>
        /// <param term='cmdBarbutton'>
        ///      The clicked CommandBarButton object.
        /// </param>
        /// <param term='cancel'>
        ///      Flag to cancel the next event.
        /// </param>
        private void MyButtonRestaurar_Click(Microsoft.Office.Core.CommandBarButton cmdBarbutton, ref System.Boolean cancel)
        {
            log_debug.WriteLine("-------------------MyButtonRestaurar_Click-------------------");
            // del is raised for the whole restore, so the item events that the folder rebuild and
            // the sync set off are ignored.
            this.del = 1;

            try
            {
                if (u.getLoginHKCU() != "error" && u.getAssistenteHKCU() != "error" && u.getServerHKCU() != "error")
                {

                    try
                    {
                        // Any existing connection is closed first; failing to close is ignored.
                        try { bd.disconect(); }
                        catch { }

                        try
                        {
                            bd.connect();
                            logonOk = true;
                        }
                        catch (Exception e1)
                        {
                            log_debug.WriteLine("Restaura bdconnect: " + e1.Message);
                            u.escreve("Restaura bdconnect: " + e1.Message);
                            logonOk = false;
                        }
                    }
                    catch
                    {
                        log_debug.WriteLine("Did not connect to the server, verifies if TalbeNex settings are correct!3");
                        u.escreve("Did not connect to the server, verifies if TalbeNex settings are correct!3");
                        logonOk = false;
                    }
                }
                else
                {
                    logonOk = false;
                }
                if (logonOk == true)
                {
                    string user = u.getLoginHKCU();
                    // Here, unlike the timer handlers, a failure to rebuild the contact folders is
                    // caught on its own, so sincroTotal still runs against whatever folders exist.
                    try
                    {
                        gerarPastasContactos();
                    }
                    catch (Exception e1)
                    {
                        log_debug.WriteLine("erro: add folder of " + user + " " + e1.Message);
                        u.escreve("erro: add folder of " + user + " " + e1.Message);
                    }
                    sincroTotal();
                }
                else
                {
                    u.escreve("Configure GarsaNix Settings");
                }
            }
            catch (Exception e1)
            {
                log_debug.WriteLine("erro MyButtonRestaurar: " + e1.Message + " e.Source: " + e1.Source.ToString());
                u.escreve("erro MyButtonRestaurar: " + e1.Message + " e.Source: " + e1.Source.ToString());
            }
            // del returns to 0 after the restore, also when it threw. Unlike the timer ticks, this
            // handler does not arm a timer.
            this.del = 0;
        }
        #endregion

        #region Items ITEMS
        /// <summary>
        /// Added items are only logged. New Outlook items reach the server during the sync, in
        /// sincroOutlookParaGestor.
        /// </summary>
        private void myOlItems_ItemAdd(object I)
        {
            log_debug.WriteLine("-------------------myOlItems_ItemAdd-------------------");
        }
        private void myOlItems_ItemChange(object C)
        {
            try
            {
                if (this.logonOk == true)
                {
                    try
                    {
                        // The cast throws for anything that is not an appointment. The catch below
                        // then logs and reports it, and the server is not touched.
                        Outlook.AppointmentItem itemAppt = (Outlook.AppointmentItem)C;
                        // The assistant is the second word of the item's folder name. For
                        // "Calendar_iPC ana WALL", posi is 12 and posi2 is 16, so the substring
                        // starts at 13 with length 3 and gives "ana". A name with fewer than two
                        // spaces makes Substring throw, and the change is not processed.
                        string pasta = (string)GetFolderNameFromOutlookItem(C);
                        int posi = pasta.IndexOf(" ", 0);
                        int posi2 = pasta.IndexOf(" ", posi + 1);
                        string ass = pasta.Substring(posi + 1, posi2 - posi - 1);
                        // The parsed assistant is stored and read back, because setpermi and the
                        // folder lookups below take it from the stored setting, not from a
                        // variable.
                        u.setAssistenteHKCU(ass);
                        string assistente = u.getAssistenteHKCU();
                        string user = u.getLoginHKCU();
                        this.setpermi();

                        int cal_id;
                        string sql = "";
                        // The item must carry a calid user property. Without it the indexer gives
                        // nothing to read, the line throws, and the change is only logged.
                        cal_id = Convert.ToInt32(itemAppt.UserProperties["calid"].Value);
                        // Only user edits are handled. While del is 1 the change came from the
                        // add-in itself.
                        if (this.del == 0)
                        {
                        // The assistant's name has each single quote doubled so that it stays
                        // inside the SQL string literal.
                        sql = "select cal_status from webcal_entry_user where cal_login= '" + (assistente ?? "").Replace("'", "''") + "' and cal_id =" + cal_id + ";";
                        DataTable dtcalstatus = bd.askDataSet(sql);
                        // Rows[0] requires that the server has an entry for this assistant and
                        // cal_id; with no row, the line throws and the change is only logged.
                        string calstatus = dtcalstatus.Rows[0].ItemArray.GetValue(0).ToString();
                        string sqlGetCreate = "select cal_create_by from webcal_entry where cal_id= " + cal_id + ";";
                        DataTable dtcalcreateby = bd.askDataSet(sqlGetCreate);
                        string calcreateby = dtcalcreateby.Rows[0].ItemArray.GetValue(0).ToString();
                            log_debug.WriteLine("-------------------myOlItems_ItemChange-------------------");
                            // The change is accepted when the login has "WALL" over the calendar
                            // and the assistant's status on the entry is "O", or has "WOWN" and
                            // created the entry. Any other case, "READ" included, falls to the
                            // rebuild below.
                            if ((permi.Equals("WALL") && calstatus.Equals("O")) ||
                                (permi.Equals("WOWN") && (calcreateby.Equals(user))))
                            {
                                try
                                {
                                    // Outlook keeps a modified occurrence of a series as an
                                    // exception. Each exception that was not deleted is turned
                                    // into a standalone appointment in the same calendar, and then
                                    // removed from the series.
                                    if (itemAppt.IsRecurring)
                                    {
                                        log_debug.WriteLine("itemAppt.IsRecurring");
                                        Outlook.RecurrencePattern objPattern = itemAppt.GetRecurrencePattern();
                                        int countEx = objPattern.Exceptions.Count;
                                        if (countEx > 0)
                                        {
                                            // Exceptions is a 1-based COM collection, hence the
                                            // loop from 1 to Count. Count was taken before the
                                            // loop, so exceptions deleted inside it do not change
                                            // how many passes run.
                                            for (int ek = 1; ek <= countEx; ek++)
                                            {
                                                try
                                                {
                                                    // Deleted occurrences have no appointment to copy
                                                    // and are left alone.
                                                    bool ex = objPattern.Exceptions[ek].Deleted;
                                                    if (ex.Equals(false))
                                                    {//nao apagado
                                                        // The new item goes into the folder of the assistant
                                                        // parsed above, using the current permi suffix, so
                                                        // permi must match that folder's name.
                                                        Outlook.AppointmentItem eAppt = (Outlook.AppointmentItem)this.MAPIRoot.Folders["Calendar_iPC " + assistente + " " + this.permi].Items.Add(Outlook.OlItemType.olAppointmentItem);
                                                        Outlook.AppointmentItem itemApptEx = objPattern.Exceptions[ek].AppointmentItem;
                                                        try
                                                        {
                                                            eAppt.Subject = itemApptEx.Subject;
                                                            eAppt.Body = itemApptEx.Body;
                                                            eAppt.Location = itemApptEx.Location;
                                                            // Start is set before End and Duration, so that the
                                                            // last two measure from the copied start.
                                                            eAppt.Start = itemApptEx.Start;
                                                            eAppt.ResponseRequested = false;
                                                            eAppt.Sensitivity = itemApptEx.Sensitivity;
                                                            eAppt.ReminderSet = itemApptEx.ReminderSet;
                                                            eAppt.ReminderMinutesBeforeStart = itemApptEx.ReminderMinutesBeforeStart;
                                                            eAppt.Categories = itemApptEx.Categories;
                                                            eAppt.IsOnlineMeeting = itemApptEx.IsOnlineMeeting;
                                                            eAppt.Importance = itemApptEx.Importance;
                                                            eAppt.MeetingStatus = itemApptEx.MeetingStatus;
                                                            eAppt.RequiredAttendees = itemApptEx.RequiredAttendees;
                                                            eAppt.BusyStatus = itemApptEx.BusyStatus;
                                                            eAppt.End = itemApptEx.End;
                                                            eAppt.Duration = itemApptEx.Duration;
                                                            // The copy is saved before the exception is deleted,
                                                            // so a failed copy is logged and the exception is
                                                            // still removed.
                                                            eAppt.Save();
                                                            eAppt = null;
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            log_debug.WriteLine("Exceptions eAppt.Copy() ->" + e.Message);
                                                            u.escreve("Exceptions eAppt.Copy() ->" + e.Message);
                                                        }


                                                        // Deleting the exception's item removes that
                                                        // occurrence from the series, so it does not appear
                                                        // twice.
                                                        itemApptEx.Delete();
                                                        eAppt = null;
                                                        itemApptEx = null;
                                                        // When the pattern has as many exceptions as
                                                        // occurrences, no plain occurrence of the series is
                                                        // left, and the assistant's server entry for this
                                                        // cal_id is deleted.
                                                        if (objPattern.Occurrences == objPattern.Exceptions.Count)
                                                        {
                                                            bd.deleteAppointmentByUserAndCalId(assistente, cal_id);
                                                        }
                                                        // The series is saved and closed after each
                                                        // exception is moved. Saving again raises this same
                                                        // event, but del is still 0 only for the user's own
                                                        // edits.
                                                        itemAppt.Save();
                                                        itemAppt.Close(Outlook.OlInspectorClose.olSave);
                                                    }
                                                }
                                                catch (Exception ea)
                                                {
                                                    log_debug.WriteLine("Exceptions eAppt.Copy()2 ->" + ea.Message + "->" + ea.Source);
                                                    u.escreve("Exceptions eAppt.Copy()2 ->" + ea.Message + "->" + ea.Source);
                                                }
                                            }
                                        }
                                    }
                                    // After any exceptions have been split off, the series itself
                                    // is sent to the server as the assistant's version of the
                                    // entry.
                                    bd.updateAppointmentByUser(assistente, itemAppt);
                                    
                                }
                                catch (Exception e)
                                {
                                    log_debug.WriteLine(e.Message);
                                    u.escreve(e.Message);
                                }
                            }
                            else
                            {
                                // del is raised while the item is deleted and rebuilt, so the
                                // change and remove events this causes are not taken as user
                                // edits. It returns to 0 after the rebuild, also when it fails.
                                this.del = 1;
                                try
                                {
                                // The server row is read before the local item is deleted, so the
                                // item can be rebuilt as the server holds it. Column 3 is the
                                // creator, and columns 4 to 13 feed
                                // createAppointmentsInOutlookObject in its parameter order: date,
                                // time, change date, change time, duration, priority, type,
                                // access, name and description.
                                DataTable dtold = bd.getAppointmentsByCalId(cal_id);
                                cal_id = (int)dtold.Rows[0].ItemArray.GetValue(0);
                                int date = (int)dtold.Rows[0].ItemArray.GetValue(4);
                                int time = (int)dtold.Rows[0].ItemArray.GetValue(5);
                                int mody = (int)dtold.Rows[0].ItemArray.GetValue(6);
                                int modt = (int)dtold.Rows[0].ItemArray.GetValue(7);
                                int dur = (int)dtold.Rows[0].ItemArray.GetValue(8);
                                int prio = (int)dtold.Rows[0].ItemArray.GetValue(9);
                                string tipo = dtold.Rows[0].ItemArray.GetValue(10).ToString();
                                string Access = dtold.Rows[0].ItemArray.GetValue(11).ToString();
                                string name = dtold.Rows[0].ItemArray.GetValue(12).ToString();
                                string des = dtold.Rows[0].ItemArray.GetValue(13).ToString();
                                string loca = "";
                                // Location, recurrence, recurrence exceptions, reminder, the
                                // assistant's categories and the participants come from separate
                                // server queries, all keyed by cal_id.
                                DataTable dtloca = bd.getLocationByCal_id(cal_id);
                                if (dtloca.Rows.Count > 0)
                                {
                                    loca = (string)dtloca.Rows[0].ItemArray.GetValue(2);
                                }

                                DataTable dtrecu = bd.getRecurrentByCal_id(cal_id);
                                DataTable dtrecuEx = bd.getRecurrentExceptionsByCal_id(cal_id);
                                DataTable dtremi = bd.getReminderByCal_id(cal_id);
                                DataTable dtcat = bd.getCategoriesByCal_idUser(cal_id, assistente);
                                DataTable dtpart = bd.getParticipantesByCal_id(cal_id);
                                // calid is cleared and saved before Delete, so the removed copy no
                                // longer carries the server id.
                                itemAppt.UserProperties["calid"].Value = 0;
                                itemAppt.Save();
                                itemAppt.Delete();
                                // The login's own status on the entry is used when exactly one row
                                // comes back; no row or several rows give an empty status.
                                DataTable dtentryUser = bd.getEntryUserByCal_id(cal_id, user);
                                string cal_status;
                                if (dtentryUser.Rows.Count == 1)
                                {
                                    cal_status = dtentryUser.Rows[0].ItemArray.GetValue(2).ToString();
                                }
                                else
                                {
                                    cal_status = "";
                                }

                                // The rebuild goes into the folder named from assistente and
                                // permi, with the creator read from the server earlier, so the
                                // user's edit is replaced by the server's version.
                                createAppointmentsInOutlookObject(assistente, cal_id, calcreateby, cal_status, date, time, mody, modt, dur, prio, tipo, Access, name, des, loca, dtrecu, dtrecuEx, dtremi, dtcat, dtpart);
                                u.escreve("Does not have permissions to modify this appointment!!!");
                                }
                                finally
                                {
                                this.del = 0;
                                }
                            }
                        }
                        itemAppt = null;
                    }
                    catch (Exception e)
                    {
                        log_debug.WriteLine("erro ItemChange_: " + e.Message + " --> " + e.Source.ToString() + " --> " + e.InnerException);
                        u.escreve("erro ItemChange_: " + e.Message + " --> " + e.Source.ToString() + " --> " + e.InnerException);
                    }
                }
                else
                {
                    log_debug.WriteLine("Configure TalbeNex Settings");
                    u.escreve("Configure TalbeNex Settings");
                }
              }
            catch (Exception e)
            {
                log_debug.WriteLine("erro ItemChange" + e.Message + " exItemChange.Source: " + e.Source.ToString() + " --> " + e.InnerException);
                u.escreve("erro ItemChange" + e.Message + " exItemChange.Source: " + e.Source.ToString() + " --> " + e.InnerException);
            }
            C = null;
        }
        private void myOlItems_ItemRemove()
        {
            try
            {
                if (this.logonOk == true)
                {
                    // t is the count stored for the calendar whose name matches the explorer's
                    // current folder. It stays 0 when no name matches, so nothing counts as
                    // removed.
                    int t = 0;
                    string login = u.getLoginHKCU();
                    DataTable dt = bd.getAssistente(login);
                    int i;
                    // An index past the end of either array throws inside the try and is skipped,
                    // so this loop never fails as a whole.
                    for (i = 0; i <= dt.Rows.Count; i++)
                    {
                        try
                        {
                            if (myMAPIFolders[i].Name.Equals(explorer.CurrentFolder.Name))
                            {
                                t = itensCount[i];
                                break;
                            }
                        }
                        catch { }
                    }
                    // Items removed = stored count minus the current count. With 10 stored and 8
                    // now, itensRemove is 2, and two items are taken from Deleted Items below.
                    int itensRemove = t - numFolderItems();

                    if ((this.del == 0) && itensRemove > 0)
                    {
                        log_debug.WriteLine("-------------------myOlItems_ItemRemove-------------------");
                        // The assistant is the second word of the current folder's name, parsed as
                        // in ItemChange. A name without two spaces throws and the removal is only
                        // logged.
                        string pasta = this.explorer.CurrentFolder.Name;
                        int posi = pasta.IndexOf(" ", 0);
                        int posi2 = pasta.IndexOf(" ", posi + 1);
                        string ass = pasta.Substring(posi + 1, posi2 - posi - 1);
                        u.setAssistenteHKCU(ass);
                        string assistente = u.getAssistenteHKCU();
                        this.setpermi();

                        Outlook.Application ol = applicationObject as Outlook.Application;
                        Outlook._NameSpace ns = ol.GetNamespace("MAPI");
                        // Logon takes the profile name, no password, no dialog and a new session.
                        ns.Logon("YourValidProfile", System.Reflection.Missing.Value, false, true);
                        Outlook.MAPIFolder deletedItems = ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDeletedItems);
                        Outlook.AppointmentItem itemAppt;
                        for (int ii = 1; ii <= itensRemove; ii++)
                        {
                            // Each pass takes the last item in Deleted Items as one of the items
                            // just removed. Both branches below delete that item from Deleted
                            // Items, so the next pass reaches the one before it.
                            itemAppt = (Outlook.AppointmentItem)deletedItems.Items.GetLast();

                            int data = u.retornaData(itemAppt.Start);

                            int time = u.retornaTime(itemAppt.Start);
                            if (itemAppt.AllDayEvent == true)
                            {
                                // An all-day item gets the time -1, the same value the server rows
                                // use for all-day entries.
                                time = -1;
                            }
                            int cal_id = Convert.ToInt32(itemAppt.UserProperties["calid"].Value);

                            string sql = "select cal_status from webcal_entry_user where cal_login= '" + (assistente ?? "").Replace("'", "''") + "' and cal_id= " + cal_id + ";";
                            DataTable dtcalstatus = bd.askDataSet(sql);
                            // The status and creator are trimmed at the end, so padded column
                            // values still compare equal to "O" and to the login.
                            string calstatus = dtcalstatus.Rows[0].ItemArray.GetValue(0).ToString().TrimEnd();
                            string sqlGetCreate = "select cal_create_by from webcal_entry where cal_id= " + cal_id + ";";
                            DataTable dtcalcreateby = bd.askDataSet(sqlGetCreate);
                            string calcreateby = dtcalcreateby.Rows[0].ItemArray.GetValue(0).ToString().TrimEnd();
                            // Same rule as ItemChange: "WALL" with assistant status "O", or "WOWN"
                            // when the login created the entry.
                            if ((permi.Equals("WALL") && calstatus.Equals("O")) ||
                               (permi.Equals("WOWN") && (calcreateby.Equals(login))))
                            {
                                // Allowed: the server entry is deleted first, then the copy in
                                // Deleted Items.
                                bd.deleteAppointmentByUser(assistente, itemAppt);
                                itemAppt.Delete();
                            }
                            else
                            {
                                // Not allowed: the item is rebuilt in the assistant's calendar
                                // from the server row, and its copy in Deleted Items is removed,
                                // so the deletion has no lasting effect.
                                DataTable dtold = bd.getAppointmentsByCalId(cal_id);
                                cal_id = (int)dtold.Rows[0].ItemArray.GetValue(0);
                                string createby = dtold.Rows[0].ItemArray.GetValue(3).ToString();
                                int date = (int)dtold.Rows[0].ItemArray.GetValue(4);
                                int time2 = (int)dtold.Rows[0].ItemArray.GetValue(5);
                                int mody = (int)dtold.Rows[0].ItemArray.GetValue(6);
                                int modt = (int)dtold.Rows[0].ItemArray.GetValue(7);
                                int dur = (int)dtold.Rows[0].ItemArray.GetValue(8);
                                int prio = (int)dtold.Rows[0].ItemArray.GetValue(9);
                                string tipo = dtold.Rows[0].ItemArray.GetValue(10).ToString();
                                string Access = dtold.Rows[0].ItemArray.GetValue(11).ToString();
                                string name = dtold.Rows[0].ItemArray.GetValue(12).ToString();
                                string des = dtold.Rows[0].ItemArray.GetValue(13).ToString();
                                string loca = "";

                                DataTable dtloca = bd.getLocationByCal_id(cal_id);
                                if (dtloca.Rows.Count > 0)
                                {
                                    loca = (string)dtloca.Rows[0].ItemArray.GetValue(2);
                                }

                                DataTable dtrecu = bd.getRecurrentByCal_id(cal_id);
                                DataTable dtrecuEx = bd.getRecurrentExceptionsByCal_id(cal_id);
                                DataTable dtremi = bd.getReminderByCal_id(cal_id);
                                DataTable dtcat = bd.getCategoriesByCal_idUser(cal_id, assistente);
                                DataTable dtpart = bd.getParticipantesByCal_id(cal_id);

                                DataTable dtentryUser = bd.getEntryUserByCal_id(cal_id, login);
                                string cal_status;
                                if (dtentryUser.Rows.Count == 1)
                                {
                                    cal_status = dtentryUser.Rows[0].ItemArray.GetValue(2).ToString();
                                }
                                else
                                {
                                    cal_status = "";
                                }

                                createAppointmentsInOutlookObject(assistente, cal_id, createby, cal_status, date, time2, mody, modt, dur, prio, tipo, Access, name, des, loca, dtrecu, dtrecuEx, dtremi, dtcat, dtpart);
                                itemAppt.Delete();
                                u.escreve("Does not have permissions to erase this appointment!!!");
                            }
                        }

                        // Counts are refreshed so that the next removal is measured against the
                        // folder as it is after this work.
                        this.getFolderItems();
                        ns.Logoff();
                        ol = null;
                        ns = null;
                        deletedItems = null;
                        itemAppt = null;
                    }
                }
                else
                {
                    log_debug.WriteLine("Configure TalbeNex Settings");
                    u.escreve("Configure TalbeNex Settings");
                }
            }
            catch (Exception e)
            {
                log_debug.WriteLine("erro ItemRemove: " + e.Message + " exItemRemove.Source: " + e.Source.ToString() + " --> " + e.InnerException);
                u.escreve("erro ItemRemove: " + e.Message + " exItemRemove.Source: " + e.Source.ToString() + " --> " + e.InnerException);
            }
        }
        /// <summary>
        ///      Implements the AppointmentItem.Write method.
        /// </summary>
        /// <param term='cancel'>
        ///      Flag to cancel the next event.
        /// </param>
        private void AppointmentItem_Write(ref bool cancel)
        {
            u.escreve("Item_Write");
            if (this.logonOk == true)
            {
                string pasta = this.explorer.CurrentFolder.Name;
                int posi = pasta.IndexOf(" ", 0);
                int posi2 = pasta.IndexOf(" ", posi + 1);
                // Only a folder name with two spaces updates the assistant. Any other name keeps
                // the assistant stored before.
                if (posi != -1 && posi2 != -1)
                {
                    string ass = pasta.Substring(posi + 1, posi2 - posi - 1);
                    u.setAssistenteHKCU(ass);
                }
                string assistente = u.getAssistenteHKCU();
                string user = u.getLoginHKCU();
                this.setpermi();
                // Setting cancel stops Outlook from saving when the permission is "READ". Any
                // other permission lets the write through; the server copy is only updated by the
                // change and sync paths.
                if (permi.Equals("READ"))
                {
                    cancel = true;
                    u.escreve("Does not have permissions to modify!!");
                }
            }
            else
            {
                u.escreve("Configure TalbeNex Settings");
            }
            u.escreve("fim Item_Write");
        }
        private void AppointmentItem_Open(ref bool cancel)
        {
            u.escreve("Item_Open");
            u.escreve("fim Item_Open");
        }
        /// <summary>
        ///      Implements the AppointmentItem.Send method.
        /// </summary>
        /// <param term='cancel'>
        ///      Flag to cancel the next event.
        /// </param>
        private void AppointmentItem_Send(ref bool cancel)
        {
            u.escreve("Item_Send");
            u.escreve("fim Item_Send");
        }
        #endregion

        #region pastas de sincro

        /// <summary>
        ///     Method to sync GestorParaOutlook with Outlook.
        /// </summary>
        private void sincroTotal()
        {

            // Each calendar folder is synced both ways, Outlook to the server and then the server
            // to Outlook, before the contacts. Its errors are logged and do not propagate.
            log_debug.WriteLine("-------------------sincroTotal-------------------");
            // Errors below are logged and do not propagate.
            if (logonOk == true)
            {
                string assistente = u.getAssistenteHKCU();
                string user = u.getLoginHKCU();

                try
                {
                    // The first row holds this login's last sync stamp: column 1 is the date and
                    // column 2 the time, both integers that u.parseData turns into a DateTime.
                    // With no row, Rows[0] throws and the whole sync is skipped.
                    DataTable dtSincro = bd.getSincrodateByUser(user);
                    DateTime dataSincro = u.parseData(Convert.ToInt32(dtSincro.Rows[0].ItemArray.GetValue(1).ToString()), Convert.ToInt32(dtSincro.Rows[0].ItemArray.GetValue(2).ToString()));
                    for (int i = 0; i < myMAPIFolders.Length; i++)
                    {
                        // The assistant and permission change before each folder, because both
                        // sync methods find their folder by the stored assistant and permi.
                        u.setAssistenteHKCU(assistentes[i]);
                        this.setpermi();
                        // Outlook to server runs first, so local items created since the last sync
                        // are on the server before the server's entries are pulled back.
                        this.sincroOutlookParaGestor(dataSincro);
                        this.sincroAppointmentsGestorParaOutlook();
                    }
                    // The login becomes the current assistant again before the contacts step and
                    // for the item events that follow.
                    u.setAssistenteHKCU(user);
                    // The counts ItemRemove measures from include what the sync added.
                    this.getFolderItems();
                    this.sincroGestorParaOutlook();
                }
                catch (Exception e)
                {
                    log_debug.WriteLine("erro sincrototal exsincGO: " + e.Message + "-->" + e.Source.ToString());
                    u.escreve("erro sincrototal exsincGO: " + e.Message + "-->" + e.Source.ToString());
                }
            }
            else
            {
                log_debug.WriteLine("Configure TalbeNex Settings");
                u.escreve("Configure TalbeNex Settings");
            }
            log_debug.WriteLine("-------------------Fim_sincroTotal-------------------");
        }
        private void sincroOutlookParaGestor(DateTime dataSincro)
        {
            log_debug.WriteLine("-------------------sincroOutlookParaGestor-------------------");
            try
            {
                string ass = u.getAssistenteHKCU();
                string user = u.getLoginHKCU();

                // The session is logged on only for this pass, and logged off after the loop.
                Outlook._NameSpace ns = this.myOlApp.GetNamespace("MAPI");
                ns.Logon("YourValidProfile", System.Reflection.Missing.Value, false, true);
                Outlook.MAPIFolder mycal = (Outlook.MAPIFolder)ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar).Parent;

                //apanha a pasta certa
                mycal = this.MAPIRoot.Folders["Calendar_iPC " + ass + " " + this.permi];

                Outlook.Items oItems = mycal.Items;
                int count = oItems.Count;
                int dataSincroInt = u.retornaData(dataSincro);
                int timeSincroInt = u.retornaTime(dataSincro);
                Outlook.AppointmentItem itemAppt;
                // diferenca is the server clock minus the local clock. Creation times below are
                // shifted by it, so they compare with the server's sync stamp. With the server at
                // 10:05 and the local clock at 10:00, an item created at 09:58 local counts as
                // 10:03.
                DateTime dataSevidor = bd.datetimePostgreSQL();
                DateTime dataLocal = DateTime.Now;

                TimeSpan diferenca = dataSevidor - dataLocal;
                dataLocal.Add(diferenca);
                
                // Items are walked from the last index to the first, because deleting an item
                // shifts the indexes after it; going backwards keeps every index still to be
                // visited valid.
                for (int i = count; i >= 1; i--)
                {
                    #region AppointmentItem
                    itemAppt = (Outlook.AppointmentItem)oItems[i];
                    int dataItemAppt = u.retornaData(itemAppt.CreationTime);
                    int timeItemAppt = u.retornaTime(itemAppt.CreationTime);

                    Outlook.UserProperties oProp = itemAppt.UserProperties;
                    // Items with a calid are already linked to a server entry. The other items are
                    // new, or were made in Outlook.
                    Outlook.UserProperty p = oProp.Find("calid", Outlook.OlUserPropertyType.olNumber);
                    if (p != null)
                    {
                        int cal_id;
                        cal_id = Convert.ToInt32(itemAppt.UserProperties["calid"].Value);
                        DataTable dtCalStatus = bd.getEntryUserByCal_id(cal_id, ass);
                        // No server entry for this assistant and cal_id means the entry is gone
                        // from the server, so the local copy is cleared and deleted.
                        if (dtCalStatus.Rows.Count == 0)
                        {
                            itemAppt.UserProperties["calid"].Value = 0;
                            itemAppt.Save();
                            itemAppt.Delete();
                        }
                        else
                        {
                            string calstatus;
                            calstatus = dtCalStatus.Rows[0].ItemArray.GetValue(2).ToString();

                            DateTime LastMod = (DateTime)itemAppt.UserProperties["LastModification"].Value;
                            DataTable dtold = bd.getAppointmentsByCalId(cal_id);
                            string createby = dtold.Rows[0].ItemArray.GetValue(3).ToString();
                        }
                    }

                    else if (permi.Equals("WALL") || permi.Equals("WOWN"))
                    {
                        // A new item is pushed only if, after the shift, it was created after the
                        // last sync stamp: a later day, or the same day at a later time. Items
                        // created before the stamp are not sent.
                        if (u.retornaData(itemAppt.CreationTime.Add(diferenca)) > dataSincroInt ||
                            u.retornaData(itemAppt.CreationTime.Add(diferenca)) == dataSincroInt &&
                            u.retornaTime(itemAppt.CreationTime.Add(diferenca)) > timeSincroInt)
                        {
                            bd.insertAppointmentByUser(ass, itemAppt);
                        }
                    }
                    else
                    {
                        // Without write permission a new item cannot be pushed. It gets calid 0
                        // and is deleted, so only server entries stay in read-only calendars.
                        itemAppt.UserProperties.Add("calid", Outlook.OlUserPropertyType.olNumber, Type.Missing, Type.Missing);
                        itemAppt.UserProperties["calid"].Value = 0;
                        itemAppt.Save();
                        itemAppt.Delete();
                    }
                    oProp = null;
                    p = null;
                    #endregion AppointmentItem
                }
                itemAppt = null;
                oItems = mycal.Items;
                // Logging off ends the session opened above. Errors anywhere in the pass are
                // logged and end it early.
                ns.Logoff();
                mycal = null;
                ns = null;
                oItems = null;
            }
            catch (Exception e)
            {
                log_debug.WriteLine("erro in sincOG: " + e.Message + "->" + e.Source.ToString());
                u.escreve("erro in sincOG: " + e.Message + "->" + e.Source.ToString());
            }
            log_debug.WriteLine("-------------------fim_sincroOutlookParaGestor-------------------");
        }
        /// <summary>
        /// 1. Synchronizing the appointments: each of the current assistant's server entries changed
        /// within the time window goes into its calendar folder, updating the copy that has its
        /// calid or creating one.
        /// </summary>
        private void sincroAppointmentsGestorParaOutlook()
        {
            log_debug.WriteLine("-------------------sincroAppointmentsGestorParaOutlook-------------------");
            string ass = u.getAssistenteHKCU();
            string user = u.getLoginHKCU();
            // As Restaurar computes it: the server's date less 30 days per unit of espacotempo.
            DateTime dataserver = bd.datetimePostgreSQL().Subtract(new TimeSpan(30 * this.espacotempo, 0, 0, 0, 0));
            // The server returns this assistant's entries from that start date on, each row in the
            // column order used by createAppointmentsInOutlookObject (0 is cal_id, 3 the creator,
            // 4 to 13 the fields).
            DataTable dtApps = bd.getAllAppointmentsByUser(ass, u.retornaData(dataserver));
            for (int i = 0; i < dtApps.Rows.Count; i++)
            {
                object[] row = dtApps.Rows[i].ItemArray;
                // Column 0 must hold an int; the direct cast throws for any other type and ends
                // the whole pull.
                int cal_id = (int)row[0];
                string loca = "";
                DataTable dtloca = bd.getLocationByCal_id(cal_id);
                if (dtloca.Rows.Count > 0)
                {
                    loca = dtloca.Rows[0].ItemArray.GetValue(2).ToString();
                }
                DataTable dtrecu = bd.getRecurrentByCal_id(cal_id);
                DataTable dtrecuEx = bd.getRecurrentExceptionsByCal_id(cal_id);
                DataTable dtremi = bd.getReminderByCal_id(cal_id);
                DataTable dtcat = bd.getCategoriesByCal_idUser(cal_id, ass);
                DataTable dtpart = bd.getParticipantesByCal_id(cal_id);
                DataTable dtentryUser = bd.getEntryUserByCal_id(cal_id, user);
                // The login's own status on the entry, or "" when there is not exactly one row.
                string cal_status = (dtentryUser.Rows.Count == 1) ? dtentryUser.Rows[0].ItemArray.GetValue(2).ToString() : "";

                // The match is by the calid user property in the current assistant's folder.
                // Exactly one match is updated in place; none, or more than one, leads to a new
                // item, so a server entry is never dropped.
                Outlook.AppointmentItem oAppt = getAppointmentByCalid(cal_id);
                if (oAppt != null)
                {
                    updateAppointmentsInOutlookObject(oAppt, ass, row[3].ToString(), cal_status, (int)row[4], (int)row[5], (int)row[6], (int)row[7], (int)row[8], (int)row[9], row[10].ToString(), row[11].ToString(), row[12].ToString(), row[13].ToString(), loca, dtrecu, dtrecuEx, dtremi, dtcat, dtpart);
                }
                else
                {
                    createAppointmentsInOutlookObject(ass, cal_id, row[3].ToString(), cal_status, (int)row[4], (int)row[5], (int)row[6], (int)row[7], (int)row[8], (int)row[9], row[10].ToString(), row[11].ToString(), row[12].ToString(), row[13].ToString(), loca, dtrecu, dtrecuEx, dtremi, dtcat, dtpart);
                }
            }
            log_debug.WriteLine("-------------------fim_sincroAppointmentsGestorParaOutlook-------------------");
        }
        /// <summary>
        ///     Method to sync GestorParaOutlook with Outlook.
        /// </summary>
        private void sincroGestorParaOutlook()
        {
            // Contacts are only added, never matched or updated. The timer and button paths call
            // gerarPastasContactos first, and it deletes and recreates both contact folders, so
            // each sync starts from empty folders.
            log_debug.WriteLine("-------------------sincroGestorParaOutlook-------------------");
            string ass = u.getAssistenteHKCU();
            string user = u.getLoginHKCU();

            //2. Synchronizing the contacts
            #region Contacts
            log_debug.WriteLine("------sincro---Contacts------");
            // Three server lists are read: contacts and entities go to oUserContacts, users go to
            // oUserContactsUsers.
            DataTable dtContacts = bd.getAllContacts();
            DataTable dtEntidades = bd.getAllEntidades();
            DataTable dtUsers = bd.getAllusersIPBOX();
            pBarForm = new ProgressBarForm();
            // The progress window only appears when there are more than 5 rows in total. With 5 or
            // fewer the form is created but never shown.
            if ((dtContacts.Rows.Count + dtEntidades.Rows.Count + dtUsers.Rows.Count) > 5)
            {
                pBarForm.pBar.Visible = true;
                pBarForm.pBar.Minimum = 1;
                // The bar runs from 1 to the total row count with step 1, and one PerformStep
                // follows each row written.
                pBarForm.pBar.Maximum = dtContacts.Rows.Count + dtEntidades.Rows.Count + dtUsers.Rows.Count;
                pBarForm.pBar.Value = 1;
                pBarForm.pBar.Step = 1;
                pBarForm.pBar.Name = "Synchronization in progress";
                pBarForm.pBar.SetBounds(40, 56, 208, 10);
                pBarForm.Show();
                pBarForm.pBar.Show();
            }
            try
            {
                for (int i = 0; i < dtContacts.Rows.Count; i++)
                {
                    // createContactsInOutlookObject catches its own errors, so one bad row does
                    // not stop the loop.
                    createContactsInOutlookObject(ass, dtContacts.Rows[i]);
                    if ((dtContacts.Rows.Count + dtEntidades.Rows.Count) > 5)
                    {
                        pBarForm.BringToFront();
                        pBarForm.pBar.PerformStep();
                    }

                }
                for (int i = 0; i < dtEntidades.Rows.Count; i++)
                {
                    createContactsInOutlookObject(ass, dtEntidades.Rows[i]);
                    if ((dtContacts.Rows.Count + dtEntidades.Rows.Count) > 5)
                    {
                        pBarForm.BringToFront();
                        pBarForm.pBar.PerformStep();
                    }

                }
                for (int i = 0; i < dtUsers.Rows.Count; i++)
                {
                    createContactsUsersInOutlookObject(ass, dtUsers.Rows[i]);
                    if ((dtContacts.Rows.Count + dtEntidades.Rows.Count + dtUsers.Rows.Count) > 5)
                    {
                        pBarForm.BringToFront();
                        pBarForm.pBar.PerformStep();
                    }

                }
                // The progress form is disposed only in the case where it was shown, matching the
                // condition above.
                if ((dtContacts.Rows.Count + dtEntidades.Rows.Count + dtUsers.Rows.Count) > 5)
                {
                    pBarForm.pBar.Dispose();
                    pBarForm.Dispose();
                }
                pBarForm = null;
            }
            catch
            {
                if ((dtContacts.Rows.Count + dtEntidades.Rows.Count + dtUsers.Rows.Count) > 5)
                {
                    pBarForm.pBar.Dispose();
                    pBarForm.Dispose();
                }
                log_debug.WriteLine("-------------------try_erro_sincroGestorParaOutlook-------------------");
                pBarForm = null;
            }
            dtEntidades = null;
            dtContacts = null;
            dtUsers = null;
            #endregion
            try
            {
                // ShowAsOutlookAB lists both folders in the address book. The call throws when a
                // folder is null, and that error is only logged.
                this.oUserContacts.ShowAsOutlookAB = true;
                this.oUserContactsUsers.ShowAsOutlookAB = true;
            }
            catch { log_debug.WriteLine("error sincroGestorParaOutlook ShowAsOutlookAB"); }
            log_debug.WriteLine("-------------------fim_sincroGestorParaOutlook-------------------");
        }


        #endregion

        #region Métodos

        /// <summary>
        /// Empties the current assistant's calendar folder, found by assistant and permi. It is the
        /// first step of Restaurar.
        /// </summary>
        private void deleteAllAppointmentsInOutlook()
        {
            Outlook.Application anApp = applicationObject as Outlook.Application;
            //GetNamespace returns an object of typeNameSpace
            Outlook._NameSpace ns = anApp.GetNamespace("MAPI");

            ns.Logon("YourValidProfile", System.Reflection.Missing.Value, false, true);
            Outlook.MAPIFolder mycal = ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar);
            string ass = u.getAssistenteHKCU();
            mycal = (Outlook.MAPIFolder)mycal.Parent;
            mycal = this.MAPIRoot.Folders["Calendar_iPC " + ass + " " + this.permi];
            Outlook.Items oItems = mycal.Items;
            int count = oItems.Count;
            // Deleting from the last index to the first keeps the indexes of the remaining items
            // valid.
            for (int i = count; i >= 1; i--)
            {
                ((Outlook.AppointmentItem)oItems[i]).Delete();
            }
            oItems = mycal.Items;
            oItems = null;
            mycal = null;
            anApp = null;
            ns.Logoff();
            ns = null;

        }

        /// <summary>
        /// Reads the parent folder's StoreID through late binding. The EntryID read into mapiItem
        /// is not part of the result.
        /// </summary>
        private Object GetStoreIDFromOutlookItem(Object OutlookItem)
        {
            Object mapiItem = GetPropertyHelper(OutlookItem, "EntryID");
            Object oFolder = GetPropertyHelper(OutlookItem, "Parent");
            Object storeId = GetPropertyHelper(oFolder, "StoreID");
            oFolder = null;
            OutlookItem = null;
            return storeId;
        }
        /// <summary>
        /// Name of the folder that holds the item, read through late binding, so it works for any
        /// Outlook item type. ItemChange takes the assistant from it.
        /// </summary>
        private Object GetFolderNameFromOutlookItem(Object OutlookItem)
        {
            Object oFolder = GetPropertyHelper(OutlookItem, "Parent");
            Object name = GetPropertyHelper(oFolder, "Name");
            oFolder = null;
            OutlookItem = null;
            return name;
        }
        /// <summary>
        /// Finds the same message through the session in MAPISession by EntryID and StoreID.
        /// MAPISession must be logged on first, as delAppt does.
        /// </summary>
        private MAPI.Message GetMessageFromOutlookItem(Object OutlookItem)
        {
            Object mapiItem = GetPropertyHelper(OutlookItem, "EntryID");
            Object oFolder = GetPropertyHelper(OutlookItem, "Parent");
            Object storeId = GetPropertyHelper(oFolder, "StoreID");
            MAPI.Message message = (MAPI.Message)this.MAPISession.GetMessage(mapiItem, storeId);
            mapiItem = null;
            oFolder = null;
            OutlookItem = null;
            storeId = null;
            return message;
        }
        private Object GetPropertyHelper(Object targetObject, string propertyName)
        {
            // InvokeMember with GetProperty goes through the object's dispatch interface, so any
            // property can be read by name without the typed interface.
            return (targetObject.GetType().InvokeMember(propertyName,
                System.Reflection.BindingFlags.GetProperty, null, targetObject, null,
                System.Globalization.CultureInfo.CurrentCulture));
        }
        private Object SetPropertyHelper(Object targetObject, string propertyName, string valor)
        {
            Object[] args = new Object[1];
            args[0] = valor;

            // The value is set by name, then read back by a second call, so the caller sees the
            // value the item actually kept.
            targetObject.GetType().InvokeMember(propertyName, System.Reflection.BindingFlags.SetProperty | System.Reflection.BindingFlags.SetField | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, targetObject, args);
            args = null;
            return (targetObject.GetType().InvokeMember(propertyName,
                 System.Reflection.BindingFlags.GetProperty, null, targetObject, null,
                 System.Globalization.CultureInfo.CurrentCulture));
        }
        #endregion

        #region novos metodos
        public void delAppt(Object item)
        {
            try
            {
                // A new session is opened for each call and logged off at the end, so no session
                // stays open between deletions.
                this.MAPISession = new MAPI.Session();
                MAPISession.Logon(System.Reflection.Missing.Value, System.Reflection.Missing.Value, false, false, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value);

                MAPI.Message message = this.GetMessageFromOutlookItem(item);
                //eliminar do outlook
                message.Delete(false);
                MAPISession.Logoff();
                this.MAPISession = null;
                message = null;
                item = null;
            }
            catch (Exception e)
            {
                log_debug.WriteLine("erro delappt: " + e.Message + "->" + e.Source.ToString());
                u.escreve("erro delappt: " + e.Message + "->" + e.Source.ToString());
            }
        }
        private void Restaurar()
        {
            try
            {
                // Restaurar acts on the current assistant's calendar and needs a working
                // connection.
                if (this.logonOk == true)
                {
                    DateTime dataserver = bd.datetimePostgreSQL();
                    TimeSpan espaco = new TimeSpan(30 * this.espacotempo, 0, 0, 0, 0);
                    dataserver.Subtract(espaco);
                    string ass = u.getAssistenteHKCU();
                    string user = u.getLoginHKCU();
                    // permi must be current before deleteAllAppointmentsInOutlook builds the
                    // folder name from it.
                    this.setpermi();
                    try
                    {
                        // The three steps run in order and each has its own catch, so a failure in
                        // one still lets the next run.
                        deleteAllAppointmentsInOutlook();
                    }
                    catch (Exception e)
                    {
                        u.escreve("erro restaurar delall: " + e.Message);
                    }
                    try
                    {
                        // The server drops the Outlook ids it kept for this assistant's entries,
                        // after the local items are gone.
                        bd.resetAllIdOutlookByUser(ass);
                    }
                    catch (Exception e)
                    {
                        u.escreve(e.Message);
                    }
                    try
                    {
                        // The sync stamp is set to now. After a restore, only items created later
                        // count as new in sincroOutlookParaGestor.
                        bd.setNowDataSincroByUser(user);
                    }
                    catch (Exception e1)
                    {
                        u.escreve(e1.Message);
                    }

                }
                else
                {
                    u.escreve("Configure TalbeNex Settings");
                }
            }
            catch (Exception e1)
            {
                u.escreve("erro Restaurar(): " + e1.Message);
            }
        }
        public void setpermi()
        {
            string assistente = u.getAssistenteHKCU();
            string user = u.getLoginHKCU();
            // Working on your own calendar always gives "WALL", without a server query.
            if (assistente == user)
            {
                this.permi = "WALL";
            }
            else
            {
                // For another assistant the server's first row decides the permission; no row
                // makes Rows[0] throw to the caller. Trim removes padding, so the value compares
                // equal to "WALL", "WOWN" or "READ".
                DataTable dt = bd.getPermissoes(assistente, user);
                this.permi = dt.Rows[0].ItemArray.GetValue(0).ToString().Trim();
                dt = null;
            }

        }
        /// <summary>
        /// Same rule as setpermi, but the result is returned and this.permi is left unchanged.
        /// </summary>
        public string getpermi()
        {
            string assistente = u.getAssistenteHKCU();
            string user = u.getLoginHKCU();
            string per;
            if (assistente == user)
            {
                per = "WALL";
            }
            else
            {
                DataTable dt = bd.getPermissoes(assistente, user);
                per = dt.Rows[0].ItemArray.GetValue(0).ToString().Trim();
                dt = null;
            }
            return per;
        }
        public void gerarPastasContactos()
        {
            try
            {
                string user = u.getLoginHKCU();

                // The login becomes the current assistant, since the contact folders belong to the
                // login.
                u.setAssistenteHKCU(user);
                try
                {
                    Outlook._NameSpace ns = myOlApp.GetNamespace("MAPI");
                    ns.Logon("YourValidProfile", System.Reflection.Missing.Value, false, true);
                    Outlook.MAPIFolder root = ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar);
                    root = (Outlook.MAPIFolder)root.Parent;
                    // Deleting folders during a foreach over a COM collection can skip entries, so
                    // each sweep runs four times to remove what an earlier pass missed.
                    for (int i = 0; i <= 3; i++)
                    {
                        // Old copies are first removed from Deleted Items, so they cannot clash
                        // with the folders deleted below.
                        foreach (Outlook.MAPIFolder folder in ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDeletedItems).Folders)
                        {
                            try
                            {
                                if (folder.Name.StartsWith("Contacts_iPC"))
                                {
                                    folder.Delete();
                                }
                            }
                            catch
                            {
                                log_debug.WriteLine("erro0 : apagar Folder em gerarPastasContactos");
                                u.escreve("erro0 : apagar Folder em gerarPastasContactos");
                            }
                        }
                    }
                    for (int i = 0; i <= 3; i++)
                    {
                        foreach (Outlook.MAPIFolder folder in ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDeletedItems).Folders)
                        {
                            try
                            {
                                if (folder.Name.StartsWith("ContactsUsers_iPC"))
                                {
                                    folder.Delete();
                                }
                            }
                            catch
                            {
                                log_debug.WriteLine("erro0 : apagar Folder em gerarPastasContactos");
                                u.escreve("erro0 : apagar Folder em gerarPastasContactos");
                            }
                        }
                    }
                    // Deleting the contact folders from the store root moves them into Deleted
                    // Items; the sweeps at the end of this method empty that folder again.
                    for (int i = 0; i <= 3; i++)
                    {
                        foreach (Outlook.MAPIFolder folder in root.Folders)
                        {
                            try
                            {
                                if (folder.Name.StartsWith("Contacts_iPC"))
                                {
                                    folder.Delete();

                                }
                            }
                            catch
                            {
                                log_debug.WriteLine("erro1 : apagar Folder em gerarPastasContactos");
                                u.escreve("erro1 : apagar Folder em gerarPastasContactos");
                            }
                        }
                    }
                    for (int i = 0; i <= 3; i++)
                    {
                        foreach (Outlook.MAPIFolder folder in root.Folders)
                        {
                            try
                            {
                                if (folder.Name.StartsWith("ContactsUsers_iPC"))
                                {
                                    folder.Delete();
                                }
                            }
                            catch
                            {
                                log_debug.WriteLine("erro1 : apagar Folder em gerarPastasContactos");
                                u.escreve("erro1 : apagar Folder em gerarPastasContactos");
                            }
                        }
                    }
                    ns.Logoff();
                    ns = null;
                    root = null;
                }
                catch
                {
                    log_debug.WriteLine("erro2 : apagar folder em gerarPastasContactos");
                    u.escreve("erro2 : apagar folder em gerarPastasContactos");
                }

                // Index 0 of assistentes is always the login itself.
                this.assistentes[0] = user;
                try
                {
                    Outlook._NameSpace ns = myOlApp.GetNamespace("MAPI");
                    Outlook.MAPIFolder root = ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                    root = (Outlook.MAPIFolder)root.Parent;
                    Outlook.Folders parentFolders = root.Folders;
                    Outlook.MAPIFolder folder;
                    try
                    {
                        // Add throws when a folder with this name already exists; the catch then
                        // takes the existing folder from MAPIRoot.
                        folder = parentFolders.Add("Contacts_iPC " + user, Outlook.OlDefaultFolders.olFolderContacts);
                    }
                    catch
                    {
                        folder = this.MAPIRoot.Folders["Contacts_iPC " + user];
                    }
                    // Later contact writes go to this folder, so sincroGestorParaOutlook depends
                    // on this step having run.
                    oUserContacts = folder;
                    ((Outlook._Explorer)this.explorer).CurrentFolder = folder;
                    ns = null;
                    root = null;
                    parentFolders = null;
                    folder = null;
                }
                catch (Exception e)
                {
                    log_debug.WriteLine("erro: adicionar pasta user login gerarPastasContactos" + e.Message);
                    u.escreve("erro: adicionar pasta user login gerarPastasContactos");
                }
                this.assistentes[0] = user;
                try
                {
                    Outlook._NameSpace ns = myOlApp.GetNamespace("MAPI");
                    Outlook.MAPIFolder root = ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                    root = (Outlook.MAPIFolder)root.Parent;
                    Outlook.Folders parentFolders = root.Folders;
                    Outlook.MAPIFolder folder;
                    try
                    {
                        // The same pattern makes the second contact folder, which
                        // sincroGestorParaOutlook fills from the server's user list.
                        folder = parentFolders.Add("ContactsUsers_iPC " + user, Outlook.OlDefaultFolders.olFolderContacts);
                    }
                    catch
                    {
                        folder = this.MAPIRoot.Folders["ContactsUsers_iPC " + user];
                    }
                    oUserContactsUsers = folder;
                    ((Outlook._Explorer)this.explorer).CurrentFolder = folder;
                    ns = null;
                    root = null;
                    parentFolders = null;
                    folder = null;
                }
                catch (Exception e)
                {
                    log_debug.WriteLine("erro: adicionar pasta user login gerarPastasContactosUsers" + e.Message);
                    u.escreve("erro: adicionar pasta user login gerarPastasContactosUsers");
                }
                // These last sweeps remove the folders that the deletions above moved into Deleted
                // Items.
                for (int i = 0; i <= 3; i++)
                {
                    Outlook._NameSpace ns = myOlApp.GetNamespace("MAPI");
                    foreach (Outlook.MAPIFolder folder in ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDeletedItems).Folders)
                    {
                        try
                        {
                            if (folder.Name.StartsWith("Contacts_iPC"))
                            {
                                folder.Delete();
                            }
                        }
                        catch { }
                    }
                    ns = null;
                }
                for (int i = 0; i <= 3; i++)
                {
                    Outlook._NameSpace ns = myOlApp.GetNamespace("MAPI");
                    foreach (Outlook.MAPIFolder folder in ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDeletedItems).Folders)
                    {
                        try
                        {
                            if (folder.Name.StartsWith("ContactsUsers_iPC"))
                            {
                                folder.Delete();
                            }
                        }
                        catch { }
                    }
                    ns = null;
                }
            }
            catch (Exception e)
            {
                log_debug.WriteLine("erro geracal tut:" + e.Message);
                u.escreve("erro geracal tut:" + e.Message);
            }
        }
        public void Restaurar_Total()
        {
            log_debug.WriteLine("-------------------Restaurar_Total-------------------");
            try
            {
                string user = u.getLoginHKCU();
                try
                {
                    // The calendars are generated again only when the stored login changed since
                    // the last run, and the first calendar is then shown.
                    if (user != this.loginC)
                    {
                        this.loginC = user;
                        this.gerarCalendarios();
                        ((Outlook._Explorer)this.explorer).CurrentFolder = this.myMAPIFolders[0];
                    }
                }
                catch (Exception e)
                {
                    log_debug.WriteLine("erro ger: " + e.Message);
                    u.escreve("erro ger: " + e.Message);
                }

                // Each calendar is shown, made current with its assistant and permission, emptied
                // and stamped by Restaurar, and then counted again by getFolderItems.
                for (int i = 0; i < myMAPIFolders.Length; i++)
                {
                    ((Outlook._Explorer)this.explorer).CurrentFolder = myMAPIFolders[i];
                    // A failure on one calendar is logged and the loop moves on to the next one.
                    try
                    {
                        u.setAssistenteHKCU(assistentes[i]);
                        this.setpermi();
                        this.Restaurar();
                        this.getFolderItems();
                    }
                    catch (Exception e)
                    {
                        log_debug.WriteLine("restaurar total in restaurar total: " + e.Message);
                        u.escreve("restaurar total in restaurar total: " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                log_debug.WriteLine("erro Restaurar_Total() " + e.Message);
                u.escreve("erro Restaurar_Total() " + e.Message);
            }
            log_debug.WriteLine("Fim Restaurar_Total");
        }

        private void Explorer_BeforeItemPaste(ref object ClipboardContent,
                                          Outlook.MAPIFolder Target, ref bool Cancel)
        {
            log_debug.WriteLine("-------------------Explorer_BeforeItemPaste-------------------");
            // Pasted items are changed only after a copy started in this explorer. A drag or a cut
            // leaves ev_copy false.
            if (ClipboardContent is Outlook.Selection && this.ev_copy)
            {
                Outlook.Selection oSel = ClipboardContent as Outlook.Selection;
                foreach (object o in oSel)
                {
                    //we only want to modify the item if it is an appointment
                    Outlook.AppointmentItem appt = o as Outlook.AppointmentItem;
                    if (appt != null)
                    {
                        // calid -1 marks the pasted item as a copy, not as the server entry it was
                        // copied from.
                        appt.UserProperties["calid"].Value = -1;
                        // When the target folder's name ends with READ, the loop stops after the
                        // first appointment.
                        if (Target.Name.EndsWith("READ"))
                        {
                            break;
                        }
                    }
                }
            }
            // The flag is cleared on every paste, so a later paste needs a new copy first.
            this.ev_copy = false;
        }


        private void Explorer_BeforeItemCopy(ref bool Cancel)
        {
            log_debug.WriteLine("-------------------Explorer_BeforeItemCopy-------------------");
            // The flag is set before anything else, so the paste that follows sees it even if
            // reading the selection fails.
            this.ev_copy = true;
            try
            {
                Outlook.Selection oSel = this.explorer.Selection;
            }
            catch (Exception e)
            {
                u.escreve("erro Explorer_BeforeItemCopy" + e.Message);
            }
        }
        private void myOlAPP_Startup()
        {

        }
        #endregion

        #region métodos para reset
        /// <summary>
        /// Quit releases the same state as OnDisconnection, apart from the database and the log.
        /// Clockini is not touched here.
        /// </summary>
        private void myOlApp_Quit()
        {
            this.addInInstance = null;
            this.applicationObject = null;
            this.assistentes = null;
            if (this.Clock != null)
            {
                this.Clock.Close();
                Clock.Dispose();
            }
            this.Clock = null;
            this.explorer = null;
            this.explorers = null;
            this.f = null;
            this.filePath = null;
            this.filePathA = null;
            this.filePathL = null;
            this.folders = null;
            this.itensCount = null;
            this.loginC = null;
            this.MAPIRoot = null;
            this.MAPISession = null;
            this.myMAPIFolders = null;
            this.myOlItems = null;
            this.pBarForm = null;
            this.permi = null;
            this.myOlApp = null;
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

        }
        #endregion

        #region Metodos para Login

        public void testar_login()
        {
            // Checks the login by reconnecting: logonOk ends up true only when the settings exist
            // and connect succeeds. Errors go to the user, not to log_debug.
            if (u.getLoginHKCU() != "error" && u.getAssistenteHKCU() != "error" && u.getServerHKCU() != "error")
            {

                try
                {
                    try { bd.disconect(); }
                    catch { }
                    try
                    {
                        bd.connect();
                        logonOk = true;
                    }
                    catch (Exception e1)
                    {
                        u.escreve("Restaura bdconnect: " + e1.Message);
                        logonOk = false;
                    }
                }
                catch
                {
                    u.escreve("Did not connect to the server, verifies if TalbeNex settings are correct!3");
                    logonOk = false;
                }
            }
            else
            {
                logonOk = false;
            }
        }

        #endregion

        #region OUTLOOK_VOID

        private void nao_faz_nada(Object Item)
        {
        }

        private void nao_faz_nada2()
        {
        }

        public void reset_events()
        {
            try
            {
                // Each folder's Items events are removed, to match handlers added per folder. A
                // failure stops at that folder and is logged.
                for (int i = 0; i < this.myMAPIFolders.Length; i++)
                {
                    this.myMAPIFolders[i].Items.ItemAdd -= new Outlook.ItemEventHandler(myOlItems_ItemAdd);
                    this.myMAPIFolders[i].Items.ItemChange -= new Outlook.ItemEventHandler(myOlItems_ItemChange);
                    this.myMAPIFolders[i].Items.ItemRemove -= new Action(myOlItems_ItemRemove);
                }
            }
            catch (Exception e)
            {
                log_debug.WriteLine("erro reset_events->" + e.Message + "->" + e.Source);
            }
        }

        #endregion

        #region eventos de Explorer
        private void explorers_close()
        {
            // References are cleared only once no explorer is left.
            if (this.myOlApp.Explorers.Count == 0)
            {
                this.explorer = null;
                this.explorers = null;
            }
        }

        /// <summary>
        /// A Count of 1 or less, or the counter reaching 0, is treated as the last explorer
        /// closing, and only then are the timers and references released.
        /// </summary>
        private void Explorer_Close()
        {
            // Each close decrements the counter before the test, so the last of several explorers
            // brings it to 0.
            ExplorerCount--;
            if (this.myOlApp.Explorers.Count <= 1 || ExplorerCount == 0)
            {
                this.explorer = null;
                this.explorers = null;

                // The sinks list is emptied and dropped, so Activate cannot reach a closed
                // explorer.
                this.eventSinks.Clear();
                this.eventSinks = null;
                this.addInInstance = null;
                this.applicationObject = null;
                this.assistentes = null;
                if (this.Clock != null)
                {
                    this.Clock.Close();
                    Clock.Dispose();
                }
                this.Clock = null;
                // The startup timer too, should the window close before its tick.
                this.Clockini.Close();
                this.explorer = null;
                this.explorers = null;
                this.f = null;
                this.filePath = null;
                this.filePathA = null;
                this.filePathL = null;
                this.folders = null;
                this.itensCount = null;
                this.loginC = null;
                this.MAPIRoot = null;
                this.MAPISession = null;
                this.myMAPIFolders = null;
                this.myOlItems = null;
                this.pBarForm = null;
                this.permi = null;
                this.myOlApp = null;
                // Two collect-and-wait rounds, as in OnDisconnection, release the wrappers of
                // Outlook's COM objects.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
        }

        private void explorerEvents_Activate()
        {
            try
            {
                // The explorer added last to eventSinks is taken as the one just activated, and
                // its toolbar is added. Errors, such as an empty list, are logged.
                Outlook.Explorer activeExplorer = (Outlook.Explorer)eventSinks[eventSinks.Count - 1];
                AddToolbar_explorer(activeExplorer);
            }
            catch (Exception e)
            {
                log_debug.WriteLine("explorerEvents_Activate => " + e.Message + " -> " + e.Source.ToString());
            }
        }


        #endregion

        /// <summary>
        /// Creates and saves a placeholder appointment in the default calendar, with a fixed start
        /// built by u.parseData, and returns it. On failure it returns null.
        /// </summary>
        public Outlook.AppointmentItem createAppointForEvents()
        {
            try
            {
                Outlook.Application anApp = applicationObject as Outlook.Application;
                //GetNamespace returns an object of typeNameSpace
                Outlook._NameSpace ns = anApp.GetNamespace("MAPI");

                ns.Logon("YourValidProfile", System.Reflection.Missing.Value, false, true);
                Outlook.MAPIFolder mycal = ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar);

                Outlook.AppointmentItem itemAppt = (Outlook.AppointmentItem)mycal.Items.Add(Outlook.OlItemType.olAppointmentItem);
                itemAppt.Subject = "for events";
                itemAppt.Body = "for events";
                itemAppt.Location = "for events";
                DateTime dataIni = u.parseData(20000101, 101010);
                itemAppt.Start = dataIni;
                itemAppt.ReminderSet = false;
                itemAppt.BusyStatus = Outlook.OlBusyStatus.olBusy;
                itemAppt.IsOnlineMeeting = false;
                itemAppt.ResponseRequested = false;
                // Save and Close are called before the method returns, so the item is stored even
                // if the caller never touches it.
                itemAppt.Save();
                itemAppt.Close(Outlook.OlInspectorClose.olSave);
                ns.Logoff();
                mycal = null;
                anApp = null;
                ns = null;
                return itemAppt;
            }
            catch (Exception e)
            {
                u.escreve("erro createAppointForEvents: " + e.Message + "->" + e.Source.ToString());
                return null;
            }
        }

        #region Barra de entrada
        #region eventos
        /// <summary>
        ///      Implements the inspectors.NewInspector method.
        ///      When Outlook triggers the NewInspector event, this method is passed a reference to an Outlook.Inspector
        ///      object.
        /// </summary>
        /// <param term='Inspector'>
        ///      A reference to the new Outlook Inspector.
        /// </param>
        private void inspectors_NewInspector(Outlook.Inspector Inspector)
        {
        }
        /// <summary>
        ///   Implements the  method.
        /// </summary>
        /// <param term='Ctrl'>
        ///      The clicked CommandBarButton object.
        /// </param>
        /// <param term='cancel'>
        ///      Flag to cancel the next event.
        /// </param>
        private void ButtonClick(Microsoft.Office.Core.CommandBarButton ctrl, ref System.Boolean cancel)
        {
            // Shows the caption of the button that was clicked.
            System.Windows.Forms.MessageBox.Show("You clicked: " + ctrl.Caption);
        }
        #endregion
        #endregion

        #region Novosmetodos
        private void createContactsInOutlookObject(string user, DataRow contacto)
        {
            try
            {
                // Column 2 fills the full name, FileAs and the three e-mail display names; 3 the
                // business phone; 4 the mobile; 5 the fax; 8 the e-mails; 11 the job title; 15 the
                // company; 16 the categories.
                string nome = contacto.ItemArray.GetValue(2).ToString();
                string telefone = contacto.ItemArray.GetValue(3).ToString();
                string telemovel = contacto.ItemArray.GetValue(4).ToString();
                string fax = contacto.ItemArray.GetValue(5).ToString();
                string email = contacto.ItemArray.GetValue(8).ToString();
                string cargo = contacto.ItemArray.GetValue(11).ToString();
                string empresa = contacto.ItemArray.GetValue(15).ToString();
                string categorias = contacto.ItemArray.GetValue(16).ToString();
                // Every call adds a new contact to oUserContacts, which must have been set by
                // gerarPastasContactos. A null folder throws and is logged in the outer catch.
                Outlook.ContactItem contact = (Outlook.ContactItem)oUserContacts.Items.Add(Outlook.OlItemType.olContactItem);
                // Each property is set in its own try, so a value Outlook rejects costs only that
                // field.
                try
                {
                    contact.BusinessFaxNumber = fax;
                }
                catch
                {
                    log_debug.WriteLine("erro BusinessFaxNumber");
                }
                try
                {
                    contact.BusinessTelephoneNumber = telefone;
                }
                catch
                {
                    log_debug.WriteLine("erro BusinessTelephoneNumber");
                }
                try
                {
                    contact.Categories = categorias;
                }
                catch
                {
                    log_debug.WriteLine("erro Categories");
                }
                try
                {
                    contact.CompanyName = empresa;
                }
                catch
                {
                    log_debug.WriteLine("erro CompanyName");
                }
                // The e-mail column is split on commas, and up to three parts become Email1 to
                // Email3. "a@x,b@y" sets the first two, then emails[2] throws, is logged, and the
                // rest of the contact is still written. Spaces around the commas stay in the
                // addresses.
                string[] emails = email.Split(new char[] { ',' });
                try
                {
                    contact.Email1Address = emails[0];
                    contact.Email2Address = emails[1];
                    contact.Email3Address = emails[2];
                }
                catch
                {
                    log_debug.WriteLine("erro Email1Address");
                }
                try
                {
                    // The three address types are set even when fewer addresses were given.
                    contact.Email1AddressType = "SMTP";
                    contact.Email2AddressType = "SMTP";
                    contact.Email3AddressType = "SMTP";
                }
                catch
                {
                    log_debug.WriteLine("erro Email1AddressType");
                }
                try
                {
                    contact.Email1DisplayName = nome;
                    contact.Email2DisplayName = nome;
                    contact.Email3DisplayName = nome;
                }
                catch (Exception ex)
                {
                    log_debug.WriteLine("erro Email1DisplayName " + ex.Message + "->" + ex.Source.ToString() + "->" + ex.ToString());
                }
                try
                {
                    contact.FileAs = nome;
                }
                catch
                {
                    log_debug.WriteLine("erro FileAs");
                }
                try
                {
                    contact.FullName = nome;
                }
                catch
                {
                    log_debug.WriteLine("erro FullName");
                }
                try
                {
                    contact.JobTitle = cargo;
                }
                catch
                {
                    log_debug.WriteLine("erro JobTitle");
                }
                try
                {
                    contact.MobileTelephoneNumber = telemovel;
                }
                catch
                {
                    log_debug.WriteLine("erro MobileTelephoneNumber");
                }
                // The contact is saved before Close, so it is stored even when closing fails.
                contact.Save();
                contact.Close(Outlook.OlInspectorClose.olSave);
                contact = null;
            }
            catch (Exception e)
            {
                log_debug.WriteLine("error createContactsInOutlookObject: " + e.Message + "->" + e.Source.ToString() + "->" + e.ToString());
            }
        }
        /// <summary>
        /// Same column mapping and field handling as createContactsInOutlookObject, but it writes
        /// into oUserContactsUsers, which is filled from the server's user list.
        /// </summary>
        private void createContactsUsersInOutlookObject(string user, DataRow contacto)
        {
            try
            {
                string nome = contacto.ItemArray.GetValue(2).ToString();
                string telefone = contacto.ItemArray.GetValue(3).ToString();
                string telemovel = contacto.ItemArray.GetValue(4).ToString();
                string fax = contacto.ItemArray.GetValue(5).ToString();
                string email = contacto.ItemArray.GetValue(8).ToString();
                string cargo = contacto.ItemArray.GetValue(11).ToString();
                string empresa = contacto.ItemArray.GetValue(15).ToString();
                string categorias = contacto.ItemArray.GetValue(16).ToString();
                // oUserContactsUsers must be set; gerarPastasContactos creates it or finds it
                // before the sync runs.
                Outlook.ContactItem contact = (Outlook.ContactItem)oUserContactsUsers.Items.Add(Outlook.OlItemType.olContactItem);
                try
                {
                    contact.BusinessFaxNumber = fax;
                }
                catch
                {
                    log_debug.WriteLine("erro BusinessFaxNumber");
                }
                try
                {
                    contact.BusinessTelephoneNumber = telefone;
                }
                catch
                {
                    log_debug.WriteLine("erro BusinessTelephoneNumber");
                }
                try
                {
                    contact.Categories = categorias;
                }
                catch
                {
                    log_debug.WriteLine("erro Categories");
                }
                try
                {
                    contact.CompanyName = empresa;
                }
                catch
                {
                    log_debug.WriteLine("erro CompanyName");
                }
                // Comma-separated e-mails fill up to three addresses; a missing part throws after
                // the earlier ones are set, as in createContactsInOutlookObject.
                string[] emails = email.Split(new char[] { ',' });
                try
                {
                    contact.Email1Address = emails[0];
                    contact.Email2Address = emails[1];
                    contact.Email3Address = emails[2];
                }
                catch
                {
                    log_debug.WriteLine("erro Email1Address");
                }
                try
                {
                    contact.Email1AddressType = "SMTP";
                    contact.Email2AddressType = "SMTP";
                    contact.Email3AddressType = "SMTP";
                }
                catch
                {
                    log_debug.WriteLine("erro Email1AddressType");
                }
                try
                {
                    contact.Email1DisplayName = nome;
                    contact.Email2DisplayName = nome;
                    contact.Email3DisplayName = nome;
                }
                catch (Exception ex)
                {
                    log_debug.WriteLine("erro Email1DisplayName " + ex.Message + "->" + ex.Source.ToString() + "->" + ex.ToString());
                }
                try
                {
                    contact.FileAs = nome;
                }
                catch
                {
                    log_debug.WriteLine("erro FileAs");
                }
                try
                {
                    contact.FullName = nome;
                }
                catch
                {
                    log_debug.WriteLine("erro FullName");
                }
                try
                {
                    contact.JobTitle = cargo;
                }
                catch
                {
                    log_debug.WriteLine("erro JobTitle");
                }
                try
                {
                    contact.MobileTelephoneNumber = telemovel;
                }
                catch
                {
                    log_debug.WriteLine("erro MobileTelephoneNumber");
                }
                contact.Save();
                contact.Close(Outlook.OlInspectorClose.olSave);
                contact = null;
            }
            catch (Exception e)
            {
                log_debug.WriteLine("criar Exceptions createContactsInOutlookObject: " + e.Message + "->" + e.Source.ToString() + "->" + e.ToString());
            }
        }
        private void createAppointmentsInOutlookObject(string user, int cal_id, string cal_create_by, string cal_status,
            int date, int time, int mod_date, int mod_time, int duration, int priority,
            string type, string access, string name, string discription, string location,
            DataTable dtRecurrent, DataTable dtRecurrentExceptions,
            DataTable dtReminder, DataTable dtCategory, DataTable dtParticipantes)
        {
            log_debug.WriteLine("-------------------createAppointmentsInOutlookObject-------------------");
            try
            {
                Outlook.Application anApp = applicationObject as Outlook.Application;
                Outlook._NameSpace ns = anApp.GetNamespace("MAPI");
                ns.Logon("YourValidProfile", System.Reflection.Missing.Value, false, true);
                Outlook.MAPIFolder mycal = ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar);
                Outlook.MAPIFolder folder = (Outlook.MAPIFolder)mycal.Parent;
                folder = folder.Folders["Calendar_iPC " + user + " " + this.permi];
                // The folder from MAPIRoot, named by assistant and permi, is the one used. The
                // line above must also find a folder with that name under the calendar's parent,
                // or it throws first.
                folder = this.MAPIRoot.Folders["Calendar_iPC " + user + " " + this.permi];
                Outlook.AppointmentItem oAppt = (Outlook.AppointmentItem)folder.Items.Add(Outlook.OlItemType.olAppointmentItem);
                oAppt.Subject = name;
                oAppt.Body = discription;
                oAppt.Location = location;
                DateTime dataIni = u.parseData(date, time);
                oAppt.Start = dataIni;
                // The user properties link the item to the server. calid is matched by
                // getAppointmentByCalid and read by the item events. calcreateby, CalStatus and
                // LastModification keep the creator, the login's status and the server's change
                // time.
                oAppt.UserProperties.Add("calid", Outlook.OlUserPropertyType.olNumber, System.Type.Missing, System.Type.Missing);
                oAppt.UserProperties["calid"].Value = cal_id;
                oAppt.UserProperties.Add("calcreateby", Outlook.OlUserPropertyType.olText, System.Type.Missing, System.Type.Missing);
                oAppt.UserProperties["calcreateby"].Value = cal_create_by;
                oAppt.UserProperties.Add("CalStatus", Outlook.OlUserPropertyType.olText, System.Type.Missing, System.Type.Missing);
                oAppt.UserProperties["CalStatus"].Value = cal_status;
                oAppt.UserProperties.Add("LastModification", Outlook.OlUserPropertyType.olDateTime, System.Type.Missing, System.Type.Missing);
                oAppt.UserProperties["LastModification"].Value = u.parseData(mod_date, mod_time);
                oAppt.ResponseRequested = false;
                // Access "R" makes the item private; any other value keeps Outlook's default
                // sensitivity.
                if (access.Equals("R"))
                {
                    oAppt.Sensitivity = Outlook.OlSensitivity.olPrivate;
                }
                // Any reminder row turns the reminder on with column 5 as the minutes before
                // start; no row turns it off.
                if (dtReminder.Rows.Count > 0)
                {
                    oAppt.ReminderSet = true;
                    int alarme = Convert.ToInt32(dtReminder.Rows[0].ItemArray.GetValue(5).ToString());
                    oAppt.ReminderMinutesBeforeStart = alarme;
                }
                else
                {
                    oAppt.ReminderSet = false;
                }
                // Only the first category row is used.
                if (dtCategory.Rows.Count > 0)
                {
                    oAppt.Categories = dtCategory.Rows[0].ItemArray.GetValue(2).ToString();
                }

                oAppt.IsOnlineMeeting = false;
                // Server priorities 0, 1 and 2 map to low, normal and high; any other value keeps
                // Outlook's default.
                switch (priority)
                {
                    case 0:
                        oAppt.Importance = Outlook.OlImportance.olImportanceLow;
                        break;
                    case 1:
                        oAppt.Importance = Outlook.OlImportance.olImportanceNormal;
                        break;
                    case 2:
                        oAppt.Importance = Outlook.OlImportance.olImportanceHigh;
                        break;
                }
                string pars = "";
                string part = "";
                string organ = "";
                // More than one participant turns the item into a meeting.
                if (dtParticipantes.Rows.Count > 1)
                {
                    oAppt.MeetingStatus = Outlook.OlMeetingStatus.olMeeting;
                }
                // Names are joined with ";" into RequiredAttendees, and the participant whose
                // status is "O" becomes the organizer. With A (status "O") and B, pars is "A;B;"
                // and organ is A. A participant with no status row throws, and the item is not
                // saved.
                for (int p = 0; p < dtParticipantes.Rows.Count; p++)
                {
                    part = dtParticipantes.Rows[p].ItemArray.GetValue(0).ToString();
                    DataTable dtCalSt = bd.getCalSatusByCal_idAndUser(cal_id, part);
                    string nome = bd.getNameByUserInIPBox(part);
                    pars = pars + bd.getNameByUserInIPBox(part) + ";";
                    string calstatus = dtCalSt.Rows[0].ItemArray.GetValue(0).ToString();
                    if (calstatus.Equals("O"))
                    {
                        organ = nome;
                    }
                }
                oAppt.RequiredAttendees = pars;
                // ResolveAll matches the names against the address books.
                oAppt.Recipients.ResolveAll();
                if (dtRecurrent.Rows.Count > 0)
                {
                    Outlook.RecurrencePattern objPattern = oAppt.GetRecurrencePattern();
                    // The server's type string picks the pattern. A string not listed keeps
                    // Outlook's default pattern type, but the interval and times below are still
                    // set.
                    switch (dtRecurrent.Rows[0].ItemArray.GetValue(1).ToString())
                    {
                        case "daily":
                            objPattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursDaily;
                            break;
                        case "weekly":
                            objPattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursWeekly;
                            string fin = dtRecurrent.Rows[0].ItemArray.GetValue(4).ToString();
                            // Column 4 holds one character per weekday from Sunday to Saturday,
                            // and 'y' marks a day of the series. "nyyyyyn" gives Monday to Friday.
                            // A string shorter than seven characters throws, and the item is not
                            // saved.
                            int dom = fin.ToCharArray()[0].CompareTo('y');
                            int seg = fin.ToCharArray()[1].CompareTo('y');
                            int ter = fin.ToCharArray()[2].CompareTo('y');
                            int qua = fin.ToCharArray()[3].CompareTo('y');
                            int qui = fin.ToCharArray()[4].CompareTo('y');
                            int sex = fin.ToCharArray()[5].CompareTo('y');
                            int sab = fin.ToCharArray()[6].CompareTo('y');

                            if (dom == 0)
                            {
                                objPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olSunday;
                            }
                            if (seg == 0)
                            {
                                objPattern.DayOfWeekMask = objPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olMonday;
                            }
                            if (ter == 0)
                            {
                                objPattern.DayOfWeekMask = objPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olTuesday;
                            }
                            if (qua == 0)
                            {
                                objPattern.DayOfWeekMask = objPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olWednesday;
                            }
                            if (qui == 0)
                            {
                                objPattern.DayOfWeekMask = objPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olThursday;
                            }
                            if (sex == 0)
                            {
                                objPattern.DayOfWeekMask = objPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olFriday;
                            }
                            if (sab == 0)
                            {
                                objPattern.DayOfWeekMask = objPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olSaturday;
                            }
                            break;
                        case "yearly":
                            objPattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursYearly;
                            break;
                        case "monthlyByDate":
                            objPattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursMonthly;
                            break;
                        case "monthlyByDay":
                            objPattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursMonthNth;
                            switch (dataIni.DayOfWeek)
                            {
                                case DayOfWeek.Sunday:
                                    objPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olSunday;
                                    break;
                                case DayOfWeek.Monday:
                                    objPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olMonday;
                                    break;
                                case DayOfWeek.Tuesday:
                                    objPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olTuesday;
                                    break;
                                case DayOfWeek.Wednesday:
                                    objPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olWednesday;
                                    break;
                                case DayOfWeek.Thursday:
                                    objPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olThursday;
                                    break;
                                case DayOfWeek.Friday:
                                    objPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olFriday;
                                    break;
                                case DayOfWeek.Saturday:
                                    objPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olSaturday;
                                    break;
                            }
                            // The occurrence within the month is the day number divided by 7,
                            // rounded up: day 15 gives 3 (the third such weekday), day 14 gives 2.
                            double x = Math.Ceiling((double)dataIni.Day / 7);
                            objPattern.Instance = (int)x;
                            break;
                    }
                    // Column 3 is the interval: 2 with "weekly" means every other week.
                    int jumps = Convert.ToInt32(dtRecurrent.Rows[0].ItemArray.GetValue(3).ToString());
                    objPattern.Interval = jumps;
                    // Only the time of day counts for StartTime. The "h:m:s" string, such as
                    // "9:5:0" for 09:05, is parsed by Convert.ToDateTime with today's date
                    // attached.
                    string dateSemTime = dataIni.Hour + ":" + dataIni.Minute + ":" + dataIni.Second;
                    objPattern.StartTime = Convert.ToDateTime(dateSemTime);
                    // EndTime is the start plus the duration in minutes: 09:05 plus 90 gives
                    // "10:35:0".
                    dateSemTime = dataIni.AddMinutes(duration).Hour + ":" + dataIni.AddMinutes(duration).Minute + ":" + dataIni.AddMinutes(duration).Second;
                    objPattern.EndTime = Convert.ToDateTime(dateSemTime);
                    // A negative time marks an all-day entry: each occurrence lasts 1440 minutes,
                    // one whole day, and shows as free.
                    if (time < 0)
                    {
                        objPattern.Duration = 1440;
                        oAppt.BusyStatus = Outlook.OlBusyStatus.olFree;
                    }
                    DateTime dataini = u.parseDataSemTime(date);
                    objPattern.PatternStartDate = dataini;
                    // Column 2 is the end date; an empty value or "0" leaves the series without an
                    // end.
                    string dataex = dtRecurrent.Rows[0].ItemArray.GetValue(2).ToString();
                    if ((dataex != "") && (dataex != "0"))
                    {
                        int datae = Convert.ToInt32(dataex);
                        DateTime PEndDate = u.parseDataSemTime(datae);
                        objPattern.PatternEndDate = PEndDate;
                    }
                    // Start is set again once the pattern is complete, so the item keeps the
                    // server's start date and time.
                    oAppt.Start = dataIni;
                    try
                    {
                        if (dtRecurrentExceptions.Rows.Count > 0)
                        {
                            // The item is saved first so that its occurrences exist. Each
                            // exception date in column 0, combined with the series' time, then
                            // selects the occurrence to delete. A failure is logged, and the rest
                            // of the item is still saved.
                            oAppt.Save();
                            for (int a = 0; a < dtRecurrentExceptions.Rows.Count; a++)
                            {
                                Outlook.AppointmentItem ev = (Outlook.AppointmentItem)objPattern.GetOccurrence(u.parseData(Convert.ToInt32(dtRecurrentExceptions.Rows[a].ItemArray.GetValue(0).ToString()), time));
                                ev.Delete();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log_debug.WriteLine("criar Exceptions cAIOO: " + ex.Message + "->" + ex.Source.ToString() + "->" + ex.ToString());
                        u.escreve("criar Exceptions cAIOO: " + ex.Message + "->" + ex.Source.ToString());
                    }

                }
                else
                {
                    // A single item runs from its start for duration minutes and is busy; a
                    // negative time makes it an all-day event instead.
                    if (time >= 0)
                    {
                        oAppt.End = oAppt.Start.AddMinutes(duration);
                        oAppt.Duration = duration;
                        oAppt.BusyStatus = Outlook.OlBusyStatus.olBusy;
                    }
                    else
                    {
                        oAppt.AllDayEvent = true;
                    }
                }
                // A positive duration is applied last, so it also holds for series items.
                if (duration > 0)
                {
                    oAppt.Duration = duration;
                }
                try
                {
                    if (organ != "")
                    {
                        // The organizer is set through late binding, and a failure is only logged,
                        // so the item is still saved.
                        SetPropertyHelper(oAppt, "Organizer", organ);
                    }
                }
                catch (Exception ex)
                {
                    log_debug.WriteLine("SetPropertyHelper->" + ex.Message);
                    u.escreve("SetPropertyHelper->" + ex.Message);
                }
                oAppt.ResponseRequested = false;
                // Saved, then closed with save, which makes the item appear in the folder. The
                // session logs off afterwards.
                oAppt.Save();
                oAppt.Close(Outlook.OlInspectorClose.olSave);
                ns.Logoff();
                mycal = null;
                folder = null;
                anApp = null;
                ns = null;
                oAppt = null;
            }
            catch (Exception e)
            {
                log_debug.WriteLine("erro creatApp: cal_id=" + cal_id.ToString() + "->" + user + "->" + e.Message + "->" + e.Source.ToString() + "->" + e.ToString());
                u.escreve("erro creatApp: cal_id=" + cal_id.ToString() + "->" + user + "->" + e.Message + "->" + e.Source.ToString() + "->" + e.ToString());
            }
            log_debug.WriteLine("-------------------fim_createAppointmentsInOutlookObject-------------------");
        }
        private Outlook.AppointmentItem getAppointmentByIdOutlook(string id_outlook)
        {

            // Walks the default calendar with GetFirst and GetNext and stops at the item whose
            // EntryID equals id_outlook. The loop makes at most Count steps.
            Outlook.Application olapp = applicationObject as Outlook.Application;
            Outlook._NameSpace ns = olapp.GetNamespace("MAPI");
            ns.Logon("YourValidProfile", System.Reflection.Missing.Value, false, true);
            Outlook.MAPIFolder mycal = ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar);
            Outlook.Items itens = mycal.Items;
            Outlook.AppointmentItem itemAppt;
            itemAppt = (Outlook.AppointmentItem)itens.GetFirst();
            int count = itens.Count;
            for (int i = 0; i < count; i++)
            {
                if (itemAppt.EntryID.ToString() == id_outlook)
                {
                    break;
                }
                else
                {
                    itemAppt = (Outlook.AppointmentItem)itens.GetNext();
                }
            }

            ns.Logoff();
            olapp = null;
            ns = null;
            itens = null;
            mycal = null;
            return itemAppt;
        }
        /// <summary>
        /// Uses the current assistant and permi for the folder, so they must match the folder being
        /// synced. A missing folder throws to the caller, since the lookup is outside the try.
        /// </summary>
        private Outlook.AppointmentItem getAppointmentByCalid(int cal_id)
        {
            string ass = u.getAssistenteHKCU();
            Outlook.Items itens = MAPIRoot.Folders["Calendar_iPC " + ass + " " + this.permi].Items;
            Outlook.AppointmentItem itemAppt = null;
            try
            {
                // Restrict filters on the user property, for example "[calid] = 42". Exactly one
                // match is returned; none, several, or a filter error all give null.
                Outlook.Items oItemsRes = itens.Restrict("[calid] = " + cal_id.ToString() + "");
                if (oItemsRes.Count == 1)
                {
                    itemAppt = (Outlook.AppointmentItem)oItemsRes[1];
                }
                else
                {
                    itemAppt = null;
                }
                oItemsRes = null;
            }
            catch
            {
                itemAppt = null;
            }
            itens = null;
            return itemAppt;
        }
        /// <summary>
        /// Writes the server's values over an existing item, with the same mappings as
        /// createAppointmentsInOutlookObject. The organizer is not set here, and an access value
        /// other than "R" leaves the sensitivity as it was.
        /// </summary>
        private void updateAppointmentsInOutlookObject(Outlook.AppointmentItem oAppt, string user, string cal_create_by, string cal_status,
            int date, int time, int mod_date, int mod_time, int duration, int priority,
            string type, string access, string name, string description, string location,
            DataTable dtRecurrent, DataTable dtRecurrentExceptions,
            DataTable dtReminder, DataTable dtCategory, DataTable dtParticipantes)
        {
            log_debug.WriteLine("-------------------updateAppointmentsInOutlookObject-------------------");
            try
            {
                oAppt.Subject = name;
                oAppt.Body = description;
                oAppt.Location = location;
                DateTime dataIni = u.parseData(date, time);
                oAppt.Start = dataIni;
                // The item's own calid is the cal_id used for the participant status queries
                // below.
                int cal_id = Convert.ToInt32(oAppt.UserProperties["calid"].Value);
                oAppt.UserProperties.Add("LastModification", Outlook.OlUserPropertyType.olDateTime, System.Type.Missing, System.Type.Missing);
                oAppt.UserProperties.Add("calcreateby", Outlook.OlUserPropertyType.olText, System.Type.Missing, System.Type.Missing);
                oAppt.UserProperties.Add("CalStatus", Outlook.OlUserPropertyType.olText, System.Type.Missing, System.Type.Missing);
                oAppt.UserProperties["LastModification"].Value = u.parseData(mod_date, mod_time);
                oAppt.UserProperties["calcreateby"].Value = cal_create_by;
                oAppt.UserProperties["CalStatus"].Value = cal_status;
                oAppt.ResponseRequested = false;
                if (access.Equals("R"))
                {
                    oAppt.Sensitivity = Outlook.OlSensitivity.olPrivate;
                }
                // Here the reminder is set only when exactly one reminder row exists; any other
                // count turns it off.
                if (dtReminder.Rows.Count == 1)
                {
                    oAppt.ReminderSet = true;
                    int alarme = Convert.ToInt32(dtReminder.Rows[0].ItemArray.GetValue(5).ToString());
                    oAppt.ReminderMinutesBeforeStart = alarme;
                }
                else
                {
                    oAppt.ReminderSet = false;
                }
                if (dtCategory.Rows.Count > 0)
                {
                    oAppt.Categories = dtCategory.Rows[0].ItemArray.GetValue(2).ToString();
                }

                oAppt.IsOnlineMeeting = false;
                // Server priorities 0, 1 and 2 map to low, normal and high, as when the item is
                // created. Other values leave the importance as it was.
                switch (priority)
                {
                    case 0:
                        oAppt.Importance = Outlook.OlImportance.olImportanceLow;
                        break;
                    case 1:
                        oAppt.Importance = Outlook.OlImportance.olImportanceNormal;
                        break;
                    case 2:
                        oAppt.Importance = Outlook.OlImportance.olImportanceHigh;
                        break;
                }
                string pars = "";
                string part = "";
                if (dtParticipantes.Rows.Count > 1)
                {
                    oAppt.MeetingStatus = Outlook.OlMeetingStatus.olMeeting;
                }
                // Participant names are joined with ";" as in the create path. Each participant
                // must have a status row, or the item is not saved.
                for (int p = 0; p < dtParticipantes.Rows.Count; p++)
                {
                    part = dtParticipantes.Rows[p].ItemArray.GetValue(0).ToString();
                    DataTable dtCalSt = bd.getCalSatusByCal_idAndUser(cal_id, part);
                    pars = pars + bd.getNameByUserInIPBox(part) + ";";
                    string calstatus = dtCalSt.Rows[0].ItemArray.GetValue(0).ToString();
                }
                oAppt.RequiredAttendees = pars;
                oAppt.Recipients.ResolveAll();
                if (dtRecurrent.Rows.Count > 0)
                {
                    Outlook.RecurrencePattern objPattern = oAppt.GetRecurrencePattern();
                    switch (dtRecurrent.Rows[0].ItemArray.GetValue(1).ToString())
                    {
                        case "daily":
                            objPattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursDaily;
                            break;
                        case "weekly":
                            objPattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursWeekly;
                            string fin = dtRecurrent.Rows[0].ItemArray.GetValue(4).ToString();
                            int dom = fin.ToCharArray()[0].CompareTo('y');
                            int seg = fin.ToCharArray()[1].CompareTo('y');
                            int ter = fin.ToCharArray()[2].CompareTo('y');
                            int qua = fin.ToCharArray()[3].CompareTo('y');
                            int qui = fin.ToCharArray()[4].CompareTo('y');
                            int sex = fin.ToCharArray()[5].CompareTo('y');
                            int sab = fin.ToCharArray()[6].CompareTo('y');

                            if (dom == 0)
                            {
                                objPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olSunday;
                            }
                            if (seg == 0)
                            {
                                objPattern.DayOfWeekMask = objPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olMonday;
                            }
                            if (ter == 0)
                            {
                                objPattern.DayOfWeekMask = objPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olTuesday;
                            }
                            if (qua == 0)
                            {
                                objPattern.DayOfWeekMask = objPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olWednesday;
                            }
                            if (qui == 0)
                            {
                                objPattern.DayOfWeekMask = objPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olThursday;
                            }
                            if (sex == 0)
                            {
                                objPattern.DayOfWeekMask = objPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olFriday;
                            }
                            if (sab == 0)
                            {
                                objPattern.DayOfWeekMask = objPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olSaturday;
                            }
                            break;
                        case "yearly":
                            objPattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursYearly;
                            break;
                        case "monthlyByDate":
                            objPattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursMonthly;
                            break;
                        case "monthlyByDay":
                            objPattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursMonthNth;
                            switch (dataIni.DayOfWeek)
                            {
                                case DayOfWeek.Sunday:
                                    objPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olSunday;
                                    break;
                                case DayOfWeek.Monday:
                                    objPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olMonday;
                                    break;
                                case DayOfWeek.Tuesday:
                                    objPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olTuesday;
                                    break;
                                case DayOfWeek.Wednesday:
                                    objPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olWednesday;
                                    break;
                                case DayOfWeek.Thursday:
                                    objPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olThursday;
                                    break;
                                case DayOfWeek.Friday:
                                    objPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olFriday;
                                    break;
                                case DayOfWeek.Saturday:
                                    objPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olSaturday;
                                    break;
                            }
                            double x = Math.Ceiling((double)dataIni.Day / 7);
                            objPattern.Instance = (int)x;
                            break;
                    }
                    // Interval, times, all-day handling, end date and exceptions follow the same
                    // rules as in createAppointmentsInOutlookObject: time-of-day strings for Start
                    // and End, 1440 minutes for all-day, and "" or "0" for no end.
                    int jumps = Convert.ToInt32(dtRecurrent.Rows[0].ItemArray.GetValue(3).ToString());
                    objPattern.Interval = jumps;
                    string dateSemTime = dataIni.Hour + ":" + dataIni.Minute + ":" + dataIni.Second;
                    objPattern.StartTime = Convert.ToDateTime(dateSemTime);
                    dateSemTime = dataIni.AddMinutes(duration).Hour + ":" + dataIni.AddMinutes(duration).Minute + ":" + dataIni.AddMinutes(duration).Second;
                    objPattern.EndTime = Convert.ToDateTime(dateSemTime);
                    if (time < 0)
                    {
                        objPattern.Duration = 1440;
                        oAppt.BusyStatus = Outlook.OlBusyStatus.olFree;
                    }
                    DateTime dataini = u.parseDataSemTime(date);
                    objPattern.PatternStartDate = dataini;
                    string dataex = dtRecurrent.Rows[0].ItemArray.GetValue(2).ToString();
                    if ((dataex != "") && (dataex != "0"))
                    {
                        int datae = Convert.ToInt32(dataex);
                        DateTime PEndDate = u.parseDataSemTime(datae);
                        objPattern.PatternEndDate = PEndDate;
                    }
                    oAppt.Start = dataIni;
                    try
                    {
                        if (dtRecurrentExceptions.Rows.Count > 0)
                        {
                            // The item is saved before exceptions are removed, so its occurrences
                            // exist to look up. A failure is logged, and the update is still saved
                            // below.
                            oAppt.Save();
                            for (int a = 0; a < dtRecurrentExceptions.Rows.Count; a++)
                            {
                                Outlook.AppointmentItem ev = (Outlook.AppointmentItem)objPattern.GetOccurrence(u.parseData(Convert.ToInt32(dtRecurrentExceptions.Rows[a].ItemArray.GetValue(0).ToString()), time));
                                ev.Delete();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log_debug.WriteLine("criar Exceptions update: " + ex.Message + "->" + ex.Source.ToString() + " e.InnerException=" + ex.InnerException);
                        u.escreve("criar Exceptions update: " + ex.Message + "->" + ex.Source.ToString() + " e.InnerException=" + ex.InnerException);
                    }

                }
                else
                {
                    if (time >= 0)
                    {
                        oAppt.End = oAppt.Start.AddMinutes(duration);
                        oAppt.Duration = duration;
                        oAppt.BusyStatus = Outlook.OlBusyStatus.olBusy;
                    }
                    else
                    {
                        oAppt.AllDayEvent = true;
                    }
                }
                if (duration > 0)
                {
                    oAppt.Duration = duration;
                }
                oAppt.ResponseRequested = false;
                // The update is saved and closed. Any error before this point leaves the item
                // unsaved, and the error is only logged.
                oAppt.Save();
                oAppt.Close(Outlook.OlInspectorClose.olSave);
                oAppt = null;
            }
            catch (Exception e)
            {
                log_debug.WriteLine("error updateAppointmentsInOutlookObject ex.Message: "+ e.Message + " ex.Source: " + e.Source.ToString()+ " ex.InnerException=" + e.InnerException);
                u.escreve("error updateAppointmentsInOutlookObject ex.Message: " + e.Message + " ex.Source: " + e.Source.ToString()+" ex.InnerException=" + e.InnerException);
            }
        }
        public void getFolderItems()
        {
            // itensCount must be at least as long as myMAPIFolders. The counts taken here are the
            // base that ItemRemove compares with.
            for (int i = 0; i < this.myMAPIFolders.Length; i++)
            {
                this.itensCount[i] = this.myMAPIFolders[i].Items.Count;
            }
        }
        public int numFolderItems()
        {
            // Counts the explorer's current folder; ItemRemove compares this with the count stored
            // for the folder of the same name.
            int count = this.explorer.CurrentFolder.Items.Count;
            return count;
        }
        public void AppointmentItem_BeforeDelete(Object item, ref Boolean cancel)
        {
            u.escreve("Item_BeforeDelete");
            // Without a working connection the delete goes ahead without any check.
            if (logonOk == true)
            {
                u.escreve("estou no AppointmentItem_BeforeDelete");
                // The check runs only for the user's own deletions. While del is 1, cancel is left
                // unchanged and Outlook deletes the item.
                if(this.del == 0){
                string pasta = this.explorer.CurrentFolder.Name;
                int posi = pasta.IndexOf(" ", 0);
                int posi2 = pasta.IndexOf(" ", posi + 1);
                // A folder name with two spaces updates the assistant; otherwise the stored one
                // stays.
                if (posi != -1 && posi2 != -1)
                {
                    string ass = pasta.Substring(posi + 1, posi2 - posi - 1);
                    u.setAssistenteHKCU(ass);
                }
                string user = u.getLoginHKCU();
                string assistente = u.getAssistenteHKCU();
                this.setpermi();
                Outlook.AppointmentItem itemAppt = (Outlook.AppointmentItem)item;
                int cal_id;
                cal_id = Convert.ToInt32(itemAppt.UserProperties["calid"].Value);

                string sql = "select cal_status from webcal_entry_user where cal_login= '" + (assistente ?? "").Replace("'", "''") + "' and cal_id = " + cal_id + ";";
                DataTable dtcalstatus = bd.askDataSet(sql);
                // Rows[0] needs a status row for this assistant and cal_id. This method does not
                // catch the exception, so it reaches the caller.
                string calstatus = dtcalstatus.Rows[0].ItemArray.GetValue(0).ToString();
                string sqlGetCreate = "select cal_create_by from webcal_entry where cal_id= " + cal_id + ";";
                DataTable dtcalcreateby = bd.askDataSet(sqlGetCreate);
                string calcreateby = dtcalcreateby.Rows[0].ItemArray.GetValue(0).ToString();

                // The same permission rule as in the change and remove handlers.
                if ((permi.Equals("WALL") && calstatus.Equals("O")) ||
                    (permi.Equals("WOWN") && (calcreateby.Equals(user))))
                {
                    // The server entry is deleted first, and cancel false then lets Outlook delete
                    // the item.
                    bd.deleteAppointmentByUser(assistente, itemAppt);

                    u.escreve("ja apagou");
                    cancel = false;

                }
                else
                {
                    u.escreve("Does not have permissions to erase!!!");
                    // cancel true stops Outlook, so the item stays in the folder.
                    cancel = true;
                }
                itemAppt = null;
            }
        }
            else
            {
                u.escreve("Configure TalbeNex Settings");
            }
            item = null;
            u.escreve("fim Item_BeforeDelete");
        }
        private void Folders_FolderAdd(Outlook.MAPIFolder folder)
        {
            folder = null;
        }
        private void Folders_FolderChange(Outlook.MAPIFolder folder)
        {
            folder = null;
        }
        private void Folders_FolderRemove()
        {
        }
        #endregion
    }
}
