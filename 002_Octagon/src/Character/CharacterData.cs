/*
 * Describes one character for XML loading: a root "Character" element whose attributes give its
 * type, detail type, power, radius, shield damage and shot behavior, with child elements for
 * behavior, effect and parts. Each part names an asset, a placement read from a "Set" element, any
 * number of "Hit" volumes and per-state animation data, while the behavior element groups search,
 * segment, path and wait settings. All fields are public, so the serializer fills them directly,
 * and it writes enum attributes as member names.
 */
using System;
using System.Xml.Serialization;

namespace OctagonLibrary.Character
{
    /// <summary>
    /// キャラクターデータの定義
    /// </summary>
    [XmlRoot("Character")]
    public class CharacterData
    {
        /// <summary>
        /// Attributes without an explicit name take the field name, so renaming such a field
        /// changes which XML attribute it reads.
        /// </summary>
        [XmlAttribute]
        public CharacterType Type;
        [XmlAttribute]
        public CharacterDetailesType Detailes;

        /// <summary>
        /// Stays 10 when the XML omits the attribute, because the initializer runs when the object
        /// is constructed, before attributes are applied; as a byte it holds only 0–255.
        /// </summary>
        [XmlAttribute]
        public byte Power = 10;

        [XmlAttribute]
        public float Radius;

        [XmlAttribute]
        public byte ShieldDamage;

        [XmlAttribute]
        public ShotBehavior ShotType;

        [XmlElement("Behavior")]
        public CharacterBehavior Behavior;
        [XmlElement("Effect")]
        public CharacterEffect Effect;
        /// <summary>
        /// Each repeated "Part" element directly under the root becomes one array entry, with no
        /// wrapping element.
        /// </summary>
        [XmlElement("Part")]
        public CharacterPart[] Parts;
    }

    
    /// <summary>
    /// パーツのデータ定義
    /// </summary>
    public class CharacterPart
    {
        [XmlAttribute]
        public string AssetName;

        /// <summary>
        /// Read from a child element named "Set", not "Transform".
        /// </summary>
        [XmlElement("Set")]
        public CharacterTransform Transform;

        /// <summary>
        /// Every "Hit" element under a part adds one entry, so a part can carry several hit
        /// volumes.
        /// </summary>
        [XmlElement("Hit")]
        public PartHit[] Hit;

        [XmlElement("Animation")]
        public PartAnimation Animation;
    }

    /// <summary>
    /// ヒット判定のデータ定義
    /// </summary>
    public class PartHit
    {
        [XmlAttribute]
        public HitType Type;
        [XmlAttribute]
        public float Radius;

        [XmlAttribute]
        public string Bone;

        //球体以外のヒット範囲で利用する
        [XmlElement("Min")]
        public CharacterPosition Min;
        [XmlElement("Max")]
        public CharacterPosition Max;
    }

    public class PartAnimation
    {
        [XmlAttribute]
        public string AssetName;
        [XmlAttribute]
        public string Bone;
        [XmlElement("Entrance")]
        public CharacterAnimationData Entrance;
        [XmlElement("Action")]
        public CharacterAnimationData Action;
        [XmlElement("Leave")]
        public CharacterAnimationData Leave;
        [XmlElement("Destroy")]
        public CharacterAnimationData Destroy;
    }

    public class CharacterBehavior
    {
        [XmlAttribute]
        public CharacterAIType Preset;

        /// <summary>
        /// The element name is fixed by the attribute, so the XML must spell it "Serch" whatever
        /// the field is called.
        /// </summary>
        [XmlElement("Serch")]
        public BehaviorSerch Serch;
        [XmlElement("Segment")]
        public BehaviorSegment Segment;
        [XmlElement("Path")]
        public CharacterPathData Path;
        [XmlElement("Wait")]
        public BehaviorWait Wait;

        /// <summary>
        /// Never read from or written to XML, so it stays null after loading until code assigns it.
        /// </summary>
        [XmlIgnore]
        public Graphics.KeyframeSet Pathmotion;

        [XmlAttribute]
        public bool Linkbreak;
        [XmlAttribute]
        public bool Anglesync;
        [XmlAttribute]
        public bool Wallbreak;
    }

    public class CharacterPathData
    {
        [XmlAttribute]
        public string AssetName;
        [XmlAttribute]
        public string Animation;
        [XmlAttribute]
        public string Action;
        [XmlAttribute]
        public bool Loop;
    }
    
    public class BehaviorSerch
    {
        [XmlAttribute]
        public float Radius;
        [XmlAttribute]
        public float Angele;
        [XmlAttribute]
        public float Speed;
    }
    public class BehaviorSegment
    {
        [XmlAttribute]
        public CharacterDetailesType Type;
        [XmlAttribute]
        public int Count;
        [XmlAttribute]
        public float Speed;
        [XmlAttribute]
        public bool Link;
    }
    public class BehaviorWait
    {
        [XmlAttribute]
        public int Time;
    }

    public class CharacterEffect
    {
        [XmlElement("Entrance")]
        public CharacterAnimationData Entrance;
        [XmlElement("Action")]
        public CharacterAnimationData Action;
        [XmlElement("Leave")]
        public CharacterAnimationData Leave;
        [XmlElement("Destroy")]
        public CharacterAnimationData Destroy;
    }

    public class CharacterAnimationData
    {
        [XmlAttribute]
        public string Animation;
        [XmlAttribute]
        public string Effect;
        [XmlAttribute]
        public int Time;
    }

    public class CharacterTransform
    {
        /// <summary>
        /// X, Y and Z form the position; Scale and Angle are separate attributes on the same "Set"
        /// element.
        /// </summary>
        [XmlAttribute]
        public float X;     // position
        [XmlAttribute]
        public float Y;
        [XmlAttribute]
        public float Z;
        [XmlAttribute]
        public float Scale;
        [XmlAttribute]
        public float Angle;
    }
}
