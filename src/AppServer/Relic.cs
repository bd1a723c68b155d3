namespace AppServer
{
    /// <summary>
    /// Relic remote condition data.
    /// </summary>
    public sealed class Relic : JsonObjectDict
    {
        /// <summary>
        /// The capacity matches the two fields below.
        /// </summary>
        public Relic()
            : base(2)
        {
        }

        /// <summary>
        /// Gets or sets the id of the relic.
        /// </summary>
        public string id{
			get { return GetString("id");}
			set { this["id"]= value;}
		}

		public int lvl
		{
			get { return GetInt("lvl");}
			set { this["lvl"]= value;}
		}
    }
}
