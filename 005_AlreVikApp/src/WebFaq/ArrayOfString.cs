namespace AlreVik.App.WebFaq {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.8018")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://port.webservices.robot.example")]
    public class ArrayOfString {
        
        private string[] arrayField;
        
        [System.Xml.Serialization.XmlElementAttribute("array", IsNullable=true)]
        public string[] array {
            get {
                return this.arrayField;
            }
            set {
                this.arrayField = value;
            }
        }
    }

}
