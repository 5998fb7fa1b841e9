using System;
using System.Drawing;
using System.Windows.Forms;

namespace GarsaNix
{
    /// <summary>
    /// The Settings window: the server's name, the login, the minutes between syncs and the time
    /// window, kept in the registry. Saving stores them and tries the server through the add-in's
    /// BdPostgres; the window stays open, and the user is told, when that fails.
    /// </summary>
    public class FormConnector : Form
    {
        Utilitarios u = new Utilitarios();
        BdPostgres bd;
        TextBox textServer = new TextBox();
        TextBox textLogin = new TextBox();
        TextBox textTimesincro = new TextBox();
        TextBox textEspacotempo = new TextBox();
        Button buttonSave = new Button();

        public FormConnector(ref BdPostgres bd)
        {
            this.bd = bd;
            this.Text = "GarsaNix Settings";
            this.ClientSize = new Size(320, 180);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            addField(0, "Server", textServer, "textServer", u.getServerHKCU());
            addField(1, "Login", textLogin, "textLogin", u.getLoginHKCU());
            addField(2, "Sync every (minutes)", textTimesincro, "textTimesincro", u.getTimesincroHKCU());
            addField(3, "Time window (months)", textEspacotempo, "textEspacotempo", u.getEspacotempoHKCU());
            buttonSave.Name = "buttonSave";
            buttonSave.Text = "Save";
            buttonSave.SetBounds(220, 140, 80, 26);
            buttonSave.Click += new EventHandler(buttonSave_Click);
            this.Controls.Add(buttonSave);
            this.AcceptButton = buttonSave;
        }

        // A setting that was never stored reads as "error" and is shown empty.
        private void addField(int row, string label, TextBox box, string name, string stored)
        {
            Label text = new Label();
            text.Text = label;
            text.SetBounds(12, 14 + row * 30, 140, 20);
            box.Name = name;
            box.Text = stored == "error" ? "" : stored;
            box.SetBounds(160, 12 + row * 30, 140, 20);
            this.Controls.Add(text);
            this.Controls.Add(box);
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            u.setServerHKCU(textServer.Text);
            u.setLoginHKCU(textLogin.Text);
            u.setAssistenteHKCU(textLogin.Text);
            u.setTimesincroHKCU(textTimesincro.Text);
            u.setEspacotempoHKCU(textEspacotempo.Text);
            try
            {
                // connect() tells the user itself when the name gives no address, and returns 0.
                if (bd.connect() == 1)
                {
                    bd.disconect();
                    this.Close();
                }
            }
            catch (Exception err)
            {
                u.escreve("Did not connect to the server " + textServer.Text + ": " + err.Message);
            }
        }
    }
}
