/*
 * Reads a default language code and a language-to-asset table from the content stream. It picks
 * the asset for the current culture's two-letter language code, or the default's asset when that
 * code has no entry. It then loads that LocalizedText and its font through the same ContentManager
 * and wraps the text table with the font.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace OctagonLibrary.Text
{
    public class LocalizedTextDictionaryTypeReader : ContentTypeReader<LocalizedTextDictionary>
    {
    	protected override LocalizedTextDictionary Read(ContentReader input, LocalizedTextDictionary existingInstance)
    	{
    		System.Globalization.CultureInfo info = System.Globalization.CultureInfo.CurrentCulture;
    		string cultureString = info.TwoLetterISOLanguageName;
    		string defaultLang = input.ReadString();
    		Dictionary<string, string> dic = input.ReadObject<Dictionary<string, string>>();

    		string file = "";
    		// For example, a current culture of "ja" with a "ja" entry uses that asset; any other
    		// language falls back, and a default missing from the table makes the lookup throw.
    		if(dic.ContainsKey(cultureString) == true)
    		{
    			file = dic[cultureString];
    		}
    		else
    		{
    			file = dic[defaultLang];
    		}
    		
    		LocalizedText text = input.ContentManager.Load<LocalizedText>(file);
			SpriteFont font = input.ContentManager.Load<SpriteFont>(text.FontAsset);
			// Wraps the loaded table directly, so the dictionary and the LocalizedText share
			// entries.
			LocalizedTextDictionary lcd = new LocalizedTextDictionary(text.TextList);
			lcd.Font = font;

			return lcd;

    	}

    }
}
