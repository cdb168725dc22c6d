/*
 * Subclasses the MAUI CollectionViewHandler, and its constructor only forwards to the base
 * constructor.
 */
using Microsoft.Maui.Handlers;
using CollectionViewHandler = Microsoft.Maui.Controls.Handlers.Items.CollectionViewHandler;


namespace LantaVia.Utils;

public class CustomCollectionViewHandler : CollectionViewHandler
{
    public CustomCollectionViewHandler()
        : base()
    {
    }
}
