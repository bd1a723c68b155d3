/// <summary>
/// The subscriptions and monthly cards, found by "sub_id".
/// </summary>
public class SubscriptionDatabase : SerializableDatabase<SubscriptionDefinition>
{
}
