// Web-reference proxy of PUESC's SEAP service, channel WS_PULL, in the form wsdl.exe gives.

namespace wsPUESC.WebReference_Pull {
    
    [System.Web.Services.WebServiceBindingAttribute(Namespace="http://www.mf.gov.pl/uslugiBiznesowe/WsPull/Usluga/2014/01_v2_0")]
    public partial class DocumentHandlingSvc : Microsoft.Web.Services3.WebServicesClientProtocol {
        
        /// <summary>
        /// With Bare style, the request object itself is the body element, and the response element
        /// is read back by the name in the return attribute.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.mf.gov.pl/uslugiBiznesowe/WsPull/Usluga/2014/01_v2_0/AcceptDocument", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("AcceptDocumentResponse", Namespace="http://www.mf.gov.pl/uslugiBiznesowe/WsPull/Usluga/2014/01_v2_0")]
        public AcceptDocumentResponse AcceptDocument([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.mf.gov.pl/uslugiBiznesowe/WsPull/Usluga/2014/01_v2_0")] AcceptDocumentRequest AcceptDocumentRequest) {
            // A SOAP fault from the service is thrown by Invoke as a SoapException, so nothing is
            // returned in that case.
            object[] results = this.Invoke("AcceptDocument", new object[] {
                        AcceptDocumentRequest});
            // The reply has one body part, so element 0 is the whole AcceptDocumentResponse.
            return ((AcceptDocumentResponse)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.mf.gov.pl/uslugiBiznesowe/WsPull/Usluga/2014/01_v2_0/GetDocuments", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("GetDocumentsResponse", Namespace="http://www.mf.gov.pl/uslugiBiznesowe/WsPull/Usluga/2014/01_v2_0")]
        public GetDocumentsResponse GetDocuments([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.mf.gov.pl/uslugiBiznesowe/WsPull/Usluga/2014/01_v2_0")] GetDocumentsRequest GetDocumentsRequest) {
            object[] results = this.Invoke("GetDocuments", new object[] {
                        GetDocumentsRequest});
            // As with AcceptDocument, the single reply part is the whole response object.
            return ((GetDocumentsResponse)(results[0]));
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mf.gov.pl/uslugiBiznesowe/WsPull/Usluga/2014/01_v2_0")]
    public partial class AcceptDocumentRequest {
        
        public documentType document;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mf.gov.pl/schematy/SISC/WsChannel/2014/01_v2_0")]
    public partial class documentType {
        
        /// <summary>
        /// The array is written inside a targetSystems wrapper with one system element per entry,
        /// and a null array omits the wrapper.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("system", IsNullable=false)]
        public systemType[] targetSystems;
        
        public contentType content;
        
        /// <summary>
        /// XmlElement on an array repeats an attachments element directly under document for each
        /// item, with no wrapper, unlike targetSystems.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("attachments")]
        public contentType[] attachments;
    }
    
    /// <summary>
    /// Members are written by their names as they stand, so AES goes out as "AES". A reply holding
    /// a name not listed here makes deserialization throw.
    /// </summary>
    public enum systemType {
        AES,
        POUS,
        AIS,
        EBT,
        EMCSPL2,
        HERMES2,
        INTRASTAT,
        ISZTAR4,
        NCTS2,
        OSOZ2,
        PODMIOT,
        SENT,
        SZPROT,
        ZEFIR2,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mf.gov.pl/schematy/SISC/WsChannel/2014/01_v2_0")]
    public partial class contentType {
        
        /// <summary>
        /// filename and mime are attributes of the content element, while the bytes are its text.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string filename;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public mimeType mime;
        
        /// <summary>
        /// The bytes become the element's text as base64, so every 3 bytes take 4 characters.
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute(DataType="base64Binary")]
        public byte[] Value;
    }
    
    /// <summary>
    /// This enum has only one member, so a reply naming any other mime type fails to deserialize.
    /// </summary>
    public enum mimeType {
        
        [System.Xml.Serialization.XmlEnumAttribute("application/xml")]
        applicationxml,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mf.gov.pl/schematy/SISC/WsChannel/2014/01_v2_0")]
    public partial class resultType {
        
        /// <summary>
        /// Identifier the service gives back for an accepted document.
        /// </summary>
        public string sysRef;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mf.gov.pl/uslugiBiznesowe/WsPull/Usluga/2014/01_v2_0")]
    public partial class AcceptDocumentResponse {
        
        public resultType result;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mf.gov.pl/uslugiBiznesowe/WsPull/Usluga/2014/01_v2_0")]
    public partial class GetDocumentsRequest {
        
        /// <summary>
        /// Both dates are sent as xs:date, without the time, and each is sent only when its
        /// Specified flag below is true.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime dataOd;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool dataOdSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime dataDo;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool dataDoSpecified;
        
        /// <summary>
        /// The default value of this enum field is AES, its first member, so setting
        /// targetSystemSpecified without assigning a system sends AES.
        /// </summary>
        public systemType targetSystem;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool targetSystemSpecified;
        
        /// <summary>
        /// Null string fields are left out of the request.
        /// </summary>
        public string korelacjaSysref;
        
        public string pobrany;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mf.gov.pl/uslugiBiznesowe/WsPull/Usluga/2014/01_v2_0")]
    public partial class GetDocumentsResponse {
        
        /// <summary>
        /// When the reply has no documentsCount element, this stays 0.
        /// </summary>
        public int documentsCount;
        
        public string documentsInfo;
        
        /// <summary>
        /// Documents come as repeated document elements with no wrapper, and the field stays null
        /// when the reply has none.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("document")]
        public documentType[] document;
    }
}
