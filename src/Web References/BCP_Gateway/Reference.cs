// Web-reference proxy of the BCP gateway, in the form wsdl.exe gives.

namespace wsPUESC.BCP_Gateway {
    
    [System.Web.Services.WebServiceBindingAttribute(Namespace="http://www.mf.gov.pl/uslugiBiznesowe/BCP/Gateway")]
    public partial class GatewayService : Microsoft.Web.Services3.WebServicesClientProtocol {
        
        /// <summary>
        /// With Bare parameter style, the GetDocumentsType object itself becomes the SOAP body
        /// element, with no wrapper around it.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.mf.gov.pl/uslugiBiznesowe/BCP/Gateway/GetDocuments", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        public void GetDocuments([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.mf.gov.pl/uslugiBiznesowe/BCP/Gateway")] GetDocumentsType GetDocuments) {
            // Invoke returns the deserialized reply parts, but they are dropped here, so any reply
            // body goes unread.
            this.Invoke("GetDocuments", new object[] {
                        GetDocuments});
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mf.gov.pl/uslugiBiznesowe/BCP/Gateway")]
    public partial class GetDocumentsType {
        
        /// <summary>
        /// Sent as xs:date, so only the date part goes out and the time of day is lost.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime dateFrom;
        
        /// <summary>
        /// XmlSerializer writes dateFrom only while this flag is true, so leaving it false omits
        /// the date even when dateFrom was set.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool dateFromSpecified;
        
        /// <summary>
        /// A null string produces no element at all.
        /// </summary>
        public string identifier;
        
        public string correspondentAgency;
    }
}
