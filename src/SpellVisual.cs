/*
 * Keeps a spawned spell effect placed on its target and ends it cleanly. Begin stores the target,
 * registers with the environment raid manager and subscribes to the target's Hurt event. Update
 * runs every frame and moves the visual onto the target's floor, at the room UI container origin
 * or between the floor's raid locators, plus offsets. It calls StartEffect once, on the first
 * frame it is placed. When Kill is called or the floor is gone, it calls StopEffect and destroys
 * the object at once, after the animation, or after a two second timeout. DestroyEffect undoes the
 * registration and the Hurt subscription.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public abstract class SpellVisual : MonoBehaviour
{
    [SerializeField]
    private Text m_valueText;
    [SerializeField]
    private Vector3 m_offset;
    [SerializeField]
    private Vector3 m_offsetRandomVariance;
    [SerializeField]
    protected Animator m_animator;

    /// <summary>
    /// Set by Begin. Update reads it every frame, so Begin must run before the first Update.
    /// </summary>
    protected ISpellLocation m_target;
    protected bool m_ui;
    private bool m_started;
    private bool m_killed;
    private float m_killTimeout;
    private int m_environmentIndex = 0;
    private Vector3 m_offsetVariance;

    public int EnvironmentIndex
    {
        get { return m_environmentIndex; }
    }

    public ISpellLocation Target
    {
        get
        {
            return m_target;
        }
    }

    public void Begin(ISpellLocation target, bool ui, string text)
    {

        m_target = target;
        m_ui = ui;
        m_environmentIndex = m_target.EnvironmentIndex;

        if (m_valueText != null)
        {
            m_valueText.text = text;
        }

        EnvironmentManager.EnvironmentRaidManager.AddSpellVisual(this);

        m_target.Hurt += OnDamageReceived;

        // Each axis of a random point in the unit sphere is scaled by the variance. For example, a
        // variance of (0.5, 0, 0) gives an x offset between -0.5 and 0.5, with y and z zero. It is
        // picked once per Begin, so the visual keeps a steady offset from frame to frame.
        m_offsetVariance = Vector3.Scale(UnityEngine.Random.insideUnitSphere, m_offsetRandomVariance);

        // Clearing these makes the next placement in Update call StartEffect again and lets a
        // later Kill start a new timeout.
        m_started = false;
        m_killed = false;
    }

    protected virtual void Update()
    {
        // Once killed, the visual is no longer moved. It counts down and is destroyed when the
        // timeout runs out, even if the animation coroutine never destroyed it.
        if (m_killed)
        {
            m_killTimeout -= Time.deltaTime;

            if (m_killTimeout <= 0)
            {
                DestroyEffect();
            }

            return;
        }

        IFloor floor = EnvironmentManager.GetFloor(m_target.RoomIndex);

        if (floor != null)
        {
            Transform parent;
            Vector3 localPosition;

            if (m_ui)
            {
                parent = floor.RoomUIContainer;
                localPosition = Vector3.zero;
            }
            else
            {
                Vector3 start = floor.RaidLocators.StartLocator.localPosition;
                Vector3 end = floor.RaidLocators.EndLocator.localPosition;

                parent = floor.RaidLocators.transform;

                // RoomPosition is used as an interpolation factor: 0 puts the visual on the start
                // locator, 1 on the end locator, and 0.5 halfway between them.
                float f = m_target.RoomPosition;
                localPosition = Vector3.Lerp(start, end, f);
            }

            localPosition += m_offset;
            localPosition += m_offsetVariance;

            // The parent and local position are set again every frame, so the visual follows the
            // target if the target's room or position changes.
            transform.SetParent(parent);
            transform.localPosition = localPosition;

            // StartEffect is held back until the visual has been placed once, so the effect starts
            // where the target is.
            if (m_started == false)
            {
                m_started = true;

                StartEffect();
            }
        }
        else
        {
            // If there is no floor for the target's room, the visual cannot be placed, so it is
            // ended.
            Kill();
        }
    }

    /// <summary>
    /// Public way to destroy the visual right away, skipping the kill timeout and the animation
    /// check.
    /// </summary>
    public void OnSpellAnimationFinished()
    {
        DestroyEffect();
    }

    private void DestroyEffect()
    {
        EnvironmentManager.EnvironmentRaidManager.RemoveSpellVisual(this);

        if (m_target != null)
        {
            m_target.Hurt -= OnDamageReceived;
        }

        Destroy(gameObject);
    }

    protected virtual void OnDamageReceived(DamageInfo damageInfo)
    {
    }

    public void Kill()
    {
        //always trigger the kill timeout
        m_killed = true;
        m_killTimeout = 2.0f;

        StopEffect();

        // A coroutine can only run on an active, enabled object, and the animator check needs an
        // initialised animator and a started effect. In every other case the visual is destroyed
        // at once.
        if (isActiveAndEnabled && m_animator.isInitialized && m_started == true)
        {
            StartCoroutine(WaitForAnimationUpdateCoroutine());
        }
        else
        {
            DestroyEffect();
        }
    }

    private IEnumerator WaitForAnimationUpdateCoroutine()
    {
        // Wait for animator to update the animation state. This is only required when this is called from Update.
        yield return 0;
        bool shouldDestroy = false;

        // A path hash of 0 means no transition is in progress on layer 0, so the current state is
        // read instead.
        AnimatorStateInfo stateInfo = m_animator.GetNextAnimatorStateInfo(0);
        if (stateInfo.fullPathHash == 0)
        {
            stateInfo = m_animator.GetCurrentAnimatorStateInfo(0);
        }

        // A looping state or a finished one (normalized time of 1 or more) cannot end by itself,
        // so the visual is destroyed now. Otherwise it is left running only when the animator has
        // a SpellAnimationComplete behaviour; without one it is destroyed.
        if (stateInfo.loop == true || stateInfo.normalizedTime >= 1.0f)
        {
            shouldDestroy = true;
        }
        else
        {
            SpellAnimationComplete completeState = m_animator.GetBehaviour<SpellAnimationComplete>();
            if (completeState == null)
            {
                shouldDestroy = true;
            }
        }

        if (shouldDestroy == true)
        {
            DestroyEffect();
        }
    }

    /// <summary>
    /// StartEffect is called once, on the first placed frame after Begin. StopEffect is called from
    /// Kill before any destruction.
    /// </summary>
    protected abstract void StartEffect();
    protected abstract void StopEffect();
}
