/*
 * Checks that default options resolve CaptchaKitService, and that AddCaptchaKit throws right away
 * for a code length of 3 or 9 or a lifetime of 29 or 660 seconds.
 */
using CaptchaKit.AspNetCore;
using Microsoft.Extensions.DependencyInjection;

namespace CaptchaKit.Tests;

public sealed class RegistrationTests
{
    [Fact]
    public void Defaults_resolve_the_service()
    {
        Assert.IsType<CaptchaKitService>(new CaptchaServices().Service);
    }

    [Theory]
    [InlineData(3, 120)]
    [InlineData(9, 120)]
    [InlineData(5, 29)]
    [InlineData(5, 660)]
    public void Out_of_range_options_throw_at_registration(int codeLength, int lifetimeSeconds)
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => new ServiceCollection().AddCaptchaKit(options =>
        {
            options.CodeLength = codeLength;
            options.Lifetime = TimeSpan.FromSeconds(lifetimeSeconds);
        }));
    }
}
