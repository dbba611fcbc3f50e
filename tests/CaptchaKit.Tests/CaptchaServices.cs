/*
 * Builds a fresh provider for each instance from the kit's registrations. The one registered
 * ICaptchaGenerator is swapped for a Recorder that wraps a new instance of the same implementation
 * type. Tests call Service or Store, then read Generated or LastAnswer to learn what the right
 * answer was.
 */
using CaptchaKit.AspNetCore;
using CaptchaKit.Core;
using Microsoft.Extensions.DependencyInjection;

namespace CaptchaKit.Tests;

/// <summary>
/// Services joined as the example joins them, with the registered generator wrapped so a test can
/// read the answer it returned.
/// </summary>
internal sealed class CaptchaServices
{
    private readonly ServiceProvider _provider;

    public CaptchaServices(Action<CaptchaKitOptions>? configure = null)
    {
        var services = new ServiceCollection().AddDistributedMemoryCache().AddCaptchaKit(configure);
        // Single throws unless exactly one generator is registered, and ImplementationType is null
        // for factory or instance registrations.
        var registered = services.Single(x => x.ServiceType == typeof(ICaptchaGenerator));
        services.Remove(registered);
        services.AddSingleton<ICaptchaGenerator>(provider => new Recorder(
            (ICaptchaGenerator)ActivatorUtilities.CreateInstance(provider, registered.ImplementationType!), Generated));
        _provider = services.BuildServiceProvider();
    }

    public List<(CaptchaGenerationRequest Request, GeneratedCaptcha Captcha)> Generated { get; } = [];

    /// <summary>
    /// Reads the most recent entry, so it throws if nothing has been generated yet.
    /// </summary>
    public string LastAnswer => Generated[^1].Captcha.Answer;

    public ICaptchaKitService Service => _provider.GetRequiredService<ICaptchaKitService>();

    public ICaptchaChallengeStore Store => _provider.GetRequiredService<ICaptchaChallengeStore>();

    private sealed class Recorder(ICaptchaGenerator inner, List<(CaptchaGenerationRequest, GeneratedCaptcha)> generated) : ICaptchaGenerator
    {
        public GeneratedCaptcha Generate(CaptchaGenerationRequest request)
        {
            var captcha = inner.Generate(request);
            // The lock guards the shared list, since concurrent creates could add to it at the
            // same time.
            lock (generated)
                generated.Add((request, captcha));
            return captcha;
        }
    }
}
