/*
 * Builds game character definitions from compiled content through a set of ContentTypeReader
 * subclasses, one per data type. Each reader creates a fresh object and fills its fields with
 * sequential ReadObject calls, so the read order is the on-disk layout. Nested members such as
 * parts, behaviors, effects, hit shapes and positions are not read inline. They are read by asking
 * ReadObject for their type, which dispatches to the matching reader below. Reading a
 * CharacterData therefore walks this whole tree of readers, depth first, in field order.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;


namespace OctagonLibrary.Character
{
    /// <summary>
    /// Root reader: each CharacterData is assembled from nine values read in a fixed order, so
    /// inserting, removing or reordering a read shifts every later field out of step with the
    /// stream.
    /// </summary>
    public class CharacterDataReader : ContentTypeReader<CharacterData>
    {
        /// <summary>
        /// existingInstance is ignored, so every call returns a newly built object even when the
        /// content manager offers one to reuse.
        /// </summary>
        protected override CharacterData Read(ContentReader input, CharacterData existingInstance)
        {
            CharacterData data = new CharacterData();

            data.Type = input.ReadObject<CharacterType>();
            data.Detailes = input.ReadObject<CharacterDetailesType>();
            // Radius, Power and ShieldDamage go through ReadObject rather than ReadSingle or
            // ReadByte, so the stream must hold them in ReadObject's typed-object form.
            data.Radius = input.ReadObject<float>();
            data.Power = input.ReadObject<byte>();
            data.ShieldDamage = input.ReadObject<byte>();
            data.ShotType = input.ReadObject<ShotBehavior>();
            // Behavior and Effect are delegated to CharacterBehaviorReader and
            // CharacterEffectReader, which consume their own sub-fields before the Parts array is
            // read.
            data.Behavior = input.ReadObject<CharacterBehavior>();
            data.Effect = input.ReadObject<CharacterEffect>();
            // Read last, as an array: each element is built by CharacterPartReader.
            data.Parts = input.ReadObject<CharacterPart[]>();
           
         
            return data;

        }
    }



    /// <summary>
    /// Reads one model part: its asset name, its placement via CharacterTransformReader, its hit
    /// shapes and its animation set.
    /// </summary>
    public class CharacterPartReader : ContentTypeReader<CharacterPart>
    {
        protected override CharacterPart Read(ContentReader input, CharacterPart existingInstance)
        {
            CharacterPart part = new CharacterPart();

            part.AssetName = input.ReadObject<string>();
            part.Transform = input.ReadObject<CharacterTransform>();
            // Each PartHit in the array is read by PartHitReader, whose Min and Max in turn go
            // through PositionParamReader.
            part.Hit = input.ReadObject<PartHit[]>();
            part.Animation = input.ReadObject<PartAnimation>();
            
            return part;

        }
    }


    /// <summary>
    /// Reads the AI settings: the preset, three flags, then four nested blocks handled by
    /// BehaviorSerchReader, BehaviorSegmentReader, CharacterPathDataDataReader and
    /// BehaviorWaitReader, in that order.
    /// </summary>
    public class CharacterBehaviorReader : ContentTypeReader<CharacterBehavior>
    {
        protected override CharacterBehavior Read(ContentReader input, CharacterBehavior existingInstance)
        {
            CharacterBehavior data = new CharacterBehavior();

            data.Preset = input.ReadObject<CharacterAIType>();
            data.Linkbreak = input.ReadObject<bool>();
            data.Anglesync = input.ReadObject<bool>();
            data.Wallbreak = input.ReadObject<bool>();
            data.Serch = input.ReadObject<BehaviorSerch>();
            data.Segment = input.ReadObject<BehaviorSegment>();
            data.Path = input.ReadObject<CharacterPathData>();
            data.Wait = input.ReadObject<BehaviorWait>();

            return data;
        }
    }




    /// <summary>
    /// Three floats in the order Angele, Radius, Speed.
    /// </summary>
    public class BehaviorSerchReader : ContentTypeReader<BehaviorSerch>
    {
        protected override BehaviorSerch Read(ContentReader input, BehaviorSerch existingInstance)
        {
            BehaviorSerch data = new BehaviorSerch();

            data.Angele = input.ReadObject<float>();
            data.Radius = input.ReadObject<float>();
            data.Speed = input.ReadObject<float>();

            return data;
        }
    }

    /// <summary>
    /// A single int Time is the whole record.
    /// </summary>
    public class BehaviorWaitReader : ContentTypeReader<BehaviorWait>
    {
        protected override BehaviorWait Read(ContentReader input, BehaviorWait existingInstance)
        {
            BehaviorWait data = new BehaviorWait();

            data.Time = input.ReadObject<int>();
            
            return data;
        }
    }

    /// <summary>
    /// Segment data reuses CharacterDetailesType, the same type read for CharacterData.Detailes,
    /// followed by a count, a speed and a link flag.
    /// </summary>
    public class BehaviorSegmentReader : ContentTypeReader<BehaviorSegment>
    {
        protected override BehaviorSegment Read(ContentReader input, BehaviorSegment existingInstance)
        {
            BehaviorSegment data = new BehaviorSegment();

            data.Type = input.ReadObject<CharacterDetailesType>();
            data.Count = input.ReadObject<int>();
            data.Speed = input.ReadObject<float>();
            data.Link = input.ReadObject<bool>();

            return data;
        }
    }



    /// <summary>
    /// Four CharacterAnimationData records, always in the order Entrance, Action, Leave, Destroy,
    /// each read by CharacterAnimationDataReader.
    /// </summary>
    public class CharacterEffectReader : ContentTypeReader<CharacterEffect>
    {
        protected override CharacterEffect Read(ContentReader input, CharacterEffect existingInstance)
        {
            CharacterEffect data = new CharacterEffect();

            data.Entrance = input.ReadObject<CharacterAnimationData>();
            data.Action = input.ReadObject<CharacterAnimationData>();
            data.Leave = input.ReadObject<CharacterAnimationData>();
            data.Destroy = input.ReadObject<CharacterAnimationData>();
           
            return data;
        }
    }


    /// <summary>
    /// Reads the type and bone name first, then a radius and a Min/Max pair. All five fields are
    /// read whatever the hit type is.
    /// </summary>
    public class PartHitReader : ContentTypeReader<PartHit>
    {
        protected override PartHit Read(ContentReader input, PartHit existingInstance)
        {
            PartHit data = new PartHit();


            data.Type = input.ReadObject<HitType>();
            data.Bone = input.ReadObject<string>();
            data.Radius = input.ReadObject<float>();
            data.Min = input.ReadObject<CharacterPosition>();
            data.Max = input.ReadObject<CharacterPosition>();

            return data;
        }
    }



    /// <summary>
    /// Uses the same four-stage Entrance/Action/Leave/Destroy layout as CharacterEffectReader,
    /// preceded by two strings naming the asset and the bone.
    /// </summary>
    public class PartAnimationReader : ContentTypeReader<PartAnimation>
    {
        protected override PartAnimation Read(ContentReader input, PartAnimation existingInstance)
        {
            PartAnimation anim = new PartAnimation();

            anim.AssetName = input.ReadObject<string>();
            anim.Bone = input.ReadObject<string>();

            anim.Entrance = input.ReadObject<CharacterAnimationData>();
            anim.Action = input.ReadObject<CharacterAnimationData>();
            anim.Leave = input.ReadObject<CharacterAnimationData>();
            anim.Destroy = input.ReadObject<CharacterAnimationData>();

            return anim;
        }
    }

    /// <summary>
    /// Each animation stage is two strings and an int time.
    /// </summary>
    public class CharacterAnimationDataReader : ContentTypeReader<CharacterAnimationData>
    {
        protected override CharacterAnimationData Read(ContentReader input, CharacterAnimationData existingInstance)
        {
            CharacterAnimationData anim = new CharacterAnimationData();

            anim.Animation = input.ReadObject<string>();
            anim.Effect = input.ReadObject<string>();
            anim.Time = input.ReadObject<int>();
  
            return anim;
        }
    }


    /// <summary>
    /// Reads three strings and a loop flag. This is the reader that CharacterBehaviorReader reaches
    /// through its Path field.
    /// </summary>
    public class CharacterPathDataDataReader : ContentTypeReader<CharacterPathData>
    {
        protected override CharacterPathData Read(ContentReader input, CharacterPathData existingInstance)
        {
            CharacterPathData path = new CharacterPathData();

            path.AssetName = input.ReadObject<string>();
            path.Animation = input.ReadObject<string>();
            path.Action = input.ReadObject<string>();
            path.Loop = input.ReadObject<bool>();
            return path;
        }
    }




    /// <summary>
    /// Position (X, Y, Z), then Scale, then Angle: five floats.
    /// </summary>
    public class CharacterTransformReader : ContentTypeReader<CharacterTransform>
    {
        protected override CharacterTransform Read(ContentReader input, CharacterTransform existingInstance)
        {
            CharacterTransform transform = new CharacterTransform();

            transform.X = input.ReadObject<float>();
            transform.Y = input.ReadObject<float>();
            transform.Z = input.ReadObject<float>();
            transform.Scale = input.ReadObject<float>();
            transform.Angle = input.ReadObject<float>();

            return transform;
        }
    }

    /// <summary>
    /// Reads a bare X, Y, Z position, used for the PartHit Min and Max corners.
    /// </summary>
    public class PositionParamReader : ContentTypeReader<CharacterPosition>
    {
        protected override CharacterPosition Read(ContentReader input, CharacterPosition existingInstance)
        {
            CharacterPosition position = new CharacterPosition();

            position.X = input.ReadObject<float>();
            position.Y = input.ReadObject<float>();
            position.Z = input.ReadObject<float>();
            return position;

        }
    }
}
