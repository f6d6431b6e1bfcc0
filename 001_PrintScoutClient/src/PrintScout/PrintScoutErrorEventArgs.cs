using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net.Sockets;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.ServiceProcess;
using OpenPOP.MIME;
using System.Xml.Serialization;
using System.Management;

namespace PrintScout
{
	/// <summary>
	/// Event data for error handlers: carries a readable message and, when the error came from an
	/// exception, that exception. Both values are fixed at construction and can't be changed
	/// afterwards.
	/// </summary>
	public class PrintScoutErrorEventArgs : EventArgs
	{
		// use Private Members for the two read-only Public Properties Message and Exception!
		private string message;
		private Exception exception;

		// Define the read-only Public Properties Message and Exception
		public string Message
		{
			get { return message; }
		}
		public Exception Exception
		{
			// Null when the args were built with the message-only constructor, so handlers must
			// check before using it.
			get { return exception; }
		}

		// Define PrintScoutErrorEventArgs constructors
		public PrintScoutErrorEventArgs( string message ) : this ( message, null ) {}

		/// <summary>
		/// Neither argument is checked, so a null message is stored as given.
		/// </summary>
		public PrintScoutErrorEventArgs( string message, Exception exception )
		{
			this.message = message;
			this.exception = exception;
		}
	}
}
