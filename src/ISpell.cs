using MelriLor.Core.Storage;

/// <summary>
/// A spell owned by a caster. It casts when the event its definition waits for arrives (OnTimer,
/// OnTapDamage, PlayerCast) and its cooldown has run out; its effects then run with time.
/// </summary>
public interface ISpell
{
	void OnTimer();
	void OnTapDamage();
	void PlayerCast();

	void UpdateTime(double deltaTime);
	void AddTime(double deltaTime);

	bool HasOngoingEffects();
	bool IsOnCooldown();
	void StopAllEffects();
	void StopEffect(ulong id);
	float TapDamageMultiplier();
	void RecalculateLevelMultipliers();

	bool CanSaveProfile();
	void SaveProfile(DictionaryValue data);
	/// <summary>
	/// data may be null when nothing was saved.
	/// </summary>
	void LoadProfile(DictionaryValue data);
}
