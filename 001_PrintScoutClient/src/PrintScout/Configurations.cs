/*
 * Exposes the client's stored settings as typed properties, each read and written as a string
 * under its own key through GetParameterValue and SetParameterValue. Every getter parses the
 * stored text, or the default string passed with it, into the property's type; every setter writes
 * back in the same text form. Mail user names, passwords and addresses pass through the Packer's
 * Encrypt and Decrypt, so only encrypted text is stored under those keys. The two fast-interval
 * counters share a cached flag that stops repeated reads once both reach zero. One shared instance
 * is created on first use of Get.
 */
using System;
using System.Data.SqlServerCe;
using Guardian.Shared;
using PrintScoutClient.Communication;
using PrintScout.Messaging;

namespace PrintScout
{
    /// <summary>
    /// Parsing runs again on every get, so an edited stored value takes effect on the next read,
    /// and an unparsable one throws from the getter (except for the two fast counters, which catch
    /// it).
    /// </summary>
    public class Configurations : PrintScoutClient.ConfigurationsBase
    {
        /// <summary>
        /// Shared instance that Get builds on its first call and returns afterwards.
        /// </summary>
        private static Configurations singletone;
        /// <summary>
        /// Set once both fast counters have been read as zero; while set, both getters return 0
        /// without reading the stored values, and only a setter given a positive value clears it.
        /// </summary>
        private bool fastIntervalsZero; // para ficar gravando as configurações no banco know-how toda hora
        /// <summary>
        /// Copy of LogDebugMessages, read once by the constructor, so its getter never needs to
        /// read the stored value.
        /// </summary>
        private bool logDebugMessages;
        /// <summary>
        /// Used here only for Encrypt and Decrypt on the mail credential and address settings.
        /// </summary>
        private PrintScout.Communication.Packer paker = new PrintScout.Communication.Packer();
        // GENERAL SETTINGS
        public TimeSpan IntervalCollectData   // Intervalo entre inícios de esperas para coletar leituras dos equipamentos
        {
            // Stored in TimeSpan.ToString form and parsed back, e.g. ten minutes is written and
            // read as "00:10:00".
            get { return TimeSpan.Parse(GetParameterValue("IntervalCollectData", "00:10:00")); }
            set { SetParameterValue("IntervalCollectData", value.ToString()); }
        }
        public TimeSpan SnmpTimeout  // Intervalo para a esperar pela resposta do equipamento.
        {
            get { return TimeSpan.Parse(GetParameterValue("SnmpTimeout", "00:00:10")); }
            set { SetParameterValue("SnmpTimeout", value.ToString()); }
        }
        public TimeSpan PingTimeout   // Intervalo para a esperar pela resposta do equipamento
        {
            get { return TimeSpan.Parse(GetParameterValue("PingTimeout", "00:00:01")); }
            set { SetParameterValue("PingTimeout", value.ToString()); }
        }
        public TimeSpan RestartTime      // Horário procurado para reiniciar o servidor.
        {
            // Parsed as a TimeSpan, so the default "01:28:00" gives 1 hour 28 minutes, which the
            // comment above treats as a time of day.
            get { return TimeSpan.Parse(GetParameterValue("RestartTime", "01:28:00")); }
            set { SetParameterValue("RestartTime", value.ToString()); }
        }
        public TimeSpan CommunicationInterval     // O tempo de espera entre duas comunicações com o servidor
        {
            get { return TimeSpan.Parse(GetParameterValue("CommunicationInterval", "00:20:00")); }
            set { SetParameterValue("CommunicationInterval", value.ToString()); }
        }
        public string Token      // Token de acesso que será enviado nas comunicações, relacionado ao site do cliente.
        {
            // An empty string comes back when no token has been stored.
            get { return GetParameterValue("Token", ""); }
            set { SetParameterValue("Token", value); }
        }
        // EMAIL CONFIGURATIONS
        public string DestinationAssemblyName
        {
            // Fixed value, not stored; there is no setter.
            get { return "PrintScoutServer"; }
        }
        public string SmtpServer
        {
            get { return GetParameterValue("SmtpServer", "mail.vendor.example"); }
            set { SetParameterValue("SmtpServer", value); }
        }
        public int SmtpPort
        {
            // Convert.ToInt32 throws on text that is not a whole number, and the exception reaches
            // the caller.
            get { return Convert.ToInt32(GetParameterValue("SmtpPort", "587")); }
            set { SetParameterValue("SmtpPort", Convert.ToString(value)); }
        }
        public bool SmtpRequiresAuthentication
        {
            // Only the exact text "1" reads as true; "0", "true" or anything else reads as false,
            // and the setter writes only "1" or "0".
            get { return GetParameterValue("SmtpRequiresAuthentication", "1") == "1" ? true : false; }
            set { SetParameterValue("SmtpRequiresAuthentication", (value ? "1" : "0")); }
        }
        public string SmtpUserName
        {
            get
            {
                // The plain default is encrypted first, so that Decrypt below receives the same
                // form whether the value comes from storage or from the default.
                string default1 = paker.Encrypt(@"printscoutaccount@vendor.example");
                string encriptedValue = GetParameterValue("SmtpUserName", default1);
                // The stored value is always the encrypted form, so it is decrypted before being
                // returned.
                return paker.Decrypt(encriptedValue);
            }
            set
            {
                // Encrypts before storing, matching the Decrypt in the getter; text written under
                // this key by any other route would still be handed to Decrypt.
                string encriptedValue = paker.Encrypt(value);
                SetParameterValue("SmtpUserName", encriptedValue);
            }
        }
        public string SmtpPassword
        {
            get
            {
                string default1 = paker.Encrypt(@"MAIL_PASSWORD_PLACEHOLDER");
                string encriptedValue = GetParameterValue("SmtpPassword", default1);
                return paker.Decrypt(encriptedValue);
            }
            set
            {
                string encriptedValue = paker.Encrypt(value);
                SetParameterValue("SmtpPassword", encriptedValue);
            }
        }
        public string SmtpEmailFrom
        {
            get
            {
                string default1 = paker.Encrypt(@"printscoutaccount@vendor.example");
                string encriptedValue = GetParameterValue("SmtpEmailFrom", default1);
                return paker.Decrypt(encriptedValue);
            }
            set
            {
                string encriptedValue = paker.Encrypt(value);
                SetParameterValue("SmtpEmailFrom", encriptedValue);
            }
        }
        public string SmtpEmailTo
        {
            get
            {
                string default1 = paker.Encrypt(@"printscoutaccount@vendor.example");
                string encriptedValue = GetParameterValue("SmtpEmailTo", default1);
                return paker.Decrypt(encriptedValue);
            }
            set
            {
                string encriptedValue = paker.Encrypt(value);
                SetParameterValue("SmtpEmailTo", encriptedValue);
            }
        }
        public string PopServer
        {
            get { return GetParameterValue("PopServer", "mail.vendor.example" ); }
            set { SetParameterValue("PopServer", value); }
        }
        public int PopPort
        {
            get { return Convert.ToInt32(GetParameterValue("PopPort", "110")); }
            set { SetParameterValue("PopPort", Convert.ToString(value)); }
        }
        public bool PopRequiresAuthentication
        {
            set { SetParameterValue("PopRequiresAuthentication", (value ? "1" : "0")); }
            get { return GetParameterValue("PopRequiresAuthentication", "1") == "1" ? true : false; }
        }
        public bool LogDebugMessages
        {
            // Returns the cached field, so a value changed in storage by other means is seen only
            // by an instance built afterwards.
            get { return this.logDebugMessages; }
            set
            {
                // Writes storage first and then the field, so if the write throws, the cached
                // value stays as it was.
                SetParameterValue("LogDebugMessages", (value ? "1" : "0"));
                this.logDebugMessages = value;
            }
        }
        public string PopUserName
        {
            get
            {
                string default1 = paker.Encrypt(@"printscoutaccount@vendor.example");
                string encriptedValue = GetParameterValue("PopUserName", default1);
                return paker.Decrypt(encriptedValue);
            }
            set
            {
                string encriptedValue = paker.Encrypt(value);
                SetParameterValue("PopUserName", encriptedValue);
            }
        }
        public string PopPassword
        {
            get
            {
                string default1 = paker.Encrypt(@"MAIL_PASSWORD_PLACEHOLDER");
                string encriptedValue = GetParameterValue("PopPassword", default1);
                return paker.Decrypt(encriptedValue);
            }
            set
            {
                string encriptedValue = paker.Encrypt(value);
                SetParameterValue("PopPassword", encriptedValue);
            }
        }
        /// <summary>
        /// The "Default" settings live under their own keys, separate from PopServer, PopPort and
        /// the rest, so changing one set leaves the other untouched.
        /// </summary>
        public bool PopRequiresAuthenticationDefault
        {
            set { SetParameterValue("PopRequiresAuthenticationDefault", (value ? "1" : "0")); }
            get { return GetParameterValue("PopRequiresAuthenticationDefault", "1") == "1" ? true : false; }
        }
        public string PopServerDefault
        {
            get { return GetParameterValue("PopServerDefault", "mail.vendor.example"); }
            set { SetParameterValue("PopServerDefault", value); }
        }
        public int PopPortDefault
        {
            get { return Convert.ToInt32(GetParameterValue("PopPortDefault", "110")); }
            set { SetParameterValue("PopPortDefault", Convert.ToString(value)); }
        }
        public string PopUserNameDefault
        {
            get
            {
                string default1 = paker.Encrypt(@"printscoutaccount@vendor.example");
                string encriptedValue = GetParameterValue("PopUserNameDefault", default1);
                return paker.Decrypt(encriptedValue);
            }
            set
            {
                string encriptedValue = paker.Encrypt(value);
                SetParameterValue("PopUserNameDefault", encriptedValue);
            }
        }
        public string PopPasswordDefault
        {
            get
            {
                string default1 = paker.Encrypt(@"MAIL_PASSWORD_PLACEHOLDER");
                string encriptedValue = GetParameterValue("PopPasswordDefault", default1);
                return paker.Decrypt(encriptedValue);
            }
            set
            {
                string encriptedValue = paker.Encrypt(value);
                SetParameterValue("PopPasswordDefault", encriptedValue);
            }
        }
        public int SmtpPortDefault
        {
            get { return Convert.ToInt32(GetParameterValue("SmtpPortDefault", "587")); }
            set { SetParameterValue("SmtpPortDefault", Convert.ToString(value)); }
        }
        public string SmtpServerDefault
        {
            get { return GetParameterValue("SmtpServerDefault", "mail.vendor.example"); }
            set { SetParameterValue("SmtpServerDefault", value); }
        }
        public bool SmtpRequiresAuthenticationDefault
        {
            get { return GetParameterValue("SmtpRequiresAuthenticationDefault", "1") == "1" ? true : false; }
            set { SetParameterValue("SmtpRequiresAuthenticationDefault", (value ? "1" : "0")); }
        }
        public string SmtpUserNameDefault
        {
            get
            {
                string default1 = paker.Encrypt(@"printscoutaccount@vendor.example");
                string encriptedValue = GetParameterValue("SmtpUserNameDefault", default1);
                return paker.Decrypt(encriptedValue);
            }
            set
            {
                string encriptedValue = paker.Encrypt(value);
                SetParameterValue("SmtpUserNameDefault", encriptedValue);
            }
        }
        public string SmtpPasswordDefault
        {
            get
            {
                string default1 = paker.Encrypt(@"MAIL_PASSWORD_PLACEHOLDER");
                string encriptedValue = GetParameterValue("SmtpPasswordDefault", default1);
                return paker.Decrypt(encriptedValue);
            }
            set
            {
                string encriptedValue = paker.Encrypt(value);
                SetParameterValue("SmtpPasswordDefault", encriptedValue);
            }
        }
        public string SmtpEmailFromDefault
        {
            get
            {
                string default1 = paker.Encrypt(@"printscoutaccount@vendor.example");
                string encriptedValue = GetParameterValue("SmtpEmailFromDefault", default1);
                return paker.Decrypt(encriptedValue);
            }
            set
            {
                string encriptedValue = paker.Encrypt(value);
                SetParameterValue("SmtpEmailFromDefault", encriptedValue);
            }
        }
        public string SmtpEmailToDefault
        {
            get
            {
                string default1 = paker.Encrypt(@"printscoutaccount@vendor.example");
                string encriptedValue = GetParameterValue("SmtpEmailToDefault", default1);
                return paker.Decrypt(encriptedValue);
            }
            set
            {
                string encriptedValue = paker.Encrypt(value);
                SetParameterValue("SmtpEmailToDefault", encriptedValue);
            }
        }
        /// <summary>
        /// Only the flag is stored here; this class never switches between the default and custom
        /// mail settings on its own.
        /// </summary>
        public bool UsingPopDefaultConfigurations
        {
            get { return GetParameterValue("UsingPopDefaultConfigurations", "1") == "1" ? true : false; }
            set { SetParameterValue("UsingPopDefaultConfigurations", (value ? "1" : "0")); }
        }
        public bool UsingSmtpDefaultConfigurations
        {
            get { return GetParameterValue("UsingSmtpDefaultConfigurations", "1") == "1" ? true : false; }
            set { SetParameterValue("UsingSmtpDefaultConfigurations", (value ? "1" : "0")); }
        }
        public int MaxPackSize
        {
            // Default is 1024 * 1024, i.e. 1048576, written out as a decimal string.
            get { return Convert.ToInt32(GetParameterValue("MaxPackSize", (1024 * 1024).ToString())); }
            set { SetParameterValue("MaxPackSize", value.ToString()); }
        }
        public byte EstimatedCompressionLevel
        {
            // Convert.ToByte accepts only 0 to 255; a larger or negative stored value throws
            // OverflowException.
            get { return Convert.ToByte(GetParameterValue("EstimatedCompressionLevel", "70")); }
            set { SetParameterValue("EstimatedCompressionLevel", value.ToString()); }
        }
        public bool Virgin
        {
            // Reads as true until "0" has been written, since the default is "1".
            get { return GetParameterValue("Virgin", "1") == "1" ? true : false; }
            set { SetParameterValue("Virgin", (value ? "1" : "0")); }
        }
        public int MemoryMessageLimit
        {
            // Default is 100000, parsed with Convert.ToInt32 like the other numeric settings.
            get { return Convert.ToInt32(GetParameterValue("MemoryMessageLimit", "100000")); }
            set { SetParameterValue("MemoryMessageLimit", value.ToString()); }
        }
        /** Configurações relacionadas ao webservice.
         * */
        public string WebServiceUrl
        {
            get { return GetParameterValue("WebServiceUrl", "http://printscout.vendor.example/pswebservice"); }
            set { SetParameterValue("WebServiceUrl", value); }
        }
        public string WebServiceUser
        {
            get { return GetParameterValue("WebServiceUser", "pswebservice"); }
            set { SetParameterValue("WebServiceUser", value); }
        }
        public string WebServicePassword
        {
            // Stored and returned as plain text, without the Packer step used by the mail
            // credentials.
            get { return GetParameterValue("WebServicePassword", "WEBSERVICE_PASSWORD_PLACEHOLDER"); }
            set { SetParameterValue("WebServicePassword", value); }
        }
        public bool WebServiceProxyAuto
        {
            get { return GetParameterValue("WebServiceProxyAuto", "1") == "1" ? true : false; }
            set { SetParameterValue("WebServiceProxyAuto", (value ? "1" : "0")); }
        }
        public bool WebServiceProxyUse
        {
            // Off by default, while WebServiceProxyAuto defaults to on.
            get { return GetParameterValue("WebServiceProxyUse", "0") == "1" ? true : false; }
            set { SetParameterValue("WebServiceProxyUse", (value ? "1" : "0")); }
        }
        public string WebServiceProxyAddress
        {
            get { return GetParameterValue("WebServiceProxyAddress", ""); }
            set { SetParameterValue("WebServiceProxyAddress", value); }
        }
        public int WebServiceProxyPort
        {
            // Port kept as a number, defaulting to 8080; address, user and password beside it
            // default to empty strings.
            get { return Convert.ToInt32(GetParameterValue("WebServiceProxyPort", "8080")); }
            set { SetParameterValue("WebServiceProxyPort", value.ToString()); }
        }
        public string WebServiceProxyUser
        {
            get { return GetParameterValue("WebServiceProxyUser", ""); }
            set { SetParameterValue("WebServiceProxyUser", value); }
        }
        public string WebServiceProxyPassword
        {
            get { return GetParameterValue("WebServiceProxyPassword", ""); }
            set { SetParameterValue("WebServiceProxyPassword", value); }
        }
        /** Configurações relacionadas a página html de envio do chamado.
         * */
        public bool HtmlProxyAuto
        {
            get { return GetParameterValue("HtmlProxyAuto", "1") == "1" ? true : false; }
            set { SetParameterValue("HtmlProxyAuto", (value ? "1" : "0")); }
        }
        public bool HtmlProxyUse
        {
            get { return GetParameterValue("HtmlProxyUse", "0") == "1" ? true : false; }
            set { SetParameterValue("HtmlProxyUse", (value ? "1" : "0")); }
        }
        public string HtmlProxyAddress
        {
            get { return GetParameterValue("HtmlProxyAddress", ""); }
            set { SetParameterValue("HtmlProxyAddress", value); }
        }
        public int HtmlProxyPort
        {
            get { return Convert.ToInt32(GetParameterValue("HtmlProxyPort", "8080")); }
            set { SetParameterValue("HtmlProxyPort", value.ToString()); }
        }
        public string HtmlProxyUser
        {
            get { return GetParameterValue("HtmlProxyUser", ""); }
            set { SetParameterValue("HtmlProxyUser", value); }
        }
        public string HtmlProxyPassword
        {
            get { return GetParameterValue("HtmlProxyPassword", ""); }
            set { SetParameterValue("HtmlProxyPassword", value); }
        }
        /** Configurações relacionadas ao processo de envio e recebimento de dados, que pode ser por e-mail (apenas envio) ou webservice.
         * */
        public PrintScout.Communication.CommunicationMethod CommunicationMethod
        {
            // Enum.Parse ignores case, so "email" also yields the EMail member; a name that is no
            // member throws ArgumentException. The setter stores the member name.
            get { return (PrintScout.Communication.CommunicationMethod)Enum.Parse(typeof(PrintScout.Communication.CommunicationMethod), GetParameterValue("CommunicationMethod", "EMail"), true); }
            set { SetParameterValue("CommunicationMethod", value.ToString()); }
        }
        /** Configurações relacionadas ao serviço.
         * */
        public int MaxStopServiceSeconds
        {
            // Whole seconds, parsed with Convert.ToInt32; default 5.
            get { return Convert.ToInt32(GetParameterValue("MaxStopServiceSeconds", "5")); }
            set { SetParameterValue("MaxStopServiceSeconds", value.ToString()); }
        }
        /** Configurações relacionada a detecção de equipamentos.
         * */
        public int DetectEquipmentsThreads
        {
            // Default 20, stored as a decimal string.
            get { return Convert.ToInt32(GetParameterValue("DetectEquipmentsThreads", "20")); }
            set { SetParameterValue("DetectEquipmentsThreads", value.ToString()); }
        }
        public bool DetectEquipmentsDone
        {
            // Both detection flags default to "0", so they read false until set.
            get { return GetParameterValue("DetectEquipmentsDone", "0") == "1" ? true : false; }
            set { SetParameterValue("DetectEquipmentsDone", (value ? "1" : "0")); }
        }
        public bool DetectEquipmentsPending
        {
            get { return GetParameterValue("DetectEquipmentsPending", "0") == "1" ? true : false; }
            set { SetParameterValue("DetectEquipmentsPending", (value ? "1" : "0")); }
        }
        public string DetectEquipmentsInitialIp
        {
            get { return GetParameterValue("DetectEquipmentsInitialIp", ""); }
            set { SetParameterValue("DetectEquipmentsInitialIp", value); }
        }
        public string DetectEquipmentsFinalIp
        {
            get { return GetParameterValue("DetectEquipmentsFinalIp", ""); }
            set { SetParameterValue("DetectEquipmentsFinalIp", value); }
        }
        public string DetectEquipmentsToken
        {
            get { return GetParameterValue("DetectEquipmentsToken", ""); }
            set { SetParameterValue("DetectEquipmentsToken", value); }
        }
        public string DetectEquipmentsOid
        {
            get { return GetParameterValue("DetectEquipmentsOid", ""); }
            set { SetParameterValue("DetectEquipmentsOid", value); }
        }
        public string DetectEquipmentsOid2
        {
            // Only this OID setting has a non-empty default; DetectEquipmentsOid defaults to an
            // empty string.
            get { return GetParameterValue("DetectEquipmentsOid2", "1.3.6.1.2.1.43.10.2.1.4.0.1"); }
            set { SetParameterValue("DetectEquipmentsOid2", value); }
        }
        public DateTime DetectEquipmentsStartTime
        {
            // DateTime.Parse reads the stored text back; it throws if the text cannot be read as a
            // date and time.
            get { return DateTime.Parse(GetParameterValue("DetectEquipmentsStartTime", "")); }
            // Written year first with a 24-hour clock and seconds, so the text reads back without
            // AM/PM ambiguity.
            set { SetParameterValue("DetectEquipmentsStartTime", value.ToString("yyyy/MM/dd HH:mm:ss")); }
        }
        public TimeSpan DetectEquipmentsTimeout
        {
            // Default "12:00:00" parses to 12 hours.
            get { return TimeSpan.Parse(GetParameterValue("DetectEquipmentsTimeout", "12:00:00")); }
            set { SetParameterValue("DetectEquipmentsTimeout", value.ToString()); }
        }
        public string PsUsbPort
        {
            // Kept and returned as a string, not parsed as a number like the other ports.
            get { return GetParameterValue("PsUsbPort", "8082"); }
            set { SetParameterValue("PsUsbPort", value); }
        }
        public TimeSpan DetectEquipmentsTimeConsumed
        {
            // Default "00:00:00" parses to TimeSpan.Zero.
            get { return TimeSpan.Parse(GetParameterValue("DetectEquipmentsTimeConsumed", "00:00:00")); }
            set { SetParameterValue("DetectEquipmentsTimeConsumed", value.ToString()); }
        }
        public string AutomaticNameModelOid
        {
            get { return GetParameterValue("AutomaticNameModelOid", "1.3.6.1.2.1.25.3.2.1.3.1"); }
            set { SetParameterValue("AutomaticNameModelOid", value); }
        }
        public string AutomaticNameSerialOid
        {
            get { return GetParameterValue("AutomaticNameSerialOid", "1.3.6.1.2.1.43.5.1.1.17.1"); }
            set { SetParameterValue("AutomaticNameSerialOid", value); }
        }
        public string SchemaVersion
        {
            get { return GetParameterValue("SchemaVersion", "1.0.0"); }
            set { SetParameterValue("SchemaVersion", value); }
        }
        public bool PingIfSnmpFail
        {
            get { return GetParameterValue("PingIfSnmpFail", "1") == "1" ? true : false; }
            set { SetParameterValue("PingIfSnmpFail", (value ? "1" : "0")); }
        }
        /// <summary>
        /// Obtém ou modifica a opção que indica se o programa deve ou não esperar pelo intervalo de comunicação depois da coleta de leituras.
        /// </summary>
        public bool TransmitAfterCollecting
        {
            get { return GetParameterValue("TransmitAfterCollecting", "0") == "1" ? true : false; }
            set { SetParameterValue("TransmitAfterCollecting", (value ? "1" : "0")); }
        }
        /// <summary>
        /// Obtém ou modifica a quantidade de intervalos de comunicação curtos que restam para serem executados
        /// </summary>
        public int FastCommunicationsRemaining
        {
            get
            {
                try
                {
                    // Short-circuits to 0 without touching storage once both counters have been
                    // seen at zero.
                    if (this.fastIntervalsZero)
                    {
                        return 0;
                    }
                    // With nothing stored, the default gives 15.
                    int value = Convert.ToInt32(GetParameterValue("FastCommunicationsRemaining", "15"));
                    // esse código abaixo é para evitar que o serviço fique troncando o banco para gravar as configurações o tempo todo
                    if (value == 0 && GetParameterValue("FastCollectsRemaining", "15") == "0")
                    {
                        // Reached only when this counter and FastCollectsRemaining are both
                        // exactly "0", e.g. stored values 0 and 0 set the flag, while 0 and 3
                        // return 0 and leave it clear.
                        this.fastIntervalsZero = true;
                        return 0;
                    }
                    return value;
                }
                catch
                {
                    // Any failure, such as stored text that is not a number, rewrites the counter
                    // as 0 through the setter and reports 0.
                    this.FastCommunicationsRemaining = 0;
                    return 0;
                }
            }
            set
            {
                // Only a positive value clears the flag, so both getters read storage again;
                // writing 0 leaves the flag as it is.
                if (value > 0)
                {
                    this.fastIntervalsZero = false;
                }
                // Written for any value, including a negative one, which the getter then returns
                // as read.
                SetParameterValue("FastCommunicationsRemaining", value.ToString());
            }
        }
        /// <summary>
        /// Obtém ou modifica a quantidade de intervalos de coleta curtos que restam para serem executados
        /// </summary>
        public int FastCollectsRemaining
        {
            get
            {
                try
                {
                    if (this.fastIntervalsZero)
                    {
                        return 0;
                    }
                    int value = Convert.ToInt32(GetParameterValue("FastCollectsRemaining", "15"));
                    // esse código abaixo é para evitar que o serviço fique troncando o banco para gravar as configurações o tempo todo
                    if (value == 0 && GetParameterValue("FastCommunicationsRemaining", "15") == "0")
                    {
                        this.fastIntervalsZero = true;
                        return 0;
                    }
                    return value;
                }
                catch
                {
                    // As with FastCommunicationsRemaining, an unreadable value is replaced by 0
                    // through the setter, which does write 0 because it is not negative.
                    this.FastCollectsRemaining = 0;
                    return 0;
                }
            }
            set
            {
                if (value > 0)
                {
                    this.fastIntervalsZero = false;
                }
                // A negative value is dropped with no write, so the stored count stays as it was;
                // unlike FastCommunicationsRemaining, this counter never stores a negative number.
                if (value < 0)
                {
                    return;
                }
                SetParameterValue("FastCollectsRemaining", value.ToString());
            }
        }
        public TimeSpan FastInterval
        {
            // Default "00:04:00" gives 4 minutes.
            get { return TimeSpan.Parse(GetParameterValue("FastInterval", "00:04:00")); }
            set { SetParameterValue("FastInterval", value.ToString()); }
        }
        public bool GetSystemInformation
        {
            // Always false and never stored; there is no setter.
            get { return false; }
        }
        public bool SendLanIp
        {
            get { return false; }
        }
        public bool CompensateWindowsClockVariation
        {
            // Uses bool.ToString text ("True"/"False") instead of "1"/"0"; Convert.ToBoolean
            // ignores case for those words but throws on "1" or any other text.
            get { return Convert.ToBoolean(GetParameterValue("CompensateWindowsClockVariation", bool.TrueString)); }
            set { SetParameterValue("CompensateWindowsClockVariation", value.ToString()); }
        }
        public bool CompensateServerClockVariation
        {
            get { return Convert.ToBoolean(GetParameterValue("CompensateServerClockVariation", bool.TrueString)); }
            set { SetParameterValue("CompensateServerClockVariation", value.ToString()); }
        }
        public bool ForceCollect
        {
            // Same "True"/"False" encoding as the clock settings, defaulting to false.
            get { return Convert.ToBoolean(GetParameterValue("ForceCollect", bool.FalseString)); }
            set { SetParameterValue("ForceCollect", value.ToString()); }
        }
        public bool ForceSnmpWalk
        {
            // Uses the "1"/"0" encoding, unlike ForceCollect just above, so the two cannot share
            // stored text.
            get { return GetParameterValue("ForceSnmpWalk", "0") == "1" ? true : false; }
            set { SetParameterValue("ForceSnmpWalk", (value ? "1" : "0")); }
        }
        public bool Trace
        {
            get
            {
                // Always false and not stored.
                return false;
            }
        }
        /// <summary>
        /// The database is passed to the base class, which the GetParameterValue call below then
        /// reads from.
        /// </summary>
        public Configurations(Database database)
            : base(database)
        {
            // The only stored read of LogDebugMessages; afterwards only its setter updates the
            // cached field.
            this.logDebugMessages = GetParameterValue("LogDebugMessages", "0") == "1" ? true : false;
        }

        public static Configurations Get()
        {
            // Built from Database.Get(), which by default opens the database file next to the
            // application's startup path.
            if (singletone == null)
            {
                singletone = new Configurations(Database.Get());
            }
            return singletone;
        }
    }
}
