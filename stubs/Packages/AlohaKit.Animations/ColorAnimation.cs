// Stand-in for the NuGet package "AlohaKit.Animations": ColorAnimation (Target, ToColor, Duration in
// ms as a string, Begin) fading the target's BackgroundColor with MAUI's animation API.
namespace AlohaKit.Animations;

public class ColorAnimation
{
    public VisualElement? Target { get; set; }
    public Color? ToColor { get; set; }
    public string Duration { get; set; } = "1000";

    public Task Begin()
    {
        var target = Target ?? throw new InvalidOperationException("ColorAnimation needs a Target.");
        var to = ToColor ?? Colors.Transparent;
        var from = target.BackgroundColor ?? Colors.Transparent;
        var done = new TaskCompletionSource();
        var ms = uint.TryParse(Duration, out var d) ? d : 1000u;
        try
        {
            target.Animate("AlohaKitColorAnimation",
                t => target.BackgroundColor = Color.FromRgba(
                    from.Red + (to.Red - from.Red) * t, from.Green + (to.Green - from.Green) * t,
                    from.Blue + (to.Blue - from.Blue) * t, from.Alpha + (to.Alpha - from.Alpha) * t),
                length: ms,
                finished: (_, cancelled) => { if (!cancelled) target.BackgroundColor = to; done.TrySetResult(); });
        }
        catch (Exception) // no animation manager (view not in an app with a handler): jump to the end
        {
            target.BackgroundColor = to;
            done.TrySetResult();
        }
        return done.Task;
    }
}
