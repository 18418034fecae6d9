/*
 * XmlSerializer mapping for an action element: a command string plus a collection holding actual
 * and expected values and an optional error with a numeric code and text.
 */
using System.Xml.Serialization;

namespace GarsaNex.Model.AnalyzeModel
{
    public class ActionNode
    {
        [XmlElement(ElementName = "collection")]
        public Collection Collection { get; set; }

        [XmlElement(ElementName = "command")]
        public string Command { get; set; }
    }

    public class Collection
    {
        [XmlElement(ElementName = "actualValue")]
        public string ActualValue { get; set; }

        [XmlElement(ElementName = "expectedValue")]
        public string ExpectedValue { get; set; }

        /// <summary>
        /// IsNullable makes a null Error serialize as an empty element marked xsi:nil instead of
        /// being left out.
        /// </summary>
        [XmlElement(ElementName = "error", IsNullable = true)]
        public Error Error { get; set; }
    }
    public class Error
    {
        [XmlElement(ElementName = "errorCode")]
        public int ErrorCode;

        [XmlElement(ElementName = "errorString")]
        public string ErrorString;
    }

}
