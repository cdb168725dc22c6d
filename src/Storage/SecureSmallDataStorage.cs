/*
 * Keeps small values in MAUI SecureStorage as strings under fixed keys: tokens, device and user
 * identifiers, the ids of the open video and study material, feature flags stored as "Yes" or
 * "No", and the time logs were last sent. Setters report success as a bool. Most plain getters
 * return what SecureStorage gives, which is null for a key never set, and let its exceptions
 * through.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using LantaVia.Factory;

namespace LantaVia.Storage
{
    public class SecureSmallDataStorage : ISmallDataStorage
    {
        /// <summary>
        /// RemoveAll also drops the AuthToken key, which SmallDataStorage reads and writes under
        /// the same name.
        /// </summary>
        public void ClearStorage()
        {
            SecureStorage.RemoveAll();
        }

        /// <summary>
        /// Reads as true unless "No" was stored: a missing key or "Yes" gives true, "No" gives
        /// false, and a read failure gives false.
        /// </summary>
        public async Task<bool> doesMoterboardIdWork()
        {
            try
            {
               var status = await SecureStorage.GetAsync("doesMotherboardIdWork");
                if(status is not null && status.Equals("No"))
                {
                    return false;
                }
                return true;
                
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Pairs with doesMoterboardIdWork; storing false is what turns that check off.
        /// </summary>
        public async Task<bool> setDoesMoterboardIdWork(bool status)
        {
            try
            {
                await SecureStorage.SetAsync("doesMotherboardIdWork", status ? "Yes" : "No");
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Paired with getCurrentPlayingVideoId on the videoId key; the value is stored as given.
        /// </summary>
        public async Task<bool> storeCurrentPlayingVideoId(string videoId)
        {
            try
            {
                await SecureStorage.SetAsync("videoId", videoId);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// No catch here, unlike the bool methods, so a SecureStorage failure reaches the caller.
        /// </summary>
        public async Task<string> getCk()
        {
            return await SecureStorage.GetAsync("ck");
        }

        public async Task<string> getCurrentPlayingVideoId()
        {
            return await SecureStorage.GetAsync("videoId");
        }

        public async Task<string> GetDeviceId()
        {
            return await SecureStorage.GetAsync("DeviceId");
        }

        public async Task<string> getPhoneNumber()
        {
            return await SecureStorage.GetAsync("phoneNumber");
        }

        public async Task<string> GetToken()
        {
            return await SecureStorage.GetAsync("AuthToken");
        }

        /// <summary>
        /// Stores the value that getCk reads back under the same key.
        /// </summary>
        public bool storeck(string ck)
        {
            try
            {
                SecureStorage.SetAsync("ck", ck);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public bool StoreDeviceId(string Token)
        {
            try
            {
                SecureStorage.SetAsync("DeviceId", Token);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Supplies the value getPhoneNumber returns, which SqLiteToModelsMapper writes as the
        /// userId of download rows.
        /// </summary>
        public bool storePhoneNumber(string PhoneNumber)
        {
            try
            {
                SecureStorage.SetAsync("phoneNumber", PhoneNumber);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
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
                return false;
            }
        }
        public async Task<bool> storeCurrentOpenStudyMaterialId(string studyMaterialId)
        {
            try
            {
                await SecureStorage.SetAsync("studyMaterialId", studyMaterialId);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public async Task<string> getCurrentOpenStudyMaterialId()
        {
            return await SecureStorage.GetAsync("studyMaterialId");
        }

        /// <summary>
        /// Same default-true rule as doesMoterboardIdWork, on its own key.
        /// </summary>
        public async Task<bool> doesProcessorIdWork()
        {
            try
            {
                var status = await SecureStorage.GetAsync("doesProcessorWork");
                if (status is not null && status.Equals("No"))
                {
                    return false;
                }
                return true;

            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public async Task<bool> setDoesProcessorIdWork(bool status)
        {
            try
            {
                await SecureStorage.SetAsync("doesProcessorWork", status ? "Yes" : "No");
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }


        /// <summary>
        /// Written to whole seconds in a fixed pattern, matching what getLastLogSent parses.
        /// Milliseconds and the DateTimeKind are not kept, so a value with 900 milliseconds reads
        /// back with none.
        /// </summary>
        public async Task<bool> storeLastLogSent(DateTime dateTime)
        {
            try
            {
                await SecureStorage.SetAsync("lastLogSentTime", dateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Null when the key is missing, empty, or not in the stored pattern, since a ParseExact
        /// failure lands in the catch.
        /// </summary>
        public async Task<DateTime?> getLastLogSent()
        {
            try
            {
                var lastLogTime = await SecureStorage.GetAsync("lastLogSentTime");
                if (lastLogTime == null || lastLogTime.Length == 0)
                {
                    return null;
                }
                DateTime date = DateTime.ParseExact(lastLogTime, "yyyy-MM-dd HH:mm:ss", null);
                return date;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Defaults the other way from the hardware flags: missing, empty or "No" gives false, any
        /// other stored text gives true, and a read failure gives false.
        /// </summary>
        public async Task<bool> wasWebviewCleared()
        {
            try
            {
                string? status = await SecureStorage.GetAsync("wasWebviewCleared");
                if (status == null || status.Length == 0 || status.Equals("No"))
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
      

        public async Task<bool> setWebviewCleared(bool status)
        {
            try
            {
                await SecureStorage.SetAsync("wasWebviewCleared", status ? "Yes" : "No");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


    }
}
