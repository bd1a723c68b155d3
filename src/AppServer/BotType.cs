namespace AppServer
{
    /// <summary>
    /// Whether a leaderboard entry is a real player or a bot, and how hard the bot is.
    /// </summary>
    public enum BotType
    {
        Real,
        Easy,
        Medium,
        Hard
    }
}
