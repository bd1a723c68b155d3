/*
 * Shows one inbox message in a debug list row, and lets the tester delete it, claim it or edit its
 * expiry time. Initialize stores the message and runs Populate. Populate fills the labels and
 * picks between a read-only expiry time for online messages and editable hour, minute and second
 * fields for the rest. It then rebuilds one text row per data entry from a template.
 * ExpiryTimeChanged writes an edited time back to the message and queues a profile save.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class DebugInboxItem : MonoBehaviour
{
	[SerializeField]
	private Text m_classTypeText;
	[SerializeField]
	private Text m_messageTypeText;
	[SerializeField]
	private Text m_linkedToEventText;
	[SerializeField]
	private Text m_typedMessageIDText;
	[SerializeField]
	private Text m_recipientType;
	[SerializeField]
	private Text m_eventIDText;
	[SerializeField]
	private Text m_expireyDateText;
	[SerializeField]
	private Text m_isReadText;
	[SerializeField]
	private Text m_isSeenText;
	[SerializeField]
	private Text m_guidText;
	[SerializeField]
	private Transform m_dataContainer;
	[SerializeField]
	private Text m_dataTemplate;
	[SerializeField]
	private Text m_expiryTimeText;
	[SerializeField]
	private InputField m_hoursInputField;
	[SerializeField]
	private InputField m_minutesInputField;
	[SerializeField]
	private InputField m_secondsInputField;

	private IInboxMessage m_message;
	/// <summary>
	/// Set only after the first Populate, so ExpiryTimeChanged does nothing while Initialize is
	/// still filling the input fields.
	/// </summary>
	private bool m_initialized;

	public void Initialize(IInboxMessage message)
	{
		m_message = message;

		Populate();

		m_initialized = true;
	}

	public void Populate()
	{
		m_messageTypeText.SetText(m_message.MessageType.ToString());
		m_classTypeText.SetText(m_message.GetType().Name);
		m_linkedToEventText.SetText(m_message.LinkedToEvent.ToString());
		m_recipientType.SetText(m_message.RecipientType.ToString());
		m_typedMessageIDText.SetText(m_message.TypedMessageID.ToString());
		m_eventIDText.SetText(m_message.EventID.ToString());

		// The message holds its expiry in UTC, and this row shows it in local time.
		var dateTime = m_message.ExpiryDate.ToLocalTime();
		m_expireyDateText.SetText(dateTime.ToLongDateString());

		// The hours field's parent GameObject is shown or hidden as the whole time-entry group.
		var inputs = m_hoursInputField.transform.parent.gameObject;

		if (m_message is OnlineInboxMessage)
		{
			inputs.SetVisible(false);
			m_expiryTimeText.gameObject.SetVisible(true);
			m_expiryTimeText.SetText(dateTime.ToLongTimeString());
		}
		else
		{
			inputs.SetVisible(true);
			m_expiryTimeText.gameObject.SetVisible(false);
			m_hoursInputField.text = dateTime.Hour.ToString();
			m_minutesInputField.text = dateTime.Minute.ToString();
			m_secondsInputField.text = dateTime.Second.ToString();
		}

		m_isReadText.SetText(m_message.IsRead.ToString());
		m_isSeenText.SetText(m_message.IsSeen.ToString());
		m_guidText.SetText(m_message.GUID);

		// Rows left from an earlier Populate are removed before new ones are made from the
		// template.
		foreach (Transform child in m_dataContainer) {
			Destroy(child.gameObject);
		}

		m_dataTemplate.Hide();

		// No data
		if (m_message.Data.Count == 0) {
			var instance = Instantiate(m_dataTemplate, m_dataContainer).GetComponent<Text>();
			instance.gameObject.name = "NoData";
			instance.text = "No data";
			instance.enabled = true;
			instance.gameObject.GetComponent<LayoutElement>().enabled = true;
		} else {
			foreach (var data in m_message.Data.Keys) {
				// The keys "type" and "message_type_enum" are skipped in any letter case. A
				// message whose data holds only these keys gets no rows at all, not even "No
				// data".
				if (data.Equals("type", StringComparison.OrdinalIgnoreCase) || data.Equals("message_type_enum", StringComparison.OrdinalIgnoreCase)) {
					continue;
				}

				var instance = Instantiate(m_dataTemplate, m_dataContainer).GetComponent<Text>();
				instance.gameObject.name = data;
				string valueString = m_message.Get(data, "couldn't get " + data);
				// A key of level holding 5 shows as "level: 5".
				instance.text = string.Format("{0}: {1}", data, valueString);
				instance.enabled = true;
				instance.gameObject.GetComponent<LayoutElement>().enabled = true;
				instance.Show();
			}
		}
	}

	public void DeleteMessagePressed()
	{
		ManagerCollection.Get<InboxManager>().RemoveMessage(m_message);
	}

	public void ClaimMessagePressed()
	{
		ManagerCollection.Get<InboxManager>().ClaimMessage(m_message);
	}

	public void ExpiryTimeChanged()
	{
		if (!m_initialized) {
			return;
		}

		var expiryDate = m_message.ExpiryDate.ToLocalTime();
		// Keeps the local calendar day and replaces only the time, so fields 14, 30 and 0 give
		// 14:30:00 local, which is converted to UTC before storing. int.Parse throws on empty or
		// non-numeric text, and the DateTime constructor throws for an hour above 23 or a minute
		// or second above 59, so in those cases nothing is changed.
		var newDate = new DateTime(expiryDate.Year, expiryDate.Month, expiryDate.Day, int.Parse(m_hoursInputField.text), int.Parse(m_minutesInputField.text), int.Parse(m_secondsInputField.text));
		m_message.SetExpiryDate(newDate.ToUniversalTime());
		SingletonInstance<Profile>.Instance.QueueSave(ManagerCollection.Get<InboxManager>());
	}
}
