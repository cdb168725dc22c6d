using System;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;

namespace LantaVia.Storage
{
    /// <summary>
    /// A plain Preferences store, apart from SecureStorage, but for the token, which is kept in
    /// SecureStorage. ClearStorage here clears the preferences and that token.
    /// </summary>
    public class SmallDataStorage
    {
        public void ClearStorage()
        {
            Preferences.Clear();
            SecureStorage.Remove("AuthToken");
        }

        public async Task<string?> GetToken()
        {
            // Null when no token was ever stored.
            return await SecureStorage.GetAsync("AuthToken");
        }

        public async Task<bool> StoreToken(string Token)
        {
            try
            {
                await SecureStorage.SetAsync("AuthToken", Token);
                return true;
            }
            catch (Exception ex)
            {
                System.Console.Write(ex.Message);
                return false;
            }
        }
    }

}
