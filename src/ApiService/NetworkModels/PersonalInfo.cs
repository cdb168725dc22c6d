/*
 * An immutable positional record that carries one user's account identity, contact details,
 * verification and blocking flags, watermark settings, feature toggles, service URLs and a nested
 * BurlConfig. Its property names are the snake_case parameter names exactly as written.
 */
using System.Text.Json.Serialization;

namespace LantaVia.ApiService.NetworkModels;


/// <summary>
/// The first nineteen parameters are required and the rest have defaults. Nullable bools can stay
/// null, which is distinct from false. server_log_file_send_interval falls back to 4 when it is not
/// supplied.
/// </summary>
public record PersonalInfo(
    string id,
    int? sid,
    string username,
    string username_type,
    string name,
    string email,
    string mobile,
    string language,
    string ck,
    bool? is_email_verified,
    bool? is_mobile_verified,
    bool? has_subscribed_for_updates,
    bool? is_mobile_otp_sent,
    bool? is_manually_blocked,
    bool? skip_email_verification,
    bool? skip_mobile_verification,
    bool? latest_daf_required,
    bool? admission_daf_required,
    bool? allow_sm_print,
    bool? sm_center_wm = false,
    bool? sm_footer_wm = false,
    bool? sm_invisible_wm = false,
    bool? sm_text_to_image = false,
    string faq_url = "",
    string support_url = "",
    bool? mains_test = null,
    bool? prelims_test = null,
    bool? live_class = null,
    string wm_qr_img_url = null,
    string wm_br_img_url = null,
    string public_domain_url = null,
    string mains_test_integration_type = null,
    string mcq_test_integration_type = null,
    string login_web_url = null,
    int? server_log_file_send_interval = 4,
    bool? all_courses = null,
    string all_courses_tab_name = null,
    string all_courses_url = null,
    bool? chat = false,
    bool? mentoring = false,
    BurlConfig burl_config = null);
