using LantaVia.ApiService.NetworkServices;
using LantaVia.Utils;

namespace LantaVia.ViewModels;

/// <summary>
/// The mains practice tab opens the same external site as the mains test, for its course, through
/// the same token call; it is registered on its own so the tab keeps its own instance.
/// </summary>
public partial class MainsPracticeViewModel(HomePageApiService apiService, IUserInfoContainer infoContainer)
    : MainTestViewModel(apiService, infoContainer);
