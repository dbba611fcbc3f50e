/*
 * Contract for issuing a challenge and later checking one answer to it by ID, optionally tied to a
 * browser proof.
 */
using CaptchaKit.Core;

namespace CaptchaKit.AspNetCore;

public interface ICaptchaKitService
{
    Task<CaptchaChallenge> CreateAsync(
        CaptchaRequestContext? context = null,
        CancellationToken cancellationToken = default);

    Task<bool> VerifyAsync(
        string id,
        string answer,
        CaptchaRequestContext? context = null,
        CancellationToken cancellationToken = default);
}
