using UnityEngine;

/// <summary>
/// The sounds of a defender's view: its attack plays where it stands, a poke on the poke sources.
/// </summary>
public class RaidDefenderSoundController : ACharacterSoundController
{
    private RaidCharacter m_defender;

    public override void Initialize(RaidCharacter character)
    {
        base.Initialize(character);
        m_defender = character;
    }

    public override AudioSource PlayAttackSound(AudioSource source)
    {
        return PlaySoundAtPoint(CollectionAudioKey.Attack, m_defender.Character, transform.position);
    }

    public override AudioSource PlayPokeSound(AudioSource source)
    {
        return m_characterSoundManager.PlayPokeSound(m_defender.Character, CollectionAudioKey.Poke, false, false);
    }
}
