/*
 * Drives a present character that walks back and forth between two patrol points, then runs off
 * screen once its lifetime runs out or it is told to escape. A spawner calls Initialize once,
 * ResetPresent on each reuse, and UpdateTime every frame. UpdateTime advances the lifetime,
 * switches state, turns at the patrol points and moves the transform. Setting CurrentState goes
 * through StateChanged, which picks the speed for the new state. Subclasses implement
 * OnIsFinished, which is called once an escaping present has left the world bounds.
 */
using System;
using UnityEngine;
using MelriLor.Core;

public abstract class BasePresent : MonoBehaviour
{
    /// <summary>
    /// Patrolling and Escaping each get a speed in StateChanged; Gone has no speed and only marks
    /// IsFinished.
    /// </summary>
    public enum CourierState
    {
        Patrolling = 0,
        Escaping,
        Gone
    }

    [SerializeField]
    protected Animator m_animator = null;
    [SerializeField]
    protected GameObject[] m_spriteObjects = null;
    [SerializeField]
    protected CharacterBounds m_characterBounds = null;
    [SerializeField]
    protected AudioProducer m_soundController = null;
    [SerializeField]
    protected Transform m_characterContainer = null;
    [SerializeField]
    private Vector2 m_tappedEscapeSpeed = new Vector2(200, 0);
    [SerializeField]
    private Vector2 m_escapeSpeed = new Vector2(200, 0);
    [SerializeField]
    private Vector2 m_moveSpeed = new Vector2(100, 0);

    protected PresentDefinition m_definition;
    protected BasePresent.CourierState m_currentState = CourierState.Patrolling;

    /// <summary>
    /// Speed for the current state, chosen by StateChanged; MoveForward sets the sign of x from the
    /// direction.
    /// </summary>
    private Vector2 m_currentSpeed;
    private double m_lifeSpan;
    /// <summary>
    /// Seconds added up by UpdateTime; when this reaches m_lifeSpan, a patrolling present starts
    /// escaping.
    /// </summary>
    private double m_currentLifeTime;
    private bool m_isMovingLeft;
    private int m_environmentIndex;

    protected bool m_rewardGiven;

    protected bool m_tapped;

    public virtual bool IsFinished
    {
        get
        {
            return m_currentState == CourierState.Gone;
        }
    }

    public bool IsMovingLeft
    {
        get
        {
            return m_isMovingLeft;
        }
    }

    public PresentDefinition Definition
    {
        get
        {
            return m_definition;
        }
    }

    public CharacterBounds CharacterBounds
    {
        get
        {
            return m_characterBounds;
        }
    }

    public CourierState CurrentState
    {
        get
        {
            return m_currentState;
        }

        protected set
        {
            m_currentState = value;
            StateChanged();
        }
    }

    public AudioProducer SoundController
    {
        get
        {
            return m_soundController;
        }
    }

    public int EnvironmentIndex
    {
        get
        {
            return m_environmentIndex;
        }
    }

    public bool RewardGiven
    {
        get { return m_rewardGiven; }
    }

    public bool Tapped
    {
        get { return m_tapped; }
    }

    public virtual void Initialize(PresentDefinition definition)
    {
        m_definition = definition;
    }

    public virtual void ResetPresent(double lifeSpan, int environmentIndex, bool startsOnLeft)
    {
        m_lifeSpan = lifeSpan;
        m_environmentIndex = environmentIndex;
        // Set through the property so StateChanged restores the patrol speed after an earlier
        // escape.
        CurrentState = CourierState.Patrolling;
        m_currentLifeTime = 0;
        m_rewardGiven = false;
        m_tapped = false;

        // A present that starts on the left walks right, so startsOnLeft true gives m_isMovingLeft
        // false and an unflipped sprite.
        m_isMovingLeft = !startsOnLeft;
        // mark our sprites to flip
        FlipSprite();

        m_soundController.StopAllSounds();
    }

    public void ResetLifeTime()
    {
        m_currentLifeTime = 0f;
    }

