/*
 * A mission that advances as the lowest room rarity in one location rises past its stage targets,
 * checked each time a generator is bought.
 */
using Clicker.Core;

public sealed class UpgradeLocationRarityMission : Mission
{
    int m_locationIndex;

    public UpgradeLocationRarityMission(MissionDefinition definition) : base(definition) 
    {
        // int.Parse throws if the parameter is not an integer.
        m_locationIndex = int.Parse(definition.MissionTypeParameter);
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorPurchased += OnGeneratorPurchased;
    }

    void OnGeneratorPurchased(CurrencyGenerator generator, int count)
    {
        // Unsubscribes on the first purchase event after the mission completes.
        if (this.IsCompleted)
        {
            ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorPurchased -= OnGeneratorPurchased;
            return;
        }

        if (generator.List.Index == m_locationIndex)
        {
            CurrencyGeneratorRarity newEffectiveLowestRarity = generator.List.LowestGeneratorRarity();
            int stageIndex = (int)Definition.Values[CurrentStageIndex];

            // The location's lowest rarity must reach the current stage's value, and progress is
            // then set to that rarity.
            if (newEffectiveLowestRarity >= (CurrencyGeneratorRarity)stageIndex)
            {
                UpgradeTo(((int)newEffectiveLowestRarity));
            }
        }
    }
}
