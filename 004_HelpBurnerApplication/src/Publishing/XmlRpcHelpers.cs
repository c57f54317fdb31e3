/*
 * Implements an asynchronous XML-RPC client over HTTP POST. XmlRpcRequest writes its method name
 * and parameters as a methodCall document, sends it through HttpWebRequest's two Begin/End
 * callbacks, and wraps the reply text in an XmlRpcResponse that it hands, with the caller's state,
 * to the registered completion delegate. Transport and parse failures are turned into a synthetic
 * fault document, so the handler also gets a response object on failure. XmlRpcResponse parses the
 * reply in its constructor into a graph of scalars, List<object> and Dictionary<string, object>,
 * and TryCast maps that graph onto a requested type by reflection. XmlRpcHelperRequestState
 * carries the web request, response and user state from one callback to the next.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Threading;

namespace HelpBurnerApplication.Publishing
{
    /// <summary>
    /// This class represents an XmlRpc Response from an XmlRpc Server.  
    /// This class also contains a reference to the original XmlRpcRequest
    /// that warranted this server response.
    /// </summary>
    public class XmlRpcResponse
    {
        private XmlRpcRequest originalRequest;
        private string responseText;
        /// <summary>
        /// Result of ParseResponse, computed once in the constructor and converted on demand by
        /// TryCast(Type). It is the value inside either params or fault, so a fault reply parses to
        /// a dictionary with faultCode and faultString keys.
        /// </summary>
        private object parsedValue;

        /// <summary>
        /// Construct with the response from the server and the original request sent.
        /// </summary>
        /// <param name="responseText"></param>
        /// <param name="origRequest"></param>
        public XmlRpcResponse(string responseText, XmlRpcRequest origRequest)
        {
            this.originalRequest = origRequest;
            this.responseText = responseText;
            // Parsing happens here, so malformed XML or an unknown element throws from the
            // constructor rather than later from TryCast.
            this.parsedValue = ParseResponse(responseText);
        }

        /// <summary>
        /// The actual response from the XmlRpc Server.
        /// </summary>          
        public string ResponseText
        {
            get { return responseText; }
        }

        /// <summary>
        /// The original request that was used to invoke the server response
        /// returned.
        /// </summary>
        public XmlRpcRequest OriginalRequest
        {
            get { return originalRequest; }
        }

        /// <summary>
        /// Advances until the reader is on a start element whose name equals tag ignoring case; if
        /// it is already there it does not move. It never returns false: reaching the end of input
        /// throws.
        /// </summary>
        private bool SkipTo(XmlReader reader, string tag)
        {
            while (!reader.Name.ToLower().Equals(tag.ToLower()) ||
                   !reader.IsStartElement())
            {
                if (!reader.Read())
                    throw new Exception("End of file while trying to skipt to tag");
            }
            return true;
        }

        /// <summary>
        /// Same search for a set of names. The do-while tests the current node before reading, so a
        /// reader already on a matching start element stays put, and the first match in document
        /// order wins, whatever the order of tags.
        /// </summary>
        private bool SkipTo(XmlReader reader, string[] tags)
        {
            do
            {
                if (reader.IsStartElement())
                {
                    foreach (string tag in tags)
                    {
                        if (reader.Name.ToLower().Equals(tag.ToLower()))
                            return true;
                    }
                }
            }
            while (reader.Read());
            throw new Exception("End of file while trying to skip to tag");
        }

        /// <summary>
        /// Counterpart of SkipTo that looks at non-start nodes, so in practice it stops on a
        /// matching end tag; text and whitespace nodes have empty names and never match.
        /// </summary>
        private bool SkipToEnding(XmlReader reader, string[] tags)
        {
            do
            {
                if (!reader.IsStartElement())
                {
                    foreach (string tag in tags)
                    {
                        if (reader.Name.ToLower().Equals(tag.ToLower()))
                            return true;
                    }
                }
            }
            while (reader.Read());
            throw new Exception("End of file while trying to skip to tag");
        }

        /// <summary>
        /// Requires the root to be methodResponse, finds whichever of fault or params comes first,
        /// then the first value beneath it, and parses just that value. A params block with several
        /// param entries therefore yields only the first. Example:
        /// methodResponse/params/param/value/int 5 gives the boxed int 5.
        /// </summary>
        private object ParseResponse(string responseText)
        {
            // A doctype in the reply is skipped instead of making XmlReader throw, which it does
            // by default when it meets a DTD.
            XmlReaderSettings settings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore };
            XmlReader reader = XmlReader.Create(new StringReader(responseText), settings);
            reader.Read();
            // ReadStartElement throws XmlException if the root element is not methodResponse, and
            // otherwise moves inside it.
            reader.ReadStartElement("methodResponse");
            if (!SkipTo(reader, new string[] {"fault", "params" })) throw new Exception("Format error, no fault or params tag found");
            string tag = reader.Name;
            if (!SkipTo(reader, "value")) throw new Exception("Format error, No value tag");
            object returnVal = ParseValue(reader);
            reader.Close();
            return returnVal;
        }

        /// <summary>
        /// Parses a struct fragment that ParseValue rebuilt as its own document: for each member it
        /// reads the name text, then ParseValue finds the following value. Names keep their case,
        /// and Dictionary.Add throws on a repeated member name.
        /// </summary>
        private Dictionary<string, object> ReadStruct(string xml)
        {
            Dictionary<string, object> retVal = new Dictionary<string, object>();
            XmlReaderSettings settings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore };
            XmlReader xmlReader = XmlReader.Create(new StringReader(xml), settings);
            xmlReader.MoveToContent();
            while (xmlReader.ReadToFollowing("member"))
            {
                xmlReader.ReadToFollowing("name");
                // ReadElementContentAsString consumes the whole name element, leaving the reader
                // on the next node; when that is whitespace its name is empty, which is what
                // triggers the jump to the value element at the start of ParseValue.
                string name = xmlReader.ReadElementContentAsString();
                object value = ParseValue(xmlReader);
                retVal.Add(name, value);
            }
            return retVal;
        }

        /// <summary>
        /// Expects the reader at or before a value element. A nameless current node, such as
        /// whitespace left by the caller, first sends it to the next value element; it then moves
        /// to the first known type element and reads it according to that tag.
        /// </summary>
        private object ParseValue(XmlReader reader)
        {
            object retVal = null;
            string name = reader.Name;
            if ( name == null || name.Length <= 0)
            {
                reader.ReadToFollowing("value");
                name = reader.Name;
            }
            // These are the type tags this parser understands; SkipTo matches them ignoring case,
            // and the switch lowercases the name, which is why the dateTime case is written in
            // lower case.
            SkipTo(reader, new string[]
               { "boolean", "int", "i4", "string", "double", "nil", 
                 "dateTime.iso8601", "array", "struct"});

            switch (reader.Name.ToLower())
            {
                case "boolean":
                    // For scalars the first Read steps from the start tag onto its text,
                    // ReadContentAs* consumes the text and stops on the end tag, and the second
                    // Read passes that end tag.
                    reader.Read();
                    retVal = reader.ReadContentAsBoolean();
                    reader.Read();
                    break;
                case "int":
                case "i4":
                    reader.Read();
                    retVal = reader.ReadContentAsInt();
                    reader.Read();
                    break;
                case "string":
                    reader.Read();
                    retVal = reader.ReadContentAsString();
                    reader.Read();
                    break;
                case "double":
                    reader.Read();
                    retVal = reader.ReadContentAsDouble();
                    reader.Read();
                    break;
                case "nil":
                    // The nil element is empty, so a single Read passes it and the result stays
                    // null.
                    reader.Read();
                    retVal = null;
                    break;
                case "datetime.iso8601":
                    reader.Read();
                    string datestring = reader.ReadContentAsString();
                    // The text must be four-digit year, month and day, a literal T, then hours,
                    // minutes and seconds separated by colons, with no zone; any other layout
                    // throws FormatException. The null provider means the current culture.
                    retVal = DateTime.ParseExact(datestring, "yyyyMMddTHH:mm:ss", null);
                    reader.Read();
                    break;
                case "array":
                    // ReadInnerXml returns the children as text and moves the reader past the end
                    // tag; wrapping them back in array tags gives ReadArray a standalone document
                    // with one root for a fresh reader.
                    retVal = ReadArray("<array>" + reader.ReadInnerXml() + "</array>");
                    break;
                case "struct":
                    retVal = ReadStruct("<struct>" + reader.ReadInnerXml() + "</struct>");
                    break;
                default:
                    throw new Exception("Unknown element: " + reader.Name +
                                           " while parsing response.");
            }

            // One more Read past the typed element; with compact XML this passes the closing value
            // tag, so the caller's reader ends beyond the whole value.
            reader.Read();
            return retVal;
        }

        /// <summary>
        /// Collects every top-level value in the fragment in order; the data wrapper is passed over
        /// by ReadToFollowing, and nested arrays or structs are consumed inside ParseValue.
        /// IsStartElement is tried first because ParseValue can leave the reader already on the
        /// next value, which ReadToFollowing would skip. Example: array/data with two value/i4
        /// entries 1 and 2 gives a list of 1 and 2; an empty data element gives an empty list.
        /// </summary>
        private List<object> ReadArray(string xml)
        {
            List<object> retVal = new List<object>();
            XmlReaderSettings settings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore };
            XmlReader xmlReader = XmlReader.Create(new StringReader(xml), settings);
            xmlReader.MoveToContent();
            while (xmlReader.IsStartElement("value") || xmlReader.ReadToFollowing("value"))
            {
                object value = ParseValue(xmlReader);
                retVal.Add(value);
            }
            return retVal;
        }

        /// <summary>
        /// Linear lookup ignoring case, so a member named faultCode matches a field named
        /// FaultCode; ToLower uses the current culture.
        /// </summary>
        private static bool ContainsKey(Dictionary<string, object> dict, string key)
        {
            foreach (string s in dict.Keys)
            {
                if (s.ToLower().Equals(key.ToLower()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the value of the first key that matches ignoring case, or the boxed false when
        /// none does; ParseClass calls it only after ContainsKey succeeded.
        /// </summary>
        private static object GetValue(Dictionary<string, object> dict, string key)
        {
            foreach (string s in dict.Keys)
            {
                if (s.ToLower().Equals(key.ToLower()))
                    return dict[s];
            }
            return false;
        }

        /// <summary>
        /// Converts the parsed graph (scalars, null, List&lt;object&gt;, Dictionary&lt;string,
        /// object&gt;) into toType. Null input gives null even for value types. A primitive type is
        /// returned only on an exact runtime-type match; otherwise its default is returned, e.g. 0
        /// when int is requested for a string. The method returns null when no rule applies.
        /// </summary>
        public static object TryCast(System.Type toType, object toCast)
        {
            if (toCast == null) return null;

            // Primitive means bool, char, the integer types, float and double; string, decimal and
            // DateTime are not, and fall to the general branch. Example: asking for int with a
            // boxed int 5 gives 5, with a boxed double gives 0.
            if (toType.IsValueType && toType.IsPrimitive)
            {
                if (toCast.GetType() == toType)
                    return toCast;
                else
                    return Activator.CreateInstance(toType);
            }
            if (toType.IsSubclassOf(typeof(Array)))
            {
                // Parsed arrays are List<object>, so the List<> test is the one that sends them to
                // ParseArray.
                if ((toCast.GetType() == typeof(Array)
                    || toCast.GetType().IsGenericType && toCast.GetType().GetGenericTypeDefinition() == typeof(List<>)))
                {
                    return ParseArray(toType, toCast);
                }
            }
            else
            {
                // An exact type match, or the same generic definition with identical arguments,
                // returns the object unchanged, e.g. Dictionary<string, object> requested for a
                // parsed struct.
                if ((toType == toCast.GetType() || GenericParameterMatch(toType, toCast.GetType())))
                    return toCast;
                else if (toType.IsGenericType && toType.GetGenericTypeDefinition() == typeof(List<>)
                    && toCast.GetType().IsGenericType && toCast.GetType().GetGenericTypeDefinition() == typeof(List<>))
                {
                    return ParseList(toType, toCast);
                }
                else if (toType.IsSubclassOf(typeof(object))
                    && !toType.IsGenericType
                    && toCast.GetType() == typeof(Dictionary<string, object>))
                {
                    return ParseClass(toType, toCast);
                }
            }
            return null;
        }

        /// <summary>
        /// Creates toType with its public parameterless constructor, then assigns every public
        /// field and property from the dictionary by name, ignoring case. A field or property with
        /// no matching member throws and is caught, giving null, while extra members are ignored.
        /// Values are assigned as parsed, without TryCast, so a type mismatch in SetValue also ends
        /// in null. Example: a fault struct with faultCode 4 and faultString text fills Fault's
        /// FaultCode and FaultString.
        /// </summary>
        private static object ParseClass(System.Type toType, object toCast)
        {
            object tempObject = Activator.CreateInstance(toType);
            Dictionary<string, object> dict = toCast as Dictionary<string, object>;
            try
            {
                FieldInfo[] fis = toType.GetFields();
                PropertyInfo[] pis = toType.GetProperties();
                foreach (FieldInfo fi in fis)
                {
                    string lowerName = fi.Name.ToLower();
                    if (ContainsKey(dict, lowerName))
                        fi.SetValue(tempObject, GetValue(dict, lowerName));
                    else
                        throw new Exception("The cast is not valid. Field name: " + fi.Name + " does not exist in the XmlResponse");
                }
                foreach (PropertyInfo pi in pis)
                {
                    string lowerName = pi.Name.ToLower();
                    if (ContainsKey(dict, pi.Name.ToLower()))
                        pi.SetValue(tempObject, GetValue(dict, lowerName), null);
                    else
                        throw new Exception("The cast is not valid. Property name: " + pi.Name + " does not exist in the XmlResponse");
                }
            }
            catch (Exception)
            {
                tempObject = null;
            }

            return tempObject;
        }

        /// <summary>
        /// Builds a List of the element type by reflection, converts each element with TryCast and
        /// calls ToArray to get a typed array. Example: int[] from a list holding 1 and "a" gives 1
        /// and 0, since TryCast turns the string into int's default.
        /// </summary>
        private static object ParseArray(System.Type toType, object toCast)
        {
            System.Type elementType = toType.GetElementType();
            List<object> objList = (List<object>)toCast;
            Type listType = typeof(List<>).MakeGenericType(new Type[] { elementType });
            object tempList = Activator.CreateInstance(listType);
            MethodInfo addMethod = listType.GetMethod("Add");
            foreach (var o in objList)
            {
                addMethod.Invoke(tempList, new object[] { TryCast(elementType, o) });
            }
            MethodInfo toArrayMethod = listType.GetMethod("ToArray");
            return toArrayMethod.Invoke(tempList, null);
        }

        /// <summary>
        /// Same conversion as ParseArray but returns the typed List itself, e.g. List&lt;string&gt;
        /// from a parsed list of strings.
        /// </summary>
        private static object ParseList(System.Type toType, object toCast)
        {
            System.Type elementType = toType.GetGenericArguments()[0];
            List<object> objList = (List<object>)toCast;
            Type listType = typeof(List<>).MakeGenericType(new Type[] { elementType });
            object tempList = Activator.CreateInstance(listType);
            MethodInfo addMethod = listType.GetMethod("Add");
            foreach (var o in objList)
            {
                addMethod.Invoke(tempList, new object[] { TryCast(elementType, o) });
            }
            return tempList;
        }

        /// <summary>
        /// True only when both types come from the same generic definition and their type arguments
        /// are identical in order; List&lt;string&gt; against List&lt;object&gt; is false.
        /// </summary>
        private static bool GenericParameterMatch(System.Type type1, System.Type type2)
        {
            if (!type1.IsGenericType || !type2.IsGenericType)
                return false;
            if (type1.GetGenericTypeDefinition() == type2.GetGenericTypeDefinition())
            {
                Type[] args1 = type1.GetGenericArguments();
                Type[] args2 = type2.GetGenericArguments();
                if (args1.Length == args2.Length)
                {
                    for (int i = 0; i < args1.Length; i++)
                    {
                        if (args1[i] != args2[i])
                            return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Converts this response's parsed value; for a fault reply, asking for a type with public
        /// fields FaultCode and FaultString, such as Fault, fills them through ParseClass.
        /// </summary>
        public object TryCast(System.Type toType)
        {
            return TryCast(toType, parsedValue);
        }
    }

    /// <summary>
    /// This object is used as an internal storage mechanism between the calls.
    /// </summary>
    class XmlRpcHelperRequestState
    {
        /// <summary>
        /// Request and XmlRequest are fixed at construction; Response and XmlResponse are filled by
        /// ResponseResponse, and UserState is passed back to the completion handler.
        /// </summary>
        public System.Net.HttpWebRequest Request;
        public System.Net.HttpWebResponse Response;
        public XmlRpcRequest XmlRequest;
        public XmlRpcResponse XmlResponse;
        public object UserState;

        public XmlRpcHelperRequestState(HttpWebRequest req, XmlRpcRequest xmlRequest, object userState)
        {
            Request = req;
            XmlRequest = xmlRequest;
            this.UserState = userState;
            Response = null;
            XmlResponse = null;
        }
    }

    /// <summary>
    /// The request is its own IAsyncResult. Execute returns this, and ResponseResponse sets
    /// IsCompleted and the wait handle in its finally block, RequestStreamResponse in its catch.
    /// </summary>
    public class XmlRpcRequest : System.IAsyncResult
    {
        // IAsyncResult Members
        #region IAsyncResult Members
        private System.Threading.ManualResetEvent asyncWaitHandle = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// IAsyncResult Member
        /// </summary>
        public System.Threading.WaitHandle AsyncWaitHandle
        {
            // The event starts unset and is set only after the completion handler has returned, on
            // success or failure, so waiting on it also waits for the handler.
            get { return asyncWaitHandle; }
        }
        /// <summary>
        /// IAsyncResult Member
        /// </summary>
        public Object AsyncState
        {
            // Holds the XmlRpcHelperRequestState after a successful response and null after a
            // failed one; it also stays null when the request stream step fails.
            get;
            private set;
        }
        /// <summary>
        /// IAsyncResult Member
        /// </summary>
        public bool CompletedSynchronously
        {
            // Fixed at false; completion is always reported from the HttpWebRequest callbacks,
            // never from Execute.
            get { return false; }
        }
        /// <summary>
        /// IAsyncResult Member
        /// </summary>
        public bool IsCompleted
        {
            get;
            private set;
        }
        #endregion


        /// <summary>
        /// Backing delegate for the event; the callbacks read it through requestState.XmlRequest,
        /// which is this same instance.
        /// </summary>
        private XmlRpcCallComplete callComplete;

        public event XmlRpcCallComplete XmlRpcCallCompleteHandler
        {
            add
            {
                // Lock-free add: combine with a snapshot and publish it with CompareExchange only
                // if the field still holds that snapshot, retrying with the newer value otherwise,
                // so concurrent subscriptions are not lost.
                XmlRpcCallComplete origHandler = callComplete;
                XmlRpcCallComplete assumedHandler;
                do
                {
                    assumedHandler = origHandler;
                    XmlRpcCallComplete newHandler =
                        (XmlRpcCallComplete)System.Delegate.Combine(assumedHandler, value);
                    origHandler = System.Threading.Interlocked.CompareExchange<XmlRpcCallComplete>(ref callComplete, newHandler, assumedHandler);
                }
                while (origHandler != assumedHandler);
            }
            remove
            {
                // Same compare-and-swap loop as add, using Delegate.Remove.
                XmlRpcCallComplete origHandler = callComplete;
                XmlRpcCallComplete assumedHandler;

                do
                {
                    assumedHandler = origHandler;
                    XmlRpcCallComplete newHandler =
                        (XmlRpcCallComplete)System.Delegate.Remove(assumedHandler, value);
                    origHandler = System.Threading.Interlocked.CompareExchange<XmlRpcCallComplete>(ref callComplete, newHandler, assumedHandler);
                }
                while (origHandler != assumedHandler);
            }
        }

        public string FunctionName;
        /// <summary>
        /// Null means no params element is written; the entries are read when the body is
        /// serialized in RequestStreamResponse.
        /// </summary>
        public object[] Parameters;

        private XmlRpcService serviceParent;

        public XmlRpcRequest(XmlRpcService service, string function, object[] p)
        {
            FunctionName = function;
            serviceParent = service;
            Parameters = p;
        }

        public XmlRpcRequest(XmlRpcService service, string function)
        {
            FunctionName = function;
            serviceParent = service;
            Parameters = null;
        }

        public IAsyncResult Execute()
        {
            return Execute(null);
        }

        /// <summary>
        /// Creates a POST to the service's HostURI and starts the asynchronous request-stream step,
        /// returning this as the IAsyncResult without waiting. The body is written in
        /// RequestStreamResponse and the reply read in ResponseResponse. Errors in creating the
        /// request, such as an invalid URI, are thrown to the caller here and do not reach the
        /// handler.
        /// </summary>
        public IAsyncResult Execute(object userState)
        {
            try
            {
                HttpWebRequest request =
                        (HttpWebRequest)System.Net.WebRequest.Create(new Uri(serviceParent.HostURI));

                request.Method = "POST";
                request.ContentType = "text/xml";

                XmlRpcHelperRequestState requestData =
                            new XmlRpcHelperRequestState(request, this, userState);

                request.BeginGetRequestStream(new AsyncCallback(RequestStreamResponse),
                                                                    requestData);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return this;
        }

        /// <summary>
        /// First callback: writes the serialized methodCall into the request body and starts
        /// reading the response. Any failure here, including an unsupported parameter type from
        /// EncodeParam, reaches the handler as a fault with code -1 and marks the request complete.
        /// </summary>
        private void RequestStreamResponse(IAsyncResult result)
        {
            XmlRpcHelperRequestState requestState =
                result.AsyncState as XmlRpcHelperRequestState;

            try
            {
                Stream requestStream =
                    requestState.Request.EndGetRequestStream(result);

                try
                {
                    requestState.XmlRequest.Serialize(requestStream);
                }
                finally
                {
                    // HttpWebRequest sends the body only once the request stream is closed, so
                    // this has to happen before BeginGetResponse; the finally closes it even when
                    // serialization throws.
                    requestStream.Close();
                }

                requestState.Request.BeginGetResponse(
                    new AsyncCallback(ResponseResponse), requestState);
            }
            catch (Exception ex)
            {
                // Only the outer exception's message is used here, whereas ResponseResponse joins
                // the inner messages too.
                if (requestState.XmlRequest.callComplete != null)
                    requestState.XmlRequest.callComplete(new XmlRpcResponse(
                        FormatError(-1, ex.Message), requestState.XmlRequest),
                            requestState.UserState);
                this.IsCompleted = true;
                asyncWaitHandle.Set();
            }
        }

        /// <summary>
        /// Second callback: ends the HTTP exchange, reads the whole body as text, parses it by
        /// constructing XmlRpcResponse and passes it to the handler. A failure in the exchange or
        /// in parsing becomes a -1 fault carrying every nested exception message. The finally marks
        /// completion and sets the wait handle on both paths.
        /// </summary>
        private void ResponseResponse(IAsyncResult result)
        {
          XmlRpcHelperRequestState requestState =
                    result.AsyncState as XmlRpcHelperRequestState;

            try
            {
              requestState.Response =
                (HttpWebResponse)requestState.Request.EndGetResponse(result);

              StreamReader reader =
                        new StreamReader(requestState.Response.GetResponseStream());

              requestState.XmlResponse = new XmlRpcResponse(
                reader.ReadToEnd(), requestState.XmlRequest);

              reader.Close();

              this.AsyncState = requestState;

              if (requestState.XmlRequest.callComplete != null)
                requestState.XmlRequest.callComplete(requestState.XmlResponse, requestState.UserState);
            }
            catch (Exception ex)
            {
              this.AsyncState = null;
              // Response is non-null only when EndGetResponse succeeded; closing it releases the
              // connection.
              if (requestState.Response != null)
                requestState.Response.Close();

              if (requestState.XmlRequest.callComplete != null)
                requestState.XmlRequest.callComplete(new XmlRpcResponse(FormatError(-1,
                ExceptionMessage(ex)), requestState.XmlRequest), requestState.UserState);
            }
            finally
            {
              this.IsCompleted = true;
              asyncWaitHandle.Set();
            }
        }

        /// <summary>
        /// Joins the trimmed messages of the exception and each inner exception, outermost first.
        /// Example: "Request failed" wrapping "Timeout" gives "Request failed Timeout".
        /// </summary>
        private string ExceptionMessage(Exception e)
        {
            StringBuilder sb = new StringBuilder();
            while (e != null)
            {
                sb.Append(e.Message.Trim() + " ");
                e = e.InnerException;
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Builds a methodResponse fault in the shape ParseResponse reads, so local failures reach
        /// the handler like server faults, parsing to a dictionary with faultCode and faultString.
        /// The message is escaped for ampersand and angle brackets; the ampersand goes first so the
        /// entities added afterwards are not escaped again. Example: code -1 and message a&lt;b
        /// give an int element -1 and a string element with the escaped text.
        /// </summary>
        private string FormatError(int errorCode, string message)
        {
            const string fault = 
                "<?xml version=\"1.0\"?>\n" +
                "<methodResponse>\n" +
                "<fault>\n" +
                "<value>\n" +
                "<struct>\n" +
                "<member>\n" +
                "<name>faultCode</name>\n" +
                "<value><int>{0}</int></value>\n" +
                "</member>\n" +
                "<member>\n" +
                "<name>faultString</name>\n" +
                "<value><string>{1}</string></value>\n" +
                "</member>\n" +
                "</struct>\n" +
                "</value>\n" +
                "</fault>\n" +
                "</methodResponse>";

           return String.Format(fault, errorCode, message.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"));
        }

        /// <summary>
        /// Gives the function name followed by each parameter's runtime type name and value, e.g.
        /// "f (Int32 5, String x);" for parameters 5 and "x".
        /// </summary>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            if (Parameters != null)
            {
                for (int i = 0; i < Parameters.Length; i++)
                {
                    object o = Parameters[i];
                    s.Append(o.GetType().Name + " " + o.ToString());
                    if (i < Parameters.Length - 1)
                        s.Append(", ");
                }
            }
            return FunctionName + " (" + s.ToString() + ");";
        }

        /// <summary>
        /// Returns the same document Serialize writes to the request body, as a string; because the
        /// writer targets a StringBuilder, the XML declaration names UTF-16.
        /// </summary>
        internal string MakeProtocolRequest()
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(sb, GetXmlWriterSettings());
            SerializeRequestToXML(writer);
            writer.Close();
            return sb.ToString();
        }

        /// <summary>
        /// Indented output with an XML declaration, shared by Serialize and MakeProtocolRequest so
        /// both produce the same markup.
        /// </summary>
        private XmlWriterSettings GetXmlWriterSettings()
        {
            return new XmlWriterSettings()
                        {
                            Indent = true,
                            OmitXmlDeclaration = false
                        };
        }

        /// <summary>
        /// Writes methodCall and methodName, then, only when Parameters is not null, a params
        /// element with one param per entry in order; an empty array still writes an empty params
        /// element. Example: name m with parameter 1 gives methodCall/methodName m plus
        /// params/param/value/i4 1.
        /// </summary>
        private void SerializeRequestToXML(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("methodCall");
            xmlWriter.WriteStartElement("methodName", "");
            xmlWriter.WriteString(this.FunctionName);
            xmlWriter.WriteEndElement();
            if (Parameters != null)
            {
                xmlWriter.WriteStartElement("params", "");
                foreach (object o in Parameters)
                {
                    xmlWriter.WriteStartElement("param", "");
                    EncodeParam(xmlWriter, o);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
        }

        internal void Serialize(Stream stream)
        {
            // Closing the XmlWriter flushes it into the stream but leaves the stream open, since
            // CloseOutput defaults to false; RequestStreamResponse closes the stream.
            XmlWriter writer = XmlWriter.Create(stream, GetXmlWriterSettings());
            SerializeRequestToXML(writer);
            writer.Close();
        }

        /// <summary>
        /// Maps a parameter's exact runtime type to an XML-RPC value element. The order matters:
        /// string, arrays and dictionaries are classes and would otherwise reach WriteClass.
        /// Because the checks are exact, a List&lt;T&gt; goes to WriteClass, and having no public
        /// fields it becomes an empty struct. A long, decimal or enum matches no branch and throws,
        /// while a user struct has TypeCode.Object and is written as a struct. A null parameter
        /// makes GetType throw.
        /// </summary>
        private void EncodeParam(XmlWriter writer, object o)
        {
            System.Type t = o.GetType();
            writer.WriteStartElement("value", "");
            if (t == typeof(int))
            {
                WriteSimpleVal(writer, "i4", o.ToString());
            }
            else if (t == typeof(bool))
            {
                // XML-RPC booleans are sent as 1 or 0, not true or false.
                WriteSimpleVal(writer, "boolean", ((bool)o) ? "1" : "0");
            }
            else if (t == typeof(string))
            {
                WriteSimpleVal(writer, "string", o.ToString());
            }
            else if (t == typeof(double) || t == typeof(float))
            {
                // A float is widened to the double tag, and the invariant culture keeps a dot as
                // the decimal separator.
                WriteSimpleVal(writer, "double", Convert.ToString(o, CultureInfo.InvariantCulture));
            }
            else if (t == typeof(DateTime))
            {
                // Same layout that ParseValue expects for dates, with the invariant culture and no
                // time zone.
                WriteSimpleVal(writer, "dateTime.iso8601", ((DateTime)o).ToString("yyyyMMddTHH:mm:ss", CultureInfo.InvariantCulture));
            }
            else if (t == typeof(Dictionary<string, object>))
            {
                WriteDictionary(writer, (Dictionary<string, object>)o);
            }
            else if (t == typeof(string[]))
            {
                WriteStringArray(writer, o);
            }
            else if (t == typeof(byte[]))
            {
                WriteByteArray(writer, o);
            }
            else if (t.IsClass || Type.GetTypeCode(t) == TypeCode.Object)
            {
                WriteClass(writer, o);
            }
            else
            {
                throw new Exception("XmlRpc: The specified object of type: " +
                                        o.GetType().Name + " is not supported.");
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes array/data with one string value per element; a null element produces an empty
        /// string element.
        /// </summary>
        private void WriteStringArray(XmlWriter writer, object o)
        {
            try
            {
                string[] strings = (string[])o;
                writer.WriteStartElement("array", "");
                writer.WriteStartElement("data", "");
                foreach (string s in strings)
                {
                    writer.WriteStartElement("value", "");
                    WriteSimpleVal(writer, "string", s);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            catch { }
        }

        private void WriteByteArray(XmlWriter writer, object o)
        {
            try
            {
                // The bytes go out base64-encoded inside a base64 element.
                byte[] bytes = (byte[])o;
                writer.WriteStartElement("base64", "");
                writer.WriteBase64(bytes, 0, bytes.Length);
                writer.WriteEndElement();
            }
            catch { }
        }

        /// <summary>
        /// Writes the object's public fields, not its properties, as struct members named exactly
        /// like the fields, encoding each value through EncodeParam. A null field value makes
        /// GetType throw before anything is written for it, and an empty string value is written in
        /// its place.
        /// </summary>
        private void WriteClass(XmlWriter writer, object o)
        {
            System.Type t = o.GetType();
            writer.WriteStartElement("struct");
            FieldInfo[] fis = t.GetFields();
            foreach (FieldInfo fi in fis)
            {
                writer.WriteStartElement("member");
                writer.WriteStartElement("name");
                writer.WriteString(fi.Name);
                writer.WriteEndElement();
                try
                {
                    EncodeParam(writer, fi.GetValue(o));
                }
                catch
                {
                    string empty = "";
                    EncodeParam(writer, empty);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Each key becomes a member name and each value is encoded recursively; with no catch
        /// here, a null or unsupported value fails the whole request.
        /// </summary>
        private void WriteDictionary(XmlWriter writer, Dictionary<string, object> d)
        {
            writer.WriteStartElement("struct");
            foreach (string key in d.Keys)
            {
                writer.WriteStartElement("member");
                writer.WriteStartElement("name");
                writer.WriteString(key);
                writer.WriteEndElement();
                EncodeParam(writer, d[key]);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private void WriteSimpleVal(XmlWriter writer, string type, string val)
        {
            // WriteString escapes markup characters, so a value such as a<b is sent as text rather
            // than as elements.
            writer.WriteStartElement(type, "");
            writer.WriteString(val);
            writer.WriteEndElement();
        }
    }

}
