/*
 * Flashes a view between two colors: a first color animation moves it toward darkColor, a fixed
 * 200 ms delay follows, then a second animation moves it toward lightColor, and the returned task
 * completes only after that second animation has been awaited.
 */
using AlohaKit.Animations;
using Color = Microsoft.Maui.Graphics.Color;

namespace LantaVia.Extenstions;

/// <summary>
///     This class is used to inject the add animation method  into VisualElements (controls)
/// </summary>
public static class ButtonAnimation
{
    public static async Task AddAnimation(this View view, Color darkColor, Color lightColor)
    {
        var colorAnimationA = new ColorAnimation();
        colorAnimationA.Target = view;

        colorAnimationA.ToColor = darkColor;
        colorAnimationA.Duration = "200";
        await colorAnimationA.Begin();
        await Task.Delay(200);

        var colorAnimationB = new ColorAnimation();
        colorAnimationB.Target = view;

        colorAnimationB.ToColor = lightColor;
        colorAnimationB.Duration = "200";
        await colorAnimationB.Begin();
    }
}
