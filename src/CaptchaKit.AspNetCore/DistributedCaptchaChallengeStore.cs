using CaptchaKit.Core;
using Microsoft.Extensions.Caching.Distributed;

namespace CaptchaKit.AspNetCore;

public sealed class DistributedCaptchaChallengeStore(
    IDistributedCache cache,
    CaptchaKitOptions options) : ICaptchaChallengeStore
{
    private readonly SemaphoreSlim _take = new(1, 1);

    public Task StoreAsync(
        string id,
        string verificationValue,
        DateTimeOffset expiresAt,
        CancellationToken cancellationToken = default)
    {
        // Absolute expiry matches the challenge's own expiresAt, so the cache drops unanswered
        // challenges at the same moment.
        return cache.SetStringAsync(
            Key(id),
            verificationValue,
            new DistributedCacheEntryOptions { AbsoluteExpiration = expiresAt },
            cancellationToken);
    }

    public async Task<string?> TakeAsync(string id, CancellationToken cancellationToken = default)
    {
        var key = Key(id);
        // Read then remove run under one lock for every take through this store, so two concurrent
        // verifies of one ID in this process cannot both read the value.
        await _take.WaitAsync(cancellationToken);
        try
        {
            var answer = await cache.GetStringAsync(key, cancellationToken);
            await cache.RemoveAsync(key, cancellationToken);
            return answer;
        }
        finally
        {
            _take.Release();
        }
    }

    private string Key(string id) => options.CacheKeyPrefix + id;
}
