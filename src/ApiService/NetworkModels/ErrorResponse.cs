/*
 * Models an error reply: a message list, a code, ErrorData details, and an Errors object that JSON
 * leaves out. Field defaults give a new instance one generic message and non-null parts.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class ErrorResponse : ObservableObject
    {
        [ObservableProperty]
        public List<string> error_description = ["something went wrong!"];

        /// <summary>
        /// System.Text.Json skips this property; the initializer sets __all__ to an empty list
        /// because Errors itself leaves it null.
        /// </summary>
        [JsonIgnore]
        public Errors errors { get; set; } = new(){__all__ = []};

        [ObservableProperty]
        public string code = "";

        [ObservableProperty]
        public ErrorData data = new ErrorData();
    }

}
