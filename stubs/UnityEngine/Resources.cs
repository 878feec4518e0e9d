// Stand-in for the game engine: Resources.Load (plain data files read for real, blank placeholders for art) and TextAsset.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>Loads assets by path.</summary>
    public static class Resources
    {
        /// <summary>A TextAsset reads &lt;base dir&gt;/Resources/&lt;path&gt;.txt (null when missing); any other type is a
        /// blank placeholder named after the path's last part (a GameObject placeholder is in no scene).</summary>
        public static T Load<T>(string path) where T : Object
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (typeof(T) == typeof(TextAsset))
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
                return File.Exists(file) ? (T)(Object)new TextAsset(File.ReadAllBytes(file)) { name = name } : null;
            }
            if (typeof(T) == typeof(GameObject)) return (T)(Object)new GameObject(name, true);
            if (typeof(T) == typeof(Material)) return (T)(Object)new Material(name);
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = name;
            return asset;
        }
    }

    /// <summary>A text or binary data file.</summary>
    public class TextAsset : Object
    {
        internal TextAsset(byte[] data) { bytes = data; }

        public byte[] bytes { get; }
        /// <summary>The bytes as UTF-8 text (a byte order mark is dropped).</summary>
        public string text { get { using (var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8)) return reader.ReadToEnd(); } }
    }
}
