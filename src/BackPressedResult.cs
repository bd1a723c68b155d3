/// <summary>
/// What a back press did, as SceneTransitionManager.BackPressed reports it.
/// </summary>
public enum BackPressedResult
{
    NotHandled,
    ConsumedByCustomHandler,
    PopupPopped,
    SectionExited,
}
