// Stand-in for the NuGet package "CommunityToolkit.Maui": UseMauiCommunityToolkit. The stand-in's
// popups and behaviors need no handlers or services, so there is nothing to register.
namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
}
