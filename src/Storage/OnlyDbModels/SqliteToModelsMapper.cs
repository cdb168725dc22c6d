/*
 * Converts between stored SQLite row classes and the app's in-memory models, in both directions.
 * User info goes through a fixed field-by-field mapping. Download records take their userId from
 * the phone number in the injected small-data store, so those methods rely on that store.
 */
using System;
using System.Collections.Generic;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Storage.OnlyDbModels.SqLiteModels;
using LantaVia.Storage;
using System.Threading.Tasks;

namespace LantaVia.Storage.OnlyDbModels
{
    /// <summary>
    /// Carries only the file id, which defaults to empty rather than null.
    /// </summary>
    public class DownloadedFileModel
    {
        public string Id
        {
            get; set;
        } = "";
    }

    public class SqLiteToModelsMapper
    {

        private ISmallDataStorage dow;
        public SqLiteToModelsMapper(ISmallDataStorage store)
        {
            dow = store;
        }


        /// <summary>
        /// Returns null for a null row. The row's nullable fields are copied into PersonalInfo by
        /// position, and admission_daf_required falls back to false. Every remaining constructor
        /// argument is a fixed constant or default, so those values never come from the row.
        /// </summary>
        public UserInfo getUserInfoFromTable(UserInfoTable dbModel)
        {
            if (dbModel == null)
            {
                return null;
            }

            string? id = dbModel.Id;
            int? sid = dbModel.sid;
            string? ck = dbModel.Ck;
            string? email = dbModel.Email;
            bool? has_subscribed_for_updates = dbModel.HasSubscribedForUpdates;
            bool? is_email_verified = dbModel.IsEmailVerified;
            bool? is_manually_blocked = dbModel.IsManuallyBlocked;
            bool? is_mobile_otp_sent = dbModel.IsMobileOtpSent;
            bool? is_mobile_verified = dbModel.IsMobileVerified;
            string? language = dbModel.Language;
            bool? latest_daf_required = dbModel.LatestDafRequired;
            string? mobile = dbModel.Mobile;
            string? name = dbModel.Name;
            bool? skip_email_verification = dbModel.SkipEmailVerification;
            bool? skip_mobile_verification = dbModel.SkipMobileVerification;
            string? username = dbModel.Username;
            string? username_type = dbModel.UsernameType;
            return new UserInfo(new PersonalInfo(id, sid, username, username_type, name, email, mobile, language, ck, is_email_verified, is_mobile_verified, has_subscribed_for_updates, is_mobile_otp_sent, is_manually_blocked, skip_email_verification, skip_mobile_verification, latest_daf_required, dbModel.AdmissionDafRequired ?? false, false, false, false, false, false, "", "", default, default, default, default, default, default, default, default, default, 4, default, default, default, false, false, default));
        }



        /// <summary>
        /// Throws when userInfo or its personal_info is null. Nullable flags are collapsed with
        /// GetValueOrDefault, and email, language and name become empty when null. So a round trip
        /// through getUserInfoFromTable turns an is_email_verified of null into false, not null.
        /// Mobile, username, username_type, ck and is_mobile_verified are passed as they are.
        /// </summary>
        public UserInfoTable getUserInfoTableFromInfo(UserInfo userInfo)
        {
            if (userInfo == null || userInfo.personal_info == null)
            {
                throw new Exception("userInfo con't be null");
            }
            return new UserInfoTable()
            {
                Id = userInfo.personal_info.id,
                sid = userInfo.personal_info.sid,
                AdmissionDafRequired = userInfo.personal_info.admission_daf_required.GetValueOrDefault(),
                Ck = userInfo.personal_info.ck,
                Email = userInfo.personal_info.email ?? "",
                HasSubscribedForUpdates = userInfo.personal_info.has_subscribed_for_updates.GetValueOrDefault(),
                IsEmailVerified = userInfo.personal_info.is_email_verified.GetValueOrDefault(),
                IsManuallyBlocked = userInfo.personal_info.is_manually_blocked.GetValueOrDefault(),
                IsMobileOtpSent = userInfo.personal_info.is_mobile_otp_sent.GetValueOrDefault(),
                IsMobileVerified = userInfo.personal_info.is_mobile_verified,
                Language = userInfo.personal_info.language ?? "",
                LatestDafRequired = userInfo.personal_info.latest_daf_required.GetValueOrDefault(),
                Mobile = userInfo.personal_info.mobile,
                Name = userInfo.personal_info.name ?? "",
                SkipEmailVerification = userInfo.personal_info.skip_email_verification.GetValueOrDefault(),
                SkipMobileVerification = userInfo.personal_info.skip_mobile_verification.GetValueOrDefault(),
                Username = userInfo.personal_info.username,
                UsernameType = userInfo.personal_info.username_type
            };
        }

        /// <summary>
        /// Throws only when the model is null and a store was given. The row's userId is whatever
        /// getPhoneNumber returns; with SecureSmallDataStorage that is null if no phone number was
        /// stored.
        /// </summary>
        public async Task<DownloadedFileTable> getDownloadInfoTableFromInfo(DownloadedFileModel downloadedFile)
        {
            if (downloadedFile == null && dow != null)
            {
                throw new Exception("download file can't be null");
            }
            string? phoneNumber = await dow?.getPhoneNumber();

            return new DownloadedFileTable()
            {
                fileId = downloadedFile.Id,
                userId = phoneNumber
            };
        }
        /// <summary>
        /// Throws for a null row only when a store was given; with no store, a null row maps to a
        /// model whose Id is empty.
        /// </summary>
        public DownloadedFileModel getDownloadInfoFromTable (DownloadedFileTable downloadedFile)
        {
            if (downloadedFile == null && dow != null)
            {
                throw new Exception("download file can't be null");
            }


            return new DownloadedFileModel()
            {
                Id = downloadedFile?.fileId ?? ""
            };
        }
    }
}
