/// <summary>
/// What the cloud conflict shows of a save: its play time in seconds and its gems and gold.
/// </summary>
public class DKCCloudSaveIdentifier
{
    public DKCCloudSaveIdentifier(double totalSeconds, double currentPremiumCurrency, double currentSoftCurrency)
    {
        TotalSeconds = totalSeconds;
        CurrentPremiumCurrency = currentPremiumCurrency;
        CurrentSoftCurrency = currentSoftCurrency;
    }

    public double TotalSeconds { get; private set; }
    public double CurrentPremiumCurrency { get; private set; }
    public double CurrentSoftCurrency { get; private set; }
}
