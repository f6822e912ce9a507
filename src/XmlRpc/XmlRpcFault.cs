namespace BraraNo.XmlRpc
{
    /// <summary>
    /// Thrown for a fault returned by the server. The message joins code and text, e.g. code 5 with
    /// "x" gives "Server returned a fault exception: [5] x". FaultCode and FaultMessage keep the
    /// two parts separately.
    /// </summary>
    public class XmlRpcFault : System.Exception { 

	/// <summary>
	/// Create an exception argument with the given code and message.
	/// </summary>
	/// <param name="faultCode">the numeric error code</param>
	/// <param name="faultMessage">the error message</param>
	public XmlRpcFault(int faultCode, string faultMessage) : base("Server returned a fault exception: [" + faultCode + "] " + faultMessage)
	{
            this.faultCode = faultCode;
            this.faultMessage = faultMessage;
	}

	/// <summary>
	/// Returns a numeric error code relating to the exception. Error codes
	/// are not decreed by the XML-RPC spec, and are application-dependent.
	/// </summary>
	/// <returns> The numeric code for this error.
	/// </returns>
	public int FaultCode 
	{
	    get { return faultCode; }
	}
	
	/// <summary>
	/// Returns the text message which further explains the error.
	/// </summary>
	/// <returns> The text of this error.
	/// </returns>
	public string FaultMessage 
	{
	    get { return faultMessage; }
	}

	
	/// <summary>
	/// Set only in the constructor.
	/// </summary>
	private int faultCode;
	private string faultMessage;
   }

}
