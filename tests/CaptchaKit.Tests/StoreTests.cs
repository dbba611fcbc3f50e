/*
 * Races four threads to take one stored id, a thousand times over, and requires exactly one of
 * them to get the value, so each take removes the entry for the others.
 */
namespace CaptchaKit.Tests;

public sealed class StoreTests
{
    [Fact]
    public async Task Concurrent_takes_of_one_id_give_the_value_once()
    {
        var store = new CaptchaServices().Store;
        for (var round = 0; round < 1000; round++)
        {
            var id = $"id-{round}";
            await store.StoreAsync(id, "hash", DateTimeOffset.UtcNow.AddMinutes(1));
            using var start = new Barrier(4);
            // LongRunning gives each task its own thread, so all four can reach the barrier and be
            // released together.
            var takes = await Task.WhenAll(Enumerable.Range(0, 4).Select(_ => Task.Factory.StartNew(() =>
            {
                start.SignalAndWait();
                return store.TakeAsync(id).GetAwaiter().GetResult();
            }, TaskCreationOptions.LongRunning)));

            Assert.Single(takes, x => x == "hash");
        }
    }
}
