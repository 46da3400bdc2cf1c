/*
 * Client proxy for the FileExchange SOAP service. Each synchronous method packs its arguments into
 * an object array and calls Invoke with the operation's name, and the Begin/End pairs do the same
 * asynchronously through BeginInvoke and EndInvoke. The base SoapHttpClientProtocol serializes the
 * arguments with the XML serializer, posts them to Url and returns the response values, whose
 * first element is the operation's return value. WebMessage is the payload type, carrying a text
 * message, a DataSet and a success flag in both directions.
 */
namespace PelsaRa.KWSLight102 {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    using System.Data;
    
    
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these members. The binding attribute names
    /// the SOAP binding and the XML namespace that the method attributes below also use, so request
    /// and response elements must match the service's namespace.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="FileExchangeSoap", Namespace="http://tempuri.org/")]
    public class FileExchange : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Sets the default endpoint; the Replace calls in Synchronizer look for the leading part
        /// of this string and keep the file name after it, so the two must stay in step.
        /// </summary>
        public FileExchange() {
            this.Url = "http://localhost/light102/VelnenoWebService101.asmx";
        }
        
        /// <summary>
        /// With document/literal wrapped style, the call is sent as one element named after the
        /// operation, with one child element per parameter named after that parameter, so renaming
        /// strVal or strRelID changes the request the service receives. The first string is the
        /// SOAPAction value.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/HelloWorld", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public WebMessage HelloWorld(string strVal, string strRelID) {
            // Invoke finds this method's attributes by the name given, so the string must match
            // the method name, and the array must list the arguments in parameter order.
            object[] results = this.Invoke("HelloWorld", new object[] {
                        strVal,
                        strRelID});
            // results[0] holds the operation's return value; a SOAP fault from the service
            // surfaces as an exception from Invoke instead.
            return ((WebMessage)(results[0]));
        }
        
        /// <summary>
        /// Starts the same call without blocking; the callback runs when the response arrives, and
        /// the returned IAsyncResult must be passed to EndHelloWorld to get the result.
        /// </summary>
        public System.IAsyncResult BeginHelloWorld(string strVal, string strRelID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("HelloWorld", new object[] {
                        strVal,
                        strRelID}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the call started by BeginHelloWorld and rethrows any failure it raised.
        /// </summary>
        public WebMessage EndHelloWorld(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((WebMessage)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetDeviceListID", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDeviceListID(string ManagerID) {
            object[] results = this.Invoke("GetDeviceListID", new object[] {
                        ManagerID});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetDeviceListID(string ManagerID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetDeviceListID", new object[] {
                        ManagerID}, callback, asyncState);
        }
        
        public string EndGetDeviceListID(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The XmlElement attribute sends FileContent as base64 text inside the request element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SetDeviceList", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SetDeviceList(string ManagerID, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] FileContent) {
            object[] results = this.Invoke("SetDeviceList", new object[] {
                        ManagerID,
                        FileContent});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSetDeviceList(string ManagerID, byte[] FileContent, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SetDeviceList", new object[] {
                        ManagerID,
                        FileContent}, callback, asyncState);
        }
        
        public bool EndSetDeviceList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// The returned DataSet is rebuilt on the client from the schema and data carried in the
        /// response.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetFilesAndIDs", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetFilesAndIDs(string ManagerID) {
            object[] results = this.Invoke("GetFilesAndIDs", new object[] {
                        ManagerID});
            return ((System.Data.DataSet)(results[0]));
        }
        
        public System.IAsyncResult BeginGetFilesAndIDs(string ManagerID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetFilesAndIDs", new object[] {
                        ManagerID}, callback, asyncState);
        }
        
        public System.Data.DataSet EndGetFilesAndIDs(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Data.DataSet)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SetNewItems", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SetNewItems(string ManagerID, System.Data.DataSet dsFromManager) {
            object[] results = this.Invoke("SetNewItems", new object[] {
                        ManagerID,
                        dsFromManager});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginSetNewItems(string ManagerID, System.Data.DataSet dsFromManager, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SetNewItems", new object[] {
                        ManagerID,
                        dsFromManager}, callback, asyncState);
        }
        
        public string EndSetNewItems(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Called by Synchronizer.DoDataExchange: the two flags travel as booleans, msg carries the
        /// device name and the outgoing DataSet, and the returned WebMessage carries the server's
        /// files and text. The last two strings are sent under the element names RelID and strVal.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/PDAExchangeWithDownloadOptions", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public WebMessage PDAExchangeWithDownloadOptions(bool PriceBalance, bool CustDebts, WebMessage msg, string RelID, string strVal) {
            object[] results = this.Invoke("PDAExchangeWithDownloadOptions", new object[] {
                        PriceBalance,
                        CustDebts,
                        msg,
                        RelID,
                        strVal});
            return ((WebMessage)(results[0]));
        }
        
        public System.IAsyncResult BeginPDAExchangeWithDownloadOptions(bool PriceBalance, bool CustDebts, WebMessage msg, string RelID, string strVal, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PDAExchangeWithDownloadOptions", new object[] {
                        PriceBalance,
                        CustDebts,
                        msg,
                        RelID,
                        strVal}, callback, asyncState);
        }
        
        public WebMessage EndPDAExchangeWithDownloadOptions(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((WebMessage)(results[0]));
        }
    }
    
    /// <summary>
    /// XmlType places the type in the service namespace; each public field becomes an element of
    /// the same name, so the field names form the wire contract, and ds is written together with
    /// its schema.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class WebMessage {
        
        public string Message;
        
        public System.Data.DataSet ds;
        
        public bool bSuccess;
    }
}
