/*
 * Builds a character's runtime description from CharacterData. It copies radius, power and shield
 * damage, and wraps each part definition in a CharacterPartInfo. When the data has a behavior, it
 * prepares that behavior on a background thread. Update and Draw walk the parts in list order and
 * pass each part its index, which must line up with the bone transforms of the CharacterObject
 * given.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OctagonLibrary.Character;


namespace Octagon.PlayGame
{
    /// <summary>
    /// パーツの持つデータをまとめた基底クラス
    /// </summary>
    public class CharacterInfo
    {
          /// <summary>
          /// Filled once in the constructor, in the order of data.Parts; each entry's position is
          /// the bone index Draw uses.
          /// </summary>
          private List<CharacterPartInfo> parts = new List<CharacterPartInfo>();
        public List<CharacterPartInfo> Parts { get { return parts; } }

        protected float radius = 5.0f;
        public float CollisionRadius { get { return radius; } set { radius = value; } }

        protected CharacterState state = new CharacterState();
        public CharacterState InitState { get { return state; } }
        //行動パターンのデータ用ポインタ
        CharacterData Cdata;
        /// <summary>
        /// Null when the data has no behavior; Behavior then returns the field without waiting.
        /// </summary>
        System.Threading.Thread LoadThread;
        CharacterBehavior behavior;
        /// <summary>
        /// Join makes the caller wait for AILoad to finish, so the search angle and Pathmotion are
        /// prepared before the behavior is handed out; after the thread ends, Join returns at once.
        /// </summary>
        public CharacterBehavior Behavior { get { if (LoadThread != null) { LoadThread.Join(); } return behavior; } }

        byte power;
        public byte Power { get { return power; } }
        byte shielddamage;
        public byte ShieldDamage { get { return shielddamage; } }
        /// <summary>
        /// キャラクター情報のコンストラクタ。
        /// 行動パターンがあれば別スレッドでロードする。
        /// </summary>
        public CharacterInfo(GameTask task, CharacterData data)
        {
            radius = data.Radius;
            power = data.Power;
            shielddamage = data.ShieldDamage;

            Cdata = data;
            if (data.Behavior != null)
            {
                // LoadThread is assigned before Start so AILoad can use it; building the parts
                // below runs while loading continues.
                LoadThread = new System.Threading.Thread(AILoad);
                LoadThread.Start();
            }

            foreach (CharacterPart partdata in data.Parts)
            {
                CharacterPartInfo info = new CharacterPartInfo(task ,this, partdata);
                parts.Add(info);
            }
        }

        private void AILoad()
        {
            // Pins the loader to hardware thread 3 through the XNA thread affinity call.
            LoadThread.SetProcessorAffinity(new int[] { 3 });
            behavior = Cdata.Behavior;
            if (behavior.Serch != null)
            {
                // The stored angle is read as degrees and replaced with radians, for example 90
                // becomes about 1.571.
                behavior.Serch.Angele = MathHelper.ToRadians(behavior.Serch.Angele);

            }
            if (behavior.Path != null)
            {
                // Uses the game scene's content manager from GameTask.Instance; the model's Tag is
                // cast to AnimationData, and Path.Animation selects a clip from it.
                Model model = GameTask.Instance.GameScene.ContentManager.Load<Model>(behavior.Path.AssetName);
                OctagonLibrary.Graphics.AnimationData data = model.Tag as OctagonLibrary.Graphics.AnimationData;
                OctagonLibrary.Graphics.AnimationClip clip = data.AnimationClips[behavior.Path.Animation];
                clip.Decompose();
                // After the clip is split into keyframe sets, only the set chosen by Path.Action
                // is kept.
                behavior.Pathmotion = clip.Keyframeset[behavior.Path.Action];
            }
        }
        /// <summary>
        /// 更新処理
        /// </summary>
        /// <param name="gameTime">時間情報</param>
        /// <param name="obj">情報を更新する為の実体を引数として与える</param>
        public void Update(GameTime gameTime, CharacterObject obj, ref CharacterState state)
        {
            // State is passed by reference, so each part can change the caller's state in turn.
            for (int i = 0; i < parts.Count; i++)
            {
              
                //更新
                parts[i].Update(gameTime ,i, obj ,ref state);
            }
        }

        /// <summary>
        /// 描画処理
        /// </summary>
        /// <param name="gameTime">時間情報</param>
        /// <param name="effect">描画に使用するエフェクト</param>
        /// <param name="obj">情報を表示する実体を引数として与える</param>
        public void Draw(GameTime gameTime, EffectBase effect, CharacterObject obj , ref CharacterState state)
        {
            for (int i = 0; i < parts.Count; i++)
            {
                // obj.BoneTransforms needs at least as many entries as parts, in the same order.
                parts[i].Draw(gameTime, effect, obj.BoneTransforms[i], ref state);
            }
        }
    }
}
