using CaptchaKit.AspNetCore;
using Microsoft.Extensions.DependencyInjection;

// What an ASP.NET Core app does with the kit: it hands in an IDistributedCache, then adds the kit.
var services = new ServiceCollection()
    .AddDistributedMemoryCache()
    .AddCaptchaKit()
    .BuildServiceProvider();
var captcha = services.GetRequiredService<ICaptchaKitService>();

var challenge = await captcha.CreateAsync();
var path = Path.GetFullPath("captcha.png");
await File.WriteAllBytesAsync(path, challenge.ImageBytes!);
Console.WriteLine($"Image: {path}");
Console.WriteLine($"Type: {challenge.Type}");
Console.WriteLine($"Prompt: {challenge.Prompt}");
foreach (var choice in challenge.Choices ?? [])
    Console.WriteLine($"Choice: {choice.Id} ({choice.Label})");

Console.Write("Answer: ");
var answer = Console.ReadLine() ?? string.Empty;
Console.WriteLine(await captcha.VerifyAsync(challenge.Id, answer) ? "Passed" : "Failed");
