/*
 * Groups shader state for drawing the play field and characters. CommonEffectParam holds handles
 * to parameters shared across draws, and PartEffectParam holds one part's texture and material
 * colors. EffectBase owns the Effect and forwards each draw to Field or CharacterManager, passing
 * itself so they can set parameters on it. Each Draw method does nothing while its target is null.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OctagonLibrary;
using OctagonLibrary.Graphics;
using OctagonLibrary.Character;
using OctagonLibrary.Text;

namespace Octagon.PlayGame
{
	public class CommonEffectParam
	{
		public EffectParameter View;
		public EffectParameter Projection;
		public EffectParameter World;
		public EffectParameter Texture;

		public EffectParameter Ambient;
		public EffectParameter Diffuse;
		public EffectParameter Emissive;

		public EffectParameter HSV;
		public EffectParameter UseHSV;
		public EffectParameter Specular;
		public EffectParameter SpecularPower;

		public EffectParameter NumBlend;
		public EffectParameter Time;

		public EffectParameter LightTM;
		public EffectParameter LightVector;

	}

	public class PartEffectParam
	{
		public Texture2D Texture;

		public Vector3 DiffuseColor;
		public Vector3 EmissiveColor;

		public Vector3 SpecularColor;
		public float SpecularPower;
	}

	public class EffectBase : IDisposable
	{
		protected CommonEffectParam commonparam = new CommonEffectParam();

		public CommonEffectParam CommonParam { get { return commonparam; } }

		public Field Field { get; set; }
		public CharacterManager CharacterManager { get; set; }
		public GameCamera Camera { get; set; }

		protected Effect effect;

		public EffectBase()
		{
		}

		/// <summary>
		/// Nulls effect after disposing it, so a second call does nothing.
		/// </summary>
		public void Dispose()
		{
			if(effect != null)
			{
				effect.Dispose();
				effect = null;
			}
		}

		/// <summary>
		/// Pushes parameter values set since the last commit; needs effect to be assigned by a
		/// subclass, because the base constructor leaves it null.
		/// </summary>
		public virtual void CommitChanges()
		{
			effect.CommitChanges();
		}

		public void DrawaField(GameTime gametime)
		{
			if(Field != null) Field.Draw(gametime, this);
		}

		public void DrawaUnder(GameTime gametime)
		{
			if(Field != null) Field.DrawUnder(gametime, this);
		}

		public void DrawaFieldSurface(GameTime gametime)
		{
			if(Field != null) Field.Surface.Draw(gametime, this);
		}

		public void DrawaFieldUp(GameTime gametime)
		{
			if(Field != null) Field.DrawUp(gametime, this);
		}


		public void DrawFieldbreak(GameTime gametime)
		{
			if(Field != null) Field.DrawFieldbreak(gametime, this);
		}

		public void DrawCharacter(GameTime gametime,bool cutunder)
		{
			if(CharacterManager != null) CharacterManager.Draw(gametime, this, cutunder);
		}

	}
}
