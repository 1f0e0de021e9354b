/*
 * Holds a three-component position serialized as an XML element named Position, with X, Y and Z
 * stored as attributes.
 */
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace OctagonLibrary.Character
{
    [XmlRootAttribute("Position")]
    public class CharacterPosition
    {
    	[XmlAttribute]
    	public float X;
    	[XmlAttribute]
    	public float Y;
    	[XmlAttribute]
    	public float Z;
    }
}
