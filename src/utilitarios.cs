using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;

namespace GarsaNix
{
    // Classe de apoio
    public class Utilitarios
    {
        // Construtor
        public Utilitarios()
        {
        }

        // Funçao que converte 2 inteiros no tipo DateTime
        public DateTime parseData(int date, int time)
        {
            // date must be packed as year*10000 + month*100 + day, so the three parts are read
            // back with division and remainders; a value of 1230 would give year 0, month 12, day
            // 30.
            int ano = date / 10000;
            int mtd = date % 10000;
            int mes = mtd / 100;
            int dia = date % 100;

            // The string is read as day/month/year whatever the current culture.
            string str_date = dia + "/" + mes + "/" + ano;

            // A time of zero or below adds no time part, so the result falls at midnight of the
            // given day.
            if (time > 0)
            {
                // time is packed as hour*10000 + minute*100 + second; 90507 splits into 9, 5 and
                // 7.
                int hora = time / 10000;
                int ms = time % 10000;
                int min = ms / 100;
                int seg = time % 100;
                str_date = str_date + " " + hora + ":" + min + ":" + seg;
            }
            DateTime novadata = DateTime.ParseExact(str_date, time > 0 ? "d/M/yyyy H:m:s" : "d/M/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            return novadata;
        }

        // Funçao que converte 1 inteiro no tipo DateTime
        public DateTime parseDataSemTime(int date)
        {
            int ano = date / 10000;
            int mtd = date % 10000;
            int mes = mtd / 100;
            int dia = date % 100;

            string str_date = dia + "/" + mes + "/" + ano;

            DateTime novadata = DateTime.ParseExact(str_date, "d/M/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            return novadata;
        }

        // Funçao que converte 1 inteiro no tipo DateTime
        public DateTime parseTimeSemData(int time)
        {
            // With no date in the string, Convert.ToDateTime places this time on the current day.
            int hora = time / 10000;
            int ms = time % 10000;
            int min = ms / 100;
            int seg = time % 100;
            string str_date = hora + ":" + min + ":" + seg;

            DateTime novadata = Convert.ToDateTime(str_date);
            return novadata;
        }

        // Funçao que transforma um dataTime numa data em inteiro
        public int retornaData(DateTime date)
        {
            // The year is written first and month and day are padded to two digits, so the result
            // is year*10000 + month*100 + day, the same layout parseData reads.
            string dat = date.Year.ToString();
            if (date.Month < 10)
            {
                dat = dat + "0" + date.Month.ToString();
            }
            else
            {
                dat = dat + date.Month.ToString();
            }
            if (date.Day < 10)
            {
                dat = dat + "0" + date.Day.ToString();
            }
            else
            {
                dat = dat + date.Day.ToString();
            }
            int data = Convert.ToInt32(dat);
            return data;
        }

        // Função que transforma um dataTime numa hora em inteiro
        public int retornaTime(DateTime date)
        {
            string dat = "";
            int hora = date.Hour;
            int minuto = date.Minute;
            int segundo = date.Second;

            // Each part is padded to two digits, so 9:05:07 becomes "090507" and then 90507 once
            // the leading zero is dropped by the conversion, matching the layout parseData reads.
            if (hora < 10)
            {
                dat = "0" + hora.ToString();
            }
            else
            {
                dat = hora.ToString();
            }
            if (minuto < 10)
            {
                dat = dat + "0" + minuto.ToString();
            }
            else
            {
                dat = dat + minuto.ToString();
            }
            if (segundo < 10)
            {
                dat = dat + "0" + segundo.ToString();
            }
            else
            {
                dat = dat + segundo.ToString();
            }
            int time = Convert.ToInt32(dat);
            return time;
        }

        // Função que transforma um dataTime numa hora em inteiro contendo segundos
        public int retornaTimeComSegundos(DateTime date)
        {
            string dat = "";
            int hora = date.Hour;
            int minuto = date.Minute;
            int segundo = date.Second;

            // Builds the same hour*10000 + minute*100 + second value as retornaTime.
            if (hora < 10)
            {
                dat = "0" + hora.ToString();
            }
            else
            {
                dat = hora.ToString();
            }
            if (minuto < 10)
            {
                dat = dat + "0" + minuto.ToString();
            }
            else
            {
                dat = dat + minuto.ToString();
            }
            if (segundo < 10)
            {
                dat = dat + "0" + segundo.ToString();
            }
            else
            {
                dat = dat + segundo.ToString();
            }

            int time = Convert.ToInt32(dat);
            return time;
        }

        // Funçao que devolve String
        public string retornaStrBits(int n)
        {
            string s = "";
            // Tests the powers 64 down to 1 in turn, so only the seven lowest bits of n are
            // described.
            int j = 6;
            int i;

            while (j >= 0)
            {
                // 'y' is written when the current power still fits in what remains of n, and that
                // power is taken away; otherwise 'n' is written.
                i = n - (int)(Math.Pow(2, j));
                if (i >= 0)
                {
                    s = s + 'y';
                    n = i;
                    j--;
                }
                else
                {
                    s = s + 'n';
                    j--;
                }
            }

            // Reversing puts the value-1 bit first: n = 5 builds "nnnnyny" and returns "ynynnnn".
            string final = "";
            for (int k = 6; k >= 0; k--)
            {
                final = final + s[k];
            }
            return final;
        }

        // Método que cria um ficheiro no caminho especificado
        // Caso ele já exista, este é substituído
        public void escreveFich(string path, string text)
        {
            // Se o ficheiro já existir, então apaga
            if (File.Exists(path))
            {
                // The old file is removed first so no trailing bytes from a longer earlier file
                // survive.
                File.Delete(path);
            }

            // Cria o ficheiro e escreve o seu contéudo
            using (FileStream fs = File.Create(path))
            {
                // GetBytes returns no byte-order mark even though the encoding was created with
                // one, so the file holds only the encoded text.
                byte[] info = new System.Text.UTF8Encoding(true).GetBytes(text);
                fs.Write(info, 0, info.Length);
            }
        }

        // Método que retorna o conteúdo de um determinado ficheiro
        // Caso ele não exista, o método retorna uma string vazia
        public string readFile(string path)
        {
            string text = "";

            // Abre o ficheiro e obtém as informações contidas nele
            if (File.Exists(path))
            {
                // Lines are joined with no separator, so the line breaks of the file are lost in
                // the returned text.
                using (StreamReader sr = File.OpenText(path))
                {
                    string s = "";
                    while ((s = sr.ReadLine()) != null)
                    {
                        text = text + s;
                    }
                }
            }
            return text;
        }

        // Método q retorna o ip de um host
        public string getIpByHostName(string hostString)
        {
            string hostip;
            IPHostEntry iphostentry;

            // Any failure to resolve the name is thrown to the caller; nothing is caught here.
            iphostentry = Dns.Resolve(hostString);
            IPAddress[] ipaddress = iphostentry.AddressList;
            hostip = "";
            // Each pass overwrites hostip, so the last address in the list is returned, or an
            // empty string when the list is empty.
            for (int i = 0; i < ipaddress.Length; i++)
            {
                hostip = ipaddress[i].ToString();
            }
            return hostip;
        }

        // Método que retorna o conteúdo de um determinado ficheiro
        // Caso ele não exista, o método retorna uma string vazia
        public string readFileA(string path)
        {
            string text = "";

            // Abre o ficheiro e obtém as informações contidas nele
            if (File.Exists(path))
            {
                using (StreamReader sr = File.OpenText(path))
                {
                    string s = "";
                    while ((s = sr.ReadLine()) != null)
                    {
                        text = text + s;
                    }
                }
            }
            return text;
        }

        // Método que retorna o conteúdo de um determinado ficheiro
        // Caso ele não exista, o método retorna uma string vazia
        public string readFileL(string path)
        {
            string text = "";

            // Abre o ficheiro e obtém as informações contidas nele
            if (File.Exists(path))
            {
                using (StreamReader sr = File.OpenText(path))
                {
                    string s = "";
                    while ((s = sr.ReadLine()) != null)
                    {
                        text = text + s;
                    }
                }
            }
            return text;
        }

        // Metodo para escrever strings
        public void escreve(string str)
        {
            // Shows a modal box, so the calling thread waits until the user closes it.
            MessageBox.Show(str);
        }

        // métodos para registry

        // coloca o login na registry
        public void setLoginHKCU(string login)
        {
            try
            {
                // classe para chave de registry
                RegistryKey hkcu = Registry.CurrentUser;
                // OpenSubKey returns null when Software cannot be opened, which surfaces here as
                // an exception caught below.
                RegistryKey root = hkcu.OpenSubKey("Software", true);
                // CreateSubKey opens the key when it already exists and creates it otherwise, so
                // repeated calls keep one key.
                root = root.CreateSubKey("GarsaNix");

                root.SetValue("login", login);

                // flush no CurrentUser
                root.Flush();
                // Flush forces the written value to disk instead of leaving it to the system to
                // write later.
                hkcu.Flush();
            }
            catch (Exception e)
            {
                // Errors are only shown to the user; the caller is not told the value was not
                // stored.
                this.escreve("error setLoginHKCU: " + e.Message + "->" + e.Source.ToString());
            }
        }

        // coloca o assistente na registry
        public void setAssistenteHKCU(string assist)
        {
            try
            {
                // classe para chave de registry
                RegistryKey hkcu = Registry.CurrentUser;
                RegistryKey root = hkcu.OpenSubKey("Software", true);
                root = root.CreateSubKey("GarsaNix");

                // The value name "assintente" must stay spelled the same here and in
                // getAssistenteHKCU, or the stored value will not be found.
                root.SetValue("assintente", assist);

                // flush no CurrentUser
                root.Flush();
                hkcu.Flush();
            }
            catch (Exception e)
            {
                this.escreve("error setAssistenteHKCU: " + e.Message + "->" + e.Source.ToString());
            }
        }

        // coloca o server na registry
        public void setServerHKCU(string serv)
        {
            try
            {
                // classe para chave de registry
                RegistryKey hkcu = Registry.CurrentUser;
                RegistryKey root = hkcu.OpenSubKey("Software", true);
                root = root.CreateSubKey("GarsaNix");

                root.SetValue("server", serv);

                // flush no CurrentUser
                root.Flush();
                hkcu.Flush();
            }
            catch (Exception e)
            {
                this.escreve("error setServerHKCU: " + e.Message + "->" + e.Source.ToString());
            }
        }

        // coloca o espaco temporal na registry
        public void setEspacotempoHKCU(string etemp)
        {
            try
            {
                // classe para chave de registry
                RegistryKey hkcu = Registry.CurrentUser;
                RegistryKey root = hkcu.OpenSubKey("Software", true);
                root = root.CreateSubKey("GarsaNix");

                // Stored as text; any meaning of the window is left to the callers.
                root.SetValue("espacotempo", etemp);

                // flush no CurrentUser
                root.Flush();
                hkcu.Flush();
            }
            catch (Exception e)
            {
                this.escreve("error setAssistenteHKCU: " + e.Message + "->" + e.Source.ToString());
            }
        }

        // coloca o time de sincronizaçao na registry
        public void setTimesincroHKCU(string tsincro)
        {
            try
            {
                // classe para chave de registry
                RegistryKey hkcu = Registry.CurrentUser;
                RegistryKey root = hkcu.OpenSubKey("Software", true);
                root = root.CreateSubKey("GarsaNix");

                root.SetValue("timesincro", tsincro);

                // flush no CurrentUser
                root.Flush();
                hkcu.Flush();
            }
            catch (Exception e)
            {
                this.escreve("error setAssistenteHKCU: " + e.Message + "->" + e.Source.ToString());
            }
        }

        // get login da registry
        public string getLoginHKCU()
        {
            try
            {
                // classe para chave de registry
                RegistryKey hkcu = Registry.CurrentUser;
                RegistryKey root = hkcu.OpenSubKey("Software", true);
                root = root.CreateSubKey("GarsaNix");

                // GetValue returns null when the value was never stored, so ToString throws and
                // the method returns "error" instead.
                string login = root.GetValue("login").ToString();
                return login;
            }
            catch
            {
                // Callers cannot tell a stored value of "error" from a failed read.
                return "error";
            }
        }

        // get assistente da registry
        public string getAssistenteHKCU()
        {
            try
            {
                // classe para chave de registry
                RegistryKey hkcu = Registry.CurrentUser;
                RegistryKey root = hkcu.OpenSubKey("Software", true);
                root = root.CreateSubKey("GarsaNix");

                // Reads the same "assintente" name written by setAssistenteHKCU.
                string login = root.GetValue("assintente").ToString();
                return login;
            }
            catch
            {
                return "error";
            }
        }

        // get server da registry
        public string getServerHKCU()
        {
            try
            {
                // classe para chave de registry
                RegistryKey hkcu = Registry.CurrentUser;
                RegistryKey root = hkcu.OpenSubKey("Software", true);
                root = root.CreateSubKey("GarsaNix");

                string login = root.GetValue("server").ToString();
                return login;
            }
            catch
            {
                return "error";
            }
        }

        // get espaco temporal da registry
        public string getEspacotempoHKCU()
        {
            try
            {
                // classe para chave de registry
                RegistryKey hkcu = Registry.CurrentUser;
                RegistryKey root = hkcu.OpenSubKey("Software", true);
                root = root.CreateSubKey("GarsaNix");

                string etemp = root.GetValue("espacotempo").ToString();
                return etemp;
            }
            catch
            {
                return "error";
            }
        }

        // get timesincro da registry
        public string getTimesincroHKCU()
        {
            try
            {
                // classe para chave de registry
                RegistryKey hkcu = Registry.CurrentUser;
                RegistryKey root = hkcu.OpenSubKey("Software", true);
                root = root.CreateSubKey("GarsaNix");

                string tsincro = root.GetValue("timesincro").ToString();
                return tsincro;
            }
            catch
            {
                return "error";
            }
        }

        // criar um ficheiro ics 
        public void writeIcs(string filePathL)
        {
            // StreamWriter replaces an existing file at this path and writes UTF-8.
            System.IO.TextWriter tw = new System.IO.StreamWriter(@filePathL);

            tw.WriteLine("BEGIN:VCALENDAR");
            tw.WriteLine("PRODID:-//Microsoft Corporation//Outlook 11.0 MIMEDIR//EN");
            tw.WriteLine("VERSION:2.0");
            tw.WriteLine("METHOD:REQUEST");
            tw.WriteLine("BEGIN:VEVENT");
            tw.WriteLine("ATTENDEE;CN=user1name;ROLE=REQ-PARTICIPANT;RSVP=TRUE:MAILTO:user1@mail.example");
            tw.WriteLine("ATTENDEE;CN=user3name;ROLE=REQ-PARTICIPANT;RSVP=TRUE:MAILTO:user3@mail.example");
            tw.WriteLine("ORGANIZER:MAILTO:user1@mail.example");
            // Times ending in Z are in UTC, so readers convert them to local time when showing the
            // event.
            tw.WriteLine("DTSTART:20060419T110000Z");
            tw.WriteLine("DTEND:20060419T113000Z");
            tw.WriteLine("TRANSP:OPAQUE");
            tw.WriteLine("SEQUENCE:0");
            tw.WriteLine("UID:040000008200E00074C5B7101A82E00800000000804DC3173262C6010000000000000000100");
            // The leading space marks this line as a folded continuation of the UID line above, so
            // both lines form one UID value and the space must be kept.
            tw.WriteLine(" 000000B5DBA2113C4D84FA82F0F83C37D6E6F");
            tw.WriteLine("DTSTAMP:20060417T142254Z");
            tw.WriteLine("SUMMARY:u3");
            tw.WriteLine("PRIORITY:5");
            tw.WriteLine("X-MICROSOFT-CDO-IMPORTANCE:1");
            tw.WriteLine("CLASS:PUBLIC");
            tw.WriteLine("END:VEVENT");
            tw.WriteLine("END:VCALENDAR");

            // If any write above throws, the writer is not closed and the file stays open.
            tw.Close();
            
        }
    }
}
