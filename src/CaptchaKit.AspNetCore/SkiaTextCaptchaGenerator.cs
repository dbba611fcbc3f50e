/*
 * Draws captcha challenges as PNG images with SkiaSharp. Generate picks CodeLength characters from
 * the selection alphabet with a cryptographic random source, then passes that code to
 * CreateVisualChallenge as both the drawn text and the answer. CreateVisualChallenge is public, so
 * other text can be drawn under its own answer, type and prompt. It sizes the canvas to the
 * measured text plus margins and draws each character with a small offset. It crosses the canvas
 * with four noise lines and wraps the PNG in a challenge that carries the request's id and expiry.
 */
using System.Security.Cryptography;
using CaptchaKit.Core;
using SkiaSharp;

namespace CaptchaKit.AspNetCore;

public sealed class SkiaTextCaptchaGenerator : ICaptchaGenerator
{
    private const float FontSize = 36;
    private const float Margin = 16;

    public GeneratedCaptcha Generate(CaptchaGenerationRequest request)
    {
        var alphabet = RandomCaptchaGenerator.SelectionAlphabet;
        var code = string.Concat(Enumerable.Range(0, request.CodeLength)
            .Select(_ => alphabet[RandomNumberGenerator.GetInt32(alphabet.Length)]));
        return CreateVisualChallenge(request, code, code, CaptchaChallengeType.TextImage, "请输入图片中的字符");
    }

    public GeneratedCaptcha CreateVisualChallenge(
        CaptchaGenerationRequest request,
        string text,
        string answer,
        CaptchaChallengeType type,
        string prompt)
    {
        // The default typeface is the one fontconfig finds on the machine.
        using var font = new SKFont(SKTypeface.Default, FontSize);
        // The canvas fits the whole text plus a margin on each side: text measuring 100 gives a
        // width of 132, and the height is always 36 + 32 = 68.
        var width = (int)(font.MeasureText(text) + 2 * Margin);
        var height = (int)(FontSize + 2 * Margin);
        using var surface = SKSurface.Create(new SKImageInfo(width, height));
        var canvas = surface.Canvas;
        canvas.Clear(new SKColor(245, 245, 238));

        using var paint = new SKPaint { IsAntialias = true, Color = new SKColor(30, 30, 60) };
        var x = Margin;
        foreach (var character in text.Select(c => c.ToString()))
        {
            // A small random offset per character, so the image is not plain print.
            canvas.DrawText(character, x + Jitter(2), Margin + FontSize * 0.8f + Jitter(4), font, paint);
            // Advancing by each character's own width keeps the characters within about the width
            // the canvas was sized for.
            x += font.MeasureText(character);
        }

        paint.Color = new SKColor(120, 120, 150);
        paint.StrokeWidth = 1.5f;
        for (var i = 0; i < 4; i++)
            canvas.DrawLine(0, RandomNumberGenerator.GetInt32(height), width, RandomNumberGenerator.GetInt32(height), paint);

        using var image = surface.Snapshot();
        using var png = image.Encode(SKEncodedImageFormat.Png, 100);
        var challenge = new CaptchaChallenge(request.Id, type, request.ExpiresAt, prompt, ContentType: "image/png", ImageBytes: png.ToArray());
        return new GeneratedCaptcha(challenge, answer);
    }

    /// <summary>
    /// GetInt32's upper bound is exclusive, so range + 1 makes the offset inclusive: Jitter(2)
    /// yields -2 to 2.
    /// </summary>
    private static int Jitter(int range) => RandomNumberGenerator.GetInt32(-range, range + 1);
}
