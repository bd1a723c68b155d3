namespace MelriLor.Store
{
	/// <summary>
	/// What a sale hands out (SaleInformation.Payload).
	/// </summary>
	public class PayloadDescription
	{
	}
}
