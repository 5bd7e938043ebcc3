/*
 * Client proxy for one SOAP operation of a knowledge-base search service, built on
 * SoapHttpClientProtocol, which serializes each call and posts it to Url.
 */
namespace AlreVik.App.WebFaq {
    
    /// <summary>
    /// 知识库搜索服务的 SOAP 代理 (document/literal, wrapped; namespace http://port.webservices.robot.example).
    /// </summary>
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="SearchHttpBinding", Namespace="http://port.webservices.robot.example")]
    public class Search : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public Search() {
            // The constructor sets a fixed endpoint; Url can be changed on the instance before a
            // call to reach another host.
            this.Url = "http://127.0.0.1/XQRobot/services/Search";
        }
        
        /// <summary>
        /// Each int is sent only when its Specified flag is true. The answer is element 0, then
        /// question, answer pairs.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://port.webservices.robot.example", ResponseNamespace="http://port.webservices.robot.example", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayAttribute("out", IsNullable=true)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute("array", IsNullable=true)]
        public string[] searchNumLog([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string in0, int in1, [System.Xml.Serialization.XmlIgnoreAttribute()] bool in1Specified, int in2, [System.Xml.Serialization.XmlIgnoreAttribute()] bool in2Specified, int in3, [System.Xml.Serialization.XmlIgnoreAttribute()] bool in3Specified, int in4, [System.Xml.Serialization.XmlIgnoreAttribute()] bool in4Specified) {
            // Invoke serializes the arguments in parameter order. The XmlIgnore bool after each
            // int is the XmlSerializer Specified flag, so with in1Specified false the in1 element
            // is left out of the request.
            object[] results = this.Invoke("searchNumLog", new object[] {
                        in0,
                        in1,
                        in1Specified,
                        in2,
                        in2Specified,
                        in3,
                        in3Specified,
                        in4,
                        in4Specified});
            // The response's out array is the first entry of the returned object array; a nil out
            // arrives as null.
            return ((string[])(results[0]));
        }
    }
}
