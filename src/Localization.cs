using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Texts by key from Resources/Localization.txt (`key=value` lines, `\n` for a line break).
/// </summary>
public class Localization
{
    private static Dictionary<string, string> dictionary = null;

    /// <summary>The text for key; the key itself when it is missing.</summary>
    public static string lookupInDictionary(string key)
    {
        if (dictionary == null)
        {
            dictionary = new Dictionary<string, string>();
            foreach (string line in Resources.Load<TextAsset>("Localization").text.Split('\n'))
            {
                int split = line.IndexOf('=');
                if (split > 0)
                {
                    dictionary[line.Substring(0, split)] = line.Substring(split + 1).TrimEnd('\r').Replace("\\n", "\n");
                }
            }
        }
        string value;
        return dictionary.TryGetValue(key, out value) ? value : key;
    }
}
