/*
 * Holds one camera's settings: name, auth scheme, URL, a numeric value and basic-auth credentials.
 * Each property maps to the same-named XML attribute of a param element; name, URL and auth type
 * must be non-blank when cameras are loaded.
 */
using System.Xml.Serialization;
namespace PhotoService.Configuration
{
    [XmlRoot(ElementName = "param")]
    [XmlType(TypeName = "param")]
    public class Param
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; } = default!;
        [XmlAttribute(AttributeName = "AuthType")]
        public string AuthType { get; set; } = default!;
        [XmlAttribute(AttributeName = "Url")]
        public string Url { get; set; } = default!;
        [XmlAttribute(AttributeName = "Value")]
        public int Value { get; set; }
        [XmlAttribute(AttributeName = "UserName")]
        public string UserName { get; set; } = default!;
        [XmlAttribute(AttributeName = "UserPassword")]
        public string UserPassword { get; set; } = default!;
    }
}
