/*
 * Registers the captcha parts as singletons that share one options instance, which is built,
 * configured and range-checked once at registration.
 */
using CaptchaKit.Core;
using Microsoft.Extensions.DependencyInjection;

namespace CaptchaKit.AspNetCore;

public static class CaptchaKitServiceCollectionExtensions
{
    public static IServiceCollection AddCaptchaKit(
        this IServiceCollection services,
        Action<CaptchaKitOptions>? configure = null)
    {
        var options = new CaptchaKitOptions();
        configure?.Invoke(options);
        // Both bounds are inclusive: code lengths of 4 or 8 and lifetimes of exactly 30 seconds or
        // 10 minutes pass.
        if (options.CodeLength is < 4 or > 8 ||
            options.Lifetime < TimeSpan.FromSeconds(30) || options.Lifetime > TimeSpan.FromMinutes(10))
            throw new ArgumentOutOfRangeException(nameof(configure),
                "Code length must be 4–8 and lifetime must be 30 seconds–10 minutes.");

        services.AddSingleton(options);
        services.AddSingleton<ICaptchaGenerator, RandomCaptchaGenerator>();
        services.AddSingleton<ICaptchaChallengeStore, DistributedCaptchaChallengeStore>();
        services.AddSingleton<ICaptchaKitService, CaptchaKitService>();
        return services;
    }
}
