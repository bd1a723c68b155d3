/*
 * Routes named animation events to UnityEvents set up in the Inspector. Each matching entry fires
 * at once or, when it has a delay, later through a coroutine; the remaining public methods are
 * simple targets such events can call.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class AnimEvent : MonoBehaviour
{
	[System.Serializable]
	public class EventData
	{
		public string Name;
		public float Delay;
		public UnityEvent Event;
	}

	public EventData[] Events;

	public void TriggerAnimationEvent(string key)
	{
		if (enabled)
		{
			for (int i = 0; i < Events.Length; i++)
			{
				EventData ev = Events[i];
				// Every entry with this name fires, so duplicate names trigger several events.
				if (ev.Name == key)
				{
					if (ev.Delay <= 0)
						ev.Event.Invoke();
					else
						StartCoroutine(Invoke(ev));
				}
			}
		}
	}

	private IEnumerator Invoke(EventData ev)
	{
		yield return new WaitForSeconds(ev.Delay);
		ev.Event.Invoke();
	}

	public void DestroySelf()
	{
		Destroy(gameObject);
	}

	public void DestroyObject(GameObject obj)
	{
		Destroy(obj);
	}

	public void HideSelf()
	{
		gameObject.SetActive(false);
	}
}
