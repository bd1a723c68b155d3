/// <summary>
/// The sound effects AudioDatabase holds a clip group for. The room sounds follow MGRoom1 in order,
/// one per room of a location.
/// </summary>
public enum SFXAudioKey
{
    None = 0,
    UI_Button_Generic,
    UI_Button_MonsterUpgrade,
    UI_Generic_PopupOpen,
    TutorialPopup_Dismiss,
    AttackHit_Tap,
    ChestFlow_MonsterCard,
    ChestFlow_SoftCurrency,
    ChestFlow_PremiumCurrency,
    RaidPVPKey,
    RaidPVPPointNoKey,
    RaidAIVictory,
    RaidAIDefeat,
    Presents_Courier_IdleFlap,
    Presents_Courier_ChestFall_Soft,
    Presents_Courier_ChestFall_Premium,
    Presents_Courier_ChestFall_IVI,
    MGRoom1,
    MGRoom2,
    MGRoom3,
}
