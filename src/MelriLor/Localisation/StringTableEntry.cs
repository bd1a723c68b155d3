/*
 * Serializable localisation string record holding a key, its translated value and a category, with
 * a constructor that copies all three fields from another entry.
 */
namespace MelriLor.Localisation
{
    using MelriLor.Localisation.Definitions;    

    [System.Serializable]
    public class StringTableEntry
    {
        public string Key;
        public string Value;
        public string Category;

        public StringTableEntry(string k, string v, string c)
        {
            Key = k;
            Value = v;
            Category = c;
        }

        public StringTableEntry(StringTableEntry entry)
        {
            Key = entry.Key;
            Value = entry.Value;
            Category = entry.Category;
        }
    }
}
