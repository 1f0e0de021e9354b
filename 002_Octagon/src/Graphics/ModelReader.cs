/*
 * Content pipeline readers that rebuild skinned-animation data from a compiled asset.
 * AnimationData is built from a dictionary of named AnimationClips, each clip from a duration and
 * a dictionary of KeyframeSets, each set from a list of Keyframes, and each keyframe from a bone
 * index, a time and a transform. Nested values are read through ReadObject, so each type's
 * registered reader decodes its own part. The read order in every Read must match the order the
 * writer emitted.
 */
using System;
using System.Collections.Generic;



using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;


namespace	OctagonLibrary.Graphics
{
	public	class	AnimationDataReader	:	ContentTypeReader<AnimationData>
	{
		protected override AnimationData Read(ContentReader input, AnimationData existingInstance)
		{
			IDictionary<string, AnimationClip> clips=input.ReadObject<IDictionary<string, AnimationClip>>();
			return	new	AnimationData(clips);
		}
	}

	public	class	AnimationClipReader	:	ContentTypeReader<AnimationClip>
	{
		protected override AnimationClip Read(ContentReader input, AnimationClip existingInstance)
		{
			TimeSpan	duration=input.ReadObject<TimeSpan>();
			IDictionary<string, KeyframeSet> keyframes=input.ReadObject<IDictionary<string, KeyframeSet>>();
			return	new	AnimationClip(duration,keyframes);
		}
	}

	public	class	KeyframeSetReader	:	ContentTypeReader<KeyframeSet>
	{
		protected override KeyframeSet Read(ContentReader input, KeyframeSet existingInstance)
		{
			IList<Keyframe> frames=input.ReadObject<IList<Keyframe>>();
			return new KeyframeSet(frames);
		}
	}

	public	class	KeyframeReader	:	ContentTypeReader<Keyframe>
	{
		protected override Keyframe Read(ContentReader input, Keyframe existingInstance)
		{
			// The order is bone index, then time, then transform, and it must match the stream
			// exactly.
			int boneindex		=	input.ReadObject<int>();
			TimeSpan	time	=	input.ReadObject<TimeSpan>();
			Matrix	transform	=	input.ReadObject<Matrix>();
			return	new	Keyframe(boneindex,time,transform);
		}
	}

	public	class	SkinAttachDataReader	:	ContentTypeReader<SkinAttachData>
	{
		protected override SkinAttachData Read(ContentReader input, SkinAttachData existingInstance)
		{
			// SkinAttachData is filled field by field rather than through a constructor: first the
			// bone index, then the inverse bind pose matrix.
			SkinAttachData	data=new	SkinAttachData();
			data.index=input.ReadObject<int>();
			data.inverseBindPose=input.ReadObject<Matrix>();
			return	data;
		}

	}
}
