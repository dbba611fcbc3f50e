using CaptchaKit.Core;
using Microsoft.Extensions.Caching.Distributed;

namespace CaptchaKit.AspNetCore;

public sealed class DistributedCaptchaChallengeStore(
    IDistributedCache cache,
    CaptchaKitOptions options) : ICaptchaChallengeStore
{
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
        // Read then remove are two calls, not one atomic take, so two concurrent verifies of one
        // ID can both read the value.
        var answer = await cache.GetStringAsync(key, cancellationToken);
        await cache.RemoveAsync(key, cancellationToken);
        return answer;
    }

    private string Key(string id) => options.CacheKeyPrefix + id;
}
