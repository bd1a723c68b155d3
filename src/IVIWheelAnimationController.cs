/*
 * Spins a wheel transform in three phases and lands it on a slot chosen for the requested
 * multiplier. First it accelerates while counting whole revolutions, then it cruises to a slowdown
 * point, then it eases onto the target along a curve. Animator triggers and bools mark the spin
 * start, stop, each slot passed and the final glow. The last landed slot is kept in a static
 * field, so a new instance starts with the wheel resting there. UpdateRotation is the one place
 * the angle reaches the transform and the only place ticks are detected. Start must run before
 * SpinWheelSequence, because it fetches the Animator.
 */
using UnityEngine;
using System.Collections;

public class IVIWheelAnimationController : MonoBehaviour {
	/// <summary>
	/// Eight slots of 45 degrees each make exactly one 360-degree revolution.
	/// </summary>
	private const int TOTAL_SLOTS = 8;
	private const float SLOT_DEGREES = 45f;
	private const float SLOT_DEGREES_HALF = SLOT_DEGREES / 2f;

	[SerializeField]
	private Transform m_wheel;

	/// <summary>
	/// Slot layout: the even slots are 2x, slots 1, 3 and 5 are 3x, and slot 7 is 4x.
	/// </summary>
	private readonly int[] m_2xMultiplierSlots = new int[] { 0, 2, 4, 6 };
	private readonly int[] m_3xMultiplierSlots = new int[] { 1, 3, 5 };
	private readonly int m_4xMultiplierSlot = 7;

	[SerializeField]
	private AnimationCurve m_slowdownCurve;

	[SerializeField]
	private float m_slowdownTime;

	[SerializeField]
	private int m_minRotations = 2;

	[SerializeField]
	private int m_maxRotations = 4;

	[SerializeField]
	private float m_accelerationTime = 1f;

	[SerializeField]
	private float m_maxSpeed = 100f;

	[SerializeField]
	private float m_slowDownSegments = 2f;

	private Animator m_wheelAnimator;

	/// <summary>
	/// The z angle in degrees. During acceleration, clamping keeps it in [0, 360); later phases let
	/// it grow past 360.
	/// </summary>
	private float m_rotation;

	private Quaternion m_quaternion = Quaternion.identity;
	private Vector3 m_rotationEuler = Vector3.zero;
	/// <summary>
	/// Counted only by clamped IncreaseRotation calls, so this advances only in the acceleration
	/// phase.
	/// </summary>
	private int m_completedRevolutions;
	/// <summary>
	/// Index of the last slot boundary passed; UpdateRotation fires Tick when this changes.
	/// </summary>
	private int m_currentTickerFocus;

	private bool m_updateTicker;

	private void Start() {
		m_wheelAnimator = GetComponent<Animator>();

		// The slot is seeded from the current bonus only on first use, since the static value
		// persists across instances.
		if(s_lastSlot == -1) {
			s_lastSlot = GetSlot( ManagerCollection.Get<SuperChargerManager>().RawMultiplierBonus );
		}

		m_quaternion = m_wheel.localRotation;
		m_rotationEuler = m_quaternion.eulerAngles;
		m_rotation = m_rotationEuler.z;
		// This overrides the z angle read just above. Subtracting 360 leaves the visible angle
		// unchanged: slot 3 gives 135 - 360 = -225.
		m_rotation = CalculateSpinEndRotation( s_lastSlot ) - 360f;
		UpdateRotation();
	}

	/// <summary>
	/// Slot index times 45; slot 7 gives 315.
	/// </summary>
	private float CalculateSpinEndRotation( int targetSlot ) {
		float arrivalRotation = SLOT_DEGREES * targetSlot;
		return arrivalRotation;
	}

	private static int s_lastSlot = -1;

	[ContextMenu("Spin2")]
	private void Spin2() {
		StartCoroutine( SpinWheelSequence( 2 ) );
	}

	[ContextMenu("Spin3")]
	private void Spin3() {
		StartCoroutine( SpinWheelSequence( 3 ) );
	}

	[ContextMenu("Spin4")]
	private void Spin4() {
		StartCoroutine( SpinWheelSequence( 4 ) );
	}

	/// <summary>
	/// Random.Range with ints excludes its upper bound, so any array element can be picked.
	/// Multipliers other than 2, 3 and 4 fall through to slot 0, which is a 2x slot.
	/// </summary>
	private int GetSlot( int multiplier ) {
		int slot = 0;
		switch(multiplier) {
			//2x multiplier
			case 2:
				slot = m_2xMultiplierSlots[Random.Range( 0, m_2xMultiplierSlots.Length )];
				break;
			//3x multiplier
			case 3:
				slot = m_3xMultiplierSlots[Random.Range( 0, m_3xMultiplierSlots.Length )];
				break;
			case 4:
				slot = m_4xMultiplierSlot;
				break;
		}
		return slot;
	}

