/*
 * Runs the client service. Start checks the database, builds an e-mail or web-service communicator
 * from the configuration and hands it to a CommunicatorScheduler, then starts a restart-watch
 * thread and a collection thread; Stop clears the volatile running flag and waits for each in
 * turn. CollectData polls equipment that is due, runs each template's HTML and SNMP queries,
 * stores results that are general counters or differ from the last, then evaluates formula queries
 * from the successful responses. Communicator events drive the other side: SendTime corrects
 * stored times and supplies outgoing messages, SentSuccess purges sent messages and marked items,
 * and NewMessage routes incoming messages. A clock monitor records jumps of the Windows clock so
 * that collections and timestamps can be corrected.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Guardian.Shared;
using PrintScout;
using PrintScout.Communication;
using PrintScout.Messaging;
using PrintScout.Snmp;
using PrintScoutClient.ClockChangeDetection;
using PrintScoutClient.Communication;
using PrintScoutClient.Html;
using PrintScoutClient.Messaging;
using PrintScoutClient.Snmp;
using PrintScoutUsb;
using Message = PrintScout.Messaging.Message;

namespace PrintScoutClient
{
    /// <summary>
    /// Implementa lógica do serviço cliente PrintScout.
    /// </summary>
    public class PrintScoutClientEngine
    {
        /// <summary>
        /// Nome longo do serviço.
        /// </summary>
        public const string ServiceName = "PrintScout Client";

        /// <summary>
        /// Nome curto do serviço.
        /// </summary>
        public const string ServiceShortName = "ps-client";

        /// <summary>
        /// Equipamentos que não responderam coleta geral.
        /// </summary>
        Dictionary<int, object> offlineEquipments = new Dictionary<int, object>();

        /// <summary>
        /// Evaluates formula queries in ProcessFormulas; this one instance is reused for every
        /// equipment and every pass.
        /// </summary>
        FormulaProcessor formulaProcessor = new FormulaProcessor();

        /// <summary>
        /// Set in Start to the e-mail or web-service implementation; CompensateMessageTimes casts
        /// it back to reach the server clock.
        /// </summary>
        Communicator communicator;
        /// <summary>
        /// Owns the communication timing; SendTime rewrites its interval before each send and
        /// CollectData may force an early communication.
        /// </summary>
        CommunicatorScheduler scheduler;
        ClientMessageProcessor messageProcessor;
        /// <summary>
        /// Both threads loop while running is true, and Stop joins them after clearing it.
        /// </summary>
        Thread restartThread;
        Thread collectThread;
        ClockChangeDetector clockMonitor;
        /// <summary>
        /// Created with the engine rather than in Start; it takes the pending detection resumed in
        /// Start as well as DetectEquipmentsMessage from the communicator.
        /// </summary>
        EquipmentDetector equipmentDetector = new EquipmentDetector();

        /// <summary>
        /// Executando?
        /// </summary>
        private volatile bool running;

        /// <summary>
        /// Versão do cliente.
        /// </summary>
        public static string Version
        {
            get
            {
                // Taken from the assembly's product version; it appears in the start and stop log
                // lines.
                return Application.ProductVersion;
            }
        }

        /// <summary>
        /// Inicia serviço.
        /// </summary>
        public void Start()
        {
            try
            {
                Tracer.Do("start 1");
                // A second Start while running throws here, and the outer catch turns that into a
                // log entry instead of an exception to the caller.
                if (running)
                {
                    throw new InvalidOperationException("Já iniciado.");
                }
                Tracer.Do("start 2");
                // running is set before the restart thread starts because WaitForRestart loops
                // only while it is true; the field is volatile so the worker threads see Stop
                // clear it.
                running = true;
                restartThread = new Thread(WaitForRestart);
                restartThread.Name = "Restart Thread";
                restartThread.Start();
                
                // Checa a base de dados
                Database db = Database.Get();
                Tracer.Do("start 3");
                try
                {
                    // A query on templates proves the database can be read; on failure startup
                    // ends here after logging, and no communicator or collection thread is
                    // created.
                    db.ExecuteSql("SELECT * FROM templates");
                }
                catch (Exception ex)
                {
                    string ms = "Erro ao acessar banco de dados: {0}";
                    ms = string.Format(ms, ex.Message);
                    Log.SaveLog(ms);
                    return;
                }
                Tracer.Do("start 4");
                string m2 = "Iniciando {0} {1}...";
                m2 = string.Format(m2, ServiceName, Version);
                Log.SaveLog(m2, LogCodes.Information);
                try
                {
                    // update.txt is read once: its text is logged next to the start message and
                    // the file is deleted; any error reading or deleting it is ignored and startup
                    // goes on.
                    string updatefile = Application.StartupPath + @"\update.txt";
                    if (System.IO.File.Exists(updatefile))
                    {
                        string upd = System.IO.File.ReadAllText(updatefile, System.Text.Encoding.Default);
                        Log.SaveLog(upd, LogCodes.Information);
                        System.IO.File.Delete(updatefile);
                    }
                }
                catch
                {
                }

                // MaxStopSeconds is copied from configuration on each start, so a changed setting
                // takes effect after a restart.
                Service.MaxStopSeconds = Configurations.Get().MaxStopServiceSeconds;

                clockMonitor = new ClockChangeDetector();
                // The handler is attached before Start, so the first jump the monitor reports
                // already reaches clockMonitor_ClockChange.
                clockMonitor.ClockChange += new EventHandler<ClockChangeEventArgs>(clockMonitor_ClockChange);
                clockMonitor.Start();

                LastQueryResult last = new LastQueryResult(db);
                // The last-result table is emptied on every start, so the duplicate check in
                // CollectData begins from an empty table.
                last.DeleteAll();

                messageProcessor = new ClientMessageProcessor(Database.Get());

                // Only EMail and WebService are handled; each branch copies its connection
                // settings from configuration into a new communicator before any event is
                // attached.
                if (Configurations.Get().CommunicationMethod == CommunicationMethod.EMail)
                {
                    ClientEMailCommunicator ctemp = new ClientEMailCommunicator();
                    communicator = ctemp;
                    ctemp.PopServer = Configurations.Get().PopServer;
                    ctemp.PopPort = Configurations.Get().PopPort;
                    ctemp.PopRequiresAuthentication = Configurations.Get().PopRequiresAuthentication;
                    ctemp.PopUserName = Configurations.Get().PopUserName;
                    ctemp.PopPassword = Configurations.Get().PopPassword;
                    ctemp.SmtpEmailFrom = Configurations.Get().SmtpEmailFrom;
                    ctemp.SmtpEmailTo = Configurations.Get().SmtpEmailTo;
                    ctemp.SmtpServer = Configurations.Get().SmtpServer;
                    ctemp.SmtpPort = Configurations.Get().SmtpPort;
                    ctemp.SmtpRequiresAuthentication = Configurations.Get().SmtpRequiresAuthentication;
                    ctemp.SmtpUserName = Configurations.Get().SmtpUserName;
                    ctemp.SmtpPassword = Configurations.Get().SmtpPassword;
                    // 60 * 60 * 1000 is 3,600,000, which is one hour when counted in milliseconds.
                    ctemp.SmtpTimeout = 60 * 60 * 1000;
                    Tracer.Do("email comm " + ctemp.SmtpServer);
                }
                else if (Configurations.Get().CommunicationMethod == CommunicationMethod.WebService)
                {
                    ClientWebServiceCommunicator ctemp = new ClientWebServiceCommunicator();
                    communicator = ctemp;
                    ctemp.Url = Configurations.Get().WebServiceUrl;
                    ctemp.User = Configurations.Get().WebServiceUser;
                    ctemp.Password = Configurations.Get().WebServicePassword;
                    ctemp.ProxyAuto = Configurations.Get().WebServiceProxyAuto;
                    ctemp.UseProxy = Configurations.Get().WebServiceProxyUse;
                    ctemp.ProxyAddress = Configurations.Get().WebServiceProxyAddress;
                    ctemp.ProxyPort = Configurations.Get().WebServiceProxyPort;
                    ctemp.ProxyUser = Configurations.Get().WebServiceProxyUser;
                    ctemp.ProxyPassword = Configurations.Get().WebServiceProxyPassword;
                    ctemp.Token = Configurations.Get().Token;
                    Tracer.Do("webservice comm " + string.Join("/", new string[] { ctemp.Url, ctemp.Token, ctemp.ProxyAuto.ToString(), ctemp.UseProxy.ToString() }));
                }
                // Handlers are attached before the scheduler is created, so the first scheduled
                // send already reaches SendTime and SentSuccess.
                communicator.Error += new EventHandler<PrintScoutErrorEventArgs>(communicator_Error);
                communicator.NewMessage += new EventHandler<NewMesssageEventArgs>(communicator_NewMessage);
                communicator.SendTime += new EventHandler<SendTimeEventArgs>(communicator_SendTime);
                communicator.SentSuccess += new EventHandler<SentSuccessEventArgs>(communicator_SentSuccess);

                Tracer.Do("start 5");
                // The scheduler gets a one-element array holding the single communicator and the
                // configured interval; SendTime may later swap that interval for FastInterval.
                scheduler = new CommunicatorScheduler(new Communicator[] { communicator }, Configurations.Get().CommunicationInterval);
                scheduler.Start();
                Tracer.Do("start 6");
                // Collection starts after the scheduler exists, so the ForceCommunication call in
                // CollectData always has a scheduler to use.
                collectThread = new Thread(CollectData);
                collectThread.Name = "Collect Thread";
                collectThread.Start();

                Tracer.Do("start 7");

                // detecção de equipamentos pendente
                try
                {
                    // A detection left pending by a previous run is resumed or abandoned here.
                    // Example: started at 10:00 with a 30-minute timeout, a start at 10:40 gives
                    // 40 minutes, which is at least 30, so it is marked done with an error log; a
                    // start at 10:20 rebuilds the message from the saved range, OID and token and
                    // runs it again.
                    if (Configurations.Get().DetectEquipmentsPending)
                    {
                        if (DateTime.Now - Configurations.Get().DetectEquipmentsStartTime >= Configurations.Get().DetectEquipmentsTimeout)
                        {
                            Log.SaveLog("Timeout de detecção de equipamentos na inicialização.", LogCodes.Error);
                            Configurations.Get().DetectEquipmentsPending = false;
                            Configurations.Get().DetectEquipmentsDone = true;
                        }
                        else
                        {
                            Log.SaveLog("Detecção de equipamentos pendente na inicialização.", LogCodes.Information);
                            DetectEquipmentsMessage m = new DetectEquipmentsMessage();
                            m.CreationDateTime = DateTime.Now;
                            m.FinalIp = Configurations.Get().DetectEquipmentsFinalIp;
                            m.InitialIp = Configurations.Get().DetectEquipmentsInitialIp;
                            m.Oid = Configurations.Get().DetectEquipmentsOid;
                            m.OperationToken = Configurations.Get().DetectEquipmentsToken;
                            equipmentDetector.ProcessDetectEquipments(m);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed resume is only logged; the threads already started keep running.
                    Log.SaveLog("Erro ao detectar equipamentos: " + ex.Message, LogCodes.Error);
                }
            }
            catch (Exception ex)
            {
                string ms = "Erro ao iniciar serviço: {0}";
                ms = string.Format(ms, ex.Message);
                Log.SaveLog(ms);
            }
        }

        /// <summary>
        /// Para serviço.
        /// </summary>
        public void Stop()
        {
            // Stop does nothing unless running; clearing the flag first makes the collect and
            // restart loops exit at their next check.
            if (running)
            {
                running = false;
                string m2 = "Finalizando {0} {1}...";
                m2 = string.Format(m2, ServiceName, Version);
                Log.SaveLog(m2, LogCodes.Information);
                if (clockMonitor != null)
                {
                    clockMonitor.Stop();
                }
                if (equipmentDetector != null)
                {
                    equipmentDetector.Stop();
                }
                if (scheduler != null)
                {
                    scheduler.StopAndWait();
                }
                if (collectThread != null)
                {
                    // Join waits for CollectData to finish its current query or equipment and its
                    // 5-second sleep, since the loops test running only between items.
                    collectThread.Join();
                }
                if (restartThread != null)
                {
                    // WaitForRestart sleeps 5 seconds between checks, so this join can take that
                    // long; if the thread already returned, Join returns at once.
                    restartThread.Join();
                }
            }
        }

        /// <summary>
        /// Reinicia serviço de maneira assíncrona.
        /// </summary>
        public static void RestartService()
        {
            // Launches the batch file without waiting; this is the form WaitForRestart uses.
            RestartService(false);
        }

        /// <summary>
        /// Reinicia serviço.
        /// </summary>
        /// <param name="wait">Aguarda fim do reinício?</param>
        public static void RestartService(bool wait)
        {
            // restart.bat must sit in the startup folder of the application; it runs with a hidden
            // window.
            string p = Application.StartupPath + @"\restart.bat";
            var psi = new System.Diagnostics.ProcessStartInfo()
            {
                FileName = p,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
            };
            using (System.Diagnostics.Process pr = System.Diagnostics.Process.Start(psi))
            {
                if (wait)
                {
                    // With wait, HasExited is polled once a second and 4 more seconds pass after
                    // exit, so a script that runs 10 seconds blocks the caller about 14 seconds or
                    // a little more.
                    while (!pr.HasExited)
                    {
                        Thread.Sleep(1000);
                    }
                    Thread.Sleep(4000);
                }
            }
        }

        /// <summary>
        /// Para serviço.
        /// </summary>
        /// <param name="wait">Aguarda fim do parada?</param>
        public static void StopService(bool wait)
        {
            // Runs the Windows net command with the short service name, giving "net stop
            // ps-client".
            var psi = new System.Diagnostics.ProcessStartInfo()
            {
                FileName = "net",
                Arguments = "stop " + PrintScoutClientEngine.ServiceShortName,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
            };
            using (System.Diagnostics.Process pr = System.Diagnostics.Process.Start(psi))
            {
                // Same wait pattern as RestartService: poll every second until exit, then 4 more
                // seconds.
                if (wait)
                {
                    while (!pr.HasExited)
                    {
                        Thread.Sleep(1000);
                    }
                    Thread.Sleep(4000);
                }
            }
        }

        /// <summary>
        /// Inicia serviço.
        /// </summary>
        /// <param name="wait">Aguarda fim do início?</param>
        public static void StartService(bool wait)
        {
            // Runs "net start ps-client" hidden; without wait the call returns as soon as the
            // process is launched.
            var psi = new System.Diagnostics.ProcessStartInfo()
            {
                FileName = "net",
                Arguments = "start " + PrintScoutClientEngine.ServiceShortName,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
            };
            using (System.Diagnostics.Process pr = System.Diagnostics.Process.Start(psi))
            {
                if (wait)
                {
                    while (!pr.HasExited)
                    {
                        Thread.Sleep(1000);
                    }
                    Thread.Sleep(4000);
                }
            }
        }

        /// <summary>
        /// Body of the restart thread: launches RestartService once when the wall clock reaches the
        /// configured hour and minute.
        /// </summary>
        void WaitForRestart()
        {
            // 1:28 is used only when reading RestartTime throws; a configured TimeSpan.Zero turns
            // daily restarts off and ends the thread at once.
            TimeSpan restartTime = new TimeSpan(1, 28, 0);
            try
            {
                restartTime = Configurations.Get().RestartTime;
            }
            catch
            {
                // hora padrão
            }
            if (restartTime == TimeSpan.Zero)
            {
                return;
            }
            try
            {
                TimeSpan sleepTime = new TimeSpan(0, 0, 5);
                // Grace count: 2 * 60 / 5 = 24 loops of 5 seconds, so no restart check runs in
                // about the first two minutes. A service started at 01:28:10 by a 01:28 restart is
                // already past that minute when checks begin, so it does not restart again.
                int updatetime = 2 * 60 / (int)sleepTime.TotalSeconds;

                while (running)
                {
                    // Once it reaches zero the counter stays there and the time check runs on
                    // every loop.
                    if (updatetime > 0)
                    {
                        updatetime--;
                    }
                    if (updatetime <= 0)
                    {
                        // Only Hours and Minutes are compared, so days in the TimeSpan are
                        // ignored; RestartTime 1:28 matches from 01:28:00 to 01:28:59, and the
                        // 5-second sleep makes several checks fall inside that minute.
                        if (DateTime.Now.Hour == restartTime.Hours)
                        {
                            if (DateTime.Now.Minute == restartTime.Minutes)
                            {
                                string lm = "Reiniciando...";
                                Log.SaveLog(lm, LogCodes.Information);
                                PrintScoutClientEngine.RestartService();
                                // Returning after the launch keeps the thread from launching the
                                // restart again within the same minute.
                                return;
                            }
                        }
                    }
                    Thread.Sleep(sleepTime);
                }
            }
            catch (Exception ex)
            {
                // Errors go to error.txt in the startup folder, overwriting any earlier file, and
                // end the thread.
                System.IO.File.WriteAllText(Application.StartupPath + @"\error.txt", "WaitForRestartService error:\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Loads the query by id on every call and reports whether it is a general counter; an id
        /// with no query gives false.
        /// </summary>
        bool IsGeneralCounter(int id)
        {
            Database db = Database.Get();
            Query qry = new Query(db);
            Query q = (Query)qry.GetById(id);
            return q != null && q.GeneralCounter;
        }

        /// <summary>
        /// Collection thread body: every 5 seconds it reloads equipment not marked for deletion,
        /// oldest collection first, and collects each one whose last collection is at least one
        /// interval old.
        /// </summary>
        void CollectData()
        {
            // Verifiers, configuration and DAO helpers are created once for the thread and reused
            // across passes; only the HTML proxy settings are copied again each pass.
            SmartSnmpVerifier snmpVerifier = new SmartSnmpVerifier();
            snmpVerifier.UsingSnmpWalk += new EventHandler<UsingSnmpWalkEventArgs>(snmpVerifier_UsingSnmpWalk);
            HtmlVerifier htmlVerifier = new HtmlVerifier();
            Configurations config = Configurations.Get();
            Database db = Database.Get();
            Equipment eqp = new Equipment(db);
            Query qry = new Query(db);
            while (running)
            {
                List<Dao> equipments = null;
                // Sleeping at the top also delays the first pass 5 seconds after the thread
                // starts.
                Thread.Sleep(5000);
                try
                {
                    equipments = eqp.Get("marked_for_deletion = 0", "last_time_collect ASC");
                }
                catch (Exception ex)
                {
                    string ms = "Erro ao retornar equipamentos do banco: {0}";
                    ms = string.Format(ms, ex.Message);
                    Log.SaveLog(ms);
                }
                // A database error leaves equipments null, and that pass is skipped just like an
                // empty list.
                if (equipments == null || equipments.Count == 0)
                {
                    continue;
                }
                htmlVerifier.ProxyAddress = config.HtmlProxyAddress;
                htmlVerifier.ProxyAuto = config.HtmlProxyAuto;
                htmlVerifier.ProxyPassword = config.HtmlProxyPassword;
                htmlVerifier.ProxyPort = config.HtmlProxyPort;
                htmlVerifier.ProxyUser = config.HtmlProxyUser;
                htmlVerifier.UseProxy = config.HtmlProxyUse;
                // One hour is the fallback if reading configuration throws; while
                // FastCollectsRemaining is above zero, FastInterval replaces IntervalCollectData.
                TimeSpan interval = new TimeSpan(1, 0, 0);
                try
                {
                    interval = config.IntervalCollectData;
                    if (config.FastCollectsRemaining > 0)
                    {
                        interval = config.FastInterval;
                    }
                }
                catch (Exception ex)
                {
                    Log.SaveLog("Erro ao ler parâmetro de configuração Fast: " + ex.Message);
                }
                try
                {
                    // ForceCollect, set by clockMonitor_ClockChange after a backward jump, stamps
                    // every equipment with the current time. Example: last collected at 10:00,
                    // clock set back to 08:05, interval one hour: without the stamp the next
                    // collection waits for 11:00, with it the next one is due at 09:05.
                    if (Configurations.Get().ForceCollect)
                    {
                        foreach (Equipment equ in equipments)
                        {
                            equ.LastTimeCollect = System.DateTime.Now;
                            equ.Save();
                        }
                        Configurations.Get().ForceCollect = false;
                    }
                }
                catch (Exception ex)
                {
                    Log.SaveLog("Erro ao forçar coleta por adiantamento de horário: " + ex.Message);
                }
                // Set by the first equipment found due in this pass; it limits the
                // FastCollectsRemaining decrement to once per pass and later decides whether to
                // force a transmission.
                bool fastCollected = false;
                LastQueryResult lastQuRes = new LastQueryResult(db);

                foreach (Equipment equ in equipments)
                {
                    // Testing running between equipment lets Stop return without waiting for the
                    // whole list.
                    if (!running)
                    {
                        break;
                    }
                    // Reset for each equipment, so a USB access code is derived at most once per
                    // equipment and reused for its other HTML queries.
                    string accessCode = "";
                    try
                    {
                        // The list is reloaded every 5 seconds, so each equipment is tested here
                        // and skipped until a full interval has passed since its last collection.
                        if (DateTime.Now - equ.LastTimeCollect < interval)
                        {
                            continue;
                        }
                        if (!fastCollected)
                        {
                            fastCollected = true;
                            config.FastCollectsRemaining--;
                        }
                        // The timestamp is saved before any query runs, so an equipment whose
                        // collection throws is not retried until its next interval.
                        equ.LastTimeCollect = DateTime.Now;
                        equ.Save();

                        // An equipment with IdTemplate 0 is stamped but skipped without running
                        // any query.
                        if (equ.IdTemplate == 0)
                        {
                            continue;
                        }

                        List<Dao> queries = null;
                        List<FormulaQuery> formulas = new List<FormulaQuery>();
                        List<QueryResult> queryResults = new List<QueryResult>();
                        // htmls caches page bodies by final URL for this equipment only, so
                        // several HTML queries on one page fetch it once.
                        Dictionary<string, string> htmls = new Dictionary<string, string>();

                        // Consulta normal
                        queries = qry.Get(
                            "id_template = " + equ.IdTemplate.ToString() + " AND marked_for_deletion = 0",
                            "general_counter DESC, id ASC");
                        // Queries come general counters first, then by id, so a failed general
                        // counter marks the equipment offline before the rest of its queries run.
                        foreach (Dao q in queries)
                        {
                            if (!running)
                            {
                                break;
                            }
                            // Formula queries are set aside and evaluated after all direct results
                            // for the equipment are known.
                            if (q is FormulaQuery)
                            {
                                formulas.Add((FormulaQuery)q);
                                continue;
                            }
                            Query queryq = ((Query)q);
                            HtmlQuery qh = queryq as HtmlQuery;
                            // Each query gets a result row stamped with equipment, query and time;
                            // the HTML branch, the SNMP branch or the catch then fills its
                            // outcome.
                            QueryResult qres = new QueryResult(db);
                            qres.CreationDate = DateTime.Now;
                            qres.IdEquipment = equ.Id;
                            qres.Notes = "";
                            qres.IdQuery = queryq.Id;
                            SnmpQuery qsnmp = null;
                            try
                            {
                                if (qh != null)
                                {
                                    // The [IP] placeholder in the stored URL is replaced with the
                                    // equipment address.
                                    string url = qh.Url.Replace("[IP]", equ.IpAddress);
                                    string html = "";
                                    if (equ.IsUsb)
                                    {
                                        // For USB equipment the first HTML query reads the page,
                                        // takes the text between the Code cell and the next
                                        // closing td tag, passes it to UsbAccessCode.MakePassword
                                        // and appends the result as an accesscode parameter; a
                                        // page without the Code cell throws and fails only this
                                        // query.
                                        if (string.IsNullOrEmpty(accessCode))
                                        {
                                            html = htmlVerifier.ReadHtml(url);
                                            string codeCell = "<tr><td>Code</td><td>";
                                            int i = html.IndexOf(codeCell);
                                            if (i < 0)
                                            {
                                                throw new Exception("AccessCode não encontrado.");
                                            }
                                            html = html.Substring(i + codeCell.Length);
                                            i = html.IndexOf("</td>");
                                            html = html.Substring(0, i);
                                            accessCode = UsbAccessCode.MakePassword(html);
                                        }
                                        url = url + "/?accesscode=" + accessCode;
                                    }

                                    // The cache key is the final URL including any access code, so
                                    // each distinct address is fetched once.
                                    if (!htmls.TryGetValue(url, out html))
                                    {
                                        html = htmlVerifier.ReadHtml(url);
                                        htmls.Add(url, html);
                                    }
                                    // The three initial strings and the final string are handed to
                                    // htmlVerifier.Do along with the cached page to produce the
                                    // response.
                                    string s = htmlVerifier.Do(html, url, new string[] { qh.InitialString1, qh.InitialString2, qh.InitialString3 }, qh.FinalString);
                                    qres.Response = s;
                                    qres.Successfull = true;
                                }
                                else
                                {
                                    snmpVerifier.Address = equ.IpAddress;
                                    snmpVerifier.Timeout = Configurations.Get().SnmpTimeout;
                                    // Octet strings are converted to hex only for queries whose
                                    // data type name is MAC.
                                    snmpVerifier.ConvertOctetToHex = queryq.DataTypeName == "MAC";
                                    qsnmp = snmpVerifier.Do(queryq.Question.Trim());
                                    // Only Success counts as a good result; any other status goes
                                    // into Notes with an empty response, and a null value on
                                    // success becomes an empty string.
                                    if (qsnmp.QueryStatus == SnmpQueryStatus.Success)
                                    {
                                        qres.Successfull = true;
                                        qres.Notes = "";
                                        if (qsnmp.DataValue == null)
                                        {
                                            qres.Response = "";
                                        }
                                        else
                                        {
                                            qres.Response = Convert.ToString(qsnmp.DataValue);
                                        }
                                    }
                                    else
                                    {
                                        qres.Successfull = false;
                                        qres.Notes = qsnmp.QueryStatus.ToString();
                                        qres.Response = "";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception in either branch becomes a failed result carrying
                                // the exception message, and the loop goes on with the next query.
                                qres.Successfull = false;
                                qres.Notes = ex.Message;
                                qres.Response = "";
                            }
                            try
                            {
                                if (qres.Successfull)
                                {
                                    // offlineEquipments holds ids whose general counter failed and
                                    // is read and written only in this method. The first success
                                    // afterwards removes the id and deletes that equipment's
                                    // stored last results through DeleteAllOfEquipment.
                                    if (offlineEquipments.Remove(equ.Id))
                                    {
                                        LastQueryResult lastResults = new LastQueryResult(db);
                                        lastResults.DeleteAllOfEquipment(equ.Id);
                                    }
                                }
                                // General counter results are always saved; others only when
                                // IsEqualLast returns false. Every result still goes into
                                // queryResults for the formulas.
                                if (IsGeneralCounter(qres.IdQuery) || !lastQuRes.IsEqualLast(qres))
                                {
                                    qres.Save();
                                }
                                queryResults.Add(qres);
                            }
                            catch (Exception ex)
                            {
                                string ms = "Erro ao salvar consulta: {0}";
                                ms = string.Format(ms, ex.Message);
                                Log.SaveLog(ms);
                            }
                            // Only a failed general counter marks the equipment offline; the
                            // dictionary serves as a set with null values.
                            if (queryq.GeneralCounter)
                            {
                                if (!qres.Successfull)
                                {
                                    if (!offlineEquipments.ContainsKey(equ.Id))
                                    {
                                        offlineEquipments.Add(equ.Id, null);
                                    }
                                }
                            }
                            if (qsnmp != null)
                            {
                                // An SNMP timeout ends this equipment's queries: at once if
                                // PingIfSnmpFail is off, otherwise after a ping.
                                if (qsnmp.QueryStatus == SnmpQueryStatus.Timeout)
                                {
                                    if (!Configurations.Get().PingIfSnmpFail)
                                    {
                                        break;
                                    }
                                    // Se houve timeout na snmp, verifica ping
                                    try
                                    {
                                        // If the device answers ping, the timeout is replaced by a
                                        // "SnmpOff" result on the first query whose data type name
                                        // is Status: the new row is saved unless equal to the
                                        // last, added to queryResults, and the timed-out result is
                                        // deleted and removed. No answer, or no Status query,
                                        // leaves the timeout result as it is.
                                        bool ping = Ping.Do(equ.IpAddress);
                                        if (ping)
                                        {
                                            List<Dao> qs = new Query(db).Get("data_type_name = 'Status'", "id ASC");
                                            if (qs.Count > 0)
                                            {
                                                Query statusQuery = (Query)qs[0];
                                                QueryResult snmpOffResult = new QueryResult(db);
                                                snmpOffResult.CreationDate = DateTime.Now;
                                                snmpOffResult.IdEquipment = equ.Id;
                                                snmpOffResult.IdQuery = statusQuery.Id;
                                                snmpOffResult.Notes = "";
                                                snmpOffResult.Response = "SnmpOff";
                                                snmpOffResult.Successfull = true;
                                                if (!lastQuRes.IsEqualLast(snmpOffResult))
                                                {
                                                    snmpOffResult.Save();
                                                }
                                                queryResults.Add(snmpOffResult);
                                                qres.Delete();
                                                queryResults.Remove(qres);
                                            }
                                        }
                                        break;
                                    }
                                    catch (Exception ex)
                                    {
                                        string ms = "Erro ao executar ping: {0}";
                                        ms = string.Format(ms, ex.Message);
                                        Log.SaveLog(ms);
                                        // A ping error is logged and also ends this equipment's
                                        // queries.
                                        break;
                                    }
                                }
                            }
                            // Fim da consulta
                        }
                        // Processa fórmulas
                        try
                        {
                            // Formulas run even after a break above, on whatever results were
                            // gathered; the equipment id is set here because ProcessFormulas
                            // leaves it unset.
                            List<QueryResult> formulaResults = ProcessFormulas(formulas, queryResults);
                            foreach (QueryResult qr in formulaResults)
                            {
                                qr.IdEquipment = equ.Id;
                                if (IsGeneralCounter(qr.IdQuery) || !lastQuRes.IsEqualLast(qr))
                                {
                                    qr.Save();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            string ms = "Erro de fórmula: {0}";
                            ms = string.Format(ms, ex.Message);
                            Log.SaveLog(ms);
                        }
                    }
                    catch (Exception ex)
                    {
                        string ms = "Erro ao coletar dados do equipamento {0}: {1}";
                        ms = string.Format(ms, equ.Id + "/" + equ.IpAddress, ex.Message);
                        Log.SaveLog(ms);
                    }
                }
                // A forced transmission happens only when TransmitAfterCollecting is on and at
                // least one equipment was due in this pass.
                if (Configurations.Get().TransmitAfterCollecting)
                {
                    if (fastCollected)
                    {
                        scheduler.ForceCommunication();
                    }
                }
            }
        }

        /// <summary>
        /// Subscribed in CollectData; the event is received and nothing is done with it.
        /// </summary>
        void snmpVerifier_UsingSnmpWalk(object sender, UsingSnmpWalkEventArgs e)
        {
        }

        /// <summary>
        /// Processa fórmulas de resultados.
        /// </summary>
        /// <param name="formulas">Fórmulas.</param>
        /// <param name="results">Resultados.</param>
        private List<QueryResult> ProcessFormulas(List<FormulaQuery> formulas, List<QueryResult> results)
        {
            // When the only result failed, no formula is evaluated and the empty list is returned;
            // with zero results or with several, formulas run on whatever variables exist.
            List<QueryResult> list = new List<QueryResult>();
            if (results.Count == 1)
            {
                if (!results[0].Successfull)
                {
                    return list;
                }
            }
            Database db = Database.Get();
            Query qry = new Query(db);
            List<FormulaProcessor.Variable> vars = new List<FormulaProcessor.Variable>();
            // Each successful result becomes a variable named by its query's DataTypeName with the
            // trimmed response as value; failed results are left out.
            foreach (QueryResult r in results)
            {
                if (r.Successfull)
                {
                    string rr = r.Response.Trim();
                    vars.Add(new FormulaProcessor.Variable(qry.GetById(r.IdQuery).DataTypeName, rr));
                }
            }
            foreach (FormulaQuery fo in formulas)
            {
                // Each formula yields one result row keyed by fo.IdQuery; an exception from
                // Process gives a failed row with the message in Notes, and the remaining formulas
                // are still computed.
                QueryResult qr = new QueryResult(Database.Get());
                qr.CreationDate = DateTime.Now;
                qr.IdQuery = fo.IdQuery;
                qr.Notes = "";
                try
                {
                    qr.Response = formulaProcessor.Process(fo.Formula, vars, fo.Suffix, fo.DecimalPlaces, fo.FillZero);
                    qr.Successfull = true;
                }
                catch (Exception ex)
                {
                    qr.Response = "";
                    qr.Successfull = false;
                    qr.Notes = ex.Message;
                }
                list.Add(qr);
            }
            return list;
        }

        /// <summary>
        /// Runs at the start of SendTime, so stored creation times are corrected before the
        /// outgoing messages are built.
        /// </summary>
        void CompensateMessageTimes()
        {
            try
            {
                // Windows pass: each recorded ClockChange, in id order, shifts log and result rows
                // up to the ids captured at the jump by its VariationSeconds, then the record is
                // deleted so it applies only once.
                if (Configurations.Get().CompensateWindowsClockVariation)
                {
                    List<Dao> cls = new ClockChange(Database.Get()).Get(null, "id");
                    foreach (Dao o in cls)
                    {
                        ClockChange cl = (ClockChange)o;
                        Dao.IncrementCreationTime("logs", cl.VariationSeconds, "id <= " + cl.MaxLogId, "");
                        Dao.IncrementCreationTime("queries_results", cl.VariationSeconds, "id <= " + cl.MaxQueryResultId, "");
                        o.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.SaveLog("Erro na compensação de horário Windows: " + ex.Message, LogCodes.Error);
            }

            try
            {
                if (Configurations.Get().CompensateServerClockVariation)
                {
                    // The server pass needs the web-service communicator for GetDateTime; with
                    // e-mail it only logs that no compensation is done.
                    ClientWebServiceCommunicator wc = communicator as ClientWebServiceCommunicator;
                    if (wc == null)
                    {
                        Log.SaveLog("Comunicação e-mail: não irá compensar horário em relação ao servidor");
                    }
                    else
                    {
                        DateTime server = wc.GetDateTime();
                        // Example: server 12:00:30 and local 12:00:00 give dif = 30 seconds,
                        // truncated to whole seconds; rows with time_adjusted_server = 0 are
                        // shifted by 30 and the extra text sets time_adjusted_server = 1, so later
                        // passes skip them.
                        TimeSpan dif = server - DateTime.Now;
                        Dao.IncrementCreationTime("logs", (int)dif.TotalSeconds, "time_adjusted_server = 0", ",time_adjusted_server = 1 ");
                        Dao.IncrementCreationTime("queries_results", (int)dif.TotalSeconds, "time_adjusted_server = 0", ",time_adjusted_server = 1 ");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.SaveLog("Erro na compensação de horário Servidor: " + ex.Message, LogCodes.Error);
            }
        }

        /// <summary>
        /// Raised after a successful send: sent messages are deleted first, then items marked for
        /// deletion are removed for good.
        /// </summary>
        void communicator_SentSuccess(object sender, SentSuccessEventArgs e)
        {
            try
            {
                messageProcessor.DeleteSentMessages(e.MessagesSent);
            }
            catch (Exception ex)
            {
                string ms = "Erro ao excluir mensagens enviadas: {0}";
                ms = string.Format(ms, ex.Message);
                Log.SaveLog(ms);
            }
            Database db = Database.Get();

            // Each purge has its own try, so a failure on one table does not stop the others;
            // marked rows are removed only after a successful send.
            try
            {
                List<Dao> eqps = new Equipment(db).Get("marked_for_deletion = 1", null);
                foreach (Dao e1 in eqps)
                {
                    e1.Delete();
                }
            }
            catch (Exception ex)
            {
                string ms = "Erro ao excluir equipamentos: {0}";
                ms = string.Format(ms, ex.Message);
                Log.SaveLog(ms);
            }
            try
            {
                List<Dao> qrys = new Query(db).Get("marked_for_deletion = 1", null);
                foreach (Dao e1 in qrys)
                {
                    e1.Delete();
                }
            }
            catch (Exception ex)
            {
                string ms = "Erro ao excluir queries: {0}";
                ms = string.Format(ms, ex.Message);
                Log.SaveLog(ms);
            }
            try
            {
                List<Dao> qrys = new Template(db).Get("marked_for_deletion = 1", null);
                foreach (Dao e1 in qrys)
                {
                    e1.Delete();
                }
            }
            catch (Exception ex)
            {
                string ms = "Erro ao excluir templates: {0}";
                ms = string.Format(ms, ex.Message);
                Log.SaveLog(ms);
            }
        }

        /// <summary>
        /// Called by the communicator before sending; it fills e.MessagesToSend and chooses the
        /// interval for the next communication.
        /// </summary>
        void communicator_SendTime(object sender, SendTimeEventArgs e)
        {
            try
            {
                Tracer.Do("build1.1");
                CompensateMessageTimes();
                Tracer.Do("build1.2");
                List<Message> messages = messageProcessor.GetResponseMessages();
                Tracer.Do("build1.3");
                e.MessagesToSend = messages;
                Tracer.Do("build1.4");
                Configurations config = Configurations.Get();
                // Example: FastCommunicationsRemaining 3 gives three sends at FastInterval while
                // the counter drops to 0, after which CommunicationInterval applies again.
                if (config.FastCommunicationsRemaining > 0)
                {
                    scheduler.CommunicationInterval = config.FastInterval;
                    config.FastCommunicationsRemaining--;
                }
                else
                {
                    scheduler.CommunicationInterval = config.CommunicationInterval;
                }
                Tracer.Do("build1.5");
            }
            catch (Exception ex)
            {
                string ms = "Erro ao preparar envio de mensagens: {0}";
                ms = string.Format(ms, ex.Message);
                Log.SaveLog(ms);
            }
        }

        void communicator_Error(object sender, PrintScoutErrorEventArgs e)
        {
            // Communicator errors are only logged; nothing is retried here.
            Log.SaveLog(e.Message);
        }

        /// <summary>
        /// Detection requests go to the equipment detector, every other message to the message
        /// processor.
        /// </summary>
        void communicator_NewMessage(object sender, NewMesssageEventArgs e)
        {
            try
            {
                string ms = "Mensagem recebida \"{0}\".";
                ms = string.Format(ms, e.Message.ToString());
                Log.SaveLog(ms, LogCodes.Debug);
                if (e.Message is DetectEquipmentsMessage)
                {
                    equipmentDetector.ProcessDetectEquipments((DetectEquipmentsMessage)e.Message);
                }
                else
                {
                    messageProcessor.ProcessMessage(e.Message);
                }
            }
            catch (Exception ex)
            {
                string ms = "Erro ao processar mensagem: {0}";
                ms = string.Format(ms, ex.Message);
                Log.SaveLog(ms);
                try
                {
                    // A message that fails to process is serialized with DestinationAssemblyName
                    // into last_failed_message.dat under the errors folder, replacing any previous
                    // one; a failure to save it is itself only logged.
                    string fn = Application.StartupPath + @"\errors\";
                    if (!System.IO.Directory.Exists(fn))
                    {
                        System.IO.Directory.CreateDirectory(fn);
                    }
                    fn += @"\last_failed_message.dat";
                    System.IO.File.WriteAllBytes(fn, e.Message.Serialize(Configurations.Get().DestinationAssemblyName));
                }
                catch (Exception ex2)
                {
                    ms = "Erro ao salvar mensagem com erro de processamento: {0}";
                    ms = string.Format(ms, ex2.Message);
                    Log.SaveLog(ms);
                }
            }
        }

        /// <summary>
        /// Raised by the clock monitor with the jump size. A backward jump of at least 5 minutes
        /// sets ForceCollect: -10 minutes gives an absolute value of 10, which qualifies, while -3
        /// minutes or any forward jump does not.
        /// </summary>
        void clockMonitor_ClockChange(object sender, ClockChangeEventArgs e)
        {
            try
            {
                if (e.Variation < TimeSpan.Zero)
                {
                    if (Math.Abs(e.Variation.TotalMinutes) >= 5)
                    {
                        Configurations.Get().ForceCollect = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.SaveLog("Erro ao forçar coletas por atraso no relógio: " + ex.Message);
            }
            if (Configurations.Get().CompensateWindowsClockVariation)
            {
                try
                {
                    // Saves are blocked while the two maximum ids are read, then a ClockChange
                    // holding those ids and the variation in whole seconds is stored for
                    // CompensateMessageTimes to apply on the next send.
                    Dao.BlockSaves();
                    int maxLog = new Log(Database.Get()).GetMaxId(true);
                    int maxQueryResult = new QueryResult(Database.Get()).GetMaxId(true);
                    Dao.ReleaseSaves();
                    new ClockChange(Database.Get())
                    {
                        MaxLogId = maxLog,
                        MaxQueryResultId = maxQueryResult,
                        Occurence = DateTime.Now,
                        VariationSeconds = (int)e.Variation.TotalSeconds
                    }.Save();
                }
                catch (Exception ex)
                {
                    try
                    {
                        // If the exception came before the first ReleaseSaves, this call lifts the
                        // block; its own failure goes to the file log.
                        Dao.ReleaseSaves();
                    }
                    catch (Exception ex2)
                    {
                        Log.LogOnFile("Erro em Dao.ReleaseSaves: " + ex2.Message);
                    }
                    string ms = "Erro ao registrar mudança de horário: {0}";
                    ms = string.Format(ms, ex.Message);
                    Log.SaveLog(ms, LogCodes.Error);
                }
            }
        }
    }
}
