using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core.Audio;
using Clicker.Core;

/// <summary> Courier present behaviour</summary>
public class CourierPresent : BasePresent
{
	/// <summary> All the Current states the box can exist in</summary>
	public enum BoxState
	{
		Idle,
		Dropping,
		Bursting,
		Finished
	}
	
	[SerializeField] protected AudioProducer m_boxSoundController;

    /// <summary>Animator to trigger with tap</summary>
    [SerializeField]
    protected Animator m_boxAnimator;

    /// <summary>Transform of the contents of the box</summary>
    [SerializeField]
    protected Transform m_contents;

    /// <summary>Transform of the contents of the box</summary>
    [SerializeField]
    protected Transform m_courierBoxContents;

    /// <summary>Transform of the container to go back in once reward is received</summary>
    [SerializeField]
    protected Transform m_courierBoxContainer;

    /// <summary>Sprites that make up the crate</summary>
    [SerializeField]
    protected SpriteRenderer[] m_courierBoxSprites;

    /// <summary>Time it takes for the box to fall</summary>
    [SerializeField]
    protected float m_boxDropTime = 0.8f;

    /// <summary>Animator to trigger when bursting</summary>
    [SerializeField]
    protected Animator m_burstAnimation;

    /// <summary>UI Text that displays coins</summary>
    [SerializeField]
    protected Text m_softCurrencyText;

	/// <summary>UI Text that displays premium currency</summary>
	[SerializeField]
	protected Text m_premiumCurrencyText;
	
    /// <summary>Local Position to drop the box to</summary>
    private Vector3 m_dropPosition;

    /// <summary>Elapsed delta since the box started dropping</summary>
    private float m_droppingDelta;

    /// <summary>Complex enum that tells you what state the box is in</summary>
    protected BoxState m_boxState;

	//the animations are playing slower than expected for some reason so we have to stop it going to idle early with a dirty hack
	public override bool IsFinished
	{
		get
		{
			if(!base.IsFinished)
			{
				return false;
			}
			// An untouched courier still in Idle also counts as finished once the base check
			// passes. A tapped one waits for the burst to reach Finished.
			return m_boxState == BoxState.Finished || m_boxState == BoxState.Idle;
		}
	}

    public BoxState CurrentBoxState { get { return m_boxState; } }
    #region BasePresent Overrides

	/// <summary>Initialize the present with the definition.</summary>
	public override void Initialize(PresentDefinition definition)
	{
		base.Initialize(definition);
	}

    /// <summary> Reset the Present upon spawn - this also resets its children </summary>
    public override void ResetPresent(double lifeSpan, int environmentIndex, bool startOnLeft)
    {
        base.ResetPresent(lifeSpan, environmentIndex, startOnLeft);
        // Presents come from a pool and are reused, so the drop timer and box state must start
        // fresh on every spawn.
        m_droppingDelta = 0.0f;

        SetBoxState(BoxState.Idle);
		// Stops any sound left playing from the previous use of this pooled present.
		m_boxSoundController.StopAllSounds();
    }

    #endregion

    #region Update

    public override void UpdateTime(double deltaTime)
    {
        base.UpdateTime(deltaTime);

        switch(m_boxState)
        {
            // The reward is granted on the first update after the timer reaches m_boxDropTime.
            // GiveReward then moves the state on, so this branch grants it only once.
            case BoxState.Dropping:
                //Updates logic for the present when it is falling and has been broken
                if(m_droppingDelta >= m_boxDropTime)
                {
                    GiveReward();
                }
                else
                {
                    // Clamped so the fall never passes the floor. With a 0.8s drop and 0.4s
                    // elapsed, the box sits halfway between the tap point and the floor.
                    m_droppingDelta = Mathf.Min((float)(m_droppingDelta + deltaTime), m_boxDropTime);
                    var floorPos = EnvironmentManager.EnvironmentPresent.LeftFloorLocation.position;
                    // Only the height comes from the left floor point; x and z stay where the box
                    // was tapped.
                    floorPos = new Vector3(m_dropPosition.x, floorPos.y, m_dropPosition.z);
                    var finalPosition = m_dropPosition + (floorPos - m_dropPosition) * (m_droppingDelta / m_boxDropTime);
                    m_courierBoxContents.position = finalPosition;
                }
                break;
            case BoxState.Bursting:
                //if the animation has finished, make sure the top text is moved back under the parent then set as finished, otherwise keep waiting for the animation to finish
                if(m_burstAnimation.GetCurrentAnimatorStateInfo(0).IsName("CourierPresentBurstIdle"))
                {
                    // Returns the contents to their container origin, ready for the next spawn.
                    m_courierBoxContents.SetParent(m_courierBoxContainer, true);
                    m_courierBoxContents.localPosition = Vector3.zero;
                    SetBoxState(BoxState.Finished);
                }
                break;
        }
    }
    #endregion

    #region Input

    /// <summary> Handling a present tapped event from unity input</summary>
    public override void PresentTapped()
    {
        // Taps are ignored while any popup or section other than the base area is open.
        if(ManagerCollection.Get<SceneTransitionManager>().CurrentPopupOrSectionType != PopupType.None)
        {
            return;
        }
        base.PresentTapped();

        StartEscaping();
        // Reparenting keeps the world position, so the box stays where it was while the courier
        // escapes.
        m_courierBoxContents.SetParent(EnvironmentManager.EnvironmentPresent.PresentBoxContainer, true);

        m_animator.SetBool("Escaping", true);
        m_boxAnimator.SetBool("Tapped", true);
        // Read after reparenting. The world position is unchanged, so the fall starts exactly at
        // the tap point.
        m_dropPosition = m_courierBoxContents.position;
        SetBoxState(BoxState.Dropping);
    }

