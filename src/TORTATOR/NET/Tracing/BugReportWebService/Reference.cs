namespace TORTATOR.NET.Tracing.BugReportWebService {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="BugReportSoap", Namespace="http://webservices.example/webservices")]
    internal class BugReport : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback SubmitBugReportOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public BugReport() {
            this.Url = netreactor_sngscr.crypt_string("152");
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        /// <remarks/>
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event SubmitBugReportCompletedEventHandler SubmitBugReportCompleted;
        
        /// <remarks/>
        [SoapDocumentMethodAttribute("http://webservices.example/webservices/SubmitBugReport", RequestNamespace="http://webservices.example/webservices", ResponseNamespace="http://webservices.example/webservices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void SubmitBugReport(string productName, string systemInfo, string name, string emailAddress, string subject, string description, System.Data.DataSet traceDataset) {
            string methodName;
            methodName = netreactor_sngscr.crypt_string("156");
            object[] parameters;
            parameters = new object[7];
            parameters[0] = productName;
            parameters[1] = systemInfo;
            parameters[2] = name;
            parameters[3] = emailAddress;
            parameters[4] = subject;
            parameters[5] = description;
            parameters[6] = traceDataset;
            this.Invoke(methodName, parameters);
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSubmitBugReport(string productName, string systemInfo, string name, string emailAddress, string subject, string description, System.Data.DataSet traceDataset, System.AsyncCallback callback, object asyncState) {
            string methodName;
            methodName = netreactor_sngscr.crypt_string("156");
            object[] parameters;
            parameters = new object[7];
            parameters[0] = productName;
            parameters[1] = systemInfo;
            parameters[2] = name;
            parameters[3] = emailAddress;
            parameters[4] = subject;
            parameters[5] = description;
            parameters[6] = traceDataset;
            return this.BeginInvoke(methodName, parameters, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndSubmitBugReport(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void SubmitBugReportAsync(string productName, string systemInfo, string name, string emailAddress, string subject, string description, System.Data.DataSet traceDataset) {
            this.SubmitBugReportAsync(productName, systemInfo, name, emailAddress, subject, description, traceDataset, null);
        }
        
        /// <remarks/>
        public void SubmitBugReportAsync(string productName, string systemInfo, string name, string emailAddress, string subject, string description, System.Data.DataSet traceDataset, object userState) {
            if ((this.SubmitBugReportOperationCompleted == null)) {
                this.SubmitBugReportOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSubmitBugReportOperationCompleted);
            }
            string methodName;
            methodName = netreactor_sngscr.crypt_string("156");
            object[] parameters;
            parameters = new object[7];
            parameters[0] = productName;
            parameters[1] = systemInfo;
            parameters[2] = name;
            parameters[3] = emailAddress;
            parameters[4] = subject;
            parameters[5] = description;
            parameters[6] = traceDataset;
            this.InvokeAsync(methodName, parameters, this.SubmitBugReportOperationCompleted, userState);
        }
        
        private void OnSubmitBugReportOperationCompleted(object arg) {
            if ((this.SubmitBugReportCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs;
                invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SubmitBugReportCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri;
            wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, netreactor_sngscr.crypt_string("157"), System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }

        static BugReport() {
            netreactor_sngscr.startup();
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    internal delegate void SubmitBugReportCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
