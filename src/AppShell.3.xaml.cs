/*
 * Declares the application shell; its constructor performs no setup.
 */
using LantaVia.ViewSpecificModels;

namespace LantaVia;

public partial class AppShell : Shell
{
	public AppShell()
	{
      
    }

}
