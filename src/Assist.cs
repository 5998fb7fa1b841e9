using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace GarsaNix
{
    /// <summary>
    /// The choice of calendar for a login that assists others: its own and its bosses', read on a
    /// connection of its own. The chosen one is stored as the assistant.
    /// </summary>
    public class Assist : Form
    {
        Utilitarios u = new Utilitarios();
        ListBox listCalendars = new ListBox();
        Button buttonOk = new Button();

        // strP is passed by the caller and not used.
        public Assist(string login, string strP)
        {
            this.Text = "GarsaNix Calendars";
            this.ClientSize = new Size(240, 220);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            listCalendars.Name = "listCalendars";
            listCalendars.SetBounds(12, 12, 216, 160);
            listCalendars.Items.Add(login);
            BdPostgres bd = new BdPostgres();
            bd.connect();
            DataTable dt = bd.getAssistente(login);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                listCalendars.Items.Add(dt.Rows[i].ItemArray.GetValue(0).ToString().Trim());
            }
            bd.disconect();
            listCalendars.SelectedItem = u.getAssistenteHKCU();
            buttonOk.Name = "buttonOk";
            buttonOk.Text = "OK";
            buttonOk.SetBounds(148, 184, 80, 26);
            buttonOk.Click += new EventHandler(buttonOk_Click);
            this.Controls.Add(listCalendars);
            this.Controls.Add(buttonOk);
            this.AcceptButton = buttonOk;
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (listCalendars.SelectedItem != null)
            {
                u.setAssistenteHKCU(listCalendars.SelectedItem.ToString());
                this.Close();
            }
        }
    }
}
