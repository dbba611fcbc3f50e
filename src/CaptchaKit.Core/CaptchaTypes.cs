/*
 * Carries data between captcha generation and checking: a generator turns a request into a
 * challenge paired with its answer, and a store keeps a verification value per challenge id, with
 * an expiry, returning it or null when asked.
 */
namespace CaptchaKit.Core;

public enum CaptchaChallengeType
{
    TextImage,
    Selection,
    OneClick,
    MathText
}

public sealed record CaptchaChoice(string Id, string Label);

public sealed record CaptchaChallenge(
    string Id,
    CaptchaChallengeType Type,
    DateTimeOffset ExpiresAt,
    string? Prompt = null,
    IReadOnlyList<CaptchaChoice>? Choices = null,
    string? ContentType = null,
    byte[]? ImageBytes = null);

public sealed record CaptchaGenerationRequest(string Id, DateTimeOffset ExpiresAt, int CodeLength);

/// <summary>
/// Answer sits beside Challenge rather than inside it, so a challenge record carries no answer.
/// </summary>
public sealed record GeneratedCaptcha(CaptchaChallenge Challenge, string Answer);

public sealed record CaptchaRequestContext(string? BrowserProof = null);

public interface ICaptchaChallengeStore
{
    Task StoreAsync(string id, string verificationValue, DateTimeOffset expiresAt, CancellationToken cancellationToken = default);

    Task<string?> TakeAsync(string id, CancellationToken cancellationToken = default);
}

public interface ICaptchaGenerator
{
    GeneratedCaptcha Generate(CaptchaGenerationRequest request);
}
