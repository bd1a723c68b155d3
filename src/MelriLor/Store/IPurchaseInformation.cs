namespace MelriLor.Store
{
	/// <summary>
	/// A product's price as the store gives it.
	/// </summary>
	public interface IPurchaseInformation
	{
		decimal GetPrice();
		string GetCurrencyCode();
		string GetLocalisedPrice();
	}
}
