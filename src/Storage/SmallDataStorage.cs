using System;
using Microsoft.Maui.Storage;

namespace LantaVia.Storage
{
    /// <summary>
    /// A plain Preferences store, apart from SecureStorage. ClearStorage here does not touch the
    /// secure values, and the reverse holds too.
    /// </summary>
    public class SmallDataStorage
    {
        public void ClearStorage()
        {
            Preferences.Clear();
        }

        public string? GetToken()
        {
            // The ContainsKey check tells "never stored" (null) apart from an empty token that was
            // stored.
            if (Preferences.ContainsKey("AuthToken"))
            {
                return Preferences.Get("AuthToken", string.Empty);
            }
            return null;
        }

        public bool StoreToken(string Token)
        {
            try
            {
                Preferences.Set("AuthToken", Token);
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
