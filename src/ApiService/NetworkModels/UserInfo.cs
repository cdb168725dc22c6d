/*
 * Holds one PersonalInfo under the lower-case member name personal_info.
 */
namespace LantaVia.ApiService.NetworkModels;

public record UserInfo(PersonalInfo personal_info);
