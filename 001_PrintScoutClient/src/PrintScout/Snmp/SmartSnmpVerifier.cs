/*
 * Answers one SNMP get in one of two ways. Do reads the ForceSnmpWalk setting on every call. When
 * it is set, Do raises UsingSnmpWalk and runs the external snmpwalk program, then turns its text
 * output into the same SnmpQuery shape the library verifier gives. Otherwise Do copies this
 * object's address, port, community, timeout, retry and hex settings onto a new library verifier,
 * asks once, and disposes that verifier. The snmpwalk path maps a timeout message to a Timeout
 * status, empty output to ObjectNotImplemented, and any other failure to an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PrintScoutClient.Snmp;

namespace PrintScout.Snmp
{
    /// <summary>
    /// Asks through the verifier SnmpVerifier.Create makes; while Configurations.ForceSnmpWalk is
    /// set, asks through net-snmp's snmpwalk program instead, raising UsingSnmpWalk first.
    /// </summary>
    internal class SmartSnmpVerifier : SnmpVerifier
    {
        /// <summary>
        /// Handlers run on the calling thread, before the snmpwalk process starts.
        /// </summary>
        public event EventHandler<UsingSnmpWalkEventArgs> UsingSnmpWalk;

        protected virtual void OnUsingSnmpWalk(UsingSnmpWalkEventArgs e)
        {
            // Nothing is raised when no handler is attached.
            if (UsingSnmpWalk != null) UsingSnmpWalk(this, e);
        }

        public override SnmpQuery Do(string objectId)
        {
            // The setting is read again on each call, so a change takes effect at the next get
            // without rebuilding this object.
            if (Configurations.Get().ForceSnmpWalk)
            {
                OnUsingSnmpWalk(new UsingSnmpWalkEventArgs());
                return DoSnmpWalk(objectId);
            }
            // A new verifier is made for each get. Every connection setting is copied across so it
            // asks the same agent in the same way. The finally block disposes it even when Do
            // throws.
            SnmpVerifier verifier = Create();
            try
            {
                verifier.Address = this.Address;
                verifier.Timeout = this.Timeout;
                verifier.ConvertOctetToHex = this.ConvertOctetToHex;
                verifier.RetryCount = this.RetryCount;
                verifier.Comunity = this.Comunity;
                verifier.Port = this.Port;
                return verifier.Do(objectId);
            }
            finally
            {
                verifier.Dispose();
            }
        }

        /// <summary>
        /// The snmpwalk shipped in the snmpwalk folder beside the programs (Windows), else the one
        /// on the PATH.
        /// </summary>
        private static string SnmpWalkProgram()
        {
            // Application.StartupPath is the folder of the running executable.
            string shipped = Path.Combine(Path.Combine(Application.StartupPath, "snmpwalk"), "snmpwalk.exe");
            return File.Exists(shipped) ? shipped : "snmpwalk";
        }

        /// <summary>
        /// Runs "snmpwalk -v 1" on the OID (net-snmp gets the OID itself when it has no subtree)
        /// and reads the first value printed, octet strings in hex (-Ox) so that their bytes come
        /// back as they are.
        /// </summary>
        private SnmpQuery DoSnmpWalk(string objectId)
        {
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = SnmpWalkProgram();
            psi.Arguments = string.Format(CultureInfo.InvariantCulture, "-v 1 -c \"{0}\" -t {1} -r {2} -On -Ox -Oe {3}:{4} {5}",
                this.Comunity, this.Timeout.TotalSeconds, this.RetryCount, this.Address, this.Port, objectId);
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            string output;
            string error;
            using (Process p = Process.Start(psi))
            {
                // stderr is drained asynchronously while stdout is read, so neither pipe can fill
                // up and stall the child process.
                System.Threading.Tasks.Task<string> errorTask = p.StandardError.ReadToEndAsync();
                output = p.StandardOutput.ReadToEnd();
                error = errorTask.Result;
                p.WaitForExit();
                // On a nonzero exit, a "Timeout" message on stderr becomes a Timeout result. Any
                // other error text is thrown with stderr trimmed.
                if (p.ExitCode != 0)
                {
                    if (error.Contains("Timeout"))
                        return new SnmpQuery(SnmpQueryStatus.Timeout, SnmpDataType.Null, null);
                    throw new Exception("snmpwalk: " + error.Trim());
                }
            }

            // "OID = TYPE: value"; long hex values go on over the next lines, which do not start
            // with an OID.
            string value = null;
            // Only the first entry is kept: a second line starting with "." ends the loop. For
            // example, ".1.3.6.1.2.1.1.5.0 = STRING: \"x\"" leaves value as "STRING: \"x\"".
            foreach (string line in output.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.StartsWith("."))
                {
                    if (value != null) break;
                    int i = line.IndexOf(" = ");
                    value = i < 0 ? "" : line.Substring(i + 3);
                }
                else if (value != null)
                    value += " " + line;
            }
            // Nothing printed: the agent has neither the OID nor anything under it.
            if (value == null)
                return new SnmpQuery(SnmpQueryStatus.ObjectNotImplemented, SnmpDataType.Null, null);

            // The type label is the text before the first ": ". For example, "Counter32: 1234"
            // gives type "Counter32" and data "1234", while "NULL" has no separator and gives type
            // "NULL" with empty data.
            int c = value.IndexOf(": ");
            string type = c < 0 ? value.Trim() : value.Substring(0, c);
            string data = c < 0 ? "" : value.Substring(c + 2).Trim();
            switch (type)
            {
                case "INTEGER":
                    // int.Parse throws if the agent's text is not a plain number.
                    return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.Int32, int.Parse(data, CultureInfo.InvariantCulture));
                case "Counter32":
                case "Gauge32":
                case "UInteger32":
                    return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.UInt32, uint.Parse(data, CultureInfo.InvariantCulture));
                case "Timeticks":
                    // "(695) 0:00:06.95"
                    data = data.Substring(1, data.IndexOf(')') - 1);
                    return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.UInt32, uint.Parse(data, CultureInfo.InvariantCulture));
                case "Counter64":
                    return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.UInt64, ulong.Parse(data, CultureInfo.InvariantCulture));
                case "Hex-STRING":
                case "STRING":
                    List<byte> octets = new List<byte>();
                    // A STRING has its quotes trimmed and is encoded with the system default code
                    // page. A Hex-STRING has each space-separated pair parsed as one byte, so "0A
                    // 1B" gives two bytes. With ConvertOctetToHex set, the bytes are printed back
                    // as "0A 1B".
                    if (type == "STRING")
                        octets.AddRange(Encoding.Default.GetBytes(data.Trim('"')));
                    else
                        foreach (string h in data.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                            octets.Add(byte.Parse(h, NumberStyles.HexNumber));
                    // Same text as SnmpVerifierSnmpSharpNet gives.
                    string s = this.ConvertOctetToHex
                        ? BitConverter.ToString(octets.ToArray()).Replace('-', ' ')
                        : Encoding.Default.GetString(octets.ToArray());
                    return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.String, s);
                case "NULL":
                    return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.Null, null);
                default:
                    // Any type label not listed, such as OID, counts as success with no value.
                    return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.Other, null);
            }
        }
    }
}
