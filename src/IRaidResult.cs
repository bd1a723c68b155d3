/// <summary>
/// What a finished raid's summary is made from (RaidSummaryScreen.Result for an audit).
/// </summary>
public interface IRaidResult
{
}
