/*
 * Base dictionary for string-keyed JSON-style data, where subclasses expose typed properties that
 * read through GetInt or GetString and write straight into the dictionary.
 */
namespace AppServer
{
	public abstract class JsonObjectDict : System.Collections.Generic.Dictionary<string, object>
	{
		public JsonObjectDict( int initialCapacity ) : base(initialCapacity)
		{
		}

		protected int GetInt(string key)
		{
			var outVal = 0;
			object jsonInt;
			// A missing key gives 0, and a value Convert cannot turn into an int throws.
			if(TryGetValue(key, out jsonInt))
			{
				outVal = System.Convert.ToInt32(jsonInt);
			}
			return outVal;
		}

		protected string GetString(string key)
		{
			var outVal = string.Empty;
			object jsonstring;
			if(TryGetValue(key, out jsonstring))
			{
				outVal = System.Convert.ToString(jsonstring);
			}
			return outVal;
		}

	}
}
