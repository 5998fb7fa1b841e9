/*
 * Moves calendar data between Outlook appointment items and a PostgreSQL calendar database, and
 * looks up mail users in a second database called ipbox. connect() opens the main connection that
 * every webcal query shares, and it writes a timing log as it goes. IPBox lookups open and close
 * their own connection around each query. Inserting, updating and deleting an appointment each
 * spread one Outlook item over several tables: webcal_entry, webcal_entry_user, webcal_categories,
 * webcal_site_extras, webcal_entry_repeats and webcal_entry_repeats_not. The item is tied to its
 * rows by a cal_id kept in the item's "calid" user property. Queries are built by string
 * concatenation, and text values pass through sqlStr first.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms;
using System.Data;
using Microsoft.Win32;
using System.Runtime;
using Npgsql;
using System.Xml.Serialization;
using System.IO;

namespace GarsaNix
{
    /// <summary>
    /// Each instance holds its own main connection and log writer. Methods that use conn assume
    /// connect() has already succeeded on this instance; the IPBox methods connect for themselves.
    /// </summary>
    public class BdPostgres
    {
        /// <summary>
        /// Main connection to the dbdoc database. It is created only by connect(), so it stays null
        /// until connect reaches the open step.
        /// </summary>
        NpgsqlConnection conn;
        /// <summary>
        /// Connection to the ipbox database. askDataSetIPBox recreates and reopens it for every
        /// query and closes it again in a finally block.
        /// </summary>
        NpgsqlConnection connIPBox;
        /// <summary>
        /// Log writer for a single connect() call. It is closed before connect returns, so it
        /// cannot be written to outside that method.
        /// </summary>
        StreamWriter log_debug;
        string filePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GarsaNix\\server.txt";
        string filePathA = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GarsaNix\\assistente.txt";
        string filePathL = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GarsaNix\\login.txt";
        /// <summary>
        /// Folder for the per-connection log files; connect() creates it when it is missing.
        /// </summary>
        string directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GarsaNix";

        Utilitarios u = new Utilitarios();

        public BdPostgres() { }

        //duplica as plicas para que o texto possa ser usado numa query
        private static string sqlStr(string s)
        {
            // Example: "O'Neil" becomes "O''Neil", so it can sit inside a quoted SQL literal. A
            // null value stays null, and concatenating null gives nothing between the quotes, so a
            // null Subject or Location is stored as the empty literal ''.
            return s == null ? null : s.Replace("'", "''");
        }

        /// <summary>
        /// Returns 1 once conn is open and 0 when the server name does not resolve. An exception
        /// from opening the connection is rethrown to the caller rather than turned into 0.
        /// </summary>
        public int connect()
        {
            try
            {
                //verifica se a directoria da configuracao existe e se nao cria-a.
                if (!System.IO.Directory.Exists(directoryPath))
                {
                    System.IO.Directory.CreateDirectory(directoryPath);
                }
                //INICIO LOG
                DateTime dataLog = DateTime.Now;
                // The name embeds the date and time values taken at the start of this call, so
                // separate connects normally write to separate files.
                string fileName = directoryPath + "\\log_con_"+u.retornaData(dataLog).ToString()+"_"+u.retornaTime(dataLog).ToString()+".txt";

                // A file with the same name is removed first, so the log holds only this connect's
                // lines rather than being appended to an older one.
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                // AppendText creates the file; AutoFlush on the next line pushes every line to
                // disk at once, so the timestamps survive if a later step throws.
                log_debug = File.AppendText(fileName);
                log_debug.AutoFlush = true;

                log_debug.WriteLine("DateTimein=" + DateTime.Now.ToString());

                log_debug.WriteLine("-------------------connect-------------------");
                //FIM LOG
            }
            catch (Exception err)
            {
                u.escreve("log_debug erro=" + err.Message);
                // Without a log file the lines below go nowhere.
                log_debug = new StreamWriter(Stream.Null);
            }
            //recolhe ip do servidor
            string nome_hostCU = u.getServerHKCU();

            // Each DateTime line brackets a potentially slow step (reading the server name,
            // resolving it, opening the connection), so the gaps in the log show where connect
            // spends its time.
            log_debug.WriteLine("DateTimedepois_getServerHKCU=" + DateTime.Now.ToString());

            string ip_hostCU = u.getIpByHostName(nome_hostCU);

            log_debug.WriteLine("DateTimedepois_getIpByHostName=" + DateTime.Now.ToString());

            // An empty string means the name could not be turned into an address. The method
            // returns before conn is assigned, so conn keeps whatever it held before, which is
            // null on a first call.
            if (ip_hostCU == "")
            {
                u.escreve("Error:  Or did not configure the name of the server or does not exist");

                try { log_debug.Flush(); log_debug.Close(); }
                catch { }

                return 0;
            }

            log_debug.WriteLine("DateTimeantesnpgsql=" + DateTime.Now.ToString());

            // Points at the resolved address on port 5433 and the dbdoc database. The webcal_*
            // tables queried throughout this class are read through this connection.
            conn = new NpgsqlConnection("Server=" + ip_hostCU + ";Port=5433;User Id=www-data;Password=PASSWORD_PLACEHOLDER;Database=dbdoc;");
            // On failure the log is closed before the exception propagates, so the log file is not
            // left open.
            try { conn.Open(); }
            catch { log_debug.Close(); throw; }

            log_debug.WriteLine("DateTimedepoisnpgsql=" + DateTime.Now.ToString());

            try { log_debug.Flush(); log_debug.Close(); }
            catch { }

            // Reaching here means conn is open and the log writer is closed.
            return 1;
        }

        /// <summary>
        /// Resolves the server the same way connect does but targets the ipbox database. It writes
        /// no log, and an Open failure propagates to the caller.
        /// </summary>
        public int connectIPBox()
        {
            string nome_hostCU = u.getServerHKCU();
            string ip_hostCU = u.getIpByHostName(nome_hostCU);
            if (ip_hostCU == "")
            {
                u.escreve("Error:  Or did not configure the name of the server or does not exist");
                return 0;
            }
            // A new connection object is created on every call, replacing the previous one held in
            // connIPBox.
            connIPBox = new NpgsqlConnection("Server=" + ip_hostCU + ";Port=5433;User Id=www-data;Password=PASSWORD_PLACEHOLDER;Database=ipbox;");
            connIPBox.Open(); 
            return 1;
        }
        
        /// <summary>
        /// Closes the main connection. Calling it before connect has created conn throws a
        /// NullReferenceException.
        /// </summary>
        public void disconect()
        {
            conn.Close();
        }
        
        /// <summary>
        /// Called by askDataSetIPBox after each query and again by the lookup methods when they
        /// find a row.
        /// </summary>
        public void disconectIPBox()
        {
            connIPBox.Close();
        }
        
        //insert
        public int insert(string query)
        {
            // Runs any statement through ExecuteNonQuery and returns the number of affected rows.
            // delete and update below do the same, so the method name only labels the caller's
            // intent.
            NpgsqlCommand command = new NpgsqlCommand(query, conn);
            return command.ExecuteNonQuery();
        }

        //Delete
        public int delete(string query)
        {
            // Same body as insert; the count comes from ExecuteNonQuery.
            NpgsqlCommand command = new NpgsqlCommand(query, conn);
            return command.ExecuteNonQuery();
        }

        //Update
        public int update(string query)
        {
            // Same body as insert. The callers in this class ignore the returned row count.
            NpgsqlCommand command = new NpgsqlCommand(query, conn);
            return command.ExecuteNonQuery();
        }

        //Return maximum id
        public int maxId(string query)
        {
            // Reads the first column of the first row of the query result. The query is expected
            // to be a MAX(...) statement.
            DataTable dt = askDataSet(query);
            string s = dt.Rows[0].ItemArray.GetValue(0).ToString();
            int b = 0;
            // MAX over an empty table yields NULL, which converts to an empty string and so gives
            // 0. Callers add 1, so the first id becomes 1; with an existing maximum of 41 the next
            // id is 42.
            if(s!="") b = Convert.ToInt32(s);
            return b;
        }

        //retorna
        public int ask(string query)
        {
            // Executes the query and returns only the number of columns in its result. Rows are
            // read and discarded, and the reader is closed before returning.
            NpgsqlCommand command = new NpgsqlCommand(query, conn);
            int fieldCount = 0;
            NpgsqlDataReader dr = command.ExecuteReader();
            fieldCount = dr.FieldCount;
            while (dr.Read())
            {
                for (int i = 0; i < dr.FieldCount; i++)
                {
                }
            }
            dr.Close();
            return fieldCount;
        }

        /// <summary>
        /// Fills a fresh DataSet through the main connection and returns its first table. Almost
        /// every read in this class goes through here, so they all need conn to have been set by
        /// connect.
        /// </summary>
        public DataTable askDataSet(string query)
        {
            DataSet ds = new DataSet();
            NpgsqlDataAdapter da = new NpgsqlDataAdapter(query, conn);
            da.Fill(ds);
            // Only the first result table is returned; any further result sets produced by the
            // query are dropped.
            DataTable dt = ds.Tables[0];
            return dt;
        }

        //retorna todos os appointments de um user que nao estao eliminados (status !='D') nem rejeitados (status !='R') e que foram modificados depois da date recebida como parrametro
        public DataTable getAllAppointmentsByUser(string user, int date)
        {
            // First step: collect the user's participation rows whose status is neither 'D' nor
            // 'R'. Column 0 of webcal_entry_user is then used as the cal_id.
            string query = "select * from webcal_entry_user where cal_login='" + sqlStr(user) + "' and cal_status != 'D' and cal_status != 'R';";
            DataTable dt3 = askDataSet(query);
            if (dt3.Rows.Count != 0)
            {
                string aux = "";
                int i = 0;
                for (i = 0; i < dt3.Rows.Count; i++)
                {
                    // Builds a comma-separated id list. Rows with ids 5, 7 and 9 give "5,7,9", and
                    // no comma follows the last id.
                    aux = aux + dt3.Rows[i].ItemArray.GetValue(0);
                    if ((i + 1) != dt3.Rows.Count)
                        aux = aux + ",";
                }
                // Second step: fetch the entries with those ids that were modified on or after the
                // given date value.
                query = "select * from webcal_entry w_e where cal_id in (" + aux + ") and cal_mod_date >= " + date + " ;";
                dt3 = askDataSet(query);
            }
            // When the user has no rows, the empty first table is returned. Its columns are those
            // of webcal_entry_user, not webcal_entry, so callers should check Rows.Count before
            // reading columns.
            return dt3;
        }

        //retorna todas as pessoas da bd
        public DataTable getAllContacts()
        {
            // DISTINCT ON (idcontacto) keeps a single row per contact even when the joins produce
            // several. tipo_entidade3 is the contact's entity type names joined with ';'.
            // aniversario is cast to text so it arrives as a string.
            string query = "SELECT distinct on (tmp4.idcontacto) tmp4.idcontacto,idatributo,nome,telfixo,telmovel,fax,ord,activo,email,observacoes,apresentacao,cargo,mailing,aniversario::text,idlocalizacao,entidade,(select  array_to_string(array((select t.nome as tipo_entidade from tipoentidade t , entidade e , atributo_entidade ae where e.idatributo=ae.idatributo and  e.idtipoentidade=t.idtipoentidade and ae.idatributo=tmp4.idatributo  group by t.nome)),';')) as tipo_entidade3 from (((((select * from contacto) as tmp0 left outer join (select nome as entidade, idatributo from atributo_entidade) as tmp1 using(idatributo)) left  join (select idtipoentidade, idatributo from entidade) as tmp2 using(idatributo)))left  join (select idtipoentidade, nome as tipo_entidade from tipoentidade) as tmp3 using(idtipoentidade)) as tmp4 order by tmp4.idcontacto "+
                            ";";
            DataTable dt = askDataSet(query);
            return dt;
        }

        //retorna todas as entidades da bd
        public DataTable getAllEntidades()
        {
          // Returns the same column names as getAllContacts, with empty strings in the
          // contact-only columns and the entity name repeated as entidade. Both tables therefore
          // share one layout.
          string query = "select '' as idcontacto,idatributo,nome,telfixo,telmovel,fax,ord,activo,email,observ as observacoes,'' as apresentacao,'' as cargo,'' as mailing,'' as aniversario,'' as idlocalizacao,nome as entidade,(select  array_to_string(array((select t.nome as tipo_entidade from tipoentidade t , entidade e , atributo_entidade ae where e.idatributo=ae.idatributo and  e.idtipoentidade=t.idtipoentidade and ae.idatributo=tmp4.idatributo  group by t.nome)),';')) as tipo_entidade3 from atributo_entidade as tmp4 order by nome;";
            DataTable dt = askDataSet(query);
            return dt;
        }

        //retorna todas os users do IPBOX
        public DataTable getAllusersIPBOX()
        {
           // Reads from the ipbox database and reuses the contact column names. email is the
           // user's aliases joined with ','. The extra utilizador column and the tipo_entidade
           // name are where this layout differs from the two above.
           string query = "SELECT '' as idcontacto,'' as idatributo,nome,'' as telfixo,'' as telmovel,'' as fax, '' as ord,'' as activo,(select  array_to_string(array(( select alias as tipo_entidade from mailaliases where utilizador=m.utilizador)),',')) as email,'' as observacoes,'' as apresentacao,'' as cargo,'' as mailing,'' as aniversario,'' as idlocalizacao,'' as entidade,'' as tipo_entidade ,utilizador from mailutilizador m;";
            DataTable dt = askDataSetIPBox(query);
            return dt;
        }

        //retorma dados de um appointment
        public DataTable getAppointmentsByCalId(int cal_id)
        {
            // cal_id is an int and is concatenated directly, so no quoting is needed. The result
            // has one row at most per id when cal_id is unique.
            string query = "select * from webcal_entry where cal_id = "+ cal_id +" ;";
            DataTable dt = askDataSet(query);
            return dt;
        }

        //retorna as informacoes da localizacao de um evento
        public DataTable getLocationByCal_id(int cal_id)
        {
            // Only rows named 'Location' are read; the text itself is in cal_data.
            string query = "select cal_id, cal_name, cal_data from webcal_site_extras where cal_id=" + cal_id + " and cal_name='Location';";
            DataTable dt = askDataSet(query);
            return dt;
        }

        //retorna as informacoes de remind de um evento
        public DataTable getReminderByCal_id(int cal_id)
        {
            // The cal_remind>0 filter leaves out Reminder rows that updateAppointmentByUser has
            // switched off by setting cal_remind to 0.
            string query = "select * from webcal_site_extras where cal_id=" + cal_id + " and cal_name='Reminder' and cal_remind>0;";
            DataTable dt = askDataSet(query);
            return dt;
        }

        //retorna o status da appointment
        public DataTable getCalSatusByCal_idAndUser(int cal_id, string user)
        {
            // The user's participation status for one entry; the result is empty when the user is
            // not a participant.
            string query = "select cal_status from webcal_entry_user where cal_id=" + cal_id + " and cal_login='" + sqlStr(user) + "';";
            DataTable dt = askDataSet(query);
            return dt;
        }

        //retorna as informacoes da recorrencia de um event
        public DataTable getRecurrentByCal_id(int cal_id)
        {
            // Recurrence rule rows for the entry, in the layout written by
            // insertAppointmentByUser: id, type, end, frequency and day flags.
            string query = "select * from webcal_entry_repeats where cal_id=" + cal_id + " ;";
            DataTable dt = askDataSet(query);
            return dt;
        }

        //retorna as excepcoes da recorrencia de um event
        public DataTable getRecurrentExceptionsByCal_id(int cal_id)
        {
            // Dates excluded from the recurrence, as written by the exception loops in
            // updateAppointmentByUser.
            string query = "select cal_date from webcal_entry_repeats_not where cal_id= " + cal_id + " ;";
            DataTable dt = askDataSet(query);
            return dt;
        }

        //retorna a categoria do evento de cada utilizador
        public DataTable getCategoriesByCal_idUser(int cal_id,string user)
        {
            // Joins the user's participation row to its category through cal_category, so the same
            // entry can carry a different category for each participant.
            string query = "select w_c.cat_id, w_c.cat_owner, w_c.cat_name from webcal_categories w_c , webcal_entry_user w_e_u where w_e_u.cal_id=" + cal_id + " and w_e_u.cal_login='"+ sqlStr(user) +"' and w_c.cat_id = w_e_u.cal_category;";
            DataTable dt = askDataSet(query);
            return dt;
        }

        //retorna os participantes de cada uma das appointments
        public DataTable getParticipantesByCal_id(int cal_id)
        {
            // Every participant login with its status, including rows marked 'D'.
            string query = "select w_e_u.cal_login, w_e_u.cal_status from webcal_entry_user w_e_u where w_e_u.cal_id= " + cal_id + " ;";
            DataTable dt = askDataSet(query);
            return dt;
        }

        //retorna os dados de um evento
        public DataTable getEntryUserByCal_id(int cal_id, string user)
        {
            // Rows marked 'D' are left out, so an entry deleted for this user returns an empty
            // table.
            string query = "select * from webcal_entry_user where cal_id = " + cal_id + " and cal_login = '" + sqlStr(user) + "' and cal_status!='D'; ";
            DataTable dt = askDataSet(query);
            return dt;
        }

        //retorna os dados de um evento
        public DataTable getEntryUserByIdOutlook(string id_outlook)
        {
            // Finds participation rows by the stored Outlook EntryID, again skipping rows marked
            // 'D'.
            string query = "select * from webcal_entry_user where id_outlook = '" + sqlStr(id_outlook) + "' and cal_status!='D'; ";
            DataTable dt = askDataSet(query);
            return dt;
        }

        //retorna a cal_id de um evento ao recebe-lo da web
        public int getCal_idByAppointmentSemIdOutlook(string user, int dateIni, int timeIni, string name, string discription)
        {
            // Matches an entry on owner, date, time, name and description, counting only rows
            // whose id_outlook is still NULL and whose status is not 'D' or 'R'. This finds
            // web-created entries that have not yet been linked to an Outlook item.
            string query = "select w_e_u.cal_id from webcal_entry_user w_e_u, webcal_entry w_e where w_e_u.cal_login ='"+sqlStr(user)+"' and w_e_u.id_outlook is NULL and w_e_u.cal_status != 'D' and w_e_u.cal_status != 'R' and w_e_u.cal_id = w_e.cal_id and w_e.cal_date = " + dateIni + " and w_e.cal_time = " + timeIni + " and w_e.cal_name='" + sqlStr(name) + "' and w_e.cal_description = '" + sqlStr(discription) + "'; ";
            DataTable dt = askDataSet(query);

            if (dt.Rows.Count > 0)
            {   //existe um evento que corresponde ao descrito
                // When several entries match, only the first row returned is used. Returns -1 when
                // nothing matches.
                string aux = dt.Rows[0].ItemArray.GetValue(0).ToString();
                int cal_id = Convert.ToInt32(aux);
                return cal_id;
            }
            else
                return -1;
        }

        //retorna a cal_id de um evento ao recebe-lo da web
        public int getCal_idByAppointment(string user, int dateIni,  int timeIni, string name, string discription)
        {
            // Same match as above without the id_outlook IS NULL condition, so entries already
            // linked to Outlook are found too.
            string query = "select w_e_u.cal_id from webcal_entry_user w_e_u, webcal_entry w_e where w_e_u.cal_login ='" + sqlStr(user) + "' and w_e_u.cal_status != 'D' and w_e_u.cal_status != 'R' and w_e_u.cal_id = w_e.cal_id and w_e.cal_date = " + dateIni + " and w_e.cal_time = " + timeIni + " and w_e.cal_name='" + sqlStr(name) + "' and w_e.cal_description = '" + sqlStr(discription) + "'; ";
            DataTable dt = askDataSet(query);

            if (dt.Rows.Count > 0)
            {   //existe um evento que corresponde ao descrito
                string aux = dt.Rows[0].ItemArray.GetValue(0).ToString();
                int cal_id = Convert.ToInt32(aux);
                return cal_id;
            }
            else
                return -1;
        }

        //Apaga a data do ultimo sincro de informacao de um utilizador
        public void deleteSincrodateByUser(string user)
        {
            // Removes the user's sync-time row. A following setNowDataSincroByUser will then
            // insert a new row instead of updating.
            string query = "delete from webcal_sincro where login='" + sqlStr(user) + "';";
            delete(query);
        }

        /// <summary>
        /// Returns the user's webcal_sincro row(s); setNowDataSincroByUser uses the count to choose
        /// between insert and update.
        /// </summary>
        public DataTable getSincrodateByUser(string user)
        {
            string query = "select * from webcal_sincro where login = '" + sqlStr(user) + "';";
            DataTable dt = askDataSet(query);
            return dt;
        }

        public void insertDataSincroByUser(string user, int date, int time)
        {
            // Positional insert: login, date, time. The date and time ints are stored as given.
            string query = "insert into webcal_sincro values ('" + sqlStr(user) + "', " + date + ", " + time + ");";
            insert(query);
        }

        public void updateDataSincroByUser(string user, int date, int time)
        {
            // Overwrites the stored date and time. Nothing happens when the user has no row yet.
            string query = "update webcal_sincro set sincro_date=" + date + ", sincro_time=" + time + " where login= '" + sqlStr(user) + "';";
            update(query);
        }

        //insere a data e hora da sincronizacao na base de dados
        public void setNowDataSincroByUser(string user)
        {
            // Uses the database server's clock, not the local PC clock, so stored sync times and
            // cal_mod_date values come from the same source.
            DateTime now = datetimePostgreSQL();
            int date = u.retornaData(now);
            int time = u.retornaTime(now);

            DataTable dt = getSincrodateByUser(user);
            // When a row exists it is updated, otherwise one is inserted, so the user ends up with
            // a sync row in both cases.
            if (dt.Rows.Count > 0)
            {
                string query = "update webcal_sincro set sincro_date=" + date + ", sincro_time=" + time + " where login= '" + sqlStr(user) + "';";
                update(query);
            }
            else //registo de sincronizacao nao existe
            {
                insertDataSincroByUser(user, date, time);
            }
        }

        //insere um novo evento numa base de dados
        public void insertAppointmentByUser(string user, Outlook.AppointmentItem oAppt)
        {
            // The new cal_id is the current maximum plus one (41 becomes 42; an empty table gives
            // 1). The id is read and then used in separate statements.
            string query = "select MAX(cal_id) from webcal_entry;";
            int max_id = maxId(query);
            max_id++;
            // Stores the database id and the server modification time on the Outlook item. Later
            // update and delete calls read "calid" back to find the rows.
            oAppt.UserProperties.Add("calid", Outlook.OlUserPropertyType.olNumber, Type.Missing, Type.Missing);
            oAppt.UserProperties["calid"].Value = max_id;
            oAppt.UserProperties.Add("LastModification", Outlook.OlUserPropertyType.olDateTime, Type.Missing, Type.Missing);
            DateTime now = datetimePostgreSQL();
            oAppt.UserProperties["LastModification"].Value = now;
            oAppt.ResponseRequested = false;
            // The item is saved and closed before EntryID is read below, so the EntryID stored in
            // webcal_entry_user is the one the saved item has.
            oAppt.Save();

            //fechar appointments => para se poder fazer IDOutlook=EntryID do appointment
            oAppt.Close(Outlook.OlInspectorClose.olSave);

            //vars
            int _cal_date = u.retornaData(oAppt.Start);
            // Start date and time are split into the two int columns cal_date and cal_time; the
            // modification stamp uses the server time taken above.
            int _cal_time = u.retornaTime(oAppt.Start);
            int _cal_mod_date = u.retornaData(now);
            int _cal_mod_time = u.retornaTime(now);
            int _cal_duration = oAppt.Duration;
            // Duration is in minutes. An all-day event of up to 1440 minutes gets time -1 and
            // duration 0. A longer all-day event, such as 2880 minutes, gets time -1 but keeps its
            // duration.
            if (oAppt.AllDayEvent && _cal_duration <= 1440)
            { _cal_time = -1; _cal_duration = 0; }
            if (oAppt.AllDayEvent && _cal_duration > 1440)
            { _cal_time = -1;}
            int _cal_priority;
            // Maps Outlook importance to 0, 1 or 2; any value outside the three named cases also
            // gets 2.
            switch (oAppt.Importance)
            {
                case Outlook.OlImportance.olImportanceLow:
                    _cal_priority = 0;
                    break;
                case Outlook.OlImportance.olImportanceNormal:
                    _cal_priority = 1;
                    break;
                case Outlook.OlImportance.olImportanceHigh:
                    _cal_priority = 2;
                    break;
                default:
                    _cal_priority = 2;
                    break;
            }
            // The creator login is read separately from the user parameter. The participant logic
            // below compares the two.
            string _cal_create_by = u.getLoginHKCU();
            char _cal_type = 'E';
            char _cal_access;
            // Private items are stored with access 'R'; every other sensitivity gets 'P'.
            if (oAppt.Sensitivity.Equals(Outlook.OlSensitivity.olPrivate))
                _cal_access = 'R';
            else
                _cal_access = 'P';
            string _cal_name = oAppt.Subject;
            string _cal_description = oAppt.Body;
            // Positional insert into webcal_entry. The two NULL columns come right after the id,
            // and text fields pass through sqlStr.
            query = "insert into webcal_entry values (" + max_id + ",NULL,NULL,'" + sqlStr(_cal_create_by) + "'," + _cal_date + "," + _cal_time + "," + _cal_mod_date + "," + _cal_mod_time + "," + _cal_duration + "," + _cal_priority + ",'" + _cal_type + "','" + _cal_access + "','" + sqlStr(_cal_name) + "','" + sqlStr(_cal_description) + "');";
            insert(query);

            //categoria do evento
            query = "select * from webcal_categories where cat_name='" + sqlStr(oAppt.Categories) + "';";
            // Looks up the category by the item's category text; column 0 of the first match is
            // taken as cat_id.
            DataTable dt = askDataSet(query);
            int categoria;
            if (dt.Rows.Count > 0)
            {
                //categoria existe
                string aux = dt.Rows[0].ItemArray.GetValue(0).ToString();
                categoria = Convert.ToInt32(aux);
            }
            else
            {
                //criar uma nova categoria
                string query2 = "select MAX(cat_id) from webcal_categories;";
                // When no category has that name, a new one is created as MAX(cat_id)+1 and owned
                // by the user.
                int max_id2 = maxId(query2);
                max_id2++;
                categoria = max_id2;
                query = "insert into webcal_categories values (" + max_id2 + ",'" + sqlStr(user) + "','" + sqlStr(oAppt.Categories) + "');";
                insert(query);
            }

            // Meetings get an organizer row plus rows for the resolved recipients; plain
            // appointments get only the owner row.
            if (oAppt.MeetingStatus.Equals(Outlook.OlMeetingStatus.olMeeting))
            {//evento == meeting
                //dono do evento (organizer)
                query = "insert into webcal_entry_user values (" + max_id + ",'" + sqlStr(user) + "','O'," + categoria + ", '" + oAppt.EntryID.ToString() + "');";
                // The user is recorded with status 'O' together with the category and the item's
                // EntryID.
                insert(query);

                //participantes no evento
                int allRecipient= oAppt.Recipients.Count;
                // Outlook recipient collections are 1-based, so the loop runs from 1 to Count
                // inclusive.
                for (int RecipientIndex = 1; RecipientIndex <= allRecipient; RecipientIndex++)
                {
                    // ResolveAll runs on every pass before the address is read, so each Address is
                    // taken from a resolved recipient.
                    oAppt.Recipients.ResolveAll();
                    // Looks the address up in ipbox. A lookup error or an unknown address returns
                    // "nao existe".
                    string us = getUidByMailInIPBox(oAppt.Recipients[RecipientIndex].Address);
                    // A recipient is skipped when its address is unknown, when it is the user
                    // already added as organizer, or when its Type is not 1.
                    if (us != "nao existe" && us != user && oAppt.Recipients[RecipientIndex].Type==1)
                    {   //recipient encontrado
                        try
                        {
                            // A recipient other than the creator login is added with status 'W'.
                            if (us != _cal_create_by)
                            {
                                query = "insert into webcal_entry_user values (" + max_id + ",'" + sqlStr(us) + "','W'," + categoria + ", '" + oAppt.EntryID.ToString() + "');";
                                insert(query);
                            }
                            else
                                if ((user != _cal_create_by))
                                {
                                    // The creator is added with status 'A' only when the creator
                                    // is not the user being synced. Any insert failure for a
                                    // recipient is swallowed, so the other recipients are still
                                    // processed.
                                    query = "insert into webcal_entry_user values (" + max_id + ",'" + sqlStr(us) + "','A'," + categoria + ", '" + oAppt.EntryID.ToString() + "');";
                                    insert(query);
                                }
                        }
                        catch { }
                    }
                }
            }
            else
            {//evento == appointment
                //dono do envento (owner)
                query = "insert into webcal_entry_user values (" + max_id + ",'" + sqlStr(user) + "','O'," + categoria + ", '" + oAppt.EntryID.ToString() + "');";
                // A non-meeting gets only the owner row, with status 'O'.
                insert(query);
            }

            //location no calendario
            query = "insert into webcal_site_extras values (" + max_id + ",'Location',2,0,0,'" + sqlStr(oAppt.Location) + "');";
            // A Location row is written even when the item has no location; a null Location
            // becomes ''.
            insert(query);

            //Reminder
            if (oAppt.ReminderSet)
            {
                // The reminder offset in minutes is stored as text in cal_data with cal_remind 1.
                // No row is written when the reminder is off.
                query = "insert into webcal_site_extras values (" + max_id + ",'Reminder',7,0,1,'" + oAppt.ReminderMinutesBeforeStart + "');";
                insert(query);
            }

            //Recorrencia
            if (oAppt.IsRecurring)
            {   //existe uma recorrencia
                // Reads the recurrence pattern and maps it to a webcal_entry_repeats row: type,
                // end, frequency and day flags.
                Outlook.RecurrencePattern Recorrencia = oAppt.GetRecurrencePattern();
                string _cal_type2 = "";
                string _cal_end_dia = "";
                // Seven 'n'/'y' flags starting with Sunday, matching the single-day cases below.
                // Types other than weekly keep all 'n'.
                string _cal_days = "nnnnnnn";
                int _cal_end = 0;
                int _cal_frequency = 0;
                int _cal_dow = 0;
                //per time type
                switch (Recorrencia.RecurrenceType)
                {
                    case Outlook.OlRecurrenceType.olRecursDaily:
                        //Daily
                        _cal_type2 = "daily";
                        break;
                    case Outlook.OlRecurrenceType.olRecursWeekly:
                        //Weekly
                        _cal_type2 = "weekly";
                        // The mask is turned into text so it can be told apart: a text shorter
                        // than four characters is treated as a bare number.
                        _cal_end_dia = Recorrencia.DayOfWeekMask.ToString();
                        // For example, a mask whose text is "10" is parsed to 10 and turned into
                        // flags by retornaStrBits. A named single-day value goes through the
                        // switch instead.
                        if (_cal_end_dia.Length < 4)
                        {
                            //numero que representa os dias da semana que faz parte da recorrencia
                            _cal_dow = Convert.ToInt32(_cal_end_dia); 
                            _cal_days = u.retornaStrBits(_cal_dow);
                        }
                        else
                        {
                            // Each named day sets one 'y'; a Monday mask gives "nynnnnn".
                            switch (Recorrencia.DayOfWeekMask)
                            {
                                case Outlook.OlDaysOfWeek.olSunday:
                                    _cal_days = "ynnnnnn";
                                    break;
                                case Outlook.OlDaysOfWeek.olMonday:
                                    _cal_days = "nynnnnn";
                                    break;
                                case Outlook.OlDaysOfWeek.olTuesday:
                                    _cal_days = "nnynnnn";
                                    break;
                                case Outlook.OlDaysOfWeek.olWednesday:
                                    _cal_days = "nnnynnn";
                                    break;
                                case Outlook.OlDaysOfWeek.olThursday:
                                    _cal_days = "nnnnynn";
                                    break;
                                case Outlook.OlDaysOfWeek.olFriday:
                                    _cal_days = "nnnnnyn";
                                    break;
                                case Outlook.OlDaysOfWeek.olSaturday:
                                    _cal_days = "nnnnnny";
                                    break;
                            }
                        }
                        break;
                    case Outlook.OlRecurrenceType.olRecursYearly:
                        //Yearly
                        _cal_type2 = "yearly";
                        break;
                    case Outlook.OlRecurrenceType.olRecursMonthly:
                        //Mothly by date
                        _cal_type2 = "monthlyByDate";
                        break;
                    case Outlook.OlRecurrenceType.olRecursMonthNth:
                        //Monthly by weekday
                        _cal_type2 = "monthlyByDay";
                        break;
                }
                //por interval
                _cal_frequency = Recorrencia.Interval;
                //end
                _cal_end = u.retornaData(Recorrencia.PatternEndDate);


                // cal_end is written as NULL when the end value equals 45001231; any other value
                // is stored as is. Frequency comes from the pattern's Interval.
                string query2 = "";

                // The same 45001231 comparison appears in both recurrence branches of
                // updateAppointmentByUser.
                if (_cal_end == 45001231)
                {
                    query2 = "insert into webcal_entry_repeats values (" + max_id + ",'" + _cal_type2 + "',NULL," + _cal_frequency + ",'" + _cal_days + "');";
                }
                else
                {
                    query2 = "insert into webcal_entry_repeats values (" + max_id + ",'" + _cal_type2 + "'," + _cal_end + "," + _cal_frequency + ",'" + _cal_days + "');";
                }
                insert(query2);
            }
        }

        //faz o update de um evento numa base de dados
        public void updateAppointmentByUser(string user, Outlook.AppointmentItem oAppt)
        {
            // Everything runs inside one try, so any failure (a missing "calid" property, a
            // database error) is reported with its message and source and is not rethrown. The
            // caller cannot tell whether the update completed.
            try
            {   //var
                // The current login is written into cal_create_by below. The previous creator is
                // read separately before that write.
                string _cal_create_by = u.getLoginHKCU();
                int _cal_date = u.retornaData(oAppt.Start);
                int _cal_time;
                // An all-day item, or any item lasting exactly 1440 minutes, gets cal_time -1.
                if (oAppt.AllDayEvent || oAppt.Duration == 1440)//event m all day event => cal_time = -1
                    _cal_time = -1;
                else
                    _cal_time = u.retornaTime(oAppt.Start);
                
                // Refreshes the modification stamp on the item from the server clock. Save and
                // Close happen before EntryID is read, as in insertAppointmentByUser.
                oAppt.UserProperties.Add("LastModification", Outlook.OlUserPropertyType.olDateTime, Type.Missing, Type.Missing);
                DateTime now = datetimePostgreSQL();
                oAppt.UserProperties["LastModification"].Value = now;
                // Saving here means the Outlook item keeps the new stamp even if a database step
                // below fails.
                oAppt.Save();
                //fechar appointments => para se poder fazer IDOutlook=EntryID do appointment
                oAppt.Close(Outlook.OlInspectorClose.olSave);

                // The item must have been inserted earlier so that it carries "calid"; without it
                // this line throws and the whole update is skipped.
                int cal_id=Convert.ToInt32(oAppt.UserProperties["calid"].Value);
                string query = "select * from webcal_entry where cal_id = " + cal_id + ";";
                DataTable dt = askDataSet(query);
                // Nothing in the database changes when the entry row no longer exists.
                if (dt.Rows.Count > 0)
                {//evento existe
                    //vars
                    int _cal_mod_date = u.retornaData(now);
                    int _cal_mod_time = u.retornaTime(now);
                    int _cal_duration = oAppt.Duration;
                    // Only an all-day item of exactly 1440 minutes gets duration 0. An all-day
                    // item of 720 minutes keeps 720 here, whereas insertAppointmentByUser zeroes
                    // it.
                    if (oAppt.AllDayEvent && _cal_duration == 1440)
                    { _cal_time = -1; _cal_duration = 0; }
                    if (oAppt.AllDayEvent && _cal_duration > 1440)
                    { _cal_time = -1; }
                    int _cal_priority;
                    switch (oAppt.Importance)
                    {
                        case Outlook.OlImportance.olImportanceLow:
                            _cal_priority = 0;
                            break;
                        case Outlook.OlImportance.olImportanceNormal:
                            _cal_priority = 1;
                            break;
                        case Outlook.OlImportance.olImportanceHigh:
                            _cal_priority = 2;
                            break;
                        default:
                            _cal_priority = 2;
                            break;
                    }
                    char _cal_type = 'E';
                    char _cal_access;
                    if (oAppt.Sensitivity.Equals(Outlook.OlSensitivity.olPrivate))
                        _cal_access = 'R';
                    else
                        _cal_access = 'P';
                    string _cal_name = oAppt.Subject;
                    string _cal_description = oAppt.Body;

                    //obter o cal_creat_by deste evento
                    string query2 = "select cal_create_by from webcal_entry where cal_id = " + cal_id + ";";
                    DataTable dt2 = askDataSet(query2);
                    // The creator stored in the database is read before the update below replaces
                    // it with the current login. The recipient roles further down are decided
                    // against this earlier value.
                    string _cal_create_by_temp = dt2.Rows[0].ItemArray.GetValue(0).ToString();
                    // Rewrites every descriptive column of the entry from the Outlook item.
                    query = "update webcal_entry set cal_create_by='" + sqlStr(_cal_create_by) + "', cal_date=" + _cal_date + ", cal_time=" + _cal_time + ", cal_mod_date=" + _cal_mod_date + ", cal_mod_time=" + _cal_mod_time + ", cal_duration=" + _cal_duration + ", cal_priority=" + _cal_priority + ", cal_type='" + _cal_type + "', cal_access='" + _cal_access + "', cal_name='" + sqlStr(_cal_name) + "', cal_description='" + sqlStr(_cal_description) + "' where cal_id = " + cal_id + ";";
                    update(query);

                    //verificar se categoria existe
                    query = "select * from webcal_categories where cat_name='" + sqlStr(oAppt.Categories) + "';";
                    // Category handling matches insertAppointmentByUser: reuse a category by name,
                    // or create MAX(cat_id)+1 owned by the user.
                    DataTable dt3 = askDataSet(query);
                    int categoria;
                    if (dt3.Rows.Count > 0)
                    {
                        //categoria existe
                        string aux = dt3.Rows[0].ItemArray.GetValue(0).ToString();
                        categoria = Convert.ToInt32(aux);
                    }
                    else
                    {
                        //criar uma nova categoria
                        string query3 = "select MAX(cat_id) from webcal_categories;";
                        int max_id3 = maxId(query3);
                        max_id3++;
                        categoria = max_id3;
                        query = "insert into webcal_categories values (" + max_id3 + ",'" + sqlStr(user) + "','" + sqlStr(oAppt.Categories) + "');";
                        insert(query);
                    }

                    // Participants are rebuilt from scratch in both branches. Statuses held in the
                    // old rows, including 'D' or 'R', are replaced by the new ones.
                    if (oAppt.MeetingStatus.Equals(Outlook.OlMeetingStatus.olMeeting))
                    {//evento == meeting
                        //apagar da base de dados os que estavam participando no evento antes.
                        query = "delete from webcal_entry_user where cal_id= " + cal_id + ";";
                        // Every participation row for the entry is deleted before the organizer
                        // and recipients are inserted again.
                        delete(query);

                        //dono do evento (organizer)
                        query = "insert into webcal_entry_user values (" + cal_id + ",'" + sqlStr(user) + "','O'," + categoria + ", '" + oAppt.EntryID.ToString() + "');";
                        insert(query);

                        //participantes no evento
                        int allRecipient = oAppt.Recipients.Count;
                        for (int RecipientIndex = 1; RecipientIndex <= allRecipient; RecipientIndex++)
                        {
                            // Same recipient handling as in insertAppointmentByUser: resolve, look
                            // up in ipbox, and skip unknown addresses, the user and recipients
                            // whose Type is not 1.
                            oAppt.Recipients.ResolveAll();
                            string us = getUidByMailInIPBox(oAppt.Recipients[RecipientIndex].Address);
                            // The user was already inserted as organizer, so comparing us with
                            // user prevents a second row for the same login.
                            if (us != "nao existe" && us != user && oAppt.Recipients[RecipientIndex].Type == 1)
                            {   //recipient encontrado
                                try
                                {
                                    // The role is chosen against the creator read before the
                                    // update: anyone else gets 'W'.
                                    if (us != _cal_create_by_temp)
                                    {
                                        query = "insert into webcal_entry_user values (" + cal_id + ",'" + sqlStr(us) + "','W'," + categoria + ", '" + oAppt.EntryID.ToString() + "');";
                                        insert(query);
                                    }
                                    else
                                        if (user != _cal_create_by_temp)//evento foi criado no outlook
                                        {
                                            // The earlier creator gets 'A' only when the user
                                            // being synced is someone else. Insert errors per
                                            // recipient are swallowed.
                                            query = "insert into webcal_entry_user values (" + cal_id + ",'" + sqlStr(us) + "','A'," + categoria + ", '" + oAppt.EntryID.ToString() + "');";
                                            insert(query);
                                        }
                                }
                                catch { }
                            }
                        }
                    }
                    else
                    {//evento == appointment
                        //apagar da base de dados os que estavam participando no evento antes, pode nao existir mas tambem pode haver muitos.
                        query = "delete from webcal_entry_user where cal_id= " + cal_id + ";";
                        // Even a plain appointment first loses all its participant rows, so any
                        // former recipients are removed.
                        delete(query);

                        //dono do envento (owner)
                        query = "insert into webcal_entry_user values (" + cal_id + ",'" + sqlStr(user) + "','O'," + categoria + ", '" + oAppt.EntryID.ToString() + "');";
                        insert(query);
                    }

                    //update da location no calendario
                    query = "update webcal_site_extras set cal_data='" + sqlStr(oAppt.Location) + "' where cal_id = " + cal_id + " and cal_name='Location';";
                    // Updates the existing Location row. If the entry never had one, no row is
                    // affected and none is created.
                    update(query);

                    //Reminder
                    string query4 = "select * from webcal_site_extras where cal_name='Reminder' and cal_id= " + cal_id + ";";
                    // Whichever branch below runs, the entry has a Reminder row afterwards; only
                    // cal_data and cal_remind differ.
                    DataTable dt4 = askDataSet(query4);
                    if (dt4.Rows.Count > 0)
                    {   //existe reminder
                        if (oAppt.ReminderSet)
                        {
                            // Stores the new minutes before start as text in cal_data.
                            query = "update webcal_site_extras set cal_data = '" + oAppt.ReminderMinutesBeforeStart + "' where cal_name='Reminder' and cal_id= " + cal_id + ";";
                            update(query);
                            // A row kept with cal_remind 0 is turned on again.
                            NpgsqlCommand remind = new NpgsqlCommand("update webcal_site_extras set cal_remind = 1 where cal_name='Reminder' and cal_id = @cal_id;", conn);
                            // The parameterized cal_id is bound as an int.
                            remind.Parameters.AddWithValue("cal_id", cal_id);
                            remind.ExecuteNonQuery();
                        }
                        else
                        {
                            // With the reminder off, cal_data is set to 240 and cal_remind to 0 on
                            // the next statement. delete() just runs the statement, so both
                            // updates take effect.
                            query = "update webcal_site_extras set cal_data = 240 where cal_name='Reminder' and cal_id= " + cal_id + ";";
                            delete(query);
                            query = "update webcal_site_extras set cal_remind = 0 where cal_name='Reminder' and cal_id= " + cal_id + ";";
                            delete(query);
                        }
                    }
                    else
                    {   //nao existe reminder
                        if (oAppt.ReminderSet)
                        {
                            // A new Reminder row uses the same column layout as
                            // insertAppointmentByUser, with cal_remind 1.
                            query = "insert into webcal_site_extras values (" + cal_id + ",'Reminder',7,0,1,'" + oAppt.ReminderMinutesBeforeStart + "');";
                            insert(query);
                        }
                        else
                        {
                            // A switched-off reminder is still stored, with cal_remind 0 and
                            // cal_data 240, so a later update finds the row.
                            query = "insert into webcal_site_extras values (" + cal_id + ",'Reminder',7,0,0,240);";
                            insert(query);
                        }
                    }

                    //Recorrencia
                    string _cal_type2 = "";
                    string _cal_end_dia = "";
                    string _cal_days = "nnnnnnn";
                    int _cal_end = 0;
                    int _cal_frequency = 0;
                    int _cal_dow = 0;
                    // The quoted cal_id literal is compared with the cal_id column by PostgreSQL.
                    // Four cases follow: the entry was recurring or not, combined with the item
                    // being recurring now or not.
                    string query5 = "select * from webcal_entry_repeats where cal_id= '" + cal_id + "';";
                    DataTable dt5 = askDataSet(query5);
                    // The entry was recurring before; it is either rewritten or removed.
                    if (dt5.Rows.Count > 0)
                    {   //ja tinha recorrencia anteriormente
                        if (oAppt.IsRecurring)
                        {   //tem recorrencia actualmente
                            //ver se existem [alterada] ocorrencias numas palavras simples
                            string query6 = "select * from webcal_entry_repeats_not where cal_id= '" + cal_id + "';";
                            // Earlier excluded dates are cleared so the list can be rebuilt from
                            // the current Outlook exceptions.
                            DataTable dt6 = askDataSet(query6);
                            if (dt6.Rows.Count > 0)//caso haja oorrencia
                            {//apagar essas ocorrencias
                                // Deleting before inserting keeps a date from appearing twice when
                                // the same exception is sent again.
                                string query7 = "delete from webcal_entry_repeats_not where cal_id = '" + cal_id + "';";
                                delete(query7);
                            }

                            // The current pattern provides both the exception list and the new
                            // rule values.
                            Outlook.RecurrencePattern Recorrencia = oAppt.GetRecurrencePattern();

                            int allExceptions = Recorrencia.Exceptions.Count;
                            if (allExceptions > 0)
                            {
                                // Exceptions are 1-based. Each one stores only the date part of
                                // its OriginalDate, so two exceptions on the same day give two
                                // rows with the same date.
                                for (int ExceptionIndex = 1; ExceptionIndex <= allExceptions; ExceptionIndex++)
                                {
                                    // The time value on the next line is computed but is not part
                                    // of the inserted row.
                                    int cal_date = u.retornaData(Recorrencia.Exceptions[ExceptionIndex].OriginalDate);
                                    int cal_time = u.retornaTime(Recorrencia.Exceptions[ExceptionIndex].OriginalDate);
                                    // Columns are named explicitly, unlike the positional inserts
                                    // elsewhere.
                                    query = "INSERT INTO webcal_entry_repeats_not ( cal_id, cal_date ) VALUES ( '" + cal_id + "' , '" + cal_date + "' );";
                                    insert(query);
                                }
                            }

                            //estao as mesmas ocorrencias, enviadas pelo cliente, com modificadoes ou sem.
                            //per time type
                            switch (Recorrencia.RecurrenceType)
                            {
                                case Outlook.OlRecurrenceType.olRecursDaily:
                                    //Daily
                                    _cal_type2 = "daily";
                                    break;
                                case Outlook.OlRecurrenceType.olRecursWeekly:
                                    //Weekly
                                    _cal_type2 = "weekly";
                                    // Same weekly mask handling as in insertAppointmentByUser: a
                                    // short text is parsed as a number, and a named single day
                                    // goes to the switch.
                                    _cal_end_dia = Recorrencia.DayOfWeekMask.ToString();
                                    // For example, a mask text of "10" has length 2 and is parsed;
                                    // a text of "olFriday" has length 8 and reaches the switch.
                                    if (_cal_end_dia.Length < 4)
                                    {
                                        //dia da semana definido pelo número da semana corrente(Specifies the number of the corresponding month, year, or week.
                                        _cal_dow = Convert.ToInt32(_cal_end_dia);
                                        _cal_days = u.retornaStrBits(_cal_dow);
                                    }
                                    else
                                    {
                                        switch (Recorrencia.DayOfWeekMask)
                                        {
                                            case Outlook.OlDaysOfWeek.olSunday:
                                                _cal_days = "ynnnnnn";
                                                break;
                                            case Outlook.OlDaysOfWeek.olMonday:
                                                _cal_days = "nynnnnn";
                                                break;
                                            case Outlook.OlDaysOfWeek.olTuesday:
                                                _cal_days = "nnynnnn";
                                                break;
                                            case Outlook.OlDaysOfWeek.olWednesday:
                                                _cal_days = "nnnynnn";
                                                break;
                                            case Outlook.OlDaysOfWeek.olThursday:
                                                _cal_days = "nnnnynn";
                                                break;
                                            case Outlook.OlDaysOfWeek.olFriday:
                                                _cal_days = "nnnnnyn";
                                                break;
                                            case Outlook.OlDaysOfWeek.olSaturday:
                                                _cal_days = "nnnnnny";
                                                break;
                                        }
                                    }
                                    break;
                                case Outlook.OlRecurrenceType.olRecursYearly:
                                    //Yearly
                                    _cal_type2 = "yearly";
                                    break;
                                case Outlook.OlRecurrenceType.olRecursMonthly:
                                    //Mothly by date
                                    _cal_type2 = "monthlyByDate";
                                    break;
                                case Outlook.OlRecurrenceType.olRecursMonthNth:
                                    //Monthly by weekday
                                    _cal_type2 = "monthlyByDay";
                                    break;
                            }
                            //por interval
                            _cal_frequency = Recorrencia.Interval;
                            //end
                            _cal_end = u.retornaData(Recorrencia.PatternEndDate);
                            // The existing repeats row is updated in place; cal_end is set to NULL
                            // when the end value equals 45001231.
                            string query2b = "";
                            // The comparison matches the insert path, so a rule that went through
                            // both paths is stored the same way.
                            if (_cal_end == 45001231)
                            {
                                query2b = "update webcal_entry_repeats set cal_type='" + _cal_type2 + "', cal_end=NULL, cal_frequency=" + _cal_frequency + ", cal_days='" + _cal_days + "' where cal_id = '" + cal_id + "' ;";
                            }
                            else
                            {
                                query2b = "update webcal_entry_repeats set cal_type='" + _cal_type2 + "', cal_end=" + _cal_end + ", cal_frequency=" + _cal_frequency + ", cal_days='" + _cal_days + "' where cal_id = '" + cal_id + "' ;";
                            }
                            // Updates the existing webcal_entry_repeats row for this cal_id.
                            update(query2b);
                        }
                        else
                        {
                            //nao tem recorrencia actualmente, apagar recorrencia anterior
                            //apagar estes da base de dados os que estavam participando no evento antes, pode nao existir mas tambem pode haver muitos.
                            string query7 = "delete from webcal_entry_repeats where cal_id = '" + cal_id + "';";
                            // The item no longer recurs, so the rule row and then any excluded
                            // dates are deleted.
                            delete(query7);
                            //ver se existem [alterada] ocorrencias numas palavras simples
                            string query6 = "select * from webcal_entry_repeats_not where cal_id= '" + cal_id + "';";
                            // The excluded dates are checked and deleted only after the rule row
                            // is gone.
                            DataTable dt6 = askDataSet(query6);
                            if (dt6.Rows.Count > 0)//caso haja oorrencia
                            {//apagar essas ocorrencias
                                string query8 = "delete from webcal_entry_repeats_not where cal_id = '" + cal_id + "';";
                                delete(query8);
                            }
                        }
                    }
                    else
                    {   //ainda nao tinha recorrencia
                        if (oAppt.IsRecurring)
                        {   //Recorrencia NOVA
                            //ver se existem [alterada] ocorrencias numas palavras simples
                            
                            Outlook.RecurrencePattern Recorrencia = oAppt.GetRecurrencePattern();
                            
                            // A new recurrence: existing excluded dates are cleared only when the
                            // item brings exceptions of its own.
                            int allExceptions = Recorrencia.Exceptions.Count;
                            if (allExceptions > 0)
                            {
                                // Leftover rows for this cal_id are deleted before the new dates
                                // are inserted.
                                string query6 = "select * from webcal_entry_repeats_not where cal_id= '" + cal_id + "';";
                                DataTable dt6 = askDataSet(query6);
                                if (dt6.Rows.Count > 0)//caso haja oorrencia
                                {//apagar essas ocorrencias
                                    string query8 = "delete from webcal_entry_repeats_not where cal_id = '" + cal_id + "';";
                                    delete(query8);
                                }
                                // Same 1-based loop as above, but the insert binds cal_id and
                                // cal_date as int parameters.
                                for (int ExceptionIndex = 1; ExceptionIndex <= allExceptions; ExceptionIndex++)
                                {
                                    int cal_date = u.retornaData(Recorrencia.Exceptions[ExceptionIndex].OriginalDate);
                                    // A new command is built for each exception; each
                                    // ExecuteNonQuery inserts one row.
                                    NpgsqlCommand exception = new NpgsqlCommand("INSERT INTO webcal_entry_repeats_not ( cal_id, cal_date ) VALUES ( @cal_id , @cal_date );", conn);
                                    exception.Parameters.AddWithValue("cal_id", cal_id);
                                    exception.Parameters.AddWithValue("cal_date", cal_date);
                                    exception.ExecuteNonQuery();
                                }
                            }

                            //estao as mesmas ocorrencias, enviadas pelo cliente, com modificadoes ou sem.
                            //per time type
                            switch (Recorrencia.RecurrenceType)
                            {
                                case Outlook.OlRecurrenceType.olRecursDaily:
                                    //Daily
                                    _cal_type2 = "daily";
                                    break;
                                case Outlook.OlRecurrenceType.olRecursWeekly:
                                    //Weekly
                                    _cal_type2 = "weekly";
                                    _cal_end_dia = Recorrencia.DayOfWeekMask.ToString();
                                    if (_cal_end_dia.Length < 4)
                                    {
                                        //numero que representa os dias da semana que faz parte da recorrencia
                                        _cal_dow = Convert.ToInt32(_cal_end_dia);
                                        _cal_days = u.retornaStrBits(_cal_dow);
                                    }
                                    else
                                    {
                                        switch (Recorrencia.DayOfWeekMask)
                                        {
                                            case Outlook.OlDaysOfWeek.olSunday:
                                                _cal_days = "ynnnnnn";
                                                break;
                                            case Outlook.OlDaysOfWeek.olMonday:
                                                _cal_days = "nynnnnn";
                                                break;
                                            case Outlook.OlDaysOfWeek.olTuesday:
                                                _cal_days = "nnynnnn";
                                                break;
                                            case Outlook.OlDaysOfWeek.olWednesday:
                                                _cal_days = "nnnynnn";
                                                break;
                                            case Outlook.OlDaysOfWeek.olThursday:
                                                _cal_days = "nnnnynn";
                                                break;
                                            case Outlook.OlDaysOfWeek.olFriday:
                                                _cal_days = "nnnnnyn";
                                                break;
                                            case Outlook.OlDaysOfWeek.olSaturday:
                                                _cal_days = "nnnnnny";
                                                break;
                                        }
                                    }
                                    break;
                                case Outlook.OlRecurrenceType.olRecursYearly:
                                    //Yearly
                                    _cal_type2 = "yearly";
                                    break;
                                case Outlook.OlRecurrenceType.olRecursMonthly:
                                    //Mothly by date
                                    _cal_type2 = "monthlyByDate";
                                    break;
                                case Outlook.OlRecurrenceType.olRecursMonthNth:
                                    //Monthly by weekday
                                    _cal_type2 = "monthlyByDay";
                                    break;
                            }
                            //por interval
                            _cal_frequency = Recorrencia.Interval;
                            //end
                            _cal_end = u.retornaData(Recorrencia.PatternEndDate);
                            string query2b = "";
                            // Inserts a new repeats row; cal_end is NULL when the end value equals
                            // 45001231.
                            if (_cal_end == 45001231)
                            {
                                query2b = "insert into webcal_entry_repeats values (" + cal_id + ",'" + _cal_type2 + "',NULL," + _cal_frequency + ",'" + _cal_days + "');";
                            }
                            else
                            {
                                query2b = "insert into webcal_entry_repeats values (" + cal_id + ",'" + _cal_type2 + "'," + _cal_end + "," + _cal_frequency + ",'" + _cal_days + "');";
                            }
                            // After this insert the entry has a rule row, and getRecurrentByCal_id
                            // will return it.
                            insert(query2b);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reports the exception message and source; execution then continues, and the
                // method returns normally.
                u.escreve("updateAppointmentByUser: " + e.Message + "-->" + e.Source.ToString());
            }
            oAppt = null;
        }

        public void updateIdOutlookByCal_id(int cal_id, string id_outlook)
        {
           
        }

        /// <summary>
        /// Marks an entry as deleted ('D') rather than removing rows. A recurring entry also marks
        /// the entries grouped under it. Nothing happens when the user has no row for this cal_id.
        /// </summary>
        public void deleteAppointmentByUserAndCalId(string user, int cal_id)
        {
            try
            {
                string _cal_create_by = u.getLoginHKCU();

                //verificar se user actual é o dono do evento
                string query = "select w_e_u.cal_id from webcal_entry_user w_e_u where w_e_u.cal_login ='" + sqlStr(user) + "' and w_e_u.cal_id = " + cal_id + ";";
                // Any participation row counts here, whatever its status, so the user does not
                // have to be the organizer.
                DataTable dt = askDataSet(query);

                if (dt.Rows.Count>0)
                {//user actual eh dono do evento, apagar
                    string aux = dt.Rows[0].ItemArray.GetValue(0).ToString();
                    
                    //verificar se evento eh recorrente
                    bool isRecorrencia = false;
                    // COUNT always returns one row. Any value other than "0" means the entry has a
                    // rule row and is treated as recurring.
                    query = "SELECT COUNT(cal_id) FROM webcal_entry_repeats WHERE cal_id = " + cal_id + ";";
                    dt = askDataSet(query);
                    if (dt.Rows.Count > 0)
                    {
                        aux = dt.Rows[0].ItemArray.GetValue(0).ToString();
                        if (aux != "0")
                        {//eh recorrente
                            isRecorrencia = true;
                        }
                    }

                    bool isDelete = false;
                    //verificar se original_date+recorrencia_extraordinaria ja foi eliminada anteriormente.
                    query = "SELECT cal_date FROM webcal_entry WHERE cal_id = " + cal_id + ";";
                    // Reads the entry's date. Rows[0] throws when no webcal_entry row exists, and
                    // the catch below then ends the method.
                    dt = askDataSet(query);
                    aux = dt.Rows[0].ItemArray.GetValue(0).ToString();
                    int cal_date = Convert.ToInt32(aux);
                    if (isDelete)
                    {//ja foi eliminada
                        //registar evento deletado
                        query = "INSERT INTO webcal_entry_repeats_not ( cal_id, cal_date ) VALUES ( " + cal_id + " , " + cal_date + " );";
                        insert(query);
                    }
                    else
                    {//inda nao foi deletado
                        //se for evento recorrente alterar o status dos que estao na recorrencia tambem!!!!
                        if (isRecorrencia)
                        { //eliminar todo o evento recorrente
                            // Entries whose cal_group_id equals this id are treated as members of
                            // the recurring entry.
                            query = "SELECT cal_id FROM webcal_entry WHERE cal_group_id = " + cal_id + ";";
                            DataTable dt_cal_ids = askDataSet(query);
                            if (dt_cal_ids.Rows.Count > 0)
                            {
                                for (int i = 0; i < dt_cal_ids.Rows.Count; i++)
                                {//percorrer all ids do evento recorrente
                                    //ver em que users esta registado o evento
                                    query = "SELECT cal_login FROM webcal_entry_user WHERE cal_id = " + Convert.ToInt32(dt_cal_ids.Rows[i].ItemArray.GetValue(0).ToString()) + ";";
                                    // Every login registered on each member entry is fetched so
                                    // that each can be marked 'D' one by one.
                                    DataTable dt_cal_logins = askDataSet(query);

                                    if (dt_cal_logins.Rows.Count > 0)
                                    {
                                        for (int j = 0; j < dt_cal_logins.Rows.Count; j++)
                                        {
                                            //alterar o status do evento desse user
                                            query = "UPDATE webcal_entry_user SET cal_status = 'D' WHERE cal_id = " + Convert.ToInt32(dt_cal_ids.Rows[i].ItemArray.GetValue(0).ToString()) + " AND cal_login = '" + sqlStr(dt_cal_logins.Rows[j].ItemArray.GetValue(0).ToString()) + "';";
                                            // The member id and login are written straight back
                                            // into the WHERE clause, with the login passing
                                            // through sqlStr.
                                            update(query);
                                        }
                                    }
                                }
                            }
                        }

                        //alterar o status do evento
                        query = "UPDATE webcal_entry_user SET cal_status = 'D' WHERE cal_id = " + cal_id + ";";
                        // Marks every participant of the entry itself as 'D', not only the calling
                        // user.
                        update(query);
                    }

                     //alterar o status do evento ao user
                    query = "UPDATE webcal_entry_user SET cal_status = 'D' WHERE cal_id = " + cal_id + " AND cal_login ='" + sqlStr(user) + "';";
                    // Marks the calling user's row as 'D'; this row is also covered by the
                    // statement above.
                    update(query);
                }
            }
            catch (Exception e)
            {
                // Errors are reported and swallowed, as in updateAppointmentByUser.
                u.escreve("deleteAppointmentByUserAndCalId: " + e.Message + "-->" + e.Source.ToString());
            }
        }

        /// <summary>
        /// Same deletion as deleteAppointmentByUserAndCalId, except that cal_id is read from the
        /// item's "calid" property. An item without that property throws at once and is only
        /// reported.
        /// </summary>
        public void deleteAppointmentByUser(string user,  Outlook.AppointmentItem oAppt)
        {
            try
            {
                string _cal_create_by = u.getLoginHKCU();
                string _id_outlook = oAppt.EntryID.ToString();
                // The EntryID is read before the lookup; the rows are found by cal_id only.
                int cal_id = Convert.ToInt32(oAppt.UserProperties["calid"].Value);

                //verificar se user actual é o dono do evento
                string query = "select w_e_u.cal_id from webcal_entry_user w_e_u where w_e_u.cal_login ='" + sqlStr(user) + "' and w_e_u.cal_id = " + cal_id + ";";
                // The user must have a participation row for the entry; otherwise nothing is
                // marked.
                DataTable dt = askDataSet(query);

                if (dt.Rows.Count > 0)
                {//user actual eh dono do evento, apagar
                    string aux = dt.Rows[0].ItemArray.GetValue(0).ToString();

                    //verificar se evento eh recorrente
                    bool isRecorrencia = false;
                    // Recurring is decided by the count of rule rows, exactly as in the method
                    // above.
                    query = "SELECT COUNT(cal_id) FROM webcal_entry_repeats WHERE cal_id = " + cal_id + ";";
                    dt = askDataSet(query);
                    if (dt.Rows.Count > 0)
                    {
                        aux = dt.Rows[0].ItemArray.GetValue(0).ToString();
                        if (aux != "0")
                        {//eh recorrente
                            isRecorrencia = true;
                        }
                    }

                    bool isDelete = false;
                    //verificar se original_date+recorrencia_extraordinaria ja foi eliminada anteriormente.
                    query = "SELECT cal_date FROM webcal_entry WHERE cal_id = " + cal_id + ";";
                    dt = askDataSet(query);
                    aux = dt.Rows[0].ItemArray.GetValue(0).ToString();
                    int cal_date = Convert.ToInt32(aux);
                    if (isDelete)
                    {//ja foi eliminada
                        //registar evento deletado
                        query = "INSERT INTO webcal_entry_repeats_not ( cal_id, cal_date ) VALUES ( " + cal_id + " , " + cal_date + " );";
                        insert(query);
                    }
                    else
                    {//inda nao foi deletado
                        //se for evento recorrente alterar o status dos que estao na recorrencia tambem!!!!
                        if (isRecorrencia)
                        { //eliminar todo o evento recorrente
                            // Members are found through cal_group_id, and each member login is
                            // marked 'D'.
                            query = "SELECT cal_id FROM webcal_entry WHERE cal_group_id = " + cal_id + ";";
                            DataTable dt_cal_ids = askDataSet(query);
                            if (dt_cal_ids.Rows.Count > 0)
                            {
                                for (int i = 0; i < dt_cal_ids.Rows.Count; i++)
                                {//percorrer all ids do evento recorrente
                                    //ver em que users esta registado o evento
                                    query = "SELECT cal_login FROM webcal_entry_user WHERE cal_id = " + Convert.ToInt32(dt_cal_ids.Rows[i].ItemArray.GetValue(0).ToString()) + ";";
                                    DataTable dt_cal_logins = askDataSet(query);

                                    if (dt_cal_logins.Rows.Count > 0)
                                    {
                                        for (int j = 0; j < dt_cal_logins.Rows.Count; j++)
                                        {
                                            //alterar o status do evento desse user
                                            query = "UPDATE webcal_entry_user SET cal_status = 'D' WHERE cal_id = " + Convert.ToInt32(dt_cal_ids.Rows[i].ItemArray.GetValue(0).ToString()) + " AND cal_login = '" + sqlStr(dt_cal_logins.Rows[j].ItemArray.GetValue(0).ToString()) + "';";
                                            update(query);
                                        }
                                    }
                                }
                            }
                        }

                        //alterar o status do evento
                        query = "UPDATE webcal_entry_user SET cal_status = 'D' WHERE cal_id = " + cal_id + ";";
                        // Marks every participant row of the main entry as 'D'.
                        update(query);
                    }

                    //alterar o status do evento ao user
                    query = "UPDATE webcal_entry_user SET cal_status = 'D' WHERE cal_id = " + cal_id + " AND cal_login ='" + sqlStr(user) + "';";
                    // Marks the user's own row; the previous statement already covers it.
                    update(query);
                }

                oAppt = null;
            }
            catch (Exception e)
            {
                // Reporting happens here, so an item without "calid" or a database error does not
                // reach the caller.
                u.escreve("deleteAppointmentByUser: " + e.Message + "-->" + e.Source.ToString());
            }
        }

        //retorna os utilizadores boss de um assistente
        public DataTable getAssistente(string strL)
        {
            // Lists the users for whom the given login appears as cal_assistant.
            string query = "SELECT cal_boss from webcal_asst where cal_assistant='" + sqlStr(strL) + "';";
            DataTable dt = askDataSet(query);
            return dt;
        }

        //retorna as permissoes do assistente sobre o utilizador boss
        public DataTable getPermissoes(string userP, string loginu)
        {
            // Reads cal_asstperm for one assistant and boss pair. Note the argument order: loginu
            // is the assistant and userP is the boss.
            string query = "SELECT cal_asstperm FROM webcal_asst WHERE cal_assistant = '" + sqlStr(loginu) + "' and cal_boss ='" + sqlStr(userP) + "';";
            DataTable dt = askDataSet(query);
            return dt;
        }

        //resetar os id_outlook para null
        public void resetAllIdOutlookByUser(string user)
        {
            // Clears the Outlook link on the user's non-deleted rows. Those entries then match
            // getCal_idByAppointmentSemIdOutlook again, since it requires id_outlook IS NULL.
            string query = "update webcal_entry_user set id_outlook=NULL where cal_login= '"+sqlStr(user)+"' and cal_status!='D';";
            update(query);
        }

        //imprime o resultado de uma query feita numa datatable
        public void imprimeDataTable(DataTable dt)
        {
            // Writes one line per row, each value followed by " | ". A row with 5 and "x" prints
            // "5 | x | ".
            string row_dt="";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    // DBNull values concatenate as empty text, so a null column shows as an empty
                    // field between separators.
                    row_dt = row_dt + (dt.Rows[i].ItemArray.GetValue(j)) + " | ";
                }
                u.escreve(row_dt);
                row_dt = "";
            }
        }

        public void activity_log(int cal_id, string userL, string userA, string type, string text)
        {
        }

        public string getUidByMailInLDAP(string mail)
        {
            return "nao existe";
        }

        public string getUidByNameInLDAP(string name)
        {
            return "nao existe";
        }

        public string getNameByUserInLDAP(string user)
        {
            return "nao existe";
        }

        //retorna a data e hora actual do servidor
        public DateTime datetimePostgreSQL()
        {
            // Asks the server for localtimestamp, so modification stamps and sync times come from
            // the database clock.
            string query = "select localtimestamp;";
            DataTable dt = askDataSet(query);
            // The first cell is cast directly to DateTime, which relies on the provider returning
            // that type for a timestamp.
            DateTime dataLocal = (DateTime)dt.Rows[0].ItemArray.GetValue(0);
            return dataLocal;
        }

        /// <summary>
        /// Returns the login for a mail address from ipbox, or "nao existe". The recipient loops
        /// compare against that exact string.
        /// </summary>
        public string getUidByMailInIPBox(string mail)
        {
            try
            {
                // Each call opens and closes the IPBox connection inside askDataSetIPBox.
                string query = "select login from mailutilizador where mail = '" + sqlStr(mail) + "';";
                DataTable dt = askDataSetIPBox(query);
                if (dt.Rows.Count > 0)
                {
                    // Only the first matching login is returned when several rows share the
                    // address.
                    disconectIPBox();
                    return dt.Rows[0].ItemArray.GetValue(0).ToString();
                }
            }
            catch (Exception err)
            {
                u.escreve("getUidByMailInIPBox: " + err.Message);
            }
            // Reached when there is no row or when the query throws; both give the same marker.
            return "nao existe";
        }

        /// <summary>
        /// Same pattern as getUidByMailInIPBox, but matched on the nome column.
        /// </summary>
        public string getUidByNameInIPbox(string name)
        {
            try
            {
                string query = "select login from mailutilizador where nome = '" + sqlStr(name) + "';";
                DataTable dt = askDataSetIPBox(query);
                if (dt.Rows.Count > 0)
                {
                    disconectIPBox();
                    return dt.Rows[0].ItemArray.GetValue(0).ToString();
                }
            }
            catch (Exception err)
            {
                u.escreve("getUidByNameInIPBox: " + err.Message);
            }
            return "nao existe";
        }

        /// <summary>
        /// Reverse lookup: login to nome, returning "nao existe" when there is no match or the
        /// query fails.
        /// </summary>
        public string getNameByUserInIPBox(string user)
        {
            try
            {
                string query = "select nome from mailutilizador where login = '" + sqlStr(user) + "';";
                DataTable dt = askDataSetIPBox(query);
                if (dt.Rows.Count > 0)
                {
                    disconectIPBox();
                    return dt.Rows[0].ItemArray.GetValue(0).ToString();
                }
            }
            catch (Exception err)
            {
                u.escreve("getNameByUserInIPBox: " + err.Message);
            }
            return "nao existe";
        }

        /// <summary>
        /// Opens the IPBox connection, fills a DataSet and returns its first table. The connection
        /// is closed on both success and failure.
        /// </summary>
        public DataTable askDataSetIPBox(string query)
        {
            // The return value of connectIPBox is not checked before the adapter is built.
            connectIPBox();
            DataSet ds = new DataSet();
            NpgsqlDataAdapter da = new NpgsqlDataAdapter(query, connIPBox);
            // The finally block closes the connection even when Fill throws, and the exception
            // still reaches the caller.
            try { da.Fill(ds); }
            finally { disconectIPBox(); }
            DataTable dt = ds.Tables[0];
            return dt;
        }

        /// <summary>
        /// Returns true when the user's non-deleted row for the entry has a non-empty id_outlook. A
        /// NULL value becomes "" and gives false.
        /// </summary>
        public Boolean asIdOutlookUserByCal_id(int cal_id, string user)
        {
            string query = "select id_outlook from webcal_entry_user where cal_id = " + cal_id + " and cal_login = '" + sqlStr(user) + "' and cal_status!='D'; ";
            DataTable dt = askDataSet(query);
            bool returnS = false;
            // Rows[0] is read without a count check, so a matching non-deleted row must exist;
            // otherwise the call throws.
            if (dt.Rows[0].ItemArray.GetValue(0).ToString().Length > 0)
            {
                returnS = true;
            }
            return returnS;
        }
    }//fim class
}//fim namespace
