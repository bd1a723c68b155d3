/// <summary>
/// How often an offer's popup opens by itself during one phase of its event.
/// </summary>
public enum PopupDisplayFrequency
{
	Never,
	FirstEventSession,
	EverySession,
}
