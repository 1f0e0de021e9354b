/*
 * Holds one animation: its total length and a set of keyframe tracks keyed by bone name.
 * OptimizeModel must run against a Model before KeyframesetbyIndex is used, because that array
 * stays null until then.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace OctagonLibrary.Graphics
{
    
    public class AnimationClip
    {
        private TimeSpan totaltime;
        private IDictionary<string, KeyframeSet> keyframeset;

        /// <summary>
        /// Parallel to model.Bones: slot i holds the track for bone i, or null when the clip has no
        /// track for that bone.
        /// </summary>
        private KeyframeSet[] keyframesetbyindex;
        

        public TimeSpan Totaltime
        {
            get
            {
                return totaltime;
            }
            set
            {
                totaltime = value;
            }
        }

        public IDictionary<string, KeyframeSet> Keyframeset
        {
            get
            {
                return keyframeset;
            }
            set
            {
                keyframeset = value;
            }
        }

        public KeyframeSet[] KeyframesetbyIndex
        {
            get
            {
                return keyframesetbyindex;
            }
        }

        /// <summary>
        /// Starts with an empty dictionary, so Keyframeset is never null after this constructor.
        /// </summary>
        public AnimationClip()
        {
            keyframeset = new Dictionary<string, KeyframeSet>();
        }

        /// <summary>
        /// Maps the name-keyed tracks to bone indices so per-frame lookups can index an array
        /// instead of hashing names. It must be rerun if the clip is applied to a model with a
        /// different bone list.
        /// </summary>
        public void OptimizeModel(Model model)
        {
            var root = model.Root;
            int num = model.Bones.Count;
            keyframesetbyindex = new KeyframeSet[num];
            for (var i = 0; i < num; i++)
            {
                var bone = model.Bones[i];
                if(Keyframeset.ContainsKey(bone.Name))
                {
                    keyframesetbyindex[i] = Keyframeset[bone.Name];
                }
                else
                {
                    keyframesetbyindex[i] = null;
                }
            }
        }


        /// <summary>
        /// Keeps the passed dictionary object itself, so later changes to keyset are seen by this
        /// clip.
        /// </summary>
        public AnimationClip(TimeSpan total, IDictionary<string, KeyframeSet> keyset)
        {
            totaltime = total;
            keyframeset = keyset;
        }

        /// <summary>
        /// Forwards Decompose to every track in the dictionary. Tracks reachable only through
        /// KeyframesetbyIndex are the same objects.
        /// </summary>
        public void Decompose()
        {
            foreach (var key in Keyframeset)
            {
                key.Value.Decompose();
            }
        }
    }
}
