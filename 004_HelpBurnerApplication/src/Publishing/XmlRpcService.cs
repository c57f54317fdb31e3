using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Browser;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace HelpBurnerApplication.Publishing
{
    //This is when we have to publish to a self hosted blog engine.
        // *********************************************************************************************************** //
        // **************************************************** Public Class ***************************************** //
        // *********************************************************************************************************** //
	#region - "Public Class XmlRpcService" - Holds the host of an RPC service.
	/// <summary>
	/// This is when we have to publish to a self hosted blog engine.
	/// </summary>
	public class XmlRpcService
    {
		// *********************************************************************************************************** //
        // **************************************************** Constructor ****************************************** //
        // *********************************************************************************************************** //
		#region - "Public XmlRpcService(string hostURI)" - Create a RPC 
		/// <summary>
		///Create a RPC service based on the URI passed into the constructor
		/// </summary>
		///<param name="hostURI">String - The URI of the host in which to pass data through RPC service</param>
		public XmlRpcService(string hostURI)
        {
            // The address is stored exactly as passed. Null, empty or malformed strings are not
            // checked or parsed into a Uri here. Code that later uses the host for remote calls
            // must handle those cases itself.
            host = hostURI;
        } //XmlRpcService::constructor/1
		#endregion - "Public XmlRpcService(string hostURI)" - Create a RPC 

		// *********************************************************************************************************** //
        // **************************************************** Properties ******************************************* //
        // *********************************************************************************************************** //
        #region - "string HostURI" - Get host URI
		/// <summary>
		/// Get host URI
		/// </summary>
        public string HostURI
        {
			// Getter only. The constructor is the only place that assigns host, so one instance
			// keeps the same address for its whole lifetime. Publishing to another blog engine
			// takes a new instance.
			get
			{
				// Returns the stored string unchanged, including a null given to the constructor.
				return host;
			} //get
        } //String.HostURI
		#endregion - "string HostURI" - Get host URI

        // *********************************************************************************************************** //
        // **************************************************** Private Variables/Declarations *********************** //
        // *********************************************************************************************************** //
		#region - "Private Variable 'host'" - Private variable of host
		/// <summary>
		/// Private variable of host
		/// </summary>
        private string host;
		#endregion - "host"
    } //Public Class XmlRpcService
	#endregion - "Public Class XmlRpcService"
} // HelpBurnerApplication
