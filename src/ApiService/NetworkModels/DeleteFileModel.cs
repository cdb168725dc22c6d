/*
 * Holds a file identifier as an observable, change-notifying value.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class DeleteFileModel : ObservableObject
    {
        [ObservableProperty]
        public string file_id;
    }
}
