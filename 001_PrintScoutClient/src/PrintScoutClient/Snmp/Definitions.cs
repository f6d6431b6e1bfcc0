namespace PrintScoutClient.Snmp
{
    /// <summary>
    /// Data type of SNMP Object
    /// </summary>
	enum SnmpDataType
	{
		/// <summary>
		/// 32 bit integer
		/// </summary>
		Int32,
		/// <summary>
		/// Unsigned 32 bit integer
		/// </summary>
		UInt32,
		/// <summary>
		/// Unsigned 64 bit integer
		/// </summary>
		UInt64,
		/// <summary>
		/// String
		/// </summary>
		String,
		/// <summary>
		/// Null (object not implemented etc.)
		/// </summary>
		Null,
		/// <summary>
		/// Other
		/// </summary>
		Other,
	}
    /// <summary>
    /// SNMP Query Status
    /// </summary>
	enum SnmpQueryStatus
	{
		/// <summary>
		/// Data received successfully
		/// </summary>
		Success,
		/// <summary>
		/// Request timeout
		/// </summary>
		Timeout,
		/// <summary>
		/// Object not implemented
		/// </summary>
		ObjectNotImplemented,
		/// <summary>
		/// Generic SNMP error
		/// </summary>
		GenericError,
		/// <summary>
		/// Same as Success (the name the detection code uses)
		/// </summary>
		Ok = Success,
	}
}
