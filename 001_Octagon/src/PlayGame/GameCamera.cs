/*
 * Chase camera that rises while IsCameraMove is set and eases back down otherwise, on top of a
 * base height raised through BaseHeight that decays back to its default. Its height stays between
 * 180 and 310 except when SetCameraPos changes it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary.Character;
using OctagonLibrary.Graphics;

namespace Octagon.PlayGame
{
	public class GameCamera : DepthCamera
	{
		float cameraYPos;

		const float defaultheight = 180;
		const float defaultangle = -12.56f;
		const float defaultdepth = 20;

		const float maxheight = 310;

		bool isCameraMove;

		public bool IsCameraMove{ set{ isCameraMove = value; } }

		float baseheight;


		/// <summary>
		/// Adds value to the default 180 and clamps the result to [180, 310]; for example, 200
		/// gives 380, which becomes 310, and a negative value gives 180.
		/// </summary>
		public float BaseHeight
		{
			set
			{
				baseheight = defaultheight + value;
				if(baseheight < defaultheight)
				{
					baseheight = defaultheight;
				}else if(baseheight > maxheight)
				{
					baseheight = maxheight;
				}

			}
		}


		public GameCamera()
		{
			baseheight = defaultheight;
			AspectRatio = GameMain.Instance.GraphicsDevice.Viewport.Width / (float)GameMain.Instance.GraphicsDevice.Viewport.Height;
			
			Reset();			
		}
		
		public void Reset()
		{
			Angle = defaultangle;
			Depth = defaultdepth;
			Height = defaultheight;
		}


		
		/// <summary>
		/// The rise offset climbs 3 per frame up to 100, or falls 3.5 per frame down to 0, while
		/// baseheight drops 1.5 per frame toward 180. Example: baseheight 250 plus offset 100 gives
		/// 350, capped at 310.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			if(isCameraMove)
			{
				cameraYPos += 3;
				if(cameraYPos > 100)
				{
					cameraYPos = 100;
				}
				

			}else{
				cameraYPos -= 3.5f;
				if(cameraYPos < 0)
				{
					cameraYPos = 0;
				}
			}

			if(baseheight > defaultheight)
			{
				baseheight -= 1.5f;
				if(baseheight < defaultheight){ baseheight = defaultheight; }
			}


			float height = baseheight + cameraYPos;

			if(height > maxheight){height = maxheight;}

			Height = height;

			base.Update(gameTime);
		}
		
		public void SetCameraPos(GamePadState gamePadState)
		{
			Height += gamePadState.ThumbSticks.Right.Y * 10;

		}
		
		/// <summary>
		/// Scales X and Z toward the origin but keeps Y; for example, (10, 5, 20) becomes (7, 5,
		/// 14).
		/// </summary>
		public void SetLookAt(Vector3 pos)
		{
			//カメラの自然さを出すために注目点を調整
			float rate = 0.7f;
			Vector3 lookAt = pos * rate;

			lookAt.Y = pos.Y;
			LookAt = lookAt;
		}
		
	}
}
