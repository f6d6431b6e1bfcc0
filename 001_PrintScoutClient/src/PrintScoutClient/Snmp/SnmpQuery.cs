/*
 * Holds the outcome of one SNMP get: its status, data type and value. All three are set once by
 * the constructor and exposed read-only.
 */
namespace PrintScoutClient.Snmp
{
    class SnmpQuery
    {
        private SnmpQueryStatus queryStatus;
        private SnmpDataType dataType;
        private object dataValue;

        public SnmpQueryStatus QueryStatus
        {
            get { return queryStatus; }
        }
        public SnmpDataType DataType
        {
            get { return dataType; }
        }
        /// <summary>
        /// Callers such as MakeName read this only when QueryStatus is Ok.
        /// </summary>
        public object DataValue
        {
            get { return dataValue; }
        }

        public SnmpQuery(SnmpQueryStatus queryStatus, SnmpDataType dataType, object dataValue)
        {
            this.queryStatus = queryStatus;
            this.dataType = dataType;
            this.dataValue = dataValue;
        }

    }
}
