/*
 * Runs SNMP GET queries through the Windows WinSNMP library (Wsnmp32.dll), with three helper
 * exports from PrintScoutUtil.dll that read numeric values. Do sends one GET with SendGetMessage
 * and blocks on a ManualResetEvent. The static callback SnmpAPIAsync sets that event when the
 * library signals the session. Do then calls SnmpAPISync, which receives the reply and turns it
 * into LastQuery through SmiValueToSnmpQuery. All instances share a lock, a registry keyed by hash
 * code and a live count: the first instance starts the library, and the disposal that brings the
 * count to zero cleans it up.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace PrintScoutClient.Snmp
{
    /// <summary>
    /// Overrides Do and Dispose of SnmpVerifier and reads the settings Address, Comunity, Port,
    /// Timeout, RetryCount and ConvertOctetToHex when it builds a request or decodes a reply.
    /// </summary>
    internal class WinAPISnmpVerifier : SnmpVerifier
    {
        /// <summary>
        /// ASN.1 class and form bits, OR-ed with a tag number to build the PDU and syntax codes
        /// below; for example context 0x80 plus constructed 0x20 plus 0 gives 0xA0 for a GET PDU.
        /// </summary>
        const UInt32 ASN_UNIVERSAL = 0x00;
        const UInt32 ASN_APPLICATION = 0x40;
        const UInt32 ASN_CONTEXT = 0x80;
        const UInt32 ASN_PRIVATE = 0xC0;
        const UInt32 ASN_PRIMITIVE = 0x00;
        const UInt32 ASN_CONSTRUCTOR = 0x20;
        /// <summary>
        /// Set at the end of Dispose(bool) so a second call, or the finalizer after an explicit
        /// Dispose, returns at once.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Kept in a field so the delegate stays reachable as long as the instance does, because
        /// the native session keeps the function pointer it was given in SnmpCreateSession.
        /// </summary>
        private SNMPAPI_CALLBACK callback;
        /// <summary>
        /// Unmanaged 4-byte block holding this instance's hash code; the library hands it back to
        /// SnmpAPIAsync as lpClientData. It is allocated in SnmpCreateSession and freed in Dispose.
        /// </summary>
        private IntPtr clientData;
        /// <summary>
        /// WinSNMP session handle used for every request and for SnmpGetLastError; zero until
        /// SnmpCreateSession succeeds, and closed in Dispose.
        /// </summary>
        private IntPtr session;
        /// <summary>
        /// Session handle copied by the callback for SnmpAPISync to use on the waiting thread.
        /// </summary>
        private IntPtr asyncSession;
        /// <summary>
        /// Notification code copied by the callback; SnmpAPISync treats 0 as a message ready to
        /// read.
        /// </summary>
        private ushort asyncWParam;
        /// <summary>
        /// Second notification value copied by the callback and passed on to SnmpAPISync.
        /// </summary>
        private ushort asyncLParam;
        /// <summary>
        /// Links the callback thread to Do: reset before each send, set by SnmpAPIAsync, waited on
        /// with a timeout in Do.
        /// </summary>
        private System.Threading.ManualResetEvent callbackWait;
        /// <summary>
        /// Reply decoded by SnmpAPISync, returned by Do.
        /// </summary>
        private SnmpQuery LastQuery;

        #region Enumerations
        /// <summary>
        /// Error-status values found in a received PDU; SnmpAPISync acts on NOERROR and NOSUCHNAME
        /// and treats every other value as a generic error.
        /// </summary>
        private enum SNMP_ERROR : int
        {
            SNMP_ERROR_NOERROR = 0,
            SNMP_ERROR_TOOBIG = 1,
            SNMP_ERROR_NOSUCHNAME = 2,
            SNMP_ERROR_BADVALUE = 3,
            SNMP_ERROR_READONLY = 4,
            SNMP_ERROR_GENERR = 5,
            SNMP_ERROR_NOACCESS = 6,
            SNMP_ERROR_WRONGTYPE = 7,
            SNMP_ERROR_WRONGLENGTH = 8,
            SNMP_ERROR_WRONGENCODING = 9,
            SNMP_ERROR_WRONGVALUE = 10,
            SNMP_ERROR_NOCREATION = 11,
            SNMP_ERROR_INCONSISTENTVALUE = 12,
            SNMP_ERROR_RESOURCEUNAVAILABLE = 13,
            SNMP_ERROR_COMMITFAILED = 14,
            SNMP_ERROR_UNDOFAILED = 15,
            SNMP_ERROR_AUTHORIZATIONERROR = 16,
            SNMP_ERROR_NOTWRITABLE = 17,
            SNMP_ERROR_INCONSISTENTNAME = 18
        }

        /// <summary>
        /// PDU type codes built from the ASN bits, so they run from 0xA0 for GET to 0xA7 for TRAP;
        /// only SNMP_PDU_GET is sent here.
        /// </summary>
        private enum SNMP_PDU : int
        {
            SNMP_PDU_GET = (int)(ASN_CONTEXT | ASN_CONSTRUCTOR | 0),
            SNMP_PDU_GETNEXT = (int)(ASN_CONTEXT | ASN_CONSTRUCTOR | 1),
            SNMP_PDU_RESPONSE = (int)(ASN_CONTEXT | ASN_CONSTRUCTOR | 2),
            SNMP_PDU_SET = (int)(ASN_CONTEXT | ASN_CONSTRUCTOR | 3),
            SNMP_PDU_V1TRAP = (int)(ASN_CONTEXT | ASN_CONSTRUCTOR | 4),
            SNMP_PDU_GETBULK = (int)(ASN_CONTEXT | ASN_CONSTRUCTOR | 5),
            SNMP_PDU_INFORM = (int)(ASN_CONTEXT | ASN_CONSTRUCTOR | 6),
            SNMP_PDU_TRAP = (int)(ASN_CONTEXT | ASN_CONSTRUCTOR | 7)
        }

        /// <summary>
        /// Syntax tags that a received value can carry. INT and INT32 share 0x02, and GAUGE32 and
        /// UNSIGNED32 share 0x42, so a decoded value cannot tell either pair apart. The application
        /// types start at 0x40 (IPADDR) and the exception markers at 0x80 (NOSUCHOBJECT).
        /// </summary>
        private enum SNMP_SYNTAX : uint
        {
            SNMP_SYNTAX_SEQUENCE = ASN_UNIVERSAL | ASN_CONSTRUCTOR | 0x10,
            SNMP_SYNTAX_INT = ASN_UNIVERSAL | ASN_PRIMITIVE | 2,
            SNMP_SYNTAX_BITS = ASN_UNIVERSAL | ASN_PRIMITIVE | 3,
            SNMP_SYNTAX_OCTETS = ASN_UNIVERSAL | ASN_PRIMITIVE | 4,
            SNMP_SYNTAX_NULL = ASN_UNIVERSAL | ASN_PRIMITIVE | 5,
            SNMP_SYNTAX_OID = ASN_UNIVERSAL | ASN_PRIMITIVE | 6,
            SNMP_SYNTAX_INT32 = ASN_UNIVERSAL | ASN_PRIMITIVE | 2,
            SNMP_SYNTAX_IPADDR = ASN_APPLICATION | ASN_PRIMITIVE | 0,
            SNMP_SYNTAX_CNTR32 = ASN_APPLICATION | ASN_PRIMITIVE | 1,
            SNMP_SYNTAX_GAUGE32 = ASN_APPLICATION | ASN_PRIMITIVE | 2,
            SNMP_SYNTAX_TIMETICKS = ASN_APPLICATION | ASN_PRIMITIVE | 3,
            SNMP_SYNTAX_OPAQUE = ASN_APPLICATION | ASN_PRIMITIVE | 4,
            SNMP_SYNTAX_NSAPADDR = ASN_APPLICATION | ASN_PRIMITIVE | 5,
            SNMP_SYNTAX_CNTR64 = ASN_APPLICATION | ASN_PRIMITIVE | 6,
            SNMP_SYNTAX_UINT32 = ASN_APPLICATION | ASN_PRIMITIVE | 7,
            SNMP_SYNTAX_UNSIGNED32 = ASN_APPLICATION | ASN_PRIMITIVE | 2,
            SNMP_SYNTAX_NOSUCHOBJECT = ASN_CONTEXT | ASN_PRIMITIVE | 0,
            SNMP_SYNTAX_NOSUCHINSTANCE = ASN_CONTEXT | ASN_PRIMITIVE | 1,
            SNMP_SYNTAX_ENDOFMIBVIEW = ASN_CONTEXT | ASN_PRIMITIVE | 2
        }

        /// <summary>
        /// WinSNMP status codes. FAILURE is 0 and SUCCESS is 1, which is why some calls are checked
        /// against one and some against the other. Values from 99 up are transport errors, and
        /// SnmpAPISync matches wParam against TL_TIMEOUT (108).
        /// </summary>
        private enum SNMPAPI_STATUS : uint
        {
            SNMPAPI_FAILURE = 0,
            SNMPAPI_SUCCESS = 1,
            SNMPAPI_ALLOC_ERROR = 2,
            SNMPAPI_CONTEXT_INVALID = 3,
            SNMPAPI_CONTEXT_UNKNOWN = 4,
            SNMPAPI_ENTITY_INVALID = 5,
            SNMPAPI_ENTITY_UNKNOWN = 6,
            SNMPAPI_INDEX_INVALID = 7,
            SNMPAPI_NOOP = 8,
            SNMPAPI_OID_INVALID = 9,
            SNMPAPI_OPERATION_INVALID = 10,
            SNMPAPI_OUTPUT_TRUNCATED = 11,
            SNMPAPI_PDU_INVALID = 12,
            SNMPAPI_SESSION_INVALID = 13,
            SNMPAPI_SYNTAX_INVALID = 14,
            SNMPAPI_VBL_INVALID = 15,
            SNMPAPI_MODE_INVALID = 16,
            SNMPAPI_SIZE_INVALID = 17,
            SNMPAPI_NOT_INITIALIZED = 18,
            SNMPAPI_MESSAGE_INVALID = 19,
            SNMPAPI_HWND_INVALID = 20,
            SNMPAPI_OTHER_ERROR = 99,
            SNMPAPI_TL_NOT_INITIALIZED = 100,
            SNMPAPI_TL_NOT_SUPPORTED = 101,
            SNMPAPI_TL_NOT_AVAILABLE = 102,
            SNMPAPI_TL_RESOURCE_ERROR = 103,
            SNMPAPI_TL_UNDELIVERABLE = 104,
            SNMPAPI_TL_SRC_INVALID = 105,
            SNMPAPI_TL_INVALID_PARAM = 106,
            SNMPAPI_TL_IN_USE = 107,
            SNMPAPI_TL_TIMEOUT = 108,
            SNMPAPI_TL_PDU_TOO_BIG = 109,
            SNMPAPI_TL_OTHER = 199
        }
        #endregion

        #region Structures

        /// <summary>
        /// Length and pointer pair in the native layout. It carries the community string passed to
        /// SnmpStrToContext and also serves as the payload slot of smiVALUE.
        /// </summary>
        private struct smiOCTETS
        {
            public uint len;
            public IntPtr ptr;
        }

        /// <summary>
        /// Native OID descriptor: a count of components and a pointer to them, filled by
        /// SnmpStrToOid or SnmpGetVb and released through SnmpFreeDescriptor.
        /// </summary>
        private struct smiOID
        {
            public uint len;
            public IntPtr ptr;
        }

        /// <summary>
        /// Syntax tag plus a payload declared as smiOCTETS; numeric payloads are read through the
        /// GetSmiValue imports rather than in managed code.
        /// </summary>
        private struct smiVALUE
        {
            public SNMP_SYNTAX syntax;
            public smiOCTETS value;
        }
        #endregion

        #region Delegates
        /// <summary>
        /// Callback signature that WinSNMP calls for a session created without a window;
        /// SnmpAPIAsync matches it and returns a status to the library.
        /// </summary>
        private delegate SNMPAPI_STATUS SNMPAPI_CALLBACK(
            IntPtr hSession,
            IntPtr hWnd,
            uint wMsg,
            ushort wParam,
            ushort lParam,
            IntPtr lpClientData);
        #endregion

        #region DllImports

        /// <summary>
        /// PrintScoutUtil.dll export that takes the whole smiVALUE by reference and returns its
        /// payload as a signed 32-bit number; used for INT and INT32.
        /// </summary>
        [DllImport("PrintScoutUtil.dll",
            EntryPoint = "GetSmiValueInt32",
            SetLastError = true)]
        private static extern int GetSmiValueInt32(
            ref smiVALUE value);

        /// <summary>
        /// Same pattern returning an unsigned 32-bit number; used for counters, gauges, timeticks
        /// and UINT32.
        /// </summary>
        [DllImport("PrintScoutUtil.dll",
            EntryPoint = "GetSmiValueUInt32",
            SetLastError = true)]
        private static extern uint GetSmiValueUInt32(
            ref smiVALUE value);

        /// <summary>
        /// Same pattern returning an unsigned 64-bit number; used only for CNTR64.
        /// </summary>
        [DllImport("PrintScoutUtil.dll",
            EntryPoint = "GetSmiValueUInt64",
            SetLastError = true)]
        private static extern ulong GetSmiValueUInt64(
            ref smiVALUE value);

        /// <summary>
        /// Inicializa el SNMP
        /// </summary>
        /// <param name="nMajorVersion"></param>
        /// <param name="nMinorVersion"></param>
        /// <param name="nLevel"></param>
        /// <param name="nTranslateMode"></param>
        /// <param name="nRetransmitMode"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpStartup",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern SNMPAPI_STATUS SnmpStartup(
            ref uint nMajorVersion,
            ref uint nMinorVersion,
            ref uint nLevel,
            ref uint nTranslateMode,
            ref uint nRetransmitMode);

        /// <summary>
        /// Retorna el último error ocurrido
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpGetLastError",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern SNMPAPI_STATUS SnmpGetLastError(
            IntPtr session);

        /// <summary>
        /// Elimina la instancia de Wsnmp32.dll
        /// </summary>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpCleanup",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern SNMPAPI_STATUS SnmpCleanup();

        /// <summary>
        /// Crea una nueva sesión SNMP
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="wMsg"></param>
        /// <param name="fCallback"></param>
        /// <param name="lpClientData"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpCreateSession",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern IntPtr SnmpCreateSession(
            IntPtr hWnd,
            uint wMsg,
            SNMPAPI_CALLBACK fCallback,
            IntPtr lpClientData);

        /// <summary>
        /// Cierra la sesión SNMP
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpClose",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern SNMPAPI_STATUS SnmpClose(
            IntPtr session);

        /// <summary>
        /// Crea una variable link
        /// </summary>
        /// <param name="session"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpCreateVbl",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern IntPtr SnmpCreateVbl(
            IntPtr session,
            ref smiOID name,
            ref smiVALUE value);

        /// <summary>
        /// Elimina una VarBindList creada con <see cref="SnmpCreateVbl"/>
        /// </summary>
        /// <param name="vbl"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpFreeVbl",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern SNMPAPI_STATUS SnmpFreeVbl(
            IntPtr vbl);

        /// <summary>
        /// Convierte una cadena ANSI a un OID SNMP
        /// </summary>
        /// <param name="string"></param>
        /// <param name="dstOID"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpStrToOid",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern SNMPAPI_STATUS SnmpStrToOid(
            string @string,
            ref smiOID dstOID);

        /// <summary>
        /// Crea un nuevo PDU
        /// </summary>
        /// <param name="session"></param>
        /// <param name="PDU_type"></param>
        /// <param name="request_id"></param>
        /// <param name="error_status"></param>
        /// <param name="error_index"></param>
        /// <param name="varbindlist"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpCreatePdu",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern IntPtr SnmpCreatePdu(
            IntPtr session,
            SNMP_PDU PDU_type,
            int request_id,
            int error_status,
            int error_index,
            IntPtr varbindlist);

        /// <summary>
        /// Elimina un PDU creado con <see cref="SnmpCreatePdu"/>
        /// </summary>
        /// <param name="pdu"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpFreePdu",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern SNMPAPI_STATUS SnmpFreePdu(
            IntPtr pdu);

        /// <summary>
        /// Convierte una cadena en una entidad SNMP
        /// </summary>
        /// <param name="session"></param>
        /// <param name="string"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpStrToEntity",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern IntPtr SnmpStrToEntity(
            IntPtr session,
            string @string);

        /// <summary>
        /// Elimina una entidad creada con <see cref="SnmpStrToEntity"/>
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpFreeEntity",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern SNMPAPI_STATUS SnmpFreeEntity(
            IntPtr entity);

        /// <summary>
        /// Convierte una cadena en un contexto SNMP
        /// </summary>
        /// <param name="session"></param>
        /// <param name="string"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpStrToContext",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern IntPtr SnmpStrToContext(
            IntPtr session,
            ref smiOCTETS @string);

        /// <summary>
        /// Elimina un contexto creado con <see cref="SnmpStrToContext"/>
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpFreeContext",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern SNMPAPI_STATUS SnmpFreeContext(
            IntPtr context);

        /// <summary>
        /// Envia un PDU
        /// </summary>
        /// <param name="session"></param>
        /// <param name="srcEntity"></param>
        /// <param name="dstEntity"></param>
        /// <param name="context"></param>
        /// <param name="PDU"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpSendMsg",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern SNMPAPI_STATUS SnmpSendMsg(
            IntPtr session,
            IntPtr srcEntity,
            IntPtr dstEntity,
            IntPtr context,
            IntPtr PDU);

        /// <summary>
        /// Recibe un mensaje del agente
        /// </summary>
        /// <param name="session"></param>
        /// <param name="srcEntity"></param>
        /// <param name="dstEntity"></param>
        /// <param name="context"></param>
        /// <param name="pdu"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpRecvMsg",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern SNMPAPI_STATUS SnmpRecvMsg(
            IntPtr session,
            ref IntPtr srcEntity,
            ref IntPtr dstEntity,
            ref IntPtr context,
            ref IntPtr pdu);

        /// <summary>
        /// Elimina un descriptor de OID
        /// </summary>
        /// <param name="syntax"></param>
        /// <param name="descriptor"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpFreeDescriptor",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern SNMPAPI_STATUS SnmpFreeDescriptor(
            SNMP_SYNTAX syntax,
            ref smiOID descriptor);

        /// <summary>
        /// Elimina un descriptor de Octeto
        /// </summary>
        /// <param name="syntax"></param>
        /// <param name="descriptor"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpFreeDescriptor",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern SNMPAPI_STATUS SnmpFreeDescriptor(
            SNMP_SYNTAX syntax,
            ref smiOCTETS descriptor);

        /// <summary>
        /// Establece el puerto en la entidad
        /// </summary>
        /// <param name="hEntity"></param>
        /// <param name="nPort"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpSetPort",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern SNMPAPI_STATUS SnmpSetPort(
            IntPtr hEntity,
            uint nPort);

        /// <summary>
        /// Establece la política de reintentos en la entidad
        /// </summary>
        /// <param name="hEntity"></param>
        /// <param name="nPolicyRetry"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpSetRetry",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern SNMPAPI_STATUS SnmpSetRetry(
            IntPtr hEntity,
            uint nPolicyRetry);

        /// <summary>
        /// Establece la política de timeout en la entidad
        /// </summary>
        /// <param name="hEntity"></param>
        /// <param name="nPolicyTimeout"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpSetTimeout",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern SNMPAPI_STATUS SnmpSetTimeout(
            IntPtr hEntity,
            uint nPolicyTimeout);

        /// <summary>
        /// Extrae los datos asociados con un PDU
        /// </summary>
        /// <param name="PDU"></param>
        /// <param name="PDU_type"></param>
        /// <param name="request_id"></param>
        /// <param name="error_status"></param>
        /// <param name="error_index"></param>
        /// <param name="varbindlist"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpGetPduData",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern SNMPAPI_STATUS SnmpGetPduData(
            IntPtr PDU,
            ref int PDU_type,
            ref int request_id,
            ref SNMP_ERROR error_status,
            ref int error_index,
            ref IntPtr varbindlist);

        /// <summary>
        /// Devuelve el item en la posición del índice indicado
        /// </summary>
        /// <param name="vbl"></param>
        /// <param name="index"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [DllImport("Wsnmp32.dll",
            EntryPoint = "SnmpGetVb",
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern SNMPAPI_STATUS SnmpGetVb(
            IntPtr vbl,
            uint index,
            ref smiOID name,
            ref smiVALUE value);
        #endregion

        /// <summary>
        /// Performs one GET with retries. The loop runs RetryCount + 1 times, so RetryCount 2
        /// allows up to three sends. Each attempt waits Timeout plus 500 ms for the callback. The
        /// first signalled attempt decodes the reply and stops the loop. An unsignalled attempt
        /// records a Timeout result and tries again. Exceptions from SendGetMessage or SnmpAPISync
        /// are not caught here.
        /// </summary>
        public override SnmpQuery Do(string oid)
        {
            SnmpQuery retVal = null;

            // x starts at 0 and the test is inclusive, which gives the extra first attempt.
            for (byte x = 0; x <= RetryCount; x++)
            {
                // Cleared before sending so a signal left over from an earlier request cannot end
                // this wait early.
                callbackWait.Reset();
                SendGetMessage(oid);
                // Waits half a second longer than the entity timeout set in SendGetMessage; with
                // Timeout at 2 s the wait is 2.5 s, so a reply or timeout notice delivered right
                // at the limit still sets the event.
                if (callbackWait.WaitOne(Timeout.Add(new TimeSpan(0, 0, 0, 0, 500)), false))
                {
                    // The reply is read here on the calling thread, using the session and codes
                    // the callback stored; the callback itself only copies values and signals.
                    SnmpAPISync(asyncSession, asyncWParam, asyncLParam);
                    // LastQuery was just written by SnmpAPISync for this reply.
                    retVal = LastQuery;
                    break;
                }
                else
                    retVal = new SnmpQuery(SnmpQueryStatus.Timeout, SnmpDataType.Null, null);
            }

            return retVal;
        }

        /// <summary>
        /// Guards instances and instanceCount for constructors, Dispose and the callback, which may
        /// run on another thread.
        /// </summary>
        static object syncRoot = new object();
        /// <summary>
        /// Number of live instances; the transition from 0 starts WinSNMP and the return to 0 or
        /// below cleans it up.
        /// </summary>
        private static int instanceCount = 0;
        /// <summary>
        /// Maps each instance's hash code to the instance so the static callback can find it from
        /// the client data. Dictionary.Add throws if a live instance already holds the same hash
        /// code.
        /// </summary>
        private static Dictionary<int, WinAPISnmpVerifier> instances =
            new Dictionary<int, WinAPISnmpVerifier>();

        /// <summary>
        /// Sets up the per-instance fields, registers the instance and counts it, starting the
        /// library if it is the first, and then opens its own session.
        /// </summary>
        public WinAPISnmpVerifier()
        {
            this.disposed = false;
            // The method group becomes the delegate handed to the native session; storing it in
            // the field keeps it alive.
            callback = SnmpAPIAsync;
            clientData = IntPtr.Zero;
            session = IntPtr.Zero;
            asyncSession = IntPtr.Zero;
            asyncWParam = 0;
            asyncLParam = 0;
            // Starts unsignalled so Do blocks until a callback arrives.
            callbackWait = new System.Threading.ManualResetEvent(false);

            lock (syncRoot)
            {
                // Registered before the session exists, so any callback for this session can
                // already be routed to the instance.
                instances.Add(GetHashCode(), this);
                // Startup (for the first instance only) and the count increment run under the same
                // lock as the decrement in Dispose, which calls SnmpCleanup once the count reaches zero.
                if (instanceCount == 0)
                    SnmpStartup();
                // Counted only after a first-instance startup that did not throw.
                instanceCount++;
            }

            // Runs outside the lock because it only touches this instance's session and client
            // data.
            SnmpCreateSession();
        }
        /// <summary>
        /// Finalizer path: releases the native session and client data but leaves the managed event
        /// alone.
        /// </summary>
        ~WinAPISnmpVerifier()
        {
            Dispose(false);
        }
        /// <summary>
        /// Explicit disposal; suppressing finalization stops the finalizer from repeating the work,
        /// although the disposed flag would also stop it.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Unregisters and uncounts the instance under the lock, cleaning up the library when the
        /// count drops to zero or below. It then closes the session, frees the client data block
        /// and, only on the explicit path, closes the wait handle.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            lock (syncRoot)
            {
                // After removal, a late callback for this session finds no instance and returns
                // without touching the fields.
                instances.Remove(GetHashCode());
                instanceCount--;
                // Uses <= rather than == so a count pushed below zero still triggers cleanup.
                if (instanceCount <= 0)
                    SnmpCleanup();
            }

            SnmpClose(session);

            // Zero when SnmpCreateSession never ran its allocation.
            if (clientData != IntPtr.Zero)
                Marshal.FreeHGlobal(clientData);
            // Skipped when called from the finalizer, which should not call into other managed
            // objects.
            if (disposing)
                callbackWait.Close();
            
            disposed = true;
        }

        /// <summary>
        /// Inicializa <see cref="smiVALUE"/> con el valor por defecto
        /// </summary>
        /// <returns></returns>
        private smiVALUE NewSmiValue()
        {
            // Returns a NULL-syntax value with an empty payload. It is the value bound to the
            // requested OID in a GET and the empty slot SnmpGetVb fills. A zero ptr also makes
            // FreeResources skip it.
            smiVALUE retVal = new smiVALUE();
            retVal.syntax = SNMP_SYNTAX.SNMP_SYNTAX_NULL;
            retVal.value.len = 0;
            retVal.value.ptr = IntPtr.Zero;

            return retVal;
        }

        /// <summary>
        /// Inicializa <see cref="smiOID"/> con el valor por defecto
        /// </summary>
        /// <returns></returns>
        private smiOID NewSmiOid()
        {
            // Empty OID; FreeResources only releases an OID whose ptr has been set by the library.
            smiOID retVal = new smiOID();
            retVal.len = 0;
            retVal.ptr = IntPtr.Zero;

            return retVal;
        }

        /// <summary>
        /// Envía un mensaje SNMP de <see cref="SNMP_PDU.SNMP_PDU_GET"/>
        /// </summary>
        /// <param name="oid"></param>
        private void SendGetMessage(string oid)
        {
            // Builds and sends a GET for one OID in this order: OID, varbind list, PDU, source and
            // target entities, community context, port, timeout, then the send. Any failing step
            // throws WinAPISnmpException with the last error code as text. The reply is not read
            // here; it arrives later through the callback.
            smiOID dstOID = NewSmiOid();
            smiVALUE value = NewSmiValue();
            smiOCTETS community;
            SNMPAPI_STATUS status;
            // Every handle starts at zero so the finally block releases only what was created
            // before a failure.
            IntPtr vbl = IntPtr.Zero;
            IntPtr pdu = IntPtr.Zero;
            IntPtr sourceEntity = IntPtr.Zero;
            IntPtr destinationEntity = IntPtr.Zero;
            IntPtr context = IntPtr.Zero;

            // Zeroed so the finally block frees the community buffer only if it was allocated.
            community = new smiOCTETS();
            community.len = 0;
            community.ptr = IntPtr.Zero;

            try
            {
                // Convertimos la cadena a SnmpOid
                status = SnmpStrToOid(oid, ref dstOID);
                // SnmpStrToOid is checked against FAILURE (0), whereas later calls must return
                // SUCCESS.
                if (status == SNMPAPI_STATUS.SNMPAPI_FAILURE)
                    throw new WinAPISnmpException(SnmpGetLastError(IntPtr.Zero).ToString());

                // Cremos la variable link
                vbl = SnmpCreateVbl(session, ref dstOID, ref value);
                // The list binds the OID to the NULL value from NewSmiValue.
                if (vbl == IntPtr.Zero)
                    throw new WinAPISnmpException(SnmpGetLastError(session).ToString());

                // Creamos un PDU de tipo GET
                pdu = SnmpCreatePdu(session, SNMP_PDU.SNMP_PDU_GET, 0, 0, 0, vbl);
                // Request id 0 and zero error fields; the reply is matched by session rather than
                // by id.
                if (pdu == IntPtr.Zero)
                    throw new WinAPISnmpException(SnmpGetLastError(session).ToString());

                // Obtenemos la entidad origen
                sourceEntity = SnmpStrToEntity(session, "127.0.0.1");
                // The local end of the message is the loopback address.
                if (sourceEntity == IntPtr.Zero)
                    throw new WinAPISnmpException(SnmpGetLastError(session).ToString());

                // Obtenemos la entidad destino
                destinationEntity = SnmpStrToEntity(session, this.Address);
                // Address is the agent to query, as host or address text.
                if (destinationEntity == IntPtr.Zero)
                    throw new WinAPISnmpException(SnmpGetLastError(session).ToString());

                // Obtenemos la cadena comunity
                community.ptr = Marshal.StringToHGlobalAnsi(this.Comunity);
                // Length is the string's character count, which matches the byte count of the ANSI
                // copy when every character takes one byte.
                community.len = (uint)this.Comunity.Length;
                context = SnmpStrToContext(session, ref community);
                if (context == IntPtr.Zero)
                    throw new WinAPISnmpException(SnmpGetLastError(session).ToString());

                // Establecemos el puerto de escucha del agente
                status = SnmpSetPort(destinationEntity, (uint)this.Port);
                if (status != SNMPAPI_STATUS.SNMPAPI_SUCCESS)
                    throw new WinAPISnmpException(SnmpGetLastError(IntPtr.Zero).ToString());

                // Establecemos el timeout
                status = SnmpSetTimeout(destinationEntity, (uint)(this.Timeout.TotalMilliseconds / 10));
                if (status != SNMPAPI_STATUS.SNMPAPI_SUCCESS)
                    throw new WinAPISnmpException(SnmpGetLastError(IntPtr.Zero).ToString());

                // Enviamos el mensaje
                status = SnmpSendMsg(session, sourceEntity, destinationEntity, context, pdu);
                if (status != SNMPAPI_STATUS.SNMPAPI_SUCCESS)
                    throw new WinAPISnmpException(SnmpGetLastError(session).ToString());
            }
            finally
            {
                // Releases any handles that were created, both on success and after a throw. The
                // community buffer is freed afterwards, once the context built from it is gone.
                FreeResources(context, sourceEntity, destinationEntity, pdu, vbl, value, dstOID);
                if (community.ptr != IntPtr.Zero)
                    Marshal.FreeHGlobal(community.ptr);
            }
        }

        /// <summary>
        /// Convierte un <see cref="smiVALUE"/> en <see cref="SnmpQuery"/>
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private SnmpQuery SmiValueToSnmpQuery(smiVALUE value)
        {
            // Maps the syntax of the first received value to a status, a data type and a payload.
            // Numeric syntaxes are read through the PrintScoutUtil.dll helpers. OCTETS becomes a
            // string, optionally in hex. OID, OPAQUE, SEQUENCE and ENDOFMIBVIEW hand over the raw
            // smiOCTETS struct. NOSUCHOBJECT and NOSUCHINSTANCE become ObjectNotImplemented,
            // ENDOFMIBVIEW becomes GenericError, and any syntax not listed is Success with type
            // Other and no payload.
            if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_BITS)
            {
                return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.Other, null);
            }
            else if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_CNTR32)
            {
                return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.UInt32, GetSmiValueUInt32(ref value));
            }
            else if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_CNTR64)
            {
                return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.UInt64, GetSmiValueUInt64(ref value));
            }
            else if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_ENDOFMIBVIEW)
            {
                return new SnmpQuery(SnmpQueryStatus.GenericError, SnmpDataType.Null, value.value);
            }
            else if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_GAUGE32)
            {
                return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.UInt32, GetSmiValueUInt32(ref value));
            }
            else if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_INT)
            {
                // This branch also catches INT32, because both syntax names have the value 0x02.
                return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.Int32, GetSmiValueInt32(ref value));
            }
            else if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_INT32)
            {
                return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.Int32, GetSmiValueInt32(ref value));
            }
            else if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_IPADDR)
            {
                return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.Other, null);
            }
            else if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_NOSUCHINSTANCE)
            {
                return new SnmpQuery(SnmpQueryStatus.ObjectNotImplemented, SnmpDataType.Other, null);
            }
            else if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_NOSUCHOBJECT)
            {
                return new SnmpQuery(SnmpQueryStatus.ObjectNotImplemented, SnmpDataType.Other, null);
            }
            else if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_NSAPADDR)
            {
                return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.Other, null);
            }
            else if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_NULL)
            {
                return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.Null, null);
            }
            else if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_OCTETS)
            {
                // Reads exactly len bytes from the payload and decodes them with the system ANSI
                // code page, so a zero byte inside the value does not end the string.
                string data = Marshal.PtrToStringAnsi(value.value.ptr, (int)value.value.len);

                if (this.ConvertOctetToHex)
                {
                    // Turns the decoded string back into bytes with Encoding.Default so each byte
                    // can be printed.
                    byte[] encodedBytes = Encoding.Default.GetBytes(data);
                    data = "";
                    // Each byte becomes "%XX"; bytes are at most 0xFF, which HexEscape accepts.
                    foreach (byte encodedByte in encodedBytes)
                        data += Uri.HexEscape((char)encodedByte);
                    // Drops the first '%' and turns the rest into spaces: bytes 0x41 0x42 give
                    // "%41%42", then "41%42", then "41 42". An empty value stays empty.
                    if (data.Length > 0)
                        data = data.Remove(0, 1).Replace('%', ' ');
                }
                return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.String, data);
            }
            else if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_OID)
            {
                // The raw descriptor struct is boxed as the payload; it is not converted to dotted
                // text.
                return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.Other, value.value);
            }
            else if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_OPAQUE)
            {
                return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.Other, value.value);
            }
            else if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_SEQUENCE)
            {
                return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.Other, value.value);
            }
            else if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_TIMETICKS)
            {
                // Timeticks are returned as a plain UInt32 count, not as a TimeSpan.
                return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.UInt32, GetSmiValueUInt32(ref value));
            }
            else if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_UINT32)
            {
                return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.UInt32, GetSmiValueUInt32(ref value));
            }
            else if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_GAUGE32)
            {
                return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.UInt32, GetSmiValueUInt32(ref value));
            }
            else
                return new SnmpQuery(SnmpQueryStatus.Success, SnmpDataType.Other, null);
        }

        /// <summary>
        /// Libera los recursos de SNMP previamente en uso
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sourceEntity"></param>
        /// <param name="destinationEntity"></param>
        /// <param name="pdu"></param>
        /// <param name="vbl"></param>
        /// <param name="value"></param>
        /// <param name="oid"></param>
        private void FreeResources(IntPtr context, IntPtr sourceEntity, IntPtr destinationEntity, IntPtr pdu, IntPtr vbl, smiVALUE value, smiOID oid)
        {
            // Releases the native objects for one exchange in this order: context, target entity,
            // source entity, PDU, varbind list, value payload, OID. Zero handles are skipped. A
            // failed release throws WinAPISnmpException at once, so the releases after it in this
            // order are not attempted. The structs are copies, and the descriptors are released
            // through them by reference.
            SNMPAPI_STATUS status;
            if (context != IntPtr.Zero)
            {
                status = SnmpFreeContext(context);
                if (status != SNMPAPI_STATUS.SNMPAPI_SUCCESS)
                    throw new WinAPISnmpException(SnmpGetLastError(IntPtr.Zero).ToString());
            }
            if (destinationEntity != IntPtr.Zero)
            {
                status = SnmpFreeEntity(destinationEntity);
                if (status != SNMPAPI_STATUS.SNMPAPI_SUCCESS)
                    throw new WinAPISnmpException(SnmpGetLastError(IntPtr.Zero).ToString());
            }
            if (sourceEntity != IntPtr.Zero)
            {
                status = SnmpFreeEntity(sourceEntity);
                if (status != SNMPAPI_STATUS.SNMPAPI_SUCCESS)
                    throw new WinAPISnmpException(SnmpGetLastError(IntPtr.Zero).ToString());
            }
            if (pdu != IntPtr.Zero)
            {
                status = SnmpFreePdu(pdu);
                if (status != SNMPAPI_STATUS.SNMPAPI_SUCCESS)
                    throw new WinAPISnmpException(SnmpGetLastError(IntPtr.Zero).ToString());
            }
            if (vbl != IntPtr.Zero)
            {
                status = SnmpFreeVbl(vbl);
                if (status != SNMPAPI_STATUS.SNMPAPI_SUCCESS)
                    throw new WinAPISnmpException(SnmpGetLastError(IntPtr.Zero).ToString());
            }
            // Only a value whose payload pointer was set by the library is considered.
            if (value.value.ptr != IntPtr.Zero)
            {
                // Only OID and OCTETS payloads are released here; the other syntaxes are left
                // untouched.
                if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_OID)
                {
                    status = SnmpFreeDescriptor(SNMP_SYNTAX.SNMP_SYNTAX_OID, ref value.value);
                    if (status != SNMPAPI_STATUS.SNMPAPI_SUCCESS)
                        throw new WinAPISnmpException(SnmpGetLastError(IntPtr.Zero).ToString());
                }
                if (value.syntax == SNMP_SYNTAX.SNMP_SYNTAX_OCTETS)
                {
                    status = SnmpFreeDescriptor(SNMP_SYNTAX.SNMP_SYNTAX_OCTETS, ref value.value);
                    if (status != SNMPAPI_STATUS.SNMPAPI_SUCCESS)
                        throw new WinAPISnmpException(SnmpGetLastError(IntPtr.Zero).ToString());
                }
            }
            // The OID filled by SnmpStrToOid or SnmpGetVb is released last.
            if (oid.ptr != IntPtr.Zero)
            {
                status = SnmpFreeDescriptor(SNMP_SYNTAX.SNMP_SYNTAX_OID, ref oid);
                if (status != SNMPAPI_STATUS.SNMPAPI_SUCCESS)
                    throw new WinAPISnmpException(SnmpGetLastError(IntPtr.Zero).ToString());
            }
        }

        /// <summary>
        /// Gestiona los resultados de la consulta SNMP
        /// </summary>
        /// <param name="session"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        private void SnmpAPISync(IntPtr session, ushort wParam, ushort lParam)
        {
            // Handles one notification. A wParam of 0 means a message is waiting: it is received,
            // the PDU fields are read, and the error status decides the result. A wParam equal to
            // TL_TIMEOUT gives Timeout, and any other value gives GenericError. Every path sets
            // LastQuery or throws, and the finally block releases whatever the receive produced.
            IntPtr source = IntPtr.Zero;
            IntPtr destination = IntPtr.Zero;
            IntPtr context = IntPtr.Zero;
            IntPtr pdu = IntPtr.Zero;
            IntPtr vbl = IntPtr.Zero;
            int pduType = 0;
            int requestId = 0;
            int errorIndex = 0;
            smiOID oid = NewSmiOid();
            smiVALUE value = NewSmiValue();
            SNMP_ERROR errorStatus = SNMP_ERROR.SNMP_ERROR_NOERROR;

            try
            {
                // A zero code is the only case in which SnmpRecvMsg is called.
                if (wParam == 0)
                {
                    SNMPAPI_STATUS status = SnmpRecvMsg(session, ref source, ref destination, ref context, ref pdu);
                    if (status != SNMPAPI_STATUS.SNMPAPI_SUCCESS)
                        throw new WinAPISnmpException(SnmpGetLastError(session).ToString());

                    // Fills the type, id, error fields and the varbind list handle from the
                    // received PDU.
                    status = SnmpGetPduData(pdu, ref pduType, ref requestId, ref errorStatus, ref errorIndex, ref vbl);
                    if (status != SNMPAPI_STATUS.SNMPAPI_SUCCESS)
                        throw new WinAPISnmpException(SnmpGetLastError(session).ToString());

                    if (errorStatus == SNMP_ERROR.SNMP_ERROR_NOERROR)
                    {
                        // Varbind indexes in WinSNMP start at 1, so this reads the first and only
                        // binding sent in the GET.
                        status = SnmpGetVb(vbl, 1, ref oid, ref value);
                        if(status != SNMPAPI_STATUS.SNMPAPI_SUCCESS)
                            throw new WinAPISnmpException(SnmpGetLastError(session).ToString());

                        // The conversion happens before the finally block releases the descriptors
                        // that the value points to.
                        LastQuery = SmiValueToSnmpQuery(value);
                    }
                    else if (errorStatus == SNMP_ERROR.SNMP_ERROR_NOSUCHNAME)
                    {
                        // An SNMP error status of 2 is reported as ObjectNotImplemented, the same
                        // status the value-level exceptions map to.
                        LastQuery = new SnmpQuery(SnmpQueryStatus.ObjectNotImplemented, SnmpDataType.Null, null);
                    }
                    else
                        LastQuery = new SnmpQuery(SnmpQueryStatus.GenericError, SnmpDataType.Null, null);
                }
                else if (wParam == (int)SNMPAPI_STATUS.SNMPAPI_TL_TIMEOUT)
                    LastQuery = new SnmpQuery(SnmpQueryStatus.Timeout, SnmpDataType.Null, null);
                else
                    LastQuery = new SnmpQuery(SnmpQueryStatus.GenericError, SnmpDataType.Null, null);
            }
            finally
            {
                // Runs on every path; handles that were never filled are still zero and are
                // skipped.
                FreeResources(context, source, destination, pdu, vbl, value, oid);
            }
        }

        /// <summary>
        /// Método ejecutado cuando se recibe un mensaje SNMP del agente
        /// </summary>
        /// <param name="hSession"></param>
        /// <param name="hWnd"></param>
        /// <param name="wMsg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="lpClientData"></param>
        /// <returns></returns>
        private static SNMPAPI_STATUS SnmpAPIAsync(IntPtr hSession, IntPtr hWnd, uint wMsg, ushort wParam, ushort lParam, IntPtr lpClientData)
        {
            // Static so the single stored delegate can serve any session. It finds the instance
            // through the hash code in the client data. An unknown code, such as one from a
            // disposed instance, returns SUCCESS without doing anything. Otherwise it copies the
            // notification fields into the instance and wakes the thread waiting in Do.
            WinAPISnmpVerifier instance;
            // Reads the Int32 that SnmpCreateSession wrote into the client data block.
            int hashId = Marshal.ReadInt32(lpClientData);

            // The lookup takes the same lock as registration and Dispose, so it cannot overlap a
            // change to the registry.
            lock (syncRoot)
                if (!instances.TryGetValue(hashId, out instance))
                    return SNMPAPI_STATUS.SNMPAPI_SUCCESS;

            // Written before Set, so Do sees these values once WaitOne returns true.
            instance.asyncSession = hSession;
            instance.asyncWParam = wParam;
            instance.asyncLParam = lParam;
            instance.callbackWait.Set();
            return SNMPAPI_STATUS.SNMPAPI_SUCCESS;
        }

        /// <summary>
        /// Método que se ejecuta para crear la sesión SNMP
        /// </summary>
        /// <returns></returns>
        private void SnmpCreateSession()
        {
            // Four bytes for the hash code that the static callback uses to find this instance.
            this.clientData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)));
            Marshal.WriteInt32(this.clientData, GetHashCode());

            // A zero window handle and message number, with a callback supplied, ask for callback
            // notification instead of window messages.
            session = SnmpCreateSession(
                IntPtr.Zero,
                0,
                this.callback,
                this.clientData);
            // A zero handle means the session was not created, and the last error is read without
            // a session.
            if (session == IntPtr.Zero)
                throw new WinAPISnmpException(SnmpGetLastError(IntPtr.Zero).ToString());
        }

        /// <summary>
        /// Método que se ejecuta para inicializar SNMP
        /// </summary>
        /// <returns></returns>
        private void SnmpStartup()
        {
            // Outputs of the library startup; the values written back are not read after the call.
            uint nMajorVersion = 0;
            uint nMinorVersion = 0;
            uint nLevel = 0;
            uint nTranslateMode = 0;
            uint nRetransmitMode = 0;

            // Called only by the first instance, inside the constructor's lock.
            SNMPAPI_STATUS status = SnmpStartup(ref nMajorVersion, ref nMinorVersion,
                ref nLevel, ref nTranslateMode, ref nRetransmitMode);
            if (status != SNMPAPI_STATUS.SNMPAPI_SUCCESS)
                throw new WinAPISnmpException(SnmpGetLastError(IntPtr.Zero).ToString());
        }
    }
}
