/*
 * Handles server-to-client messages and builds the client's outgoing batch. ProcessMessage
 * dispatches each incoming message by runtime type to a private handler. Handlers upsert or flag
 * queries, templates and equipment through the shared database, change configuration parameters,
 * or stage an update executable and launch the updater. GetResponseMessages gathers site
 * information, stored query results, detected equipment and log rows into one list.
 * DeleteSentMessages takes such a list back and removes the rows those messages came from.
 * Deletions from the server only set MarkedForDeletion and save, and failures are caught and
 * logged per message or per row so the rest still run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using PrintScout;
using PrintScout.Messaging;
using Guardian.Shared;
using Message = PrintScout.Messaging.Message;

namespace PrintScoutClient.Messaging
{
	internal class ClientMessageProcessor : PrintScout.Messaging.MessageProcessor
	{
		/// <summary>
		/// File name of the staged update executable; the full-update, piece-append and delete
		/// handlers all resolve it under Application.StartupPath, so they act on the same file.
		/// </summary>
		private string PrintScoutClient2 = "PrintScoutClient2.exe";
		
		public ClientMessageProcessor(Guardian.Shared.Database database) : base(database)
		{}

		public override void ProcessMessage(Message message)
		{
			try
			{
				// The first `is` test that matches wins, so a message whose type derives from an
				// earlier-tested type goes to that earlier handler; a message matching no branch
				// is ignored with no log.
				if (message is DeactivateClientMessage)
					ProcessDeactivateClient((DeactivateClientMessage)message);
				else
				if (message is SaveEquipmentMessage)
					ProcessSaveEquipment((SaveEquipmentMessage)message);
				else
				if (message is DeleteEquipmentMessage)
					ProcessDeleteEquipment((DeleteEquipmentMessage)message);
				else
				if (message is SaveTemplateMessage)
					ProcessSaveTemplate((SaveTemplateMessage)message);
				else
				if (message is DeleteTemplateMessage)
					ProcessDeleteTemplate((DeleteTemplateMessage)message);
				else
				if (message is SaveQueryMessage)
					ProcessSaveQuery((SaveQueryMessage)message);
				else
				if (message is SaveHtmlQueryMessage)
					ProcessSaveHtmlQuery((SaveHtmlQueryMessage)message);
				else
				if (message is SaveFormulaQueryMessage)
					ProcessSaveFormulaQuery((SaveFormulaQueryMessage)message);
				else
				if (message is DeleteQueryMessage)
					ProcessDeleteQuery((DeleteQueryMessage)message);
				else
				if (message is SaveConfigurationMessage)
					ProcessSaveConfiguration((SaveConfigurationMessage)message);
				else
				if (message is DeleteConfigurationMessage)
					ProcessDeleteConfiguration((DeleteConfigurationMessage)message);
				else
				if (message is UpdateClientMessage)
					ProcessUpdateClientMessage((UpdateClientMessage)message);
				else
				if(message is UpdateFileDeleteMessage)
					ProcessUpdateFileDeleteMessage((UpdateFileDeleteMessage)message);
				else
				if(message is UpdateFilePieceMessage)
					ProcessUpdateFilePieceMessage((UpdateFilePieceMessage)message);
			}
			catch(Exception ex)
			{
				// Any handler exception is logged with the message's ToString and the exception
				// text and is not rethrown, so the caller never sees the failure.
				string log = "Erro ao processar mensagem \"{0}\": {1}";
				log = string.Format(log, message.ToString(), ex.Message);
				Log.SaveLog(log);
			}
		}
		
		/// <summary>
		/// Order of the returned list: site information first, then query results by ascending id,
		/// then detected equipment and the done marker (only while the detection flag is set), then
		/// logs by ascending id. Nothing is deleted here; a row stays in the database and is read
		/// again on the next call until DeleteSentMessages receives its message.
		/// </summary>
		public List<Message> GetResponseMessages()
		{
			List<Message> messages = new List<Message>();
			// This one token is shared by the query-result and log messages; the equipment and
			// done messages build their own from the same configuration value.
			Token token = new Token(Configurations.Get().Token);
			Tracer.Do("get resp 1");

			try
			{
				messages.Add(MakeSiteInformationMessage());
				Tracer.Do("get resp 2");
			}
			catch(Exception ex)
			{
				string log = "Erro ao produzir mensagem de SiteInformation: {0}";
				log = string.Format(log, ex.Message);
				Log.SaveLog(log);
			}
			
			Tracer.Do("get resp 3");

			// Stays null if the query throws, which makes the loop below skip query results
			// entirely.
			List<Dao> responses = null;
			try
			{
				responses = new QueryResult(database).Get(null, "id ASC");
				Tracer.Do("get resp 4");
			}
			catch(Exception ex)
			{
				string log = "Erro ao retornar QueriesResults: {0}";
				log = string.Format(log, ex.Message);
				Log.SaveLog(log);
			}
			if(responses != null)
			{
				Tracer.Do("get resp 5 " + responses.Count.ToString());
				// Each row has its own try, so a row that fails to cast or copy is logged and
				// skipped while later rows are still sent.
				foreach(Dao daoResponse in responses)
				{
					try
					{
						QueryResult response = (QueryResult)daoResponse;
						QueryResultMessage message = new QueryResultMessage();
						message.CreationDateTime = DateTime.Now;
						message.IdEquipment = response.IdEquipment;
						message.IdQuery = response.IdQuery;
						// The row id travels in the message so DeleteSentMessages can find and
						// delete exactly this row.
						message.IdQueryResult = response.Id;
						message.Notes = response.Notes;
						message.QueryTime = response.CreationDate;
						message.Response = response.Response;
						message.SourceToken = token;
						message.Successfull = response.Successfull;
						messages.Add(message);
					}
					catch(Exception ex)
					{
						string log = "Erro ao produzir mensagem de QueryResult: {0}";
						log = string.Format(log, ex.Message);
						Log.SaveLog(log);
					}
				}
			}
			
			Tracer.Do("get resp 6");
					
			// detecção de equipamentos
			if (Configurations.Get().DetectEquipmentsDone)
			{
				Tracer.Do("get resp 7");
				
				// equipamentos
				List<Dao> detecteds = null;
				try
				{
					// Rows come ordered by detection time. Unlike query results and logs, one try
					// covers the whole block: an exception on any row drops the remaining rows and
					// the done marker from this batch.
					detecteds = new DetectedEquipment(database).Get(null, "detection_time");
				
					foreach(Dao daoDetected in detecteds)
					{
						DetectedEquipment detected = (DetectedEquipment)daoDetected;
						EquipmentDetected2 message = new EquipmentDetected2();
						message.CreationDateTime = DateTime.Now;
						message.DetectionTime = detected.DetectionTime;
						message.IpAddress = detected.IpAddress;
						message.Name = detected.Name;
						message.IsUsb = detected.IsUsb;
						message.OperationToken = "";
						message.SourceToken = new Token(Configurations.Get().Token);
						messages.Add(message);
					}
				
					// mensagem de encerramento da busca
					DetectEquipmentsDone detectEquipmentsDone = new DetectEquipmentsDone();
					detectEquipmentsDone.CreationDateTime = DateTime.Now;
					detectEquipmentsDone.OperationToken = "";
					detectEquipmentsDone.SourceToken = new Token(Configurations.Get().Token);
					detectEquipmentsDone.TimeConsumed = Configurations.Get().DetectEquipmentsTimeConsumed;
					messages.Add(detectEquipmentsDone);
				}
				catch(Exception ex) 
				{		
					string log = "Erro mensagens de equipamento detectado: {0}";
					log = string.Format(log, ex.Message);
					Log.SaveLog(log, LogCodes.Error);
				}
			}


			List<Dao> logs = null;
			Tracer.Do("get resp 8");
			
			try
			{
				// Logs are read last, after all other message kinds are built; a failed read
				// leaves the list null and skips the loop.
				logs = new Log(database).Get(null, "id ASC");
				Tracer.Do("get resp 9");
			}
			catch(Exception ex)
			{
				string log = "Erro ao retornar Logs: {0}";
				log = string.Format(log, ex.Message);
				Log.SaveLog(log);
			}
			if(logs != null)
			{
				Tracer.Do("get resp 10");
				
				foreach(Dao daoLog in logs)
				{
					try
					{
						Log clientLog = (Log)daoLog;
						LogMessage message = new LogMessage();
						// The log row id is carried so DeleteSentMessages can delete the row by
						// GetById.
						message.IdLog = clientLog.Id;
						message.Code = clientLog.Code;
						message.CreationDateTime = DateTime.Now;
						message.LogDateTime = clientLog.CreationDate;
						message.Notes = clientLog.Notes;
						message.SourceToken = token;
						messages.Add(message);
					}
					catch(Exception ex)
					{
						string log = "Erro ao produzir mensagem de Log: {0}";
						log = string.Format(log, ex.Message);
						Log.SaveLog(log);
					}
				}
			}
			
			return messages;
		}
		
		/// <summary>
		/// Matches each sent message back to its source: a log row by IdLog, a query result by
		/// IdQueryResult, a detected equipment row by IP address, and the detection flag for the
		/// done marker. Missing rows are ignored, and each message has its own try so one failure
		/// does not stop the rest.
		/// </summary>
		public void DeleteSentMessages(List<Message> messages)
		{
			
			foreach(Message message in messages)
			{
				try
				{
					// log
					if (message is LogMessage)
					{
						Log log = new Log(database).GetById(((LogMessage)message).IdLog);
						if (log != null)
							log.Delete();
					}
					// site info
					else if (message is SiteInformationMessage) { }
					else
					// query result
					if (message is QueryResultMessage)
					{
						QueryResult queryResult = new QueryResult(database).GetById(((QueryResultMessage)message).IdQueryResult);
						if (queryResult != null)
							queryResult.Delete();
					}
					else
					// equipment detected
					if (message is EquipmentDetected)
					{
						// The equipment message copies no row id, so the row is looked up by
						// IpAddress instead.
						DetectedEquipment detected = new DetectedEquipment(database).GetByIp(((EquipmentDetected)message).IpAddress);
						if (detected != null)
							detected.Delete();
					}
					else
					// detect equipments done
					if (message is DetectEquipmentsDone)
					{
						// Clearing the flag stops GetResponseMessages from sending the equipment
						// batch again until the flag is set once more.
						Configurations.Get().DetectEquipmentsDone = false;
					}
				}
				catch(Exception e)
				{
					string log = "Erro ao excluir mensagem enviada: {0}";
					log = string.Format(log, e.Message);
					Log.SaveLog(log);
				}
			}
		}
		
		/// <summary>
		/// Always returns a SiteInformationMessage3, so ClientVersion is always set and LanIp can
		/// be. System fields are gathered only when GetSystemInformation is on, and the LAN IP only
		/// when SendLanIp is on. Each property has its own try: a failure leaves that property at
		/// its default while the others are still filled.
		/// </summary>
		private SiteInformationMessage MakeSiteInformationMessage()
		{
			string att = "";
			// Only the first failure is kept (name in att, exception here); later failures are
			// discarded by the null checks.
			Exception generalException = null;
			
			Tracer.Do("make site info 1");
			
			ComputerInformation computerInformation = new ComputerInformation();
			
			SiteInformationMessage3 message = new SiteInformationMessage3();
			message.CreationDateTime = DateTime.Now;
			message.SourceToken = new Token(Configurations.Get().Token);
			message.ClientVersion = PrintScoutClientEngine.Version;
			
			if(Configurations.Get().GetSystemInformation)
			{
				try
				{
					message.ComputerName = Environment.MachineName;
				}
				catch(Exception e)
				{
					if(generalException == null)
					{
						att = "ComputerName";
						generalException = e;
					}
				}

				try
				{
					message.DomainName = computerInformation.GetDomainSystemName();
				}
				catch(Exception e)
				{
					if(generalException == null)
					{
						att = "DomainName";
						generalException = e;
					}
				}

				try
				{
					// Integer division by 1024 then a cast to int; for example 5,368,709,120
					// becomes 5,242,880.
					message.FreeDiskSpace = (int)(computerInformation.GetLogicalDiskFreeSpace() / 1024UL);
				}
				catch(Exception e)
				{
					if(generalException == null)
					{
						att = "FreeDiskSpace";
						generalException = e;
					}
				}

				try
				{
					message.HardwareHash = LicenseManager.HardwareHash.Singletone.ToString();
				}
				catch(Exception e)
				{
					if(generalException == null)
					{
						att = "HardwareHash";
						generalException = e;
					}
				}

				try
				{
					message.OperatingSystem = computerInformation.GetOperationSystemName();
				}
				catch(Exception e)
				{
					if(generalException == null)
					{
						att = "OperatingSystem";
						generalException = e;
					}
				}

				try
				{
					// Same reduction as the disk space: divided by 1024 with integer division,
					// then cast to int.
					message.TotalRamMemory = (int)(computerInformation.GetRamMemorySize() / 1024UL);
				}
				catch(Exception e)
				{
					if(generalException == null)
					{
						att = "TotalRamMemory";
						generalException = e;
					}
				}
			}
			if (Configurations.Get().SendLanIp)
			{
				try
				{
					message.LanIp = Utilities.GetMachineIpAddress();
				}
				catch(Exception e)
				{
					if(generalException == null)
					{
						att = "LanIp";
						generalException = e;
					}
				}
			}
			// At most one log entry per call, naming the first property that failed.
			if(generalException != null)
			{
				string log = "Erro ao retornar {0} do computador: {1}";
				log = string.Format(log, att, generalException.Message);
				Log.SaveLog(log);
			}
			Tracer.Do("make site info 10");
			return message;
		}

		/// <summary>
		/// Configuration messages go to the Configurations singleton, not through the database
		/// field.
		/// </summary>
		private void ProcessDeleteConfiguration(PrintScout.Messaging.DeleteConfigurationMessage deleteConfigurationMessage)
		{
			Configurations.Get().DeleteParameter(deleteConfigurationMessage.ParameterName);
		}

		private void ProcessSaveConfiguration(PrintScout.Messaging.SaveConfigurationMessage saveConfigurationMessage)
		{
			Configurations.Get().SetParameterValue(saveConfigurationMessage.ParameterName, saveConfigurationMessage.ParameterValue);
		}
		
		/// <summary>
		/// Soft delete: the row is only flagged and saved, and an unknown id is ignored.
		/// </summary>
		private void ProcessDeleteQuery(DeleteQueryMessage deleteQueryMessage)
		{
			Query q = new Query(database).GetById(deleteQueryMessage.IdQuery);
			if(q != null)
			{
				q.MarkedForDeletion = true;
				q.Save();
			}
		}
		
		/// <summary>
		/// Upsert: loads by id, or creates a new row with the server's id. Saving always clears
		/// MarkedForDeletion, which reactivates a flagged query.
		/// </summary>
		private void ProcessSaveQuery(SaveQueryMessage saveQueryMessage)
		{
			Query q = new Query(database).GetById(saveQueryMessage.IdQuery);
			if(q == null)
			{
				q = new Query(database);
				q.Id = saveQueryMessage.IdQuery;
			}
			q.MarkedForDeletion = false;
			q.Question = saveQueryMessage.Question;
			q.IdTemplate = saveQueryMessage.IdTemplate;
			// A plain SaveQueryMessage resets GeneralCounter to false. DataTypeName is set only by
			// SaveQueryMessage3; otherwise an existing row keeps its current value.
			if (saveQueryMessage is SaveQueryMessage2)
				q.GeneralCounter = ((SaveQueryMessage2)saveQueryMessage).GeneralCounter;
			else
				q.GeneralCounter = false;
			if (saveQueryMessage is SaveQueryMessage3)  q.DataTypeName = ((SaveQueryMessage3)saveQueryMessage).DataTypeName;
			q.Save();
		}

		private void ProcessSaveHtmlQuery(SaveHtmlQueryMessage saveQueryMessage)
		{
			// For HTML queries the server's IdQuery serves as both Id and IdQuery. Question is set
			// to empty, and the query is described by Url, the three initial strings and the final
			// string.
			HtmlQuery hq = (HtmlQuery)new HtmlQuery(database).GetById(saveQueryMessage.IdQuery);
			if(hq == null)
			{
				hq = new HtmlQuery(database);
				hq.Id = saveQueryMessage.IdQuery;
				hq.IdQuery = saveQueryMessage.IdQuery;
			}
			hq.FinalString = saveQueryMessage.FinalString;
			hq.IdQuery = saveQueryMessage.IdQuery;
			hq.IdTemplate = saveQueryMessage.IdTemplate;
			hq.InitialString1 = saveQueryMessage.InitialString1;
			hq.InitialString2 = saveQueryMessage.InitialString2;
			hq.InitialString3 = saveQueryMessage.InitialString3;
			hq.MarkedForDeletion = false;
			hq.Question = "";
			hq.Url = saveQueryMessage.Url;
			// Same versioning as ProcessSaveQuery: a plain message resets GeneralCounter to false,
			// and DataTypeName changes only for version 3.
			if (saveQueryMessage is SaveHtmlQueryMessage2)
				hq.GeneralCounter = ((SaveHtmlQueryMessage2)saveQueryMessage).GeneralCounter;
			else
				hq.GeneralCounter = false;
			if (saveQueryMessage is SaveHtmlQueryMessage3)  hq.DataTypeName = ((SaveHtmlQueryMessage3)saveQueryMessage).DataTypeName;
			hq.Save();
		}
		
		private void ProcessSaveFormulaQuery(SaveFormulaQueryMessage saveQueryMessage)
		{
			// Unlike the other query upserts, every field including GeneralCounter and
			// DataTypeName is copied unconditionally from the message.
			FormulaQuery fq = (FormulaQuery)new FormulaQuery(database).GetById(saveQueryMessage.IdQuery);
			if(fq == null)
			{
				fq = new FormulaQuery(database);
				fq.Id = saveQueryMessage.IdQuery;
				fq.IdQuery = saveQueryMessage.IdQuery;
			}
			fq.DecimalPlaces = saveQueryMessage.DecimalPlaces;
			fq.FillZero = saveQueryMessage.FillZero;
			fq.Formula = saveQueryMessage.Formula;
			fq.Suffix = saveQueryMessage.Suffix;
			fq.IdTemplate = saveQueryMessage.IdTemplate;
			fq.GeneralCounter = saveQueryMessage.GeneralCounter;
			fq.MarkedForDeletion = false;
			fq.DataTypeName = saveQueryMessage.DataTypeName;
			fq.Question = "";
			fq.Save();
		}
		
		private void ProcessDeleteTemplate(DeleteTemplateMessage deleteTemplateMessage)
		{
			Template t = new Template(database).GetById(deleteTemplateMessage.IdTemplate);
			if(t != null)
			{
				t.MarkedForDeletion = true;
				t.Save();
			}
		}
		
		/// <summary>
		/// A template row stores only its id and the deletion flag here, so saving creates or
		/// reactivates it.
		/// </summary>
		private void ProcessSaveTemplate(SaveTemplateMessage saveTemplateMessage)
		{
			Template t = new Template(database).GetById(saveTemplateMessage.IdTemplate);
			if(t == null)
			{
				t = new Template(database);
				t.Id = saveTemplateMessage.IdTemplate;
			}
			t.MarkedForDeletion = false;
			t.Save();
		}
		
		private void ProcessDeleteEquipment(DeleteEquipmentMessage deleteEquipmentMessage)
		{
			Equipment e = new Equipment(database).GetById(deleteEquipmentMessage.IdEquipment);
			if(e != null)
			{
				e.MarkedForDeletion = true;
				e.Save();
			}
		}
		
		/// <summary>
		/// Equipment upsert: reactivates the row, copies IP and template, and sets IsUsb only from
		/// a SaveEquipmentMessage2 (false otherwise).
		/// </summary>
		private void ProcessSaveEquipment(SaveEquipmentMessage saveEquipmentMessage)
		{
			Equipment e = new Equipment(database).GetById(saveEquipmentMessage.IdEquipment);
			if(e == null)
			{
				e = new Equipment(database);
				e.Id = saveEquipmentMessage.IdEquipment;
			}
			e.MarkedForDeletion = false;
			e.IpAddress = saveEquipmentMessage.IpAddress;
			e.IdTemplate = saveEquipmentMessage.IdTemplate;
			if (saveEquipmentMessage is SaveEquipmentMessage2)
				e.IsUsb = ((SaveEquipmentMessage2)saveEquipmentMessage).IsUsb;
			else
				e.IsUsb = false;
			// Template 0 is replaced by 1 and logged as an error; for example, equipment 12
			// arriving with template 0 is saved with template 1.
			if (e.IdTemplate == 0)
			{
				e.IdTemplate = 1;
				string log = "Equipamento {0} com template 0 alterado para 1.";
				log = string.Format(log, e.Id);
				Log.SaveLog(log, LogCodes.Error);
			}
			e.Save();
		}
		
		/// <summary>
		/// Deactivation flags every query, then every template, then every equipment row for
		/// deletion; rows are kept, only marked, and Get(null, null) applies no filter.
		/// </summary>
		private void ProcessDeactivateClient(DeactivateClientMessage deactivateClientMessage)
		{
			List<Dao> queries = new Query(database).Get(null, null);
			foreach(Dao daoQuery in queries)
			{
				((Query)daoQuery).MarkedForDeletion = true;
				((Query)daoQuery).Save();
			}
			
			List<Dao> templates = new Template(database).Get(null, null);
			foreach(Dao daoTemplate in templates)
			{
				((Template)daoTemplate).MarkedForDeletion = true;
				((Template)daoTemplate).Save();
			}
			
			List<Dao> equipments = new Equipment(database).Get(null, null);
			foreach(Dao daoEquipment in equipments)
			{
				((Equipment)daoEquipment).MarkedForDeletion = true;
				((Equipment)daoEquipment).Save();
			}
		}

		/// <summary>
		/// An executable of 1 to 1023 bytes is rejected and nothing else runs. A longer one
		/// overwrites the staged file. An empty one skips the write and leaves whatever the piece
		/// messages appended. The SQL statements then run in order, and finally the updater is
		/// started hidden with "-update".
		/// </summary>
		private void ProcessUpdateClientMessage(UpdateClientMessage updateClientMessage)
		{
			Log.SaveLog("Recebido atualização de versão: " + updateClientMessage.Version, LogCodes.Information);
			
			// Example: 500 bytes is logged and returns; 0 bytes passes on to SQL and the updater;
			// 2048 bytes is written.
			if(updateClientMessage.ExecutableData.Length > 0 && updateClientMessage.ExecutableData.Length < 1024)
			{
				string messageLog = "Erro de atualização. Executável é muito pequeno: {0} bytes.";
				messageLog = string.Format(messageLog, updateClientMessage.ExecutableData.Length.ToString());
				Log.SaveLog(messageLog);
				return;
			}			
			
			if(updateClientMessage.ExecutableData.Length > 0)
			{
				try
				{
					string fullPath = Application.StartupPath + "\\" + PrintScoutClient2;
					File.WriteAllBytes(fullPath, updateClientMessage.ExecutableData);
				}
				catch(Exception e)
				{
					string messageLog = "Erro ao gravar executável de atualização: {0}";
					messageLog = string.Format(messageLog, e.Message);
					Log.SaveLog(messageLog, LogCodes.Error);
					// A failed write returns before any SQL runs or the updater starts.
					return;
				}
			}
			
			// This local shadows the database field and comes from Database.Get().
			Database database = Database.Get();
			// A failing statement is logged and the loop continues with the next one.
			for(int i = 0; i < updateClientMessage.Sqls.Length; i++)
			{
				string sql = updateClientMessage.Sqls[i];
				try
				{
					database.ExecuteSql(sql);
				}
				catch(Exception e)
				{
					string messageLog = "Execução do SQL {0} falhou: {1}";
					// Reported 1-based, so the first statement appears as 1.
					messageLog = string.Format(messageLog, (i + 1).ToString(), e.Message);
					Log.SaveLog(messageLog, LogCodes.Error);
				}
			}


			try
			{
				Process.Start(new ProcessStartInfo{
					              FileName = Application.StartupPath + "\\PrintScoutUpdater.exe",
					              Arguments = "-update",
        					      WindowStyle = ProcessWindowStyle.Hidden
				              });
			}
			catch(Exception e)
			{
				string messageLog = "Erro ao executar atualizador: {0}";
				messageLog = string.Format(messageLog, e.Message);
				Log.SaveLog(messageLog);
			}
		}

		/// <summary>
		/// Appends the piece's bytes to the end of the staged file, creating it if absent. Pieces
		/// therefore have to arrive in order, after a delete message has cleared any earlier file.
		/// On the first write failure it waits 3 seconds and retries once; a second failure falls
		/// to the outer catch and is logged.
		/// </summary>
		private void ProcessUpdateFilePieceMessage(UpdateFilePieceMessage updateFilePieceMessage)
		{
			Log.SaveLog("Recebido pedaço atualização nº " + updateFilePieceMessage.PieceNumber.ToString(), LogCodes.Information);
			string fullpath;
			try
			{	
				fullpath = Application.StartupPath + "\\" + PrintScoutClient2;
	    		FileStream fileStream= null;
	    		try
	    		{
		    		fileStream = new FileStream(fullpath, FileMode.Append);
		    		fileStream.Write(updateFilePieceMessage.Data, 0, updateFilePieceMessage.Data.Length);
	    		}
	    		catch
	    		{
	    			if(fileStream != null)
	    				fileStream.Close();
	    			System.Threading.Thread.Sleep(3000);
		    		fileStream = new FileStream(fullpath, FileMode.Append);
		    		fileStream.Write(updateFilePieceMessage.Data, 0, updateFilePieceMessage.Data.Length);
	    		}
	    		if(fileStream != null)
	    			fileStream.Close();
	    	}
	    	catch(Exception e)
	    	{
	    		Log.SaveLog("Erro ao gravar pedaço arquivo: " + e.Message, LogCodes.Error);
	    	}
		}
		
		private void ProcessUpdateFileDeleteMessage(UpdateFileDeleteMessage updateFileDeleteMessage)
		{
			// Removing the staged file lets the following piece messages build it from empty; an
			// absent file is not treated as an error.
			string fullpath = Application.StartupPath + "\\" + PrintScoutClient2;
			Log.SaveLog("Apagando " + fullpath + "...", LogCodes.Information);
			try
			{	
				if(File.Exists(fullpath))
					File.Delete(fullpath);
	    	}
	    	catch(Exception e)
	    	{
	    		string messageLog = "Erro ao apagar: {0}";
				messageLog = string.Format(messageLog, e.Message);
				Log.SaveLog(messageLog, LogCodes.Error);
	    	}
		}
	}
}