	//public, meant to be called by the IVI scene only
	public IEnumerator SpinWheelSequence( int targetMultiplier ) {
		//we set booleans in a few instances below & need to make sure the glows aren't initially
		ClearGlows();
		// Clears triggers left over from a previous spin so they cannot fire at the start of this
		// one.
		m_wheelAnimator.ResetTrigger( "SpinWheel" );
		m_wheelAnimator.ResetTrigger( "StopWheel" );

		int endSlot = GetSlot( targetMultiplier );
		s_lastSlot = endSlot;
		float endRotation = CalculateSpinEndRotation( endSlot );

		// The int upper bound is exclusive, hence the +1. Bounds 2..4 yield 2, 3 or 4, and the
		// extra return revolution makes that 3 to 5.
		int desiredRotations = Random.Range( m_minRotations, m_maxRotations + 1 );
		desiredRotations += 1; //add one for the return rotation that preceeds the slow down

		m_completedRevolutions = 0;
		m_currentTickerFocus = 0;
		m_updateTicker = true;

		float currentSpeed = 0f;
		float elapsed = 0f;
		bool accelerating = true;

		m_wheelAnimator.SetTrigger( "SpinWheel" );

		while(m_completedRevolutions < desiredRotations) {
			elapsed += Time.deltaTime;

			if(accelerating == true) {
				if(elapsed >= m_accelerationTime) {
					currentSpeed = m_maxSpeed;
					accelerating = false;
				}
				else {
					// Linear ramp: with a max speed of 100, an acceleration time of 1 and 0.5 s
					// elapsed, this gives 50 degrees per second.
					float speed = Mathf.Lerp( 0f, m_maxSpeed, elapsed / m_accelerationTime );
					currentSpeed = speed;
				}
			}
			IncreaseRotation( currentSpeed * Time.deltaTime, true );
			yield return null;
		}

		// The angle is in [0, 360) here; moving it to [-360, 0) makes the cruise phase cover that
		// added revolution.
		m_rotation -= 360f;
		// Lifts the target into [360, 720): slot 0 becomes 360 and slot 3 becomes 495.
		while (endRotation < 360f) {
			endRotation += 360f;
		}
		// Easing starts this many slots before the target: 495 - 45 * 2 = 405. It falls to zero
		// only when the segment count reaches 8.
		float slowDownStart = endRotation - (SLOT_DEGREES * m_slowDownSegments);
		if (slowDownStart <= 0.01f) {
			slowDownStart += 360f;
		}

		// The cruise runs unclamped at the last speed, climbing from below zero past 360 until it
		// reaches the slowdown point.
		while(m_rotation < slowDownStart ) {
			IncreaseRotation( currentSpeed * Time.deltaTime, false );
			yield return null;
		}

		float startValue = m_rotation;
		elapsed = 0f;

		while(elapsed < m_slowdownTime) {
			elapsed += Time.deltaTime;
			float percentage = elapsed / m_slowdownTime;
			float value = m_slowdownCurve.Evaluate( percentage );
			// The curve value blends from the recorded start toward the target angle.
			m_rotation = startValue + (endRotation - startValue) * value;
			// Ticking stops within half a slot of the end, so the settling motion does not tick.
			// For a target of 495, that is past 472.5.
			if(m_rotation > endRotation - SLOT_DEGREES_HALF) {
				m_updateTicker = false;
			}
			UpdateRotation();
			yield return null;
		}
		
		// A multiplier other than 2, 3 or 4 stops the wheel with no glow set.
		m_wheelAnimator.SetTrigger( "StopWheel" );

		switch(targetMultiplier) {
			case 2:
				m_wheelAnimator.SetBool( "Glow2x", true );
				break;
			case 3:
				m_wheelAnimator.SetBool( "Glow3x", true );
				break;
			case 4:
				m_wheelAnimator.SetBool( "Glow4x", true );
				break;
		}
	}

	private void IncreaseRotation( float rotation, bool doClamp ) {
		m_rotation += rotation;

		// Each frame removes at most one 360, counting one revolution per crossing.
		if(doClamp && m_rotation >= 360f) {
			m_completedRevolutions += 1;
			m_rotation -= 360f;
		}

		UpdateRotation();
	}

	private void UpdateRotation() {
		m_rotationEuler.z = m_rotation;
		// Writes the angle through eulerAngles so the transform always matches m_rotation.
		m_quaternion.eulerAngles = m_rotationEuler;

		m_wheel.localRotation = m_quaternion;

		if(m_updateTicker == true) {
			int previousStep = m_currentTickerFocus;
			// The 15.75 offset moves each boundary to 45k - 15.75: at 29 degrees, 44.75 / 45 gives
			// focus 0, and at 30 degrees, 45.75 / 45 gives focus 1.
			m_currentTickerFocus = Mathf.FloorToInt( (m_rotation + 15.75f) / SLOT_DEGREES );

			if(m_currentTickerFocus != previousStep) {
				m_wheelAnimator.SetTrigger( "Tick" );
			}
		}
	}

	public void ClearGlows() {
		m_wheelAnimator.SetBool( "Glow2x", false );
		m_wheelAnimator.SetBool( "Glow3x", false );
		m_wheelAnimator.SetBool( "Glow4x", false );
	}
}
