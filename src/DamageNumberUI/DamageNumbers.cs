/*
 * Shows one floating damage amount: Initialize writes the text, StartAnimating fires the Play
 * trigger, and FinishedAnimating raises OnFinished so the owner can recycle it.
 */
namespace DamageNumberUI
{
	using System;
	using UnityEngine;
	using UnityEngine.UI;

	public class DamageNumbers : MonoBehaviour
	{
		[SerializeField] private Animator m_animator;
		[SerializeField] private Text m_text;
		public event Action<DamageNumbers> OnFinished = delegate { };

		public void Initialize(int amount)
		{
			m_text.text = amount.CurrencyToString(0);
		}

		public void FinishedAnimating()
		{
			OnFinished(this);
		}

		public void StartAnimating()
		{
			m_animator.SetTrigger("Play");
		}
	}
}
