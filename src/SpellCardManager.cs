using System;
using System.Collections.Generic;
using Clicker.Core;
using UnityEngine;

/// <summary>
/// The player's spell cards: one per row of the spell card table, with its unlock and visual rows,
/// starting at level 1. Each card keeps its own profile entry; the manager ticks their spells.
/// Every card with an unlock row is there to be found from the start. The cards picked in the PvP
/// hub go raiding, each cast there through a copy of the spell card effect template.
/// </summary>
public class SpellCardManager : MonoBehaviour, ICollectableManager, IDataLoadable, IUpdatable, IInitialised
{
	/// <summary>
	/// Raised with the card and quantity when a card is bought or levelled up.
	/// </summary>
	public Action<SpellCard, int> OnSpellCardPurchasedEvent = delegate { };

	private const int MaxPickedSpellCards = 3;

	[SerializeField]
	private SpellCardEffect m_spellCardEffectTemplate;

	private SpellCardDatabase m_database;
	private SpellCardLevelDatabase m_levelDatabase;
	private SpellCardUnlockDatabase m_unlockDatabase;
	private SpellCardVisualDatabase m_visualDatabase;
	private readonly List<SpellCard> m_spellCards = new List<SpellCard>();
	private readonly List<ICollectable> m_collectables = new List<ICollectable>();
	private readonly List<SpellCard> m_pickedSpellCards = new List<SpellCard>();
	private readonly List<SpellCardEffect> m_spellCardEffects = new List<SpellCardEffect>();

	public SpellCardLevelDatabase SpellCardLevelDatabase { get { return m_levelDatabase; } }
	public List<ICollectable> Collectables { get { return m_collectables; } }
	public List<SpellCard> PickedSpellCards { get { return m_pickedSpellCards; } }

	public void LoadData(IDataLoader loader)
	{
		loader.Load(SpellCardDatabase.ResourcesDataFile, ref m_database);
		loader.Load(SpellCardLevelDatabase.ResourcesDataFile, ref m_levelDatabase);
		loader.Load(SpellCardUnlockDatabase.ResourcesDataFile, ref m_unlockDatabase);
		loader.Load(SpellCardVisualDatabase.ResourcesDataFile, ref m_visualDatabase);

		m_spellCards.Clear();
		m_collectables.Clear();
		for (int i = 0; i < m_database.Count; ++i)
		{
			var definition = m_database[i];
			var card = new SpellCard(this, definition, m_visualDatabase.GetDefinitionByStringId(definition.ID, true), m_unlockDatabase.GetDefinitionByStringId(definition.ID, true), 1);
			m_spellCards.Add(card);
			m_collectables.Add(card);
			Profile.Instance.Register(card);
		}
	}

	public void Initialise()
	{
		foreach (SpellCard card in m_spellCards)
		{
			if (card.CanBeUnlocked && m_unlockDatabase.GetDefinitionByStringId(card.Id, true) != null)
			{
				card.Unlock();
			}
		}
	}

	public ICollectable GetCollectableById(string id)
	{
		for (int i = 0; i < m_spellCards.Count; ++i)
		{
			if (m_spellCards[i].Id == id)
			{
				return m_spellCards[i];
			}
		}
		return null;
	}

	public int OwnedSpellCardCount()
	{
		return OwnedSpellCards().Count;
	}

	public List<SpellCard> OwnedSpellCards()
	{
		return m_spellCards.FindAll(card => card.IsOwned);
	}

	/// <summary>
	/// Takes a picked card out, or picks it while fewer than three are.
	/// </summary>
	public void TogglePicked(SpellCard card)
	{
		if (!m_pickedSpellCards.Remove(card) && m_pickedSpellCards.Count < MaxPickedSpellCards)
		{
			m_pickedSpellCards.Add(card);
		}
	}

	/// <summary>
	/// A PvP raid's cards, each to be cast through its own copy of the effect template.
	/// </summary>
	public void BeginRaid(List<SpellCard> spellCards)
	{
		foreach (SpellCard card in spellCards)
		{
			SpellCardEffect effect = Instantiate(m_spellCardEffectTemplate, transform);
			effect.Initialize(card);
			m_spellCardEffects.Add(effect);
		}
	}

	/// <summary>
	/// Ends every card spell's running effects and takes the raid's card effects away, as after a
	/// raid.
	/// </summary>
	public void ResetSpellEffects()
	{
		for (int i = 0; i < m_spellCards.Count; ++i)
		{
			m_spellCards[i].ActiveSpell.StopAllEffects();
		}
		foreach (SpellCardEffect effect in m_spellCardEffects)
		{
			Destroy(effect.gameObject);
		}
		m_spellCardEffects.Clear();
	}

	public void UpdateTime(double deltaTime)
	{
		for (int i = 0; i < m_spellCards.Count; ++i)
		{
			m_spellCards[i].UpdateTime(deltaTime);
		}
	}

	public void AddTime(double deltaTime)
	{
		for (int i = 0; i < m_spellCards.Count; ++i)
		{
			m_spellCards[i].AddTime(deltaTime);
		}
	}
}
