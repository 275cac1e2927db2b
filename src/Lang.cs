/*
 * Loads one language's strings from the lang XML resource into a static dictionary and serves
 * lookups from it. setLanguage skips ahead to an element named after the language, then maps each
 * string element's first attribute to its text until that element closes. getString needs
 * setLanguage to have run first, because the dictionary is only created there.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;

public class Lang {

    static XmlTextReader reader;
    static Dictionary<string, string> dictionary;
    public static string currentLang;
    static string currentElement;

    public static void setLanguage(string language) {
        // Calling again with the same language keeps the table already loaded.
        if(currentLang != language) {
            dictionary = new Dictionary<string, string>();
            currentLang = language;
            byte[] bytes = Encoding.UTF8.GetBytes(Resources.Load<TextAsset>("Xmls/lang").text);
            reader = new XmlTextReader(new MemoryStream(bytes));
            // With no resolver, external resources referenced by the XML are not resolved.
            reader.XmlResolver = null;
            bool isActiveLang = false;
            bool endOfReading = false;
            bool isString = false;
            while (reader.Read() && !endOfReading) {
                if (isActiveLang) {
                    switch (reader.NodeType) {
                        case XmlNodeType.Element:
                            if (reader.Name == "string") {
                                isString = true;
                                // Moves to the element's first attribute, whose value becomes the
                                // key whatever its name.
                                reader.MoveToNextAttribute();
                                currentElement = reader.Value;
                            } else {
                                isString = false;
                            }
                            break;
                        case XmlNodeType.Text:
                            if (isString) {
                                // Dictionary.Add throws if a key repeats within the language.
                                dictionary.Add(currentElement, reader.Value);
                            }
                            isString = false;
                            break;
                        case XmlNodeType.EndElement:
                            if (reader.Name == language) {
                                endOfReading = true;
                            }
                            break;
                        default:
                            break;
                    }
                } else {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == language) {
                        isActiveLang = true;
                    }
                }
            }
        }
    }

    public static string getString(string stringId) {
        if(dictionary.ContainsKey(stringId)) {
            return dictionary[stringId];
        } else {
            // A missing id returns null rather than throwing.
            return null;
        }
    }
}