    public virtual void UpdateTime(double deltaTime)
    {
        // The switch to Escaping happens on the call after the lifetime is reached: with lifeSpan
        // 1 and deltaTime 0.25, the fifth call sees 1.0 and starts escaping.
        if (m_currentLifeTime < m_lifeSpan)
        {
            m_currentLifeTime += deltaTime;
        }
        else if (CurrentState == CourierState.Patrolling)
        {
            CurrentState = CourierState.Escaping;
        }

        if(CurrentState == BasePresent.CourierState.Escaping)
        {
            Bounds worldBounds = EnvironmentManager.EnvironmentPresent.VisualBounds.GetBounds();
            Bounds characterBounds = CharacterBounds.GetBounds();
            // Unity will check for overlaps across the y-axis, but we only need to check on the x-axis
            Vector3 tempMin = characterBounds.min;
            // use the worlds z extents so the bounds will always overlap on the z-axis
            characterBounds.SetMinMax(new Vector3(tempMin.x, characterBounds.min.y, worldBounds.min.z),
                                            new Vector3(characterBounds.max.x, characterBounds.max.y, worldBounds.max.z));

            // The present counts as gone only when its bounds neither overlap the world nor have a
            // corner inside it, meaning it is fully off screen.
            if (!worldBounds.Intersects(characterBounds) &&
                !worldBounds.Contains(characterBounds.min) &&
                !worldBounds.Contains(characterBounds.max))
            {
                OnIsFinished();
                // Assigning the field skips StateChanged, which has no case for Gone and would log
                // a warning; the move below still runs this frame.
                m_currentState = CourierState.Gone;
            }
            MoveForward(deltaTime);
        }
        else if (CurrentState == CourierState.Patrolling)
        {
            // Turning compares the container's x with the patrol locations; the direction flips
            // once the present passes the left point while moving left or the right point while
            // moving right, and MoveForward then heads back.
            if (IsMovingLeft &&
                m_characterContainer.position.x < EnvironmentManager.EnvironmentPresent.LeftPatrolLocation.position.x)
            {
                m_isMovingLeft = !m_isMovingLeft;
                FlipSprite();
            }
            else if (!IsMovingLeft &&
                m_characterContainer.position.x > EnvironmentManager.EnvironmentPresent.RightPatrolLocation.position.x)
            {
                m_isMovingLeft = !m_isMovingLeft;
                FlipSprite();
            }
            MoveForward(deltaTime);
        }
    }

    protected virtual void FlipSprite()
    {
        Vector3 newScale = transform.localScale;
        // Starting from the absolute x scale makes the result depend only on direction, so two
        // calls in a row leave the same scale.
        newScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
        if (m_isMovingLeft)
        {
            newScale.x *= -1f;
        }
        transform.localScale = newScale;
    }

    public abstract void OnIsFinished();

    public virtual void HidePresent()
    {
        for (int i = 0; i < m_spriteObjects.Length; ++i)
        {
            m_spriteObjects[i].Hide();
        }
        // Hidden presents cannot be hit and make no sound.
        m_characterBounds.enabled = false;
        m_soundController.Mute();
    }

    public virtual void ShowPresent()
    {
        for (int i = 0; i < m_spriteObjects.Length; ++i)
        {
            m_spriteObjects[i].Show();
        }
        // A tapped present stays untappable when shown again.
        m_characterBounds.enabled = !m_tapped;
        m_soundController.UnMute();
    }

    public void ToggleVisiblity(bool show)
    {
        if(show)
        {
            ShowPresent();
        }
        else
        {
            HidePresent();
        }
    }

    private void MoveForward(double deltaTime)
    {
        // With speed (100, 0) and deltaTime 0.02 this moves 2 units, or -2 when moving left; only
        // x is mirrored.
        Vector2 movement = m_currentSpeed * (float)deltaTime;
        if (m_isMovingLeft)
        {
            movement.x *= -1;
        }
        transform.position += new Vector3(movement.x, movement.y,0);
    }

    public virtual void GiveReward()
    {
        m_rewardGiven = true;
    }

    public void StateChanged()
    {
        switch (CurrentState)
        {
            case CourierState.Patrolling:
                m_currentSpeed = m_moveSpeed;
                break;
            case CourierState.Escaping:
                // The tapped flag is read only here, so a tap changes the escape speed only if it
                // happens before the state becomes Escaping.
                if (m_tapped)
                {
                    m_currentSpeed = m_tappedEscapeSpeed;
                }
                else
                {
                    m_currentSpeed = m_escapeSpeed;
                }
                break;
            default:
                DKCLog.Warning("Unknown state for CourierPresent '" + CurrentState + "'");
                break;
        }
    }

    public void StartEscaping()
    {
        CurrentState = CourierState.Escaping;
    }

    public virtual void PresentTapped()
    {
        m_tapped = true;
        // Disabling the bounds stops further taps, and ShowPresent keeps them off after this.
        m_characterBounds.enabled = false;
    }
}
