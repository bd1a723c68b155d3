using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("Game.Tests.PurchaseTestsFirst", "Game.Tests")]

namespace Game.Tests
{
    /// <summary>
    /// Runs the purchase tests before the others. The store plugin's messages reach every store the
    /// process has started (the game's IAP manager subscribes to the plugin's static events and never
    /// leaves them), and a store whose run ended before its prices came in throws on a purchase's
    /// message, so the running store never hears of it. The tests all run in one process.
    /// </summary>
    public sealed class PurchaseTestsFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(collection => collection.DisplayName.EndsWith(".PurchaseTests") ? 0 : 1);
        }
    }
}
