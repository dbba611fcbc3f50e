/*
 * Checks that created challenges are PNG images with a prompt and an expiry about two minutes
 * ahead, that only the enabled challenge kinds appear, and that a text code has the configured
 * length.
 */
using CaptchaKit.Core;
using SkiaSharp;

namespace CaptchaKit.Tests;

public sealed class CreateTests
{
    [Theory]
    [InlineData(true, true, new[] { CaptchaChallengeType.TextImage, CaptchaChallengeType.Selection, CaptchaChallengeType.MathText })]
    [InlineData(false, true, new[] { CaptchaChallengeType.TextImage, CaptchaChallengeType.Selection })]
    [InlineData(false, false, new[] { CaptchaChallengeType.TextImage })]
    public async Task Enabled_kinds_appear_drawn_as_png(bool math, bool selection, CaptchaChallengeType[] expected)
    {
        var captchas = new CaptchaServices(options =>
        {
            options.EnableMathChallenge = math;
            options.EnableSelectionChallenge = selection;
        });
        // The final assert needs every expected kind to come up at least once in these 60 rounds.
        for (var i = 0; i < 60; i++)
        {
            var challenge = await captchas.Service.CreateAsync();
            Assert.Equal("image/png", challenge.ContentType);
            // These are the first four bytes of the PNG file signature.
            Assert.Equal([0x89, (byte)'P', (byte)'N', (byte)'G'], challenge.ImageBytes![..4]);
            Assert.False(string.IsNullOrWhiteSpace(challenge.Prompt));
            // The expiry passes only if it is 110 to 120 seconds ahead, which allows for time
            // spent before the check.
            Assert.InRange(challenge.ExpiresAt - DateTimeOffset.UtcNow, TimeSpan.FromSeconds(110), TimeSpan.FromSeconds(120));
            if (challenge.Type == CaptchaChallengeType.Selection)
            {
                Assert.Equal(4, challenge.Choices!.Select(x => x.Id).Distinct().Count());
                Assert.Contains(captchas.LastAnswer, challenge.Choices!.Select(x => x.Id));
            }
        }

        // Sorting the distinct types compares which kinds appeared, not how often each one did.
        Assert.Equal(expected.Order(), captchas.Generated.Select(x => x.Captcha.Challenge.Type).Distinct().Order());
    }

    [Fact]
    public async Task Text_challenge_shows_a_code_of_code_length()
    {
        var captchas = new CaptchaServices(options =>
        {
            options.EnableMathChallenge = false;
            options.EnableSelectionChallenge = false;
            options.CodeLength = 6;
        });

        var challenge = await captchas.Service.CreateAsync();

        Assert.Equal(CaptchaChallengeType.TextImage, challenge.Type);
        Assert.Equal(captchas.Generated[0].Request.Id, challenge.Id);
        Assert.Equal(6, captchas.LastAnswer.Length);
        using var bitmap = SKBitmap.Decode(challenge.ImageBytes);
        // This needs at least one dark pixel, so an image holding only a light background fails.
        Assert.Contains(bitmap.Pixels, x => x.Red < 80 && x.Green < 80 && x.Blue < 100);
    }
}
