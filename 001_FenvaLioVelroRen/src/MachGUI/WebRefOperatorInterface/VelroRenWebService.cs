/*
 * Sends operator actions and queries to a remote SOAP web service and returns its replies as typed
 * values. The actions cover sign-in, availability, chat and instant-message traffic, chat history
 * and survey editing. Every operation comes as a blocking method plus a Begin/End pair, and all
 * three routes pass a positional object array to the inherited SoapHttpClientProtocol. That base
 * class writes the array as a document/literal wrapped request and hands back the reply parts as
 * an object array: the return value sits at index 0, followed by any out or ref values in
 * declaration order. The only state is the inherited endpoint and connection settings, so Url must
 * be set before the first call, and each Begin call must be finished by the matching End call.
 */
namespace MachGUI.WebRefOperatorInterface {
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Lets the XmlSerializer write and read object[] values that appear where a parameter or
    /// result is typed only as object. This covers the loosely typed filters of GetChatSummaries
    /// and the out array of GetChatIDsFromBrowserCookie.
    /// </summary>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(object[]))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="VelroRenWebServiceSoap", Namespace="http://www.FenvaLio.com/WebServices")]
    public class VelroRenWebService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <summary>
        /// Builds a proxy whose endpoint defaults to a service on the local machine, with no other
        /// setup.
        /// </summary>
        public VelroRenWebService() {
            // Callers that talk to a different server must overwrite Url after construction and
            // before the first request, because every Invoke and BeginInvoke sends to whatever Url
            // holds at that time.
            this.Url = "http://localhost/FenvaLio.VelroRen.WebServices/OperatorInterface.asmx";
        }

