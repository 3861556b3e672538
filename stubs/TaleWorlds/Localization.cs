// Stands in for the game's API so the mod builds and runs without the game; written from the
// mod's calls, not the game's code.
using System.Collections.Generic;
using System.Text;
using System.Xml;
using TaleWorlds.Core;

namespace TaleWorlds.Localization
{
    public static class LocalizedTextManager
    {
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>();

        /// <summary>Returns the text stored for the id, or null when there is none.</summary>
        public static string GetTranslatedText(string language, string id)
        {
            return id != null && Texts.TryGetValue(id, out string text) ? text : null;
        }

        /// <summary>Stores a &lt;string id text/&gt; node; a later node with the same id replaces the text.</summary>
        private static void DeserializeStrings(XmlNode node, string modulePath)
        {
            string id = node.Attributes?["id"]?.Value;
            string text = node.Attributes?["text"]?.Value;
            if (!string.IsNullOrEmpty(id) && text != null)
            {
                Texts[id] = text;
            }
        }
    }

    public class TextObject
    {
        private readonly string _value;
        private readonly Dictionary<string, string> _variables = new Dictionary<string, string>();

        public TextObject(string value)
        {
            _value = value ?? string.Empty;
        }

        public void SetTextVariable(string tag, string variable)
        {
            _variables[tag] = variable;
        }

        /// <summary>
        /// Resolves "{=id}fallback" against the registered texts (the fallback when the id is
        /// missing), then fills each {NAME} from this object's variables, then from MBTextManager's.
        /// </summary>
        public override string ToString()
        {
            string text = _value;
            if (text.StartsWith("{="))
            {
                int end = text.IndexOf('}');
                if (end > 0)
                {
                    text = LocalizedTextManager.GetTranslatedText(null, text.Substring(2, end - 2)) ?? text.Substring(end + 1);
                }
            }

            var result = new StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                int close = text[i] == '{' ? text.IndexOf('}', i) : -1;
                string value = null;
                if (close > i && !_variables.TryGetValue(text.Substring(i + 1, close - i - 1), out value))
                {
                    value = MBTextManager.GetTextVariable(text.Substring(i + 1, close - i - 1));
                }

                if (value != null)
                {
                    result.Append(value);
                    i = close + 1;
                }
                else
                {
                    result.Append(text[i]);
                    i++;
                }
            }

            return result.ToString();
        }
    }
}
