using System;
using System.Data;
using System.Reflection;
using Office = Microsoft.Office.Core;

namespace GarsaNix
{
    /// <summary>
    ///   The add-in's start: what runs once Outlook has loaded it, the toolbar and the calendar
    ///   folders with their events.
    /// </summary>
    public partial class Connect
    {
        /// <summary>
        ///      Implements the OnStartupComplete method of the IDTExtensibility2 interface.
        ///      Receives notification that the host application has completed loading.
        /// </summary>
        /// <param term='custom'>
        ///      Array of parameters that are host application specific.
        /// </param>
        /// <seealso class='IDTExtensibility2' />
        public void OnStartupComplete(ref System.Array custom)
        {
            log_debug.WriteLine("-------------------OnStartupComplete-------------------");
            try
            {
                Outlook._NameSpace ns = myOlApp.GetNamespace("MAPI");
                this.MAPIRoot = (Outlook.MAPIFolder)ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar).Parent;
                this.explorer = myOlApp.ActiveExplorer();
                this.explorers = myOlApp.Explorers;
                this.eventSinks = new System.Collections.ArrayList();
                this.eventSinks.Add(this.explorer);
                this.ExplorerCount = this.explorers.Count;
                this.explorer.Activate += new Action(explorerEvents_Activate);
                this.explorer.Close += new Action(Explorer_Close);
                this.explorer.BeforeItemCopy += new Outlook.CancelEventHandler(Explorer_BeforeItemCopy);
                this.explorer.BeforeItemPaste += new Outlook.BeforeItemPasteEventHandler(Explorer_BeforeItemPaste);
                myOlApp.Quit += new Action(myOlApp_Quit);
                AddToolbar_explorer(this.explorer);

                this.appointmentItem = createAppointForEvents();
                this.appointmentItem.Write += new Outlook.CancelEventHandler(AppointmentItem_Write);
                this.appointmentItem.Open += new Outlook.CancelEventHandler(AppointmentItem_Open);
                this.appointmentItem.Send += new Outlook.CancelEventHandler(AppointmentItem_Send);
                this.appointmentItem.BeforeDelete += new Outlook.BeforeDeleteEventHandler(AppointmentItem_BeforeDelete);

                testar_login();
                if (logonOk == true)
                {
                    // Read as startTimer reads timesincro: a number of 30-day periods.
                    this.espacotempo = Convert.ToInt32(u.getEspacotempoHKCU());
                    Restaurar_Total();
                }
            }
            catch (Exception e)
            {
                log_debug.WriteLine("erro OnStartupComplete: " + e.Message + "->" + e.Source);
                u.escreve("erro OnStartupComplete: " + e.Message + "->" + e.Source);
            }
            // The timers tick on this thread, Outlook's, where the user's edits run too.
            this.outlookThread = new System.Windows.Forms.Control();
            this.outlookThread.CreateControl();
            startTimerIni();
        }

        /// <summary>
        /// Puts the add-in's command bar on the explorer, with its three buttons. An explorer that
        /// has it already keeps it, so each activation takes it again.
        /// </summary>
        public void AddToolbar_explorer(Outlook.Explorer ex)
        {
            try
            {
                newToolBar = ex.CommandBars["GarsaNix"];
            }
            catch
            {
                newToolBar = ex.CommandBars.Add("GarsaNix", Missing.Value, false, true);
                firstButton = newToolBar.Controls.Add(Missing.Value, Missing.Value, Missing.Value, Missing.Value, true);
                firstButton.Caption = "Settings";
                firstButton.Click += new Office.CommandBarButtonClickHandler(MyButtonSettings_Click);
                secondButton = newToolBar.Controls.Add(Missing.Value, Missing.Value, Missing.Value, Missing.Value, true);
                secondButton.Caption = "Calendars";
                secondButton.Click += new Office.CommandBarButtonClickHandler(MyButtonGerirCalendario_Click);
                Office.CommandBarButton thirdButton = newToolBar.Controls.Add(Missing.Value, Missing.Value, Missing.Value, Missing.Value, true);
                thirdButton.Caption = "Synchronize";
                thirdButton.Click += new Office.CommandBarButtonClickHandler(MyButtonRestaurar_Click);
            }
        }

        /// <summary>
        /// One calendar folder "Calendar_iPC &lt;owner&gt; &lt;permission&gt;" under MAPIRoot for the
        /// login, then one for each boss it assists, added or, when there, taken. Index 0 is the
        /// login's own; each folder's Items get the item handlers. The counts start at 0 and are
        /// taken after the restore, so its deletions are not checked as the user's.
        /// </summary>
        public void gerarCalendarios()
        {
            string user = u.getLoginHKCU();
            DataTable dt = bd.getAssistente(user);
            int n = dt.Rows.Count + 1;
            this.assistentes = new string[n];
            this.myMAPIFolders = new Outlook.MAPIFolder[n];
            this.myOlItems = new Outlook.Items[n];
            this.itensCount = new int[n];
            for (int i = 0; i < n; i++)
            {
                string owner = (i == 0) ? user : dt.Rows[i - 1].ItemArray.GetValue(0).ToString().Trim();
                u.setAssistenteHKCU(owner);
                this.setpermi();
                string name = "Calendar_iPC " + owner + " " + this.permi;
                Outlook.MAPIFolder folder;
                try
                {
                    folder = this.MAPIRoot.Folders.Add(name, Outlook.OlDefaultFolders.olFolderCalendar);
                }
                catch
                {
                    folder = this.MAPIRoot.Folders[name];
                }
                this.assistentes[i] = owner;
                this.myMAPIFolders[i] = folder;
                this.myOlItems[i] = folder.Items;
                this.myOlItems[i].ItemAdd += new Outlook.ItemEventHandler(myOlItems_ItemAdd);
                this.myOlItems[i].ItemChange += new Outlook.ItemEventHandler(myOlItems_ItemChange);
                this.myOlItems[i].ItemRemove += new Action(myOlItems_ItemRemove);
            }
        }
    }
}
