using System;
using System.Collections.Generic;
using Clicker.Core;
using UnityEngine;

/// <summary>
/// The player's spell cards: one per row of the spell card table, with its unlock and visual rows,
/// starting at level 1. Each card keeps its own profile entry; the manager ticks their spells.
/// </summary>
public class SpellCardManager : MonoBehaviour, ICollectableManager, IDataLoadable, IUpdatable
{
	/// <summary>
	/// Raised with the card and quantity when a card is bought or levelled up.
	/// </summary>
	public Action<SpellCard, int> OnSpellCardPurchasedEvent = delegate { };

	private SpellCardDatabase m_database;
	private SpellCardLevelDatabase m_levelDatabase;
	private SpellCardUnlockDatabase m_unlockDatabase;
	private SpellCardVisualDatabase m_visualDatabase;
	private readonly List<SpellCard> m_spellCards = new List<SpellCard>();
	private readonly List<ICollectable> m_collectables = new List<ICollectable>();

	public SpellCardLevelDatabase SpellCardLevelDatabase { get { return m_levelDatabase; } }
	public List<ICollectable> Collectables { get { return m_collectables; } }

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
		int count = 0;
		for (int i = 0; i < m_spellCards.Count; ++i)
		{
			if (m_spellCards[i].IsOwned)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Ends every card spell's running effects, as after a raid.
	/// </summary>
	public void ResetSpellEffects()
	{
		for (int i = 0; i < m_spellCards.Count; ++i)
		{
			m_spellCards[i].ActiveSpell.StopAllEffects();
		}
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
