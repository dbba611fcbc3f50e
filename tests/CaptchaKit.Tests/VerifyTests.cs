/*
 * Verification is one-shot: a right answer passes once and a wrong one spends the challenge, but a
 * blank id or answer fails without spending it. Answers match after trimming and ignoring case.
 * With RequireBrowserProof set, a proof of at most 256 characters must be given, and verification
 * fails under a different proof.
 */
using CaptchaKit.Core;

namespace CaptchaKit.Tests;

public sealed class VerifyTests
{
    [Fact]
    public async Task Right_answer_passes_once()
    {
        var captchas = new CaptchaServices();
        var challenge = await captchas.Service.CreateAsync();

        Assert.True(await captchas.Service.VerifyAsync(challenge.Id, captchas.LastAnswer));
        // Repeating the same right answer fails, because the first verify consumed the challenge.
        Assert.False(await captchas.Service.VerifyAsync(challenge.Id, captchas.LastAnswer));
    }

    [Fact]
    public async Task Wrong_answer_uses_the_challenge_up()
    {
        var captchas = new CaptchaServices();
        var challenge = await captchas.Service.CreateAsync();

        Assert.False(await captchas.Service.VerifyAsync(challenge.Id, "wrong"));
        Assert.False(await captchas.Service.VerifyAsync(challenge.Id, captchas.LastAnswer));
    }

    [Fact]
    public async Task Blank_id_or_answer_fails_and_leaves_the_challenge_usable()
    {
        var captchas = new CaptchaServices();
        var challenge = await captchas.Service.CreateAsync();

        Assert.False(await captchas.Service.VerifyAsync(" ", captchas.LastAnswer));
        Assert.False(await captchas.Service.VerifyAsync(challenge.Id, " "));
        // This still passes, which shows that neither blank attempt above spent the challenge.
        Assert.True(await captchas.Service.VerifyAsync(challenge.Id, captchas.LastAnswer));
    }

    [Fact]
    public async Task Answer_is_normalised()
    {
        // Without math, answers are choice ids or codes, which nearly always hold letters for lower-casing to change.
        var captchas = new CaptchaServices(options => options.EnableMathChallenge = false);
        var challenge = await captchas.Service.CreateAsync();

        Assert.True(await captchas.Service.VerifyAsync(challenge.Id, $"  {captchas.LastAnswer.ToLowerInvariant()} "));
    }

    [Theory]
    [InlineData(null)]
    [InlineData(257)]
    public async Task Required_browser_proof_missing_or_too_long_throws(int? proofLength)
    {
        var captchas = new CaptchaServices(options => options.RequireBrowserProof = true);
        // Null sends no context at all, and 257 characters is one past the length limit.
        var context = proofLength is { } length ? new CaptchaRequestContext(new string('x', length)) : null;

        await Assert.ThrowsAsync<ArgumentException>(() => captchas.Service.CreateAsync(context));
    }

    [Fact]
    public async Task Answer_is_bound_to_the_browser_proof()
    {
        var captchas = new CaptchaServices(options => options.RequireBrowserProof = true);
        var browser = new CaptchaRequestContext("browser-a");

        var other = await captchas.Service.CreateAsync(browser);
        // LastAnswer here belongs to the challenge created for browser-a, so only the differing
        // proof makes this fail.
        Assert.False(await captchas.Service.VerifyAsync(other.Id, captchas.LastAnswer, new CaptchaRequestContext("browser-b")));
        var same = await captchas.Service.CreateAsync(browser);
        // LastAnswer now belongs to the second challenge, which was just created with the same
        // proof.
        Assert.True(await captchas.Service.VerifyAsync(same.Id, captchas.LastAnswer, browser));
    }
}
