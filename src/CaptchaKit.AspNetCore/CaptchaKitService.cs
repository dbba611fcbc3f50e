/*
 * Issues and checks one-time captchas. Creation stores only a SHA-256 of the fresh random ID, the
 * normalized answer and the browser binding until expiry. Verification takes, and so consumes,
 * that hash and compares it in fixed time with one rebuilt from the submitted answer and context.
 */
using CaptchaKit.Core;
using System.Security.Cryptography;
using System.Text;

namespace CaptchaKit.AspNetCore;

public sealed class CaptchaKitService(
    ICaptchaGenerator generator,
    ICaptchaChallengeStore store,
    CaptchaKitOptions options) : ICaptchaKitService
{
    public async Task<CaptchaChallenge> CreateAsync(
        CaptchaRequestContext? context = null,
        CancellationToken cancellationToken = default)
    {
        if (options.RequireBrowserProof && !HasBrowserProof(context))
            throw new ArgumentException("A browser proof is required for this captcha challenge.", nameof(context));

        // 24 random bytes become a 48-character uppercase hex ID.
        var id = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        var expiresAt = DateTimeOffset.UtcNow.Add(options.Lifetime);
        var generated = generator.Generate(new CaptchaGenerationRequest(id, expiresAt, options.CodeLength));

        // The stored hash includes this ID, so a generator that changed it would leave the
        // challenge unverifiable.
        if (!string.Equals(generated.Challenge.Id, id, StringComparison.Ordinal))
            throw new InvalidOperationException("The captcha generator must preserve the requested challenge ID.");

        await store.StoreAsync(id, Hash(id, Normalize(generated.Answer), BrowserBinding(context)), expiresAt, cancellationToken);
        return generated.Challenge;
    }

    public async Task<bool> VerifyAsync(
        string id,
        string answer,
        CaptchaRequestContext? context = null,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(answer))
            return false;

        if (options.RequireBrowserProof && !HasBrowserProof(context))
            return false;

        // TakeAsync removes the entry, so a wrong answer also spends the challenge; a missing or
        // expired entry gives false.
        var storedHash = await store.TakeAsync(id, cancellationToken);
        return storedHash is not null && FixedEquals(storedHash, Hash(id, Normalize(answer), BrowserBinding(context)));
    }

    private static string Normalize(string value) => value.Trim().ToUpperInvariant();

    /// <summary>
    /// A proof counts only if it is non-blank and at most 256 characters long.
    /// </summary>
    private static bool HasBrowserProof(CaptchaRequestContext? context)
        => !string.IsNullOrWhiteSpace(context?.BrowserProof) && context!.BrowserProof!.Length <= 256;

    private static string BrowserBinding(CaptchaRequestContext? context)
    {
        // Create and verify must both have or both lack a usable proof, or their hashes differ.
        if (!HasBrowserProof(context))
            return "unbound";

        return Hash(context!.BrowserProof!, "browser", string.Empty);
    }

    private static string Hash(string id, string answer, string browserBinding)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{id}:{answer}:{browserBinding}")));

    private static bool FixedEquals(string left, string right)
        => CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(left), Encoding.UTF8.GetBytes(right));
}
