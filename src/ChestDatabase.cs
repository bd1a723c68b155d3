/*
 * Holds chest definitions read from data. Each one gives a chest's id, type, reward id, mode, and
 * purchase price with its currency. The fields are protected rather than private, so subclasses
 * can read or set them directly.
 */
using UnityEngine;

public class ChestDatabase : SerializableDatabase<ChestDefinition> {

    public const string ResourcesDataFile = "Data/ChestDatabase";
}

[System.Serializable]
public class ChestDefinition : DatabaseDefinition
{
    [SerializeField]
    protected string m_chestId;
    [SerializeField]
    protected ChestType m_type;
    [SerializeField]
    protected string m_rewardId;
    /// <summary>
    /// The cost is zero when the data leaves it out.
    /// </summary>
    [SerializeField]
    protected double m_purchaseCost = 0.0f;
    [SerializeField]
    protected ChestMode m_chestMode;
    /// <summary>
    /// When the data sets no currency, this keeps Currency.NumCurrencies, a value a caller can
    /// check for to spot an unset currency.
    /// </summary>
    [SerializeField]
    protected Currency m_costCurrencyType = Currency.NumCurrencies;

    public override string ID
    {
        get
        {
            return m_chestId;
        }
    }

    public ChestType Type
    {
        get
        {
            return m_type;
        }
    }

    public string RewardID
    {
        get
        {
            return m_rewardId;
        }
    }

    public double PurchaseCost
    {
        get
        {
            return m_purchaseCost;
        }
    }

    public Currency PurchaseCurrency
    {
        get
        {
            return m_costCurrencyType;
        }
    }

    public ChestMode ChestMode
    {
        get
        {
            return m_chestMode;
        }
    }
}
