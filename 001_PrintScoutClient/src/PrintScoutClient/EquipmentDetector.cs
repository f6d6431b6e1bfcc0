/*
 * Runs an automatic device scan over an address range. ProcessDetectEquipments queues one
 * DetectAction per address not already stored as an equipment or detected equipment. It saves the
 * scan parameters and a pending flag in Configurations, then starts a ThreadsManager to run the
 * actions. Each detection is named, shown on the optional frmAutomaticDetection form and saved as
 * a DetectedEquipment. When the manager raises Done, the pending flag is cleared and the elapsed
 * time is logged.
 */
using Guardian.Shared;
using PrintScout;
using PrintScout.Messaging;
using PrintScoutClient.EquipmentsDetection.Interface;
using System;
using System.Collections.Generic;

namespace PrintScoutClient
{
    class EquipmentDetector
    {
        private ThreadsManager threadsManager;
        private DetectEquipmentsMessage detectMessage;
        private DateTime startTime;
        /// <summary>
        /// Null when the parameterless constructor is used. Every use checks for null, so scans
        /// also run without the form.
        /// </summary>
        frmAutomaticDetection frmAutomaticDetection;

        public EquipmentDetector()
        { }

        public EquipmentDetector(frmAutomaticDetection frmAutomaticDetection)
        {
            this.frmAutomaticDetection = frmAutomaticDetection;
        }

        public void ProcessDetectEquipments(DetectEquipmentsMessage detectMessage)
        {
            // Allows one scan per instance at a time; a request while the manager reports Running
            // throws.
            if (threadsManager != null && threadsManager.Running) throw new Exception("Já está executando uma detecção automática de equipamentos");
            // Stored first because DetectEquipments reads OperationToken from it for the log and
            // for Configurations.
            this.detectMessage = detectMessage;
            DetectEquipments(detectMessage.InitialIp, detectMessage.FinalIp, detectMessage.Oid);
        }

        public void Stop()
        {
            if (threadsManager != null) threadsManager.Stop();
        }

        public void ForceStop(bool wait)
        {
            if (threadsManager != null) threadsManager.ForceStop(wait);
        }

        private void DetectEquipments(string initialIp, string finalIp, string oid)
        {
            List<ThreadsManager.Action> actions = new List<ThreadsManager.Action>();
            // guarda a hora inicial
            startTime = DateTime.Now;

            string curIp = initialIp;
            int c = 0;
            Database database = Guardian.Shared.Database.Get();
            Equipment equipment = new Equipment(database);
            DetectedEquipment detectedEquipment = new DetectedEquipment(database);

            Log.SaveLog(string.Format("Iniciando detecção de equipamentos {0}: {1} até {2}", detectMessage.OperationToken, initialIp, finalIp), LogCodes.Information);

            while (true)
            {
                // chegou ao final ?
                if (curIp.ToUpper() == finalIp.ToUpper()) break;
                // evita looping infinito
                if (c++ >= 1000) break;
                // se já existe na tabela de equipamentos ...
                List<Dao> eqs = equipment.Get("ip_address = '" + curIp.Replace("'", "''") + "' OR ip_address LIKE '" + curIp.Replace("'", "''") + ":%'", "");
                if (eqs.Count > 0)
                {
                    curIp = new IpIncrement(curIp).ToString();
                    continue;
                }

                // se já existe na tabela de equipamentos detectados ...
                List<Dao> deq = detectedEquipment.Get("ip_address = '" + curIp.Replace("'", "''") + "' OR ip_address LIKE '" + curIp.Replace("'", "''") + ":%'", "");
                // Addresses found by an earlier scan are skipped the same way, so repeated scans
                // probe only new addresses.
                if (deq.Count > 0)
                {
                    curIp = new IpIncrement(curIp).ToString();
                    continue;
                }

                // insere uma ação na lista de ações a serem realizadas
                DetectAction da = new DetectAction();
                da.IpAddress = curIp;
                da.Oid = oid;
                da.Oid2 = Configurations.Get().DetectEquipmentsOid2;
                da.UsbPort = Configurations.Get().PsUsbPort;
                da.Started += new EventHandler<ThreadsManager.ActionEventArgs>(action_Started);
                da.Finished += new EventHandler<ThreadsManager.ActionEventArgs>(action_Finished);
                da.Detected += new EventHandler(action_Detected);

                actions.Add(da);

                // incrementa o IP de inicio
                curIp = new IpIncrement(curIp).ToString();
            }

            if (this.frmAutomaticDetection != null)
            {
                // The progress bar range is the number of queued actions. action_Finished steps it
                // once per action.
                this.frmAutomaticDetection.SetPgbValue(actions.Count);
            }

            // Pending state is written before the threads start, and threadsManager_Done clears
            // it.
            Configurations.Get().DetectEquipmentsPending = true;
            Configurations.Get().DetectEquipmentsInitialIp = initialIp;
            Configurations.Get().DetectEquipmentsFinalIp = finalIp;
            Configurations.Get().DetectEquipmentsToken = detectMessage.OperationToken;
            Configurations.Get().DetectEquipmentsOid = oid;
            Configurations.Get().DetectEquipmentsStartTime = DateTime.Now;

            // cria o objeto que executa as ações em multi-threading
            threadsManager = new ThreadsManager(Configurations.Get().DetectEquipmentsThreads, actions, Configurations.Get().SnmpTimeout.Add(new TimeSpan(0, 10, 0)), Configurations.Get().DetectEquipmentsTimeout);
            // The manager receives the configured thread count, the action list, the SNMP timeout
            // plus ten minutes, and DetectEquipmentsTimeout.
            threadsManager.ActionException += new EventHandler<ThreadsManager.ActionExceptionEventArgs>(threadsManager_ActionException);
            threadsManager.Done += new EventHandler(threadsManager_Done);

            // inicia as ações
            threadsManager.Start();
        }

