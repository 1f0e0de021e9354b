/*
 * Base for objects that steer one CharacterObject: it holds the shared CharacterManager, a target
 * and an active flag, and leaves Reset and Update empty for subclasses, which write into the
 * caller's CharacterState by reference.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary.Input;
using OctagonLibrary.Character;

namespace Octagon.PlayGame
{
	public class CharacterControler
	{
		CharacterManager charactermanager;

		public CharacterManager CharacterManager{ get{ return charactermanager; } }

		CharacterObject target;

		public CharacterObject Target{ get{ return target; } set{ target = value; } }

		protected bool isActive;
		public bool IsActive{ get{ return isActive; } set{ isActive = value; } }

		public CharacterControler(CharacterManager charaManager)
		{
			charactermanager = charaManager;
		}
		
		public virtual void Reset()
		{
		}
		
		public virtual void Update(GameTime gameTime, ref CharacterState state)
		{
		}
		
	}
}
