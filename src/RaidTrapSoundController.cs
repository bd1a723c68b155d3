/*
 * Plays raid trap attack and poke sounds through the character sound manager, keyed by the trap's
 * Trap value.
 */
using UnityEngine;

public class RaidTrapSoundController : ACharacterSoundController
{
    private RaidTrap m_trap;

    #region Public Methods
    public override void Initialize (RaidCharacter character)
    {
        base.Initialize(character);
        // m_trap stays null for other character types; both play methods need it set.
        if(character is RaidTrap) {
            m_trap = character as RaidTrap;
        }
    }

    public override AudioSource PlayAttackSound (AudioSource source)
    {
        return m_characterSoundManager.PlaySound(CollectionAudioKey.Attack, m_trap.Trap, this, source);
    }

    public override AudioSource PlayPokeSound (AudioSource source)
    {
        return m_characterSoundManager.PlayPokeSound(m_trap.Trap, CollectionAudioKey.Poke, false, false);
    }
    #endregion
}
