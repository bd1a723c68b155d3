/// <summary>
/// Counts of what happened in the current session, reported when it ends; SessionTracking starts
/// a new count with each session.
/// </summary>
public class SessionStats
{
    public static SessionStats Instance { get; private set; } = new SessionStats();

    public int CouriersSpawned { get; set; }
    public int CouriersTapped { get; set; }
    public int MonstersAssigned { get; set; }
    public int MonstersGained { get; set; }

    public static void Reset()
    {
        Instance = new SessionStats();
    }
}
