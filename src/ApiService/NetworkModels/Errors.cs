/*
 * Wraps a list of general error messages under __all__; the field has no initializer and is null
 * until set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class Errors : ObservableObject
    {
        [ObservableProperty]
        public List<string> __all__;
    }
}
