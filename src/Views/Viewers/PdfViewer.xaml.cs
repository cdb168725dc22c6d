/*
 * Displays a file by setting the given path as the web view's source.
 */
using System.Diagnostics.CodeAnalysis;

namespace LantaVia.Views.Viewers;

public partial class PdfViewer : ContentPage
{


    public PdfViewer(string filePath)
    {

        InitializeComponent();

        webview.Source = filePath;
    }

    
}
