/*
 * Signature of the handlers that run when an XML-RPC request completes; they receive the response
 * and the caller's state object.
 */
namespace HelpBurnerApplication.Publishing
{
    public delegate void XmlRpcCallComplete(XmlRpcResponse response, object userState);
}
