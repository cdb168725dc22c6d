/*
 * Response holding three strings, metadata, iv and spk, each wrapped by a toolkit-generated
 * change-notifying property.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class GenerateMetadataResponse : ObservableObject
    {
        [ObservableProperty]
        private string metadata;

        [ObservableProperty]
        private string iv;

        [ObservableProperty]
        private string spk;
    }
}