        /// <summary>
        /// USB devices are named "USB " + ip. Otherwise the name is the first word of the model OID
        /// value, then a space and either the first word of the serial OID value or the ip when the
        /// serial query fails; model "Xerox Phaser" with serial "AB12 x" gives "Xerox AB12". A
        /// failed model query yields " " + ip with a leading space. On an exception, the ip is used
        /// alone, or appended when part of the name already exists.
        /// </summary>
        private string MakeName(string ip, bool isUsb)
        {
            string r = "";

            PrintScoutClient.Snmp.SnmpVerifier sv = PrintScoutClient.Snmp.SnmpVerifier.Create();
            sv.Address = ip;
            sv.Timeout = Configurations.Get().SnmpTimeout;
            sv.ConvertOctetToHex = false;

            try
            {
                if (isUsb)
                {
                    r += "USB " + ip;
                }
                else
                {
                    PrintScoutClient.Snmp.SnmpQuery query = sv.Do(Configurations.Get().AutomaticNameModelOid);
                    if (query.QueryStatus == PrintScoutClient.Snmp.SnmpQueryStatus.Ok)
                    {
                        r += FirstWord(Convert.ToString(query.DataValue));
                        PrintScoutClient.Snmp.SnmpQuery query2 = sv.Do(Configurations.Get().AutomaticNameSerialOid);
                        if (query2.QueryStatus == PrintScoutClient.Snmp.SnmpQueryStatus.Ok)
                        {
                            r += " " + FirstWord(Convert.ToString(query2.DataValue));
                        }
                        else
                        {
                            r += " " + ip;
                        }
                    }
                    else
                    {
                        r += " " + ip;
                    }
                }
            }
            catch (Exception e)
            {
                if (string.IsNullOrEmpty(r))
                {
                    Log.SaveLog("Erro ao gerar nome equipamento: " + e.Message);
                    r = ip;
                }
                else
                {
                    r += " " + ip;
                }
            }

            return r;
        }

        private string FirstWord(string text)
        {
            // null or empty input gives "", and text without a space is returned whole.
            if (string.IsNullOrEmpty(text)) return "";
            int i = text.IndexOf(' ');
            if (i == -1) return text;
            text = text.Substring(0, i);
            return text;
        }

        private void threadsManager_Done(object sender, EventArgs e)
        {
            // DetectEquipmentsDone is set to true only for scans run without the form.
            Configurations.Get().DetectEquipmentsDone = frmAutomaticDetection == null;
            Configurations.Get().DetectEquipmentsTimeConsumed = DateTime.Now - startTime;
            Configurations.Get().DetectEquipmentsPending = false;

            if (frmAutomaticDetection != null)
            {
                frmAutomaticDetection.UpdateWindow();
            }


            Log.SaveLog("Detecção de equipamentos concluída em: " + (DateTime.Now - startTime).ToString(), LogCodes.Information);
        }

        private void threadsManager_ActionException(object sender, ThreadsManager.ActionExceptionEventArgs e)
        {
            Log.SaveLog("Erro na detecção de equipamentos: " + e.Exception.Message);
        }

        private void action_Detected(object sender, EventArgs e)
        {
            DetectAction action = (DetectAction)sender;
            // equipamento encontrado, insere na tabela de equipamentos encontrados
            DetectedEquipment de = new DetectedEquipment(Guardian.Shared.Database.Get());
            de.DetectionTime = DateTime.Now;
            de.IpAddress = action.IpAddress;
            // MakeName issues its own SNMP queries, so this runs before the row is saved.
            de.Name = MakeName(de.IpAddress, action.IsUsb);
            de.IsUsb = action.IsUsb;

            if (this.frmAutomaticDetection != null)
            {
                // The form is updated before Save, so the entry appears even if saving then
                // throws.
                this.frmAutomaticDetection.DetectionListProgress(de);
            }

            de.Save();
        }

        private void action_Started(object sender, ThreadsManager.ActionEventArgs e)
        {

        }

        /// <summary>
        /// Steps the progress bar once for every finished action, whether or not a device was
        /// found.
        /// </summary>
        private void action_Finished(object sender, ThreadsManager.ActionEventArgs e)
        {
            if (this.frmAutomaticDetection != null)
            {
                this.frmAutomaticDetection.DetectionPgbPerformStep();
            }
        }
    }
}
