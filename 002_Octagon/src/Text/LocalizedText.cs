/*
 * Holds one language's font asset name and its key-to-text table.
 */
using System.Collections.Generic;
namespace OctagonLibrary.Text
{
    public class LocalizedText
    {
        public string FontAsset;
        public Dictionary<string, string> TextList = new Dictionary<string, string>();
    }
}
