namespace AppServer
{
    /// <summary>
    /// Trap remote condition data.
    /// </summary>
    public sealed class Trap : JsonObjectDict
    {
        /// <summary>
        /// The capacity matches the four fields below.
        /// </summary>
        public Trap()
            : base(4)
        {
        }

        /// <summary>
        /// Gets or sets the id of the trap.
        /// </summary>
        public string id{
			get { return GetString("id");}
			set { this["id"]= value;}
		}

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
