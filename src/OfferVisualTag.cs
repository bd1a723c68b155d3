/// <summary>
/// Where an offer visual may be shown: the ids an offer names for its popup, store section and
/// icon; a visual can carry several.
/// </summary>
[System.Flags]
public enum OfferVisualTag
{
	None = 0,
	Popup = 1,
	StoreSection = 2,
	Icon = 4,
}
