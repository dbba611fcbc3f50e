/*
 * Picks a challenge kind from one secure random draw and renders it with the text image generator.
 * Math and selection challenges reuse that visual output with their own text and answer.
 */
using System.Security.Cryptography;
using CaptchaKit.Core;

namespace CaptchaKit.AspNetCore;

public sealed class RandomCaptchaGenerator(CaptchaKitOptions options) : ICaptchaGenerator
{
    internal const string SelectionAlphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
    private readonly SkiaTextCaptchaGenerator _text = new();

    public GeneratedCaptcha Generate(CaptchaGenerationRequest request)
    {
        // One draw from 0 to 99: below 25 gives math, 25 to 54 selection, the rest plain text. A
        // disabled kind's share falls through to the next kind.
        var kind = RandomNumberGenerator.GetInt32(100);
        if (options.EnableMathChallenge && kind < 25)
        {
            var left = RandomNumberGenerator.GetInt32(2, 10);
            var right = RandomNumberGenerator.GetInt32(1, 10);
            var add = RandomNumberGenerator.GetInt32(2) == 0;
            // Subtraction swaps the operands so the result is never negative, e.g. 3 - 7 becomes 7
            // - 3 = 4.
            if (!add && right > left) (left, right) = (right, left);
            var expression = $"{left} {(add ? '+' : '-')} {right} = ?";
            var answer = (add ? left + right : left - right).ToString();
            return _text.CreateVisualChallenge(request, expression, answer, CaptchaChallengeType.MathText, "请计算图片中的算式");
        }

        if (options.EnableSelectionChallenge && kind < 55)
        {
            var target = SelectionAlphabet[RandomNumberGenerator.GetInt32(SelectionAlphabet.Length)].ToString();
            // Three distinct decoys plus the target, shuffled, give four choices with exactly one
            // matching label.
            var choices = SelectionAlphabet
                .Select(x => x.ToString())
                .Where(x => x != target)
                .OrderBy(_ => RandomNumberGenerator.GetInt32(int.MaxValue))
                .Take(3)
                .Append(target)
                .OrderBy(_ => RandomNumberGenerator.GetInt32(int.MaxValue))
                .Select(x => new CaptchaChoice("choice-" + x, x))
                .ToList();
            // The expected answer is the choice ID, such as choice-K, not the character itself.
            var selectedId = choices.Single(x => x.Label == target).Id;
            var generated = _text.CreateVisualChallenge(request, target, selectedId, CaptchaChallengeType.Selection, "请选择与图片中字符相同的一项");
            return new GeneratedCaptcha(generated.Challenge with { Choices = choices }, generated.Answer);
        }

        return _text.Generate(request);
    }
}
