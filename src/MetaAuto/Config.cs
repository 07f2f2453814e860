/*
 * Holds the texts used when writing an automata model, seeded with defaults and optionally
 * overlaid from an XML config file. Lookups either read a key that always has a default or fall
 * back to a value the caller gives.
 */
using System.Collections.Generic;
using System.Xml;

namespace MetaAuto
{
    /// <summary>
    /// Texts used to write the model: brackets, operations, node templates and delimeters.
    /// </summary>
    public class Config
    {
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>
        {
            ["bracketStart"] = "(",
            ["bracketEnd"] = ")",
            ["binaryOperation and"] = " & ",
            ["binaryOperation or"] = " | ",
            ["unaryOperation not"] = "!",
            ["actionDelimeter"] = "\n",
            ["automatasDelimeter"] = "\n",
            ["outputActionDelimeter"] = "\n",
        };

        public Config()
        {
        }

        /// <summary>
        /// Reads the config file; what it leaves out keeps its default.
        /// </summary>
        public Config(string configFile)
        {
            XmlDocument document = new XmlDocument();
            document.Load(configFile);
            // Only descendants of the config root are read, so attributes on the root element
            // itself are ignored.
            foreach (XmlElement element in document.SelectNodes("/config//*"))
            {
                // An element with a text attribute yields one key such as "binaryOperation and" or
                // "template x". Any other element copies each attribute under its bare name, so
                // its element name and nesting do not matter: <condition bracketStart='['/> sets
                // bracketStart.
                if (element.HasAttribute("text"))
                {
                    string key = element.GetAttribute(element.Name == "template" ? "name" : "type");
                    texts[element.Name + " " + key] = element.GetAttribute("text");
                }
                else
                {
                    foreach (XmlAttribute attribute in element.Attributes)
                        texts[attribute.Name] = attribute.Value;
                }
            }
        }

        private string Get(string key, string otherwise)
        {
            return texts.TryGetValue(key, out string text) ? text : otherwise;
        }

        /// <summary>
        /// Direct indexing cannot miss, because each of these keys has a default and loading only
        /// overwrites entries.
        /// </summary>
        public string GetTransitionConditionBracketStart() { return texts["bracketStart"]; }
        public string GetTransitionConditionBracketEnd() { return texts["bracketEnd"]; }
        public string GetStateActionDelimeter() { return texts["actionDelimeter"]; }
        public string GetStateAutomatasDelimeter() { return texts["automatasDelimeter"]; }
        public string GetTransitionOutputActionDelimeter() { return texts["outputActionDelimeter"]; }
        public string GetTransitionConditionBinaryOperation(string type) { return Get("binaryOperation " + type, type); }
        public string GetTransitionConditionUnaryOperation(string type) { return Get("unaryOperation " + type, type); }
        /// <summary>
        /// Without a template, the default {0} leaves the node's name unchanged.
        /// </summary>
        public string GetTemplateByName(string name) { return Get("template " + name, "{0}"); }
    }
}
