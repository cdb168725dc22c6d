/*
 * Holds one row of UserInfoTable as Dapper reads and writes it, with one property per column of
 * the table that SqLiteAccessLayer creates.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LantaVia.Storage.OnlyDbModels.SqLiteModels
{
    public class UserInfoTable
    {
        /// <summary>
        /// Id is the primary key that the REPLACE in SavePersonalInfoAsync matches on. Property
        /// names, including the lower-case sid, must match that statement's @ parameters, so
        /// renaming one breaks saving.
        /// </summary>
        [Key]
        [Column("id")]
        public string? Id { get; set; }

        [Column("sid")]
        public int? sid { get; set; }

        [Column("username")]
        public string Username { get; set; }

        [Column("username_type")]
        public string UsernameType { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("email")]
        public string? Email { get; set; }

        [Column("mobile")]
        public string Mobile { get; set; }

        [Column("language")]
        public string Language { get; set; }

        /// <summary>
        /// These flags are nullable so that a NULL column reads back as null rather than as false.
        /// </summary>
        [Column("is_email_verified")]
        public bool? IsEmailVerified { get; set; }

        [Column("is_mobile_verified")]
        public bool? IsMobileVerified { get; set; }

        [Column("has_subscribed_for_updates")]
        public bool? HasSubscribedForUpdates { get; set; }

        [Column("is_mobile_otp_sent")]
        public bool? IsMobileOtpSent { get; set; }

        [Column("is_manually_blocked")]
        public bool? IsManuallyBlocked { get; set; }

        [Column("skip_email_verification")]
        public bool? SkipEmailVerification { get; set; }

        [Column("skip_mobile_verification")]
        public bool? SkipMobileVerification { get; set; }

        [Column("latest_daf_required")]
        public bool? LatestDafRequired { get; set; }

        [Column("admission_daf_required")]
        public bool? AdmissionDafRequired { get; set; }

        [Column("ck")]
        public string? Ck { get; set; }
    }
}
