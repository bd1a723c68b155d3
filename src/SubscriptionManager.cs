/*
 * Tracks the player's store subscriptions. Each Subscription holds a product ID, a receipt, start,
 * expiry and processed timestamps in epoch seconds, and three spells that apply its effects.
 * SubscriptionManager owns the list. AddSubscription takes fresh receipt data, and profile save
 * and load persist the list under "subs:" keys. RefreshActiveSubs does nothing until both the
 * profile and the SubscriptionDatabase have loaded; then it casts the spells of active
 * subscriptions and stops the rest. Time updates reach only active entries. A subscription that
 * has expired, has a receipt and has trusted server time starts a reverify coroutine, which drops
 * it unless a new receipt has replaced it. SubscriptionChanged reports (ID, active) to listeners.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Clicker.Core;
using MelriLor.Core;
using MelriLor.Store;
using MelriLor.PCubed;
using MelriLor.Core.Storage;

public class Subscription {

	public string ProductID { get; private set; }

	private float m_startTimeStamp;
	private float m_expiryTimeStamp;
	private float m_processedTimeStamp;

	private SubscriptionDefinition m_definition;

	private string m_receipt = string.Empty;
	public string Recepit{ get { return m_receipt; } }

	/// <summary>
	/// An empty receipt marks test data; ConstructTestData never sets a receipt.
	/// </summary>
	public bool IsTestData {
		get {
			return string.IsNullOrEmpty( m_receipt );
		}
	}

	/// <summary>
	/// Filled in the constructor with caster-less spells, so Stop and UpdateTime can loop over all
	/// three before Cast runs.
	/// </summary>
	private ISpell[] m_spell = new ISpell[3];

	private Subscription() {
		m_spell[0] = SpellFactory.CreateFromDefinitionID( null, string.Empty );
		m_spell[1] = SpellFactory.CreateFromDefinitionID( null, string.Empty );
		m_spell[2] = SpellFactory.CreateFromDefinitionID( null, string.Empty );
	}

	public float ProcessedTimeStamp {
		get {
			return m_processedTimeStamp;
		}
		set {
			m_processedTimeStamp = value;
		}
	}

	public float StartTimeStamp {
		get {
			return m_startTimeStamp;
		}
	}

	public System.DateTime StartTime {
		get {
			return ConvertTimeStampToDateTime(m_startTimeStamp);
		}
	}

	public System.DateTime ExpiryTime {
		get {
			return ConvertTimeStampToDateTime(m_expiryTimeStamp);
		}
	}

	public System.DateTime ProcessedTime {
		get {
			return ConvertTimeStampToDateTime(m_processedTimeStamp);
		}
		set {
			m_processedTimeStamp = ConvertDateToTime(value);
		}
	}

	private static System.DateTime ConvertTimeStampToDateTime( float timeStamp ) {
		// The cast to long drops fractional seconds.
		return Helpers.EpochTimeToUTCTime( (long)timeStamp );
	}

	private static float ConvertDateToTime( System.DateTime date ) {
		return (float)(date - Helpers.EpochTimeStamp).TotalSeconds;
	}

	/// <summary>
	/// Returns null for a missing data tree. The processed timestamp starts equal to the start
	/// timestamp.
	/// </summary>
	public static Subscription ConstructFromDataTree( string productId, string receipt, IDictionary<string,object> dataTree ) {
		if (dataTree==null) {
			return null;
		}
		float startTimeStamp = 0f;
		float expiryTimeStamp = 0f;

		Helpers.TryGetTypedValue<float>(dataTree, "start_timestamp", out startTimeStamp );
		Helpers.TryGetTypedValue<float>(dataTree, "expiry_timestamp", out expiryTimeStamp );

		return new Subscription() {
			ProductID = productId,
			m_startTimeStamp = startTimeStamp,
			m_expiryTimeStamp = expiryTimeStamp,
			m_receipt = receipt,
			m_processedTimeStamp = startTimeStamp
		};
	}

	/// <summary>
	/// Returns null when storage holds no "subs:sub:" entry for this ID.
	/// </summary>
	public static Subscription ConstructFromProfile( string subscriptionID ) {

		Subscription sub = new Subscription() {
			ProductID = subscriptionID
		};

		if (sub.TryLoadProfile()) {
			return sub;
		}
		return null;
	}

	public static Subscription ConstructTestData( string subscriptionID ) {

		// starts two days ago, expries 5 days in the future
		Subscription sub = new Subscription() {
			ProductID = subscriptionID,
			m_startTimeStamp = ConvertDateToTime( DKCTime.UtcNow.AddDays(-2) ),
			m_expiryTimeStamp = ConvertDateToTime( DKCTime.UtcNow.AddDays(5) ),
			m_processedTimeStamp = ConvertDateToTime( DKCTime.UtcNow.AddDays(-1).AddMinutes(5) )
		};

		return sub;
	}

	public bool IsActive() {
		return IsActive( DKCTime.GetCurrentServerTime() );
	}

	/// <summary>
	/// Adds a one-minute grace on each side, inclusive below and exclusive above. For a start of
	/// 10:00 and expiry of 12:00, the subscription is active from 9:59 until just before 12:01.
	/// </summary>
	public bool IsActive( System.DateTime now ) {

		System.DateTime lowerBound = StartTime.AddMinutes(-1);		// just incase we received a fraudulent timestamp from the server
		System.DateTime upperBound = ExpiryTime.AddMinutes(1);

		bool active = (now>=lowerBound && now<upperBound);

		return active;
	}

	/// <summary>
	/// Stops any previous spells, then finds the catalogue product's "sub_id" property, falling
	/// back to "UNDEFINED". It builds the three spells from the matching definition, or empty ones
	/// with an error log, and runs OnTimer once on each.
	/// </summary>
	public void Cast( SubscriptionDatabase database, ISpellCaster caster ) {
		if (m_spell[0] != null) {
			Stop();
		}

		StoreProduct product;
		ManagerCollection.Get<PurchaseManager>().Catalogue.TryGetProduct( ProductID, out product );

		string subID = null;
		if (product!=null) {
			product.Properties.TryGetValue ("sub_id", out subID);
		}
		if( subID==null ) {
			subID = "UNDEFINED";
		}

		m_definition = database.GetDefinitionByStringId( subID, true );
		if( m_definition != null ) {
			m_spell[0] = SpellFactory.CreateFromDefinitionID( caster, m_definition.SpellId1 );
			m_spell[1] = SpellFactory.CreateFromDefinitionID( caster, m_definition.SpellId2 );
			m_spell[2] = SpellFactory.CreateFromDefinitionID( caster, m_definition.SpellId3 );
		}
		else {
			m_spell[0] = SpellFactory.CreateFromDefinitionID( caster, string.Empty );
			m_spell[1] = SpellFactory.CreateFromDefinitionID( caster, string.Empty );
			m_spell[2] = SpellFactory.CreateFromDefinitionID( caster, string.Empty );
			DKCLog.Error( string.Format("Subscription: No spell definition found for product '{0}', sub_id '{1}'", ProductID, subID) );
		}

		DKCLog.Debug( string.Format("Subscription: Casting {0}", ProductID) );
		for( int i=0;i<m_spell.Length;i++) {
			m_spell[i].OnTimer();
		}
	}

	public void Stop() {
		DKCLog.Debug( string.Format("Subscription: Stopping {0}", ProductID) );
		for( int i=0;i<m_spell.Length;i++) {
			m_spell[i].StopAllEffects();
		}
	}

	/// <summary>
	/// Every spell's time advances before any OnTimer runs, so no spell fires against a partly
	/// updated set.
	/// </summary>
	public void UpdateTime(double deltaTime) {
		for( int i=0;i<m_spell.Length;i++) {
			m_spell[i].UpdateTime(deltaTime);
		}
		for( int i=0;i<m_spell.Length;i++) {
			m_spell[i].OnTimer();
		}
	}

	public void AddTime(double deltaTime) {
		for( int i=0;i<m_spell.Length;i++) {
			m_spell[i].AddTime(deltaTime);
		}
		for( int i=0;i<m_spell.Length;i++) {
			m_spell[i].OnTimer();
		}
	}

	public void SaveProfile() {
		// Clearing first removes stale keys before the four fields are written.
		var dict = KeyValueStorage.GrabDictionary( "subs:sub:" + ProductID );
		dict.BulkClear();
		dict.BulkSet( "receipt", m_receipt );
		dict.BulkSet( "startTimeStamp", m_startTimeStamp );
		dict.BulkSet( "expiryTimeStamp", m_expiryTimeStamp );
		dict.BulkSet( "processedTimeStamp", m_processedTimeStamp );
		dict.FinishBulk();
	}

	/// <summary>
	/// Returns whether the stored entry existed; ConstructFromProfile discards the object when it
	/// did not.
	/// </summary>
	public bool TryLoadProfile() {
		MelriLor.Core.Storage.DictionaryValue dictionary;
		bool hasKeyValue = KeyValueStorage.TryGetKeyValue<MelriLor.Core.Storage.DictionaryValue>("subs:sub:" + ProductID, out dictionary);

		m_receipt = dictionary.SafeGet<string>("receipt", string.Empty);
		m_startTimeStamp = dictionary.SafeGet<float>("startTimeStamp", 0);
		m_expiryTimeStamp = dictionary.SafeGet<float>("expiryTimeStamp", 0);
		m_processedTimeStamp = dictionary.SafeGet<float>("processedTimeStamp", 0);

		return hasKeyValue;
	}

	public static void ClearProfile( string subscriptionID ) {
		MelriLor.Core.Storage.DictionaryValue dictionary;
		if (KeyValueStorage.TryGetKeyValue<MelriLor.Core.Storage.DictionaryValue>("subs:sub:" + subscriptionID, out dictionary)) {
			dictionary.Clear();
		}
	}

	/// <summary>
	/// Returns null for an empty receipt, which ReVerifyReceipt treats as nothing to do. Otherwise
	/// it hands back the purchase manager's enumerator for the caller to drive.
	/// </summary>
	public IEnumerator AttemptToReverify() {
		if ( m_receipt == string.Empty ) {
			Debug.Log( "SubscriptionManager: Receipt is dead" );
			return null;
		}

		Debug.Log( "SubscriptionManager: AttemptToReverify " + ProductID );

		return ManagerCollection.Get<PurchaseManager>().ReverifySubscription( ProductID, m_receipt );
	}
}

public class SubscriptionManager : MonoBehaviour, IUpdatable, IProfileDelegate, IDataLoadable, IInitialised {

	/// <summary>
	/// ContinueExistingSub means the start timestamp is unchanged, RenewExistingSub means the same
	/// product has a new start, and NewSub means no entry was held.
	/// </summary>
	public enum AddSubscriptionResult {
		ContinueExistingSub,
		RenewExistingSub,
		NewSub
	}
	
	public System.Action<string,bool> SubscriptionChanged;

	private NonCharacterCaster m_caster;

	/// <summary>
	/// Holds at most one entry per ProductID: AddSubscription removes any match before adding, and
	/// GetOrLoadSubscription adds only when none is found.
	/// </summary>
	private List<Subscription> m_subscriptions = new List<Subscription>();

	private SubscriptionDatabase m_database;
	private bool m_profileLoaded = false;
	private bool m_dataLoaded = false;
	/// <summary>
	/// Recomputed only by RefreshActiveSubs; it gates UpdateTime and AddTime.
	/// </summary>
	private bool m_anyActive = false;

	private PurchaseManager m_purchaseManager;

	public bool AnyAreActive { get {
			return m_anyActive;
		}
	}

	public SubscriptionDatabase Database { get { return m_database; } }
		
	public void Initialise() {
		Singleton<Tracking>.Instance.SendFunnelEvent ( FunnelData.FunnelType.Subscription, 0, 0, string.Empty, -1 );
    }

	public void Shutdown() {
	}

	// Add the receipt
	// , but record whether this is a new subscription or renewal
	//
	// NB - if we process two simulataneoous recept for a given subscription id, we'll get aan issue.
	// Currently we don't allow multiple subscriptions of the same type in player's inventory
	// For this reason it is ok to overwrite the existing receipt with a subscription of the same realm
	//
	public AddSubscriptionResult AddSubscription( Subscription newSub ) {

		AddSubscriptionResult result = AddSubscriptionResult.ContinueExistingSub;
		DKCLog.Debug( string.Format ("SubscriptionManager: Subscription Data Received {0} - start date {1}, end date {2}", newSub.ProductID, newSub.StartTime.ToString(), newSub.ExpiryTime.ToString()) );

		Subscription existingSub = GetSubscription( newSub.ProductID );

		// Removes the same entry that GetSubscription found, so the new one can take its place.
		for( int i=0; i< m_subscriptions.Count; i++) {
			if ( m_subscriptions[i].ProductID == newSub.ProductID ) {
				existingSub = m_subscriptions[i];
				m_subscriptions.RemoveAt(i);
				break;
			}
		}
		
		if (existingSub != null) {
			// When the start timestamps match, the processed timestamp carries over so progress is
			// not reset.
			if (Mathf.Approximately( newSub.StartTimeStamp, existingSub.StartTimeStamp ) ) {
				newSub.ProcessedTimeStamp = existingSub.ProcessedTimeStamp;
				DKCLog.Debug( string.Format ("SubscriptionManager: Existing sub updated {0}", newSub.ProductID ) );
				result = AddSubscriptionResult.ContinueExistingSub;
			}
			else {
				DKCLog.Debug( string.Format ("SubscriptionManager: Sub renewed {0}", newSub.ProductID ) );
				result = AddSubscriptionResult.RenewExistingSub;
			}

			// Stops the replaced entry's spells; RefreshActiveSubs below casts the new entry's
			// spells.
			existingSub.Stop();
		}
		else {
			DKCLog.Debug( string.Format("SubscriptionManager: New or re-activated {0}", newSub.ProductID) );
			result = AddSubscriptionResult.NewSub;
		}

		// Sends the funnel event only for a new product or a changed start time.
		if (existingSub == null || newSub.StartTime != existingSub.StartTime) {
			Singleton<Tracking>.Instance.SendFunnelEvent ( FunnelData.FunnelType.Subscription, -1, 0, string.Empty, -1 );
		}

		m_subscriptions.Add( newSub );
		SingletonInstance<Profile>.Instance.QueueSave(this);
		// SubscriptionChanged then reports true for the product, whatever its dates.
		RefreshActiveSubs();

		if (SubscriptionChanged != null) {
			SubscriptionChanged(newSub.ProductID, true);
		}

		return result;
	}

	public void RefreshSubscriptionData( string subscriptionID ) {

		DKCLog.Debug( "SubscriptionManager: RefreshSubscriptionData" );
		
		var currentSubscription = GetOrLoadSubscription( subscriptionID );
		if(currentSubscription==null) {
			return;
		}
		CheckExpiryDate( currentSubscription );
	}

	/// <summary>
	/// Loads from the profile only when the ID is not already held, and adds the result only when
	/// loading succeeds; otherwise it returns null.
	/// </summary>
	private Subscription GetOrLoadSubscription( string subscriptionID ) {
		
		var subscription = GetSubscription( subscriptionID );
		
		if(subscription==null) {
			DKCLog.Debug( "SubscriptionManager: Subscription Data Added via profile" + subscriptionID );
			subscription = Subscription.ConstructFromProfile( subscriptionID );
			if (subscription != null) {
				m_subscriptions.Add( subscription );
			}
		}
		return subscription;
	}

	public void CheckExpiryDate( string subscriptionID ) {
		
		Subscription subscription = GetSubscription( subscriptionID );
		CheckExpiryDate( subscription );
	}

	public void CheckExpiryDate( Subscription subscription ) {
		
		// Test entries, which have no receipt, are never reverified; nothing happens either while
		// server time is untrusted.
		if (subscription==null || subscription.Recepit==string.Empty) {
			return;
		}

		System.DateTime now = DKCTime.GetCurrentServerTime();
		if (!DKCTime.ShouldTrustServerTime()) {
			return;
		}
		
		// No grace minute applies here, unlike IsActive.
		if (subscription.ExpiryTime < now) {
			DKCLog.Debug( "SubscriptionManager: Subscription has expired " + subscription.ProductID );
			StartCoroutine( ReVerifyReceipt( subscription ) );
		}
	}

	/// <summary>
	/// Drives the reverify task by hand, yielding each Current so this coroutine waits as the task
	/// would. It then stops the old spells and refreshes.
	/// </summary>
	private IEnumerator ReVerifyReceipt( Subscription oldSub ) {

		string oldRecepit = oldSub.Recepit;
		string subscriptionID = oldSub.ProductID;
		
		IEnumerator task = oldSub.AttemptToReverify(); 
		if ( task == null) {
			yield break;
		}

        while (task.MoveNext()) {
			yield return task.Current;
		}

		oldSub.Stop();
		RefreshActiveSubs();

		Subscription newSub = GetSubscription( subscriptionID );
		// A different receipt under this ID means AddSubscription replaced the entry during the
		// wait, so it is kept. If the entry is unchanged, its receipt matches and removal follows.
		if ( newSub != null && !newSub.Recepit.Equals( oldRecepit ) ) {
			DKCLog.Debug( "SubscriptionManager: ReVerifyReceipt receipts dont match. Player has re-subbed." );
			yield break;
		}

		DKCLog.Debug( "SubscriptionManager: ReVerifyReceipt failed" );
		
		// We gave it a chance, but it failed. Blast it.
		Subscription.ClearProfile( subscriptionID );
		m_subscriptions.Remove( oldSub );
		Tracking.TrackSubscriptionCancellationpAnalytics ();

		if (SubscriptionChanged != null) {
			SubscriptionChanged(subscriptionID, false);
		}
	}

	public void UpdateTime ( double deltaTime ) {

		if (m_anyActive) {
			for( int i=0; i< m_subscriptions.Count; i++) {
				Subscription s = m_subscriptions[i];
				if (s.IsActive()) {
					s.UpdateTime( deltaTime );
				}
			}
		}
	}

	/// <summary>
	/// Unlike UpdateTime, this also runs the expiry check on each inactive entry.
	/// </summary>
	public void AddTime ( double deltaTime ) {
		
		if (m_anyActive) {
			for( int i=0; i< m_subscriptions.Count; i++) {
				Subscription s = m_subscriptions[i];
				if (s.IsActive()) {
					s.AddTime( deltaTime );
				}
				else {
					// see if the purchase has expired, if so lets check the receipt again
					CheckExpiryDate( s );
				}
			}
		}
	}

	public Subscription GetSubscription( string ID ) {
		for (int i=0; i < m_subscriptions.Count; i++) {
			if (m_subscriptions[i].ProductID == ID) {
				return m_subscriptions[i];
			}
		}
		return null;
	}

	public bool IsActive( string ID ) {
		var sub = GetSubscription( ID );
		return (sub!=null) && sub.IsActive();
	}

    /// <summary>
    /// The flag resets first. Nothing is cast until both the profile and the data are loaded, and
    /// the caster is created once and shared by all subscriptions.
    /// </summary>
    public void RefreshActiveSubs() {
		m_anyActive = false;

		if ( m_profileLoaded && m_dataLoaded ) {

			if (m_caster==null) {
				m_caster = new NonCharacterCaster();
			}

			for( int i=0; i<m_subscriptions.Count; i++) {
				Subscription s = m_subscriptions[i];
				
				if (s.IsActive()) {
					DKCLog.Debug( string.Format("SubscriptionManager: Subscription {0} is active", s.ProductID) );
					s.Cast( m_database, m_caster );
					m_anyActive = true;
				}
				else {
					DKCLog.Debug( string.Format("SubscriptionManager: Subscription {0} is inactive", s.ProductID) );
					s.Stop();
				}
			}

			DEBUG_AddTestSub();
		}
	}

	private void DEBUG_AddTestSub() {
	}

	// IProfileDelegate implementation
	public string Id{ get { return this.GetType().Name; } }

	public void SaveProfile() {
		// The ID list goes under "subs:ids" and each entry under its own key; LoadProfile reads
		// the list and skips IDs with no stored entry.
		var list = KeyValueStorage.GrabList( "subs:ids" );
		list.BulkClear();
		for( int i=0; i<m_subscriptions.Count; i++) {
			list.Add ( m_subscriptions[i].ProductID );
		}
		list.FinishBulk();

		for( int i=0; i<m_subscriptions.Count; i++) {
			m_subscriptions[i].SaveProfile();
		}
	}

	public void LoadProfile() {
		MelriLor.Core.Storage.ListValue list;
		if(KeyValueStorage.TryGetKeyValue("subs:ids", out list)) {
			for( int i=0; i<list.Count; i++ ) {
				GetOrLoadSubscription( (string)list[i] );
			}
		}
	}

	/// <summary>
	/// Reports each entry's current active state after casting, then checks it for expiry.
	/// </summary>
	public void PostLoadProfile() {
		m_profileLoaded = true;
		RefreshActiveSubs();

		for( int i=0; i<m_subscriptions.Count; i++) {
			var sub = m_subscriptions[i];
			SubscriptionChanged(sub.ProductID, sub.IsActive());
			CheckExpiryDate( sub );
		}
	}

	public void LoadData( IDataLoader loader ) {
		loader.Load<SubscriptionDatabase>("Data/SubscriptionDatabase", ref m_database );
		// Marks the data as loaded only when the database actually loaded.
		if (m_database != null) {
			m_dataLoaded = true;
			RefreshActiveSubs();
		}
	}
}
