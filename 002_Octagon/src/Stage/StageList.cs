/*
 * Maps an XML StageList element: a Start attribute plus repeated Stage children, each read into a
 * StageDef of four string attributes.
 */
using System.Xml;
using System.Xml.Serialization;

namespace OctagonLibrary.Stage
{
    [XmlRoot("StageList")]
    public class StageList
    {
        [XmlAttribute]
        public string Start;

        [XmlElement("Stage")]
        public StageDef[] StageDefList = null;
    }

    public class StageDef
    {
        [XmlAttribute]
        public string id;
        [XmlAttribute]
        public string AssetName;
        [XmlAttribute]
        public string Success;
        [XmlAttribute]
        public string Fail;
    }
}