    /// <summary>Called once per tap in 1 environment </summary>
    public override void OnIsFinished()
    {
        m_animator.SetBool("Escaping", false);
        m_boxAnimator.SetBool("Tapped", false);
    }

    #endregion

	/// <summary>Gives reward.</summary>
	public override void GiveReward()
	{
		base.GiveReward();

		RewardDefinition reward = ManagerCollection.Get<RewardManager>().FindReward(m_definition.RewardID);
	    if(reward == null)
	    {
		    Fabric.Crashlytics.Crashlytics.RecordCustomException("CourierPresent", $"Unknown RewardID: {m_definition.RewardID}", new System.Diagnostics.StackTrace(true));
		    return;
	    }
		
		//grab currency amount
		double value = Random.Range((float)reward.SoftCurrencyMinutesMin, (float)reward.SoftCurrencyMinutesMax);
		// Skipped when the draw is exactly zero, for example when both minute bounds are 0.
		// Example: 1.5 minutes at 200 per second gives 90 × 200 = 18000 coins.
		if(value != 0.0)
		{
			var seconds = value * 60.0;
			var awardRate = CurrencyGeneratorManager.Instance.CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.OnlineSpellOrTrophy);
			value = awardRate * seconds;          
			Profile.Instance.GetWallet(Currency.SoftCurrency).Add(value, EconomyTracking.Context.Courier);
			m_burstAnimation.SetTrigger("Coins");
			m_softCurrencyText.text = "+ " + NumberFormatterExtensions.CurrencyToString(value, 2);
		}

		//grab currency amount
		value = Random.Range(reward.PremiumCurrencyMin, reward.PremiumCurrencyMax + 1);
		if(value > 0.0)
		{
			Profile.Instance.GetWallet(Currency.PremiumCurrency).Add(value, EconomyTracking.Context.Courier);
			
			//apply particle setting pick between coins and premium currency burst
			m_burstAnimation.SetTrigger("Gems");
			//set text
			m_premiumCurrencyText.text = "+ " + NumberFormatterExtensions.CurrencyToString(value, 0);
		}
		

        //this is needed to 'clamp' the burst ui because previously we were clamping the >contents< before it had exploded
        var leftPatrol = EnvironmentManager.EnvironmentPresent.LeftPatrolLocation.position;
        var leftBounds= leftPatrol.x;
        var rightPatrol = EnvironmentManager.EnvironmentPresent.RightPatrolLocation.position;
        // The burst text x is kept between the left patrol point and a limit 65 units left of the
        // right patrol point.
        var rightBounds = rightPatrol.x + -65.0f;

        var textPosition = m_softCurrencyText.rectTransform.position;
        var softCurrencyTransformPosition = m_softCurrencyText.rectTransform.position;
        if (softCurrencyTransformPosition.x < leftBounds)
        {
            textPosition.x = leftBounds;
        }
        else if (m_softCurrencyText.rectTransform.position.x > rightBounds)
        {
            textPosition.x = rightBounds;
        }

        m_softCurrencyText.rectTransform.position = textPosition;
        // Both texts take the clamped position of the soft-currency text.
        m_premiumCurrencyText.rectTransform.position = textPosition;

        SetBoxState(BoxState.Bursting);
        // Once RewardGiven is set, ShowCrate no longer re-enables these sprites, so the crate
        // stays hidden.
        HideCrate();
    }

    /// <summary>This is called so the presenet can hide any passive effects it has</summary>
    public override void HidePresent()
    {
        base.HidePresent();

        HideCrate();
        foreach (var renderer in m_burstAnimation.gameObject.GetComponentsInChildren<Renderer>(true))
        {
            renderer.enabled = false;
        }

		m_boxSoundController.Mute();
    }

    /// <summary> This is called when the presents visibility changes from invisible to visible</summary>
    public override void ShowPresent()
    {
        base.ShowPresent();

        ShowCrate();
        foreach (var renderer in m_burstAnimation.gameObject.GetComponentsInChildren<Renderer>(true))
        {
            renderer.enabled = true;
        }

		m_boxSoundController.UnMute();
    }
	
    /// <summary>Hide the crate and show only the gift being picked up</summary>
   	public void HideCrate()
    {
        for(var i = 0; i < m_courierBoxSprites.Length; i++)
        {
            m_courierBoxSprites[i].enabled = false;
        }
    }

    /// <summary>Show the crate and only the gift being picked up</summary>
   	public void ShowCrate()
    {
        if(!RewardGiven)
        {
            for (var i = 0; i < m_courierBoxSprites.Length; i++)
            {
                m_courierBoxSprites[i].enabled = true;
            }
        }
    }
	
	//set box state
	public void SetBoxState(BoxState state)
	{
		m_boxState = state;
	}

	//for anim event
	public void PlayWingFlap()
	{
		m_soundController.PlaySound (SFXAudioKey.Presents_Courier_IdleFlap);
	}

	protected override void FlipSprite()
	{
		base.FlipSprite();

        // The burst copies the courier's scale after the flip, so it mirrors along with the
        // courier.
        m_burstAnimation.transform.localScale = transform.localScale;
	}
}
