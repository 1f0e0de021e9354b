using System;

using Microsoft.Xna.Framework;

using OctagonLibrary.Character;

namespace Octagon.PlayGame
{
	/// <summary>
	/// 設定データ
	/// </summary>
	public class CharacterState
	{
		/// <summary>
		/// A byte, so IDs run from 0 to 255.
		/// </summary>
		public byte id;					/// <summary>ID</summary>
		public CharacterType type;		/// <summary>キャラクタータイプ</summary>
		public CharacterDetailesType detailes;	/// <summary>キャラクター内部分類</summary>
		public CharcterColor color;		/// <summary>キャラクターの分類</summary>
		public float hsv;				/// <summary>HSV差分</summary>
		public CharacterObject Parent;	/// <summary>親キャラクター</summary>

		public CharacterObject Object;	/// <summary>オブジェクト</summary>
		
		public CharacterStateType State;////	<summary>状態</summary>
		
		public Vector3 Position;		/// <summary>座標</summary>
		public Vector3 InitPosition;	/// <summary>初期座標</summary>
		public float Scale;				/// <summary>スケール</summary>
		public float PathScale;			/// <summary>初期スケール</summary>
		public float Angle;				/// <summary>Y軸回転</summary>
		public float InitAngle;			/// <summary>初期Y軸回転</summary>

		public Vector3 Velocity;		/// <summary>速度</summary>
		public float Radius;			/// <summary>当たり判定半径</summary>
		public TimeSpan Time;			/// <summary>時間</summary>
		public TimeSpan EffectTime;		/// <summary>エフェクト時間</summary>
		public TimeSpan PathTime;		/// <summary>時間(パス用)</summary>
		public int AITime;				/// <summary>AI実行時間</summary>

		public int InvincibleCount;		/// <summary>無敵カウント</summary>
		public int Power;				/// <summary>パワー</summary>
		public int RevivalTime;			/// <summary>復活時間</summary>
		public bool IsCore;				/// <summary>核フラグ</summary>
		public bool IsFrame;			/// <summary>枠フラグ</summary>

		public Matrix Transform;		/// <summary>トランスフォーム</summary>
		public bool Linkbreak;			/// <summary>切れてるかリンク確認用 ( 分割状態から切り離された場合のみ切れてる状態にする 復活すると切れてない状態にする )</summary>
		
		public float initspeed;			/// <summary>この状態に以降した時点での初速度</summary>

		public Vector3 effectPos;		/// <summary>エフェクト座標</summary>
	}
}
