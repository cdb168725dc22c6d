/*
 * Login input: email, password, and the remember_me and revoke_all_tokens flags, all readable and
 * writable.
 */
namespace LantaVia.ApiService.NetworkModels
{
    public interface IUserLoginCredentials
    {
        bool remember_me { set; get; }
        string Email { set; get; }

        bool revoke_all_tokens { set; get; }

        string Password { set; get; }
    }

}