        /// <summary>
        /// Fixes the SOAPAction header and the literal, wrapped format. Each argument becomes a
        /// child element of one request element named after the operation, and the reply is read
        /// from one response element in the same way.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/SetOperatorActiveQueueStatus", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SetOperatorActiveQueueStatus(System.Guid GuiGuid, int nAccountID, int nOperatorID, int nSiteID, int nQueueID, bool bActive, out string sFailureReason) {
            // Invoke finds this method's serialization metadata by the string name, so the string
            // must equal the method name exactly. The array must list the in-parameters in the
            // order they are declared. The out parameter sFailureReason is not sent; it only comes
            // back in the reply. Faults from the server surface as exceptions from Invoke, and
            // neither out value is assigned then.
            object[] results = this.Invoke("SetOperatorActiveQueueStatus", new object[] {
                        GuiGuid,
                        nAccountID,
                        nOperatorID,
                        nSiteID,
                        nQueueID,
                        bActive});
            // The reply array has the bool result at index 0 and sFailureReason at index 1. For
            // example, a reply of {false, "some text"} leaves the caller with false and that text.
            sFailureReason = ((string)(results[1]));
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Starts the same request without blocking and returns at once. The callback runs when the
        /// reply arrives, and asyncState comes back through the returned IAsyncResult.AsyncState.
        /// The operation name string must match the blocking method, because BeginInvoke borrows
        /// that method's metadata.
        /// </summary>
        public System.IAsyncResult BeginSetOperatorActiveQueueStatus(System.Guid GuiGuid, int nAccountID, int nOperatorID, int nSiteID, int nQueueID, bool bActive, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SetOperatorActiveQueueStatus", new object[] {
                        GuiGuid,
                        nAccountID,
                        nOperatorID,
                        nSiteID,
                        nQueueID,
                        bActive}, callback, asyncState);
        }
        
        /// <summary>
        /// EndInvoke blocks until the request started by BeginSetOperatorActiveQueueStatus finishes
        /// and rethrows any fault. It must receive the IAsyncResult from that Begin call. The
        /// unpacking order then matches the blocking version.
        /// </summary>
        public bool EndSetOperatorActiveQueueStatus(System.IAsyncResult asyncResult, out string sFailureReason) {
            object[] results = this.EndInvoke(asyncResult);
            sFailureReason = ((string)(results[1]));
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Same document/literal wrapped format as the other operations, with its own SOAPAction
        /// value.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/ChangeOperatorAvailability", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool ChangeOperatorAvailability(System.Guid GuiGuid, int nAccountID, int nOperatorID, int Avail, out string sFailureReason) {
            // Sends the four inputs in declaration order. Avail is an int passed through
            // unchanged; this proxy checks no range, so any meaning or limit is decided by the
            // server.
            object[] results = this.Invoke("ChangeOperatorAvailability", new object[] {
                        GuiGuid,
                        nAccountID,
                        nOperatorID,
                        Avail});
            // Index 1 holds the failure text and index 0 the success flag, the same layout as the
            // queue-status call.
            sFailureReason = ((string)(results[1]));
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Asynchronous start for the availability change. Only the four inputs travel, and the
        /// failure text is collected later by EndChangeOperatorAvailability.
        /// </summary>
        public System.IAsyncResult BeginChangeOperatorAvailability(System.Guid GuiGuid, int nAccountID, int nOperatorID, int Avail, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ChangeOperatorAvailability", new object[] {
                        GuiGuid,
                        nAccountID,
                        nOperatorID,
                        Avail}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the availability request. It blocks if the reply has not arrived yet and
        /// unpacks the bool and failure text from indexes 0 and 1.
        /// </summary>
        public bool EndChangeOperatorAvailability(System.IAsyncResult asyncResult, out string sFailureReason) {
            object[] results = this.EndInvoke(asyncResult);
            sFailureReason = ((string)(results[1]));
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Same wrapped literal format; the SOAPAction names the IM-availability operation.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/ChangeOperatorIMAvail", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool ChangeOperatorIMAvail(System.Guid GuiGuid, int nAccountID, int nOperatorID, bool bIMAvail, out string sFailureReason) {
            // Sends the operator identity and the bool flag. The bool is written as an XML boolean
            // element inside the wrapper.
            object[] results = this.Invoke("ChangeOperatorIMAvail", new object[] {
                        GuiGuid,
                        nAccountID,
                        nOperatorID,
                        bIMAvail});
            // Same two-part reply: index 0 is the success flag and index 1 is the failure text.
            sFailureReason = ((string)(results[1]));
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Non-blocking variant. Its argument list must stay identical to the blocking call,
        /// because both use the same metadata.
        /// </summary>
        public System.IAsyncResult BeginChangeOperatorIMAvail(System.Guid GuiGuid, int nAccountID, int nOperatorID, bool bIMAvail, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ChangeOperatorIMAvail", new object[] {
                        GuiGuid,
                        nAccountID,
                        nOperatorID,
                        bIMAvail}, callback, asyncState);
        }
        
        /// <summary>
        /// Finishes the IM-availability request started by BeginChangeOperatorIMAvail and returns
        /// its flag and failure text.
        /// </summary>
        public bool EndChangeOperatorIMAvail(System.IAsyncResult asyncResult, out string sFailureReason) {
            object[] results = this.EndInvoke(asyncResult);
            sFailureReason = ((string)(results[1]));
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Operation with two out values, so the reply wrapper carries three parts: the bool
        /// result, dsInit and sFailureReason.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/OperatorLogin", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool OperatorLogin(System.Guid OperatorGuiGuid, string sGuiVersion, string sAccount, string sOperator, string sPassword, string sPubishedIP, int nGUIPort, out System.Data.DataSet dsInit, out string sFailureReason) {
            // Seven values go out in declaration order; strings are written as XML text elements.
            // The two out parameters are left off the request because they exist only in the
            // reply.
            object[] results = this.Invoke("OperatorLogin", new object[] {
                        OperatorGuiGuid,
                        sGuiVersion,
                        sAccount,
                        sOperator,
                        sPassword,
                        sPubishedIP,
                        nGUIPort});
            // The reply layout is [0] bool result, [1] dsInit, [2] sFailureReason. A reply of
            // {true, someDataSet, null} gives true, that DataSet and a null failure text. The
            // casts assume the server keeps this order.
            dsInit = ((System.Data.DataSet)(results[1]));
            sFailureReason = ((string)(results[2]));
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Starts the login without waiting. Both dsInit and sFailureReason are delivered only
        /// through EndOperatorLogin.
        /// </summary>
        public System.IAsyncResult BeginOperatorLogin(System.Guid OperatorGuiGuid, string sGuiVersion, string sAccount, string sOperator, string sPassword, string sPubishedIP, int nGUIPort, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("OperatorLogin", new object[] {
                        OperatorGuiGuid,
                        sGuiVersion,
                        sAccount,
                        sOperator,
                        sPassword,
                        sPubishedIP,
                        nGUIPort}, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks until the login reply is in, then unpacks the same three-slot array as the
        /// blocking OperatorLogin.
        /// </summary>
        public bool EndOperatorLogin(System.IAsyncResult asyncResult, out System.Data.DataSet dsInit, out string sFailureReason) {
            object[] results = this.EndInvoke(asyncResult);
            dsInit = ((System.Data.DataSet)(results[1]));
            sFailureReason = ((string)(results[2]));
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Same three-part reply shape as the login call: a bool plus a DataSet and a failure text.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/GuiConnected", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool GuiConnected(System.Guid guiGuid, out System.Data.DataSet ds, out string sFailureReason) {
            // Only the GUI's Guid is sent; everything else comes back in the reply.
            object[] results = this.Invoke("GuiConnected", new object[] {
                        guiGuid});
            // Index 1 is the DataSet and index 2 the failure text; index 0 holds the bool that the
            // method returns.
            ds = ((System.Data.DataSet)(results[1]));
            sFailureReason = ((string)(results[2]));
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Asynchronous start carrying only the Guid. The DataSet and text come from
        /// EndGuiConnected.
        /// </summary>
        public System.IAsyncResult BeginGuiConnected(System.Guid guiGuid, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GuiConnected", new object[] {
                        guiGuid}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the connection check and unpacks the same three slots as GuiConnected.
        /// </summary>
        public bool EndGuiConnected(System.IAsyncResult asyncResult, out System.Data.DataSet ds, out string sFailureReason) {
            object[] results = this.EndInvoke(asyncResult);
            ds = ((System.Data.DataSet)(results[1]));
            sFailureReason = ((string)(results[2]));
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// The following attribute renames the reply element, so the server's sFailureReason
        /// element is read as this method's return value instead of a default element named after
        /// the method with a Result suffix.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/OperatorLogout", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("sFailureReason")]
        public string OperatorLogout(System.Guid guiGuid, int nOperatorID, System.Data.DataSet ds) {
            // The DataSet argument is written into the request body as XML, together with the Guid
            // and the operator ID, in that order.
            object[] results = this.Invoke("OperatorLogout", new object[] {
                        guiGuid,
                        nOperatorID,
                        ds});
            // The single reply part is the failure text, taken from index 0 because it is the
            // method's return value.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Non-blocking logout. The DataSet is serialized when the request is sent, not when Begin
        /// is called.
        /// </summary>
        public System.IAsyncResult BeginOperatorLogout(System.Guid guiGuid, int nOperatorID, System.Data.DataSet ds, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("OperatorLogout", new object[] {
                        guiGuid,
                        nOperatorID,
                        ds}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the failure text from the finished logout request and rethrows any fault it
        /// raised.
        /// </summary>
        public string EndOperatorLogout(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The return value is read from a reply element named ds, and the out failure text from
        /// its own element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/SyncLiveData", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("ds")]
        public System.Data.DataSet SyncLiveData(System.Guid guiGuid, out string sFailureReason) {
            // Only the Guid is sent; the live data comes back as a DataSet.
            object[] results = this.Invoke("SyncLiveData", new object[] {
                        guiGuid});
            // Reverse of the bool-returning calls: index 0 is the DataSet result and index 1 the
            // failure text.
            sFailureReason = ((string)(results[1]));
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <summary>
        /// Starts the live-data sync. The DataSet and failure text are collected by
        /// EndSyncLiveData.
        /// </summary>
        public System.IAsyncResult BeginSyncLiveData(System.Guid guiGuid, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SyncLiveData", new object[] {
                        guiGuid}, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks if needed, then returns the DataSet at index 0 and sets the failure text from
        /// index 1.
        /// </summary>
        public System.Data.DataSet EndSyncLiveData(System.IAsyncResult asyncResult, out string sFailureReason) {
            object[] results = this.EndInvoke(asyncResult);
            sFailureReason = ((string)(results[1]));
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <summary>
        /// The return string keeps the default reply element name, and the out array is read from
        /// an element named ar. Its items rely on the object[] include on the class to keep their
        /// types.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/GetChatIDsFromBrowserCookie", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetChatIDsFromBrowserCookie(System.Guid guiGuid, System.Guid guidBrowserCookie, out System.Object[] ar) {
            // Sends two Guids in declaration order: the GUI's own Guid first, then the cookie
            // Guid.
            object[] results = this.Invoke("GetChatIDsFromBrowserCookie", new object[] {
                        guiGuid,
                        guidBrowserCookie});
            // Index 1 is cast to object[]. Each element keeps whatever type the serializer read
            // for it, so callers must check item types before using them.
            ar = ((System.Object[])(results[1]));
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Asynchronous start; the array is only available through EndGetChatIDsFromBrowserCookie.
        /// </summary>
        public System.IAsyncResult BeginGetChatIDsFromBrowserCookie(System.Guid guiGuid, System.Guid guidBrowserCookie, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetChatIDsFromBrowserCookie", new object[] {
                        guiGuid,
                        guidBrowserCookie}, callback, asyncState);
        }
        
        /// <summary>
        /// Unpacks the finished reply: the out array from index 1 and the string result from index
        /// 0.
        /// </summary>
        public string EndGetChatIDsFromBrowserCookie(System.IAsyncResult asyncResult, out System.Object[] ar) {
            object[] results = this.EndInvoke(asyncResult);
            ar = ((System.Object[])(results[1]));
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Bool-plus-failure-text operation with four inputs, using the same wrapped literal
        /// format.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/SetOperatorTypingStatus", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SetOperatorTypingStatus(System.Guid GuiGuid, int nOperatorID, int nChatID, bool bTyping, out string sFailureReason) {
            // The chat ID and typing flag follow the Guid and operator ID, in the order the
            // parameters are declared.
            object[] results = this.Invoke("SetOperatorTypingStatus", new object[] {
                        GuiGuid,
                        nOperatorID,
                        nChatID,
                        bTyping});
            // Index 1 becomes the failure text and index 0 the returned flag.
            sFailureReason = ((string)(results[1]));
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Non-blocking version that sends the same four values.
        /// </summary>
        public System.IAsyncResult BeginSetOperatorTypingStatus(System.Guid GuiGuid, int nOperatorID, int nChatID, bool bTyping, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SetOperatorTypingStatus", new object[] {
                        GuiGuid,
                        nOperatorID,
                        nChatID,
                        bTyping}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the typing-status call and unpacks the same two slots.
        /// </summary>
        public bool EndSetOperatorTypingStatus(System.IAsyncResult asyncResult, out string sFailureReason) {
            object[] results = this.EndInvoke(asyncResult);
            sFailureReason = ((string)(results[1]));
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// The reply element is renamed so the server's sFailureReason is returned directly; there
        /// are no out parameters.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/SendChatSegment", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("sFailureReason")]
        public string SendChatSegment(System.Guid GuiGuid, int nAccountID, int nChatID, string sChatName, string sOperatorLogin, int nOperatorID, bool bPrivate, int nSegmentAction, string htmlText, int nTargetOperator, int nTargetQueue, int nAudio, int fmt) {
            // Thirteen values are sent positionally, and their order must match the parameter list
            // exactly. Swapping two ints, such as nTargetOperator and nTargetQueue, would still
            // serialize but would fill the wrong elements. htmlText is sent as an ordinary XML
            // string, so the serializer escapes its markup.
            object[] results = this.Invoke("SendChatSegment", new object[] {
                        GuiGuid,
                        nAccountID,
                        nChatID,
                        sChatName,
                        sOperatorLogin,
                        nOperatorID,
                        bPrivate,
                        nSegmentAction,
                        htmlText,
                        nTargetOperator,
                        nTargetQueue,
                        nAudio,
                        fmt});
            // The only reply part is the failure text at index 0.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Asynchronous send with the same thirteen values. The callback and state are added after
        /// them and are never sent.
        /// </summary>
        public System.IAsyncResult BeginSendChatSegment(System.Guid GuiGuid, int nAccountID, int nChatID, string sChatName, string sOperatorLogin, int nOperatorID, bool bPrivate, int nSegmentAction, string htmlText, int nTargetOperator, int nTargetQueue, int nAudio, int fmt, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendChatSegment", new object[] {
                        GuiGuid,
                        nAccountID,
                        nChatID,
                        sChatName,
                        sOperatorLogin,
                        nOperatorID,
                        bPrivate,
                        nSegmentAction,
                        htmlText,
                        nTargetOperator,
                        nTargetQueue,
                        nAudio,
                        fmt}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the failure text once the chat-segment request completes.
        /// </summary>
        public string EndSendChatSegment(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The filter parameters after nThisOperatorID are typed object, so the caller can pass a
        /// DateTime, string, int or null. The serializer tags each value with its runtime type.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/GetChatSummaries", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetChatSummaries(System.Guid GuiGuid, int nThisOperatorID, System.Object minTime, System.Object maxTime, System.Object chatName, System.Object siteID, System.Object queueID, System.Object acceptingOperatorID, out string sFailureReason) {
            // Sends the eight values in order. A null object filter is still listed in its slot,
            // so the positions of the later filters do not shift.
            object[] results = this.Invoke("GetChatSummaries", new object[] {
                        GuiGuid,
                        nThisOperatorID,
                        minTime,
                        maxTime,
                        chatName,
                        siteID,
                        queueID,
                        acceptingOperatorID});
            // Index 0 is the result DataSet and index 1 the failure text.
            sFailureReason = ((string)(results[1]));
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <summary>
        /// Starts the summary query without blocking, with the same object-typed filters.
        /// </summary>
        public System.IAsyncResult BeginGetChatSummaries(System.Guid GuiGuid, int nThisOperatorID, System.Object minTime, System.Object maxTime, System.Object chatName, System.Object siteID, System.Object queueID, System.Object acceptingOperatorID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetChatSummaries", new object[] {
                        GuiGuid,
                        nThisOperatorID,
                        minTime,
                        maxTime,
                        chatName,
                        siteID,
                        queueID,
                        acceptingOperatorID}, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks until the summaries arrive, then unpacks the DataSet and failure text.
        /// </summary>
        public System.Data.DataSet EndGetChatSummaries(System.IAsyncResult asyncResult, out string sFailureReason) {
            object[] results = this.EndInvoke(asyncResult);
            sFailureReason = ((string)(results[1]));
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <summary>
        /// Returns a DataSet, with the failure text as an out value.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/GetChatAndSurveys", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetChatAndSurveys(System.Guid GuiGuid, int nChatID, out string sFailureReason) {
            // Only the Guid and a single chat ID are sent.
            object[] results = this.Invoke("GetChatAndSurveys", new object[] {
                        GuiGuid,
                        nChatID});
            // Same layout as the other DataSet-returning calls: the data at index 0 and the text
            // at index 1.
            sFailureReason = ((string)(results[1]));
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <summary>
        /// Non-blocking request for one chat's record.
        /// </summary>
        public System.IAsyncResult BeginGetChatAndSurveys(System.Guid GuiGuid, int nChatID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetChatAndSurveys", new object[] {
                        GuiGuid,
                        nChatID}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the single-chat request and unpacks the two slots.
        /// </summary>
        public System.Data.DataSet EndGetChatAndSurveys(System.IAsyncResult asyncResult, out string sFailureReason) {
            object[] results = this.EndInvoke(asyncResult);
            sFailureReason = ((string)(results[1]));
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <summary>
        /// The reply element is renamed so the failure text is the return value.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/InviteChat", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("sFailureReason")]
        public string InviteChat(System.Guid GuiGuid, int nAccountID, int nSiteID, System.Guid guidSession, int nOperatorID) {
            // Two Guids are sent here, the GUI's and the session's, separated by the account and
            // site IDs. Keep that order if parameters change.
            object[] results = this.Invoke("InviteChat", new object[] {
                        GuiGuid,
                        nAccountID,
                        nSiteID,
                        guidSession,
                        nOperatorID});
            // The only reply part is the failure text.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts the invitation asynchronously with the same five values.
        /// </summary>
        public System.IAsyncResult BeginInviteChat(System.Guid GuiGuid, int nAccountID, int nSiteID, System.Guid guidSession, int nOperatorID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("InviteChat", new object[] {
                        GuiGuid,
                        nAccountID,
                        nSiteID,
                        guidSession,
                        nOperatorID}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the invitation's failure text after completion.
        /// </summary>
        public string EndInviteChat(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// No renaming attribute on the return, so the string is read from the default reply
        /// element named after the operation.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/SendURL", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SendURL(System.Guid GuiGuid, int nAccountID, int nChatID, string sChatName, string sOperatorLogin, int nOperatorID, int nSiteID, System.Guid SessionGuid, string sURL, bool bPush) {
            // Ten values in declaration order; sURL travels as a plain string and bPush as an XML
            // boolean.
            object[] results = this.Invoke("SendURL", new object[] {
                        GuiGuid,
                        nAccountID,
                        nChatID,
                        sChatName,
                        sOperatorLogin,
                        nOperatorID,
                        nSiteID,
                        SessionGuid,
                        sURL,
                        bPush});
            // The whole reply is the single string at index 0.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Asynchronous variant; the callback and state are appended after the ten request values
        /// and are not sent.
        /// </summary>
        public System.IAsyncResult BeginSendURL(System.Guid GuiGuid, int nAccountID, int nChatID, string sChatName, string sOperatorLogin, int nOperatorID, int nSiteID, System.Guid SessionGuid, string sURL, bool bPush, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendURL", new object[] {
                        GuiGuid,
                        nAccountID,
                        nChatID,
                        sChatName,
                        sOperatorLogin,
                        nOperatorID,
                        nSiteID,
                        SessionGuid,
                        sURL,
                        bPush}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the string reply from the completed send.
        /// </summary>
        public string EndSendURL(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Takes a batch of chat IDs in one request.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/DeleteChats", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeleteChats(System.Guid GuiGuid, int[] ChatIDs) {
            // The int array is written as a repeated element inside the wrapper. An empty array is
            // sent as an empty list.
            object[] results = this.Invoke("DeleteChats", new object[] {
                        GuiGuid,
                        ChatIDs});
            // The single string reply is at index 0.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts the batch delete without waiting.
        /// </summary>
        public System.IAsyncResult BeginDeleteChats(System.Guid GuiGuid, int[] ChatIDs, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeleteChats", new object[] {
                        GuiGuid,
                        ChatIDs}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the string reply once the batch delete finishes.
        /// </summary>
        public string EndDeleteChats(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Returns only a DataSet; there is no failure-text output, so server errors arrive only as
        /// exceptions.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/GetQueueSurvey", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetQueueSurvey(System.Guid guiGuid, int siteID, int queueID, int chatSurveyType) {
            // Site, queue and survey-type IDs follow the Guid, in declaration order.
            object[] results = this.Invoke("GetQueueSurvey", new object[] {
                        guiGuid,
                        siteID,
                        queueID,
                        chatSurveyType});
            // The DataSet at index 0 is the whole reply.
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <summary>
        /// Non-blocking survey fetch.
        /// </summary>
        public System.IAsyncResult BeginGetQueueSurvey(System.Guid guiGuid, int siteID, int queueID, int chatSurveyType, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetQueueSurvey", new object[] {
                        guiGuid,
                        siteID,
                        queueID,
                        chatSurveyType}, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks until the survey arrives and returns it.
        /// </summary>
        public System.Data.DataSet EndGetQueueSurvey(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <summary>
        /// The reply element is renamed so the failure text is the return value, and the ref
        /// parameter nIMID is both sent and read back.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/SendIMSegment", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("sFailureReason")]
        public string SendIMSegment(System.Guid GuiGuidFrom, int nAccountID, int nOpFromID, string sOpFromLogin, int nOpToID, string sOpToLogin, string sMessage, int nAction, bool bSenderStartedIM, System.DateTime dtTimestamp, ref int nIMID) {
            // The current nIMID travels as the last request value, after the timestamp, which is
            // written as an XML dateTime.
            object[] results = this.Invoke("SendIMSegment", new object[] {
                        GuiGuidFrom,
                        nAccountID,
                        nOpFromID,
                        sOpFromLogin,
                        nOpToID,
                        sOpToLogin,
                        sMessage,
                        nAction,
                        bSenderStartedIM,
                        dtTimestamp,
                        nIMID});
            // The server's value for nIMID comes back at index 1 and overwrites the caller's
            // variable. For example, sending 0 and getting 42 back leaves nIMID at 42.
            nIMID = ((int)(results[1]));
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// nIMID is taken by value here because an asynchronous call cannot hold a ref parameter.
        /// The server's updated value is delivered by EndSendIMSegment instead.
        /// </summary>
        public System.IAsyncResult BeginSendIMSegment(System.Guid GuiGuidFrom, int nAccountID, int nOpFromID, string sOpFromLogin, int nOpToID, string sOpToLogin, string sMessage, int nAction, bool bSenderStartedIM, System.DateTime dtTimestamp, int nIMID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendIMSegment", new object[] {
                        GuiGuidFrom,
                        nAccountID,
                        nOpFromID,
                        sOpFromLogin,
                        nOpToID,
                        sOpToLogin,
                        sMessage,
                        nAction,
                        bSenderStartedIM,
                        dtTimestamp,
                        nIMID}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the failure text from index 0 and, as an out parameter, the nIMID value the
        /// server sent back at index 1.
        /// </summary>
        public string EndSendIMSegment(System.IAsyncResult asyncResult, out int nIMID) {
            object[] results = this.EndInvoke(asyncResult);
            nIMID = ((int)(results[1]));
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The failure text is the renamed return value, and the history is an out DataSet.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/GetIMHistory", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("sFailureReason")]
        public string GetIMHistory(System.Guid GuiGuid, int nOpMeID, int nOpIMWithID, out System.Data.DataSet dsHistory) {
            // Sends the Guid and the two operator IDs, with nOpMeID before nOpIMWithID.
            object[] results = this.Invoke("GetIMHistory", new object[] {
                        GuiGuid,
                        nOpMeID,
                        nOpIMWithID});
            // Index 1 holds the history DataSet and index 0 the failure text.
            dsHistory = ((System.Data.DataSet)(results[1]));
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Non-blocking history request; the DataSet is returned later through EndGetIMHistory.
        /// </summary>
        public System.IAsyncResult BeginGetIMHistory(System.Guid GuiGuid, int nOpMeID, int nOpIMWithID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetIMHistory", new object[] {
                        GuiGuid,
                        nOpMeID,
                        nOpIMWithID}, callback, asyncState);
        }
        
        /// <summary>
        /// Unpacks the finished history reply into the out DataSet and the returned text.
        /// </summary>
        public string EndGetIMHistory(System.IAsyncResult asyncResult, out System.Data.DataSet dsHistory) {
            object[] results = this.EndInvoke(asyncResult);
            dsHistory = ((System.Data.DataSet)(results[1]));
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The survey DataSet is sent in the request body, and a single bool comes back.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/AddTempSurvey", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool AddTempSurvey(System.Guid guiGuid, int siteID, int queueID, int chatSurveyType, System.Data.DataSet tempSurvey) {
            // Five values in declaration order, ending with the DataSet.
            object[] results = this.Invoke("AddTempSurvey", new object[] {
                        guiGuid,
                        siteID,
                        queueID,
                        chatSurveyType,
                        tempSurvey});
            // The bool at index 0 is the whole reply.
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Asynchronous start of the temporary-survey upload.
        /// </summary>
        public System.IAsyncResult BeginAddTempSurvey(System.Guid guiGuid, int siteID, int queueID, int chatSurveyType, System.Data.DataSet tempSurvey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AddTempSurvey", new object[] {
                        guiGuid,
                        siteID,
                        queueID,
                        chatSurveyType,
                        tempSurvey}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the bool from the finished upload.
        /// </summary>
        public bool EndAddTempSurvey(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// No return value, but the request and reply still go through the full SOAP cycle, and
        /// server faults are thrown as exceptions.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/RemoveTempSurvey", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void RemoveTempSurvey(System.Guid guiGuid, int siteID, int queueID, int chatSurveyType) {
            // The reply array is discarded because the operation declares no outputs.
            this.Invoke("RemoveTempSurvey", new object[] {
                        guiGuid,
                        siteID,
                        queueID,
                        chatSurveyType});
        }
        
        /// <summary>
        /// Non-blocking removal request.
        /// </summary>
        public System.IAsyncResult BeginRemoveTempSurvey(System.Guid guiGuid, int siteID, int queueID, int chatSurveyType, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RemoveTempSurvey", new object[] {
                        guiGuid,
                        siteID,
                        queueID,
                        chatSurveyType}, callback, asyncState);
        }
        
        /// <summary>
        /// EndInvoke is still needed to complete the call and to rethrow any fault, even though
        /// nothing is returned.
        /// </summary>
        public void EndRemoveTempSurvey(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// Same argument shape as AddTempSurvey, with a different operation name and SOAPAction.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/MakeTempSurveyLive", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool MakeTempSurveyLive(System.Guid guiGuid, int siteID, int queueID, int chatSurveyType, System.Data.DataSet tempSurvey) {
            // The DataSet is sent last, after the three IDs, in declaration order.
            object[] results = this.Invoke("MakeTempSurveyLive", new object[] {
                        guiGuid,
                        siteID,
                        queueID,
                        chatSurveyType,
                        tempSurvey});
            // The single bool reply is at index 0.
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Asynchronous start; the metadata is looked up by the name of the blocking
        /// MakeTempSurveyLive method.
        /// </summary>
        public System.IAsyncResult BeginMakeTempSurveyLive(System.Guid guiGuid, int siteID, int queueID, int chatSurveyType, System.Data.DataSet tempSurvey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("MakeTempSurveyLive", new object[] {
                        guiGuid,
                        siteID,
                        queueID,
                        chatSurveyType,
                        tempSurvey}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the bool from the completed request.
        /// </summary>
        public bool EndMakeTempSurveyLive(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Sends a long offset and an array of chat IDs, and returns two strings: the main result
        /// and sHistory.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.FenvaLio.com/WebServices/GetMultipleChatsAndSurveys", RequestNamespace="http://www.FenvaLio.com/WebServices", ResponseNamespace="http://www.FenvaLio.com/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetMultipleChatsAndSurveys(System.Guid GuiGuid, long LocalOffset, int[] ChatIDs, out string sHistory) {
            // LocalOffset is written as a 64-bit integer element, placed between the Guid and the
            // ID array.
            object[] results = this.Invoke("GetMultipleChatsAndSurveys", new object[] {
                        GuiGuid,
                        LocalOffset,
                        ChatIDs});
            // Index 1 becomes sHistory and index 0 is the method's own string result.
            sHistory = ((string)(results[1]));
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts the multi-chat request without blocking.
        /// </summary>
        public System.IAsyncResult BeginGetMultipleChatsAndSurveys(System.Guid GuiGuid, long LocalOffset, int[] ChatIDs, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetMultipleChatsAndSurveys", new object[] {
                        GuiGuid,
                        LocalOffset,
                        ChatIDs}, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks until done, then splits the reply into the returned string and the out sHistory.
        /// </summary>
        public string EndGetMultipleChatsAndSurveys(System.IAsyncResult asyncResult, out string sHistory) {
            object[] results = this.EndInvoke(asyncResult);
            sHistory = ((string)(results[1]));
            return ((string)(results[0]));
        }
    }
}
