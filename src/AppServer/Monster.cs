namespace AppServer
{
    /// <summary>
    /// Monster remote condition data.
    /// </summary>
    public sealed class Monster : JsonObjectDict
    {
        /// <summary>
        /// The capacity matches the four fields below.
        /// </summary>
        public Monster()
            : base(4)
        {
        }

        /// <summary>
        /// Gets or sets the id of the monster.
        /// </summary>
        public string id{
			get { return GetString("id");}
			set { this["id"]= value;}
		}

		/// <summary>
		/// A missing key reads as 0, so it cannot be told apart from an explicit 0.
		/// </summary>
		public int loc
		{
			get { return GetInt("loc");}
			set { this["loc"]= value;}
		}
		
		public int rm
		{
			get { return GetInt("rm");}
			set { this["rm"]= value;}
		}

		public int lvl
		{
			get { return GetInt("lvl");}
			set { this["lvl"]= value;}
		}
    }
}
