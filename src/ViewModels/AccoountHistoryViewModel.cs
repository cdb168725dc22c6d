/*
 * Observable view model with only an empty parameterless constructor, so it holds no state or
 * commands for a bound view.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;
using LantaVia.Storage;
using LantaVia.Utils;
using System.Runtime.CompilerServices;

namespace LantaVia.ViewModels;
public partial class AccoountHistoryViewModel : ObservableObject
{
	public AccoountHistoryViewModel()
	{
		
	}
}
