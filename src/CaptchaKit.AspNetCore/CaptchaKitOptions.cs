/*
 * Settings read by the generator, store and service; registration range-checks code length and
 * lifetime once.
 */
namespace CaptchaKit.AspNetCore;

public sealed class CaptchaKitOptions
{
    public int CodeLength { get; set; } = 5;

    public TimeSpan Lifetime { get; set; } = TimeSpan.FromMinutes(2);

    public string CacheKeyPrefix { get; set; } = "captchakit:";

    public bool EnableMathChallenge { get; set; } = true;

    public bool EnableSelectionChallenge { get; set; } = true;
    public bool RequireBrowserProof { get; set; }
}
