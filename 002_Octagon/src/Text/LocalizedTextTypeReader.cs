/*
 * Rebuilds a LocalizedText from the content stream, which must hold the font asset name followed
 * by the text dictionary.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace OctagonLibrary.Text
{
    public class LocalizedTextTypeReader : ContentTypeReader<LocalizedText>
    {
        protected override LocalizedText Read(ContentReader input, LocalizedText existingInstance)
        {
            LocalizedText ltext = new LocalizedText();
            ltext.FontAsset = input.ReadString();
            ltext.TextList = input.ReadObject<Dictionary<string, string>>();
            return ltext;
        }
    }
}
