/*
 * Maps each CharacterDetailesType to a CharacterInfo through a 70-slot array indexed by the enum's
 * integer value; types missing from the data return null, and a later duplicate replaces the
 * earlier one.
 */
using Microsoft.Xna.Framework;
using OctagonLibrary.Character;

namespace Octagon.PlayGame
{
	//Gameに依存してるので置き場所をここにしました。
	public class CharacterInfoCollection
	{
		GameTask task;

		CharacterInfo[] InfoList;

		public CharacterInfo this[CharacterDetailesType type]{ get{ return InfoList[(int)type]; } }

		public CharacterInfoCollection(GameTask task, CharacterData[] datalist)
		{
			this.task = task;
			
			InfoList = new CharacterInfo[70];
			foreach(CharacterData data in datalist)
			{
				InfoList[(int)data.Detailes] = new CharacterInfo(task, data);
			}

		}
	}
}
