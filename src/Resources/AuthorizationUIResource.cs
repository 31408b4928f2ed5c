/*
 * Holds the resource keys for the account, profile, user and operator screens. Each constant is
 * set through nameof, so its value is exactly its own name, and pages ask the localizer for that
 * string. Renaming a constant therefore changes the key, and the resource file entry must be
 * renamed with it. Otherwise the localizer falls back to showing the key itself.
 */
namespace SeldeLia.DevKit.Authorization.UI.Resources;

/// <summary>
/// The keys of AuthorizationUIResource.resx, the texts the screens show.
/// </summary>
public class AuthorizationUIResource
{
    /// <summary>
    /// The keys are kept in alphabetical order, which makes a missing or doubled entry easy to spot
    /// when comparing against the resource file.
    /// </summary>
    public const string All_Roles = nameof(All_Roles);
    public const string All_UserFilters = nameof(All_UserFilters);
    public const string All_User_Orders_Link = nameof(All_User_Orders_Link);
    public const string All_User_Subscriptions_Link = nameof(All_User_Subscriptions_Link);
    public const string Back_To_Login_Link = nameof(Back_To_Login_Link);
    public const string Ban_User_Confirmation = nameof(Ban_User_Confirmation);
    public const string Change_Email_Confirmation = nameof(Change_Email_Confirmation);
    public const string Change_Email_Page_Title = nameof(Change_Email_Page_Title);
    public const string Change_Mobile_Confirmation = nameof(Change_Mobile_Confirmation);
    public const string Change_Mobile_Page_Title = nameof(Change_Mobile_Page_Title);
    public const string Change_Name_Page_Title = nameof(Change_Name_Page_Title);
    public const string ExternalLogin_Page_Title = nameof(ExternalLogin_Page_Title);
    /// <summary>
    /// The Login_Page_ keys start a run of groups named page first and element after, with endings
    /// such as _Title, _Submit_Btn and _Form_Title. The Register_Page_, ResetPassword_Page_,
    /// SendOtp_Page_ and VerifyOtp_Page_ keys follow the same pattern.
    /// </summary>
    public const string Login_Page_ForgotPassword_Btn = nameof(Login_Page_ForgotPassword_Btn);
    public const string Login_Page_Form_Title = nameof(Login_Page_Form_Title);
    public const string Login_Page_Invalid_Login = nameof(Login_Page_Invalid_Login);
    public const string Login_Page_Register_Btn = nameof(Login_Page_Register_Btn);
    public const string Login_Page_Submit_Btn = nameof(Login_Page_Submit_Btn);
    public const string Login_Page_Title = nameof(Login_Page_Title);
    public const string Mobile_Not_Set = nameof(Mobile_Not_Set);
    public const string Operator_Details_Page_Title = nameof(Operator_Details_Page_Title);
    public const string Operator_Update_Roles_Title = nameof(Operator_Update_Roles_Title);
    public const string Operators_Index_Page_Title = nameof(Operators_Index_Page_Title);
    public const string Order_Items = nameof(Order_Items);
    /// <summary>
    /// Register_Operator is a key of its own, separate from the Register_Page_ keys, so the two can
    /// carry different texts.
    /// </summary>
    public const string Register_Operator = nameof(Register_Operator);
    public const string Register_Page_Submit_Btn = nameof(Register_Page_Submit_Btn);
    public const string Register_Page_Title = nameof(Register_Page_Title);
    public const string ResetPassword_Page_Submit_Btn = nameof(ResetPassword_Page_Submit_Btn);
    public const string ResetPassword_Page_Title = nameof(ResetPassword_Page_Title);
    public const string SendOtp_Page_Description = nameof(SendOtp_Page_Description);
    public const string SendOtp_Page_Submit_Btn = nameof(SendOtp_Page_Submit_Btn);
    public const string SendOtp_Page_Title = nameof(SendOtp_Page_Title);
    public const string Unban_User_Confirmation = nameof(Unban_User_Confirmation);
    public const string User_Details_Page_Title = nameof(User_Details_Page_Title);
    public const string User_Has_No_Mobile = nameof(User_Has_No_Mobile);
    public const string User_Last_Login_Time = nameof(User_Last_Login_Time);
    public const string User_Name_Description = nameof(User_Name_Description);
    public const string User_No_Last_Login_Time = nameof(User_No_Last_Login_Time);
    /// <summary>
    /// The User_Profile_ keys form the largest group. Paired keys such as the _Two_Factor_Enable_
    /// and _Two_Factor_Disable_ ones, or _Is_Banned_ and _Is_Unbanned_, give each state its own
    /// whole text rather than building one from parts.
    /// </summary>
    public const string User_Profile_Ban_Label = nameof(User_Profile_Ban_Label);
    public const string User_Profile_Ban_User_Label = nameof(User_Profile_Ban_User_Label);
    public const string User_Profile_Change_Btn = nameof(User_Profile_Change_Btn);
    public const string User_Profile_Change_Email_Placeholder = nameof(User_Profile_Change_Email_Placeholder);
    public const string User_Profile_Change_Label = nameof(User_Profile_Change_Label);
    public const string User_Profile_Change_Mobile_Placeholder = nameof(User_Profile_Change_Mobile_Placeholder);
    public const string User_Profile_Change_NewPassword_Placeholder = nameof(User_Profile_Change_NewPassword_Placeholder);
    public const string User_Profile_Change_OldPassword_Placeholder = nameof(User_Profile_Change_OldPassword_Placeholder);
    public const string User_Profile_Confirm_Email_Btn = nameof(User_Profile_Confirm_Email_Btn);
    public const string User_Profile_Confirm_Email_Message = nameof(User_Profile_Confirm_Email_Message);
    public const string User_Profile_Confirm_Mobile_Btn = nameof(User_Profile_Confirm_Mobile_Btn);
    public const string User_Profile_Confirmed_Label = nameof(User_Profile_Confirmed_Label);
    public const string User_Profile_Disable_Two_Factor_Message = nameof(User_Profile_Disable_Two_Factor_Message);
    public const string User_Profile_Enable_Two_Factor_Message = nameof(User_Profile_Enable_Two_Factor_Message);
    public const string User_Profile_Enabled_Label = nameof(User_Profile_Enabled_Label);
    public const string User_Profile_Is_Banned_Label = nameof(User_Profile_Is_Banned_Label);
    public const string User_Profile_Is_Unbanned_Label = nameof(User_Profile_Is_Unbanned_Label);
    public const string User_Profile_Not_Confirmed = nameof(User_Profile_Not_Confirmed);
    public const string User_Profile_Not_Enabled_Label = nameof(User_Profile_Not_Enabled_Label);
    public const string User_Profile_Page_Title = nameof(User_Profile_Page_Title);
    public const string User_Profile_Two_Factor_Disable_Label = nameof(User_Profile_Two_Factor_Disable_Label);
    public const string User_Profile_Two_Factor_Enable_Label = nameof(User_Profile_Two_Factor_Enable_Label);
    public const string User_Profile_Two_Factor_Label = nameof(User_Profile_Two_Factor_Label);
    public const string User_Profile_Two_Factor_Not_Applicable_Warning = nameof(User_Profile_Two_Factor_Not_Applicable_Warning);
    public const string User_Profile_Unban_Label = nameof(User_Profile_Unban_Label);
    public const string Users_Change_Password_Title = nameof(Users_Change_Password_Title);
    public const string Users_Index_Page_Title = nameof(Users_Index_Page_Title);
    public const string VerifyOtp_Page_Code_Placeholder = nameof(VerifyOtp_Page_Code_Placeholder);
    public const string VerifyOtp_Page_Sent_To = nameof(VerifyOtp_Page_Sent_To);
    public const string VerifyOtp_Page_Submit_Btn = nameof(VerifyOtp_Page_Submit_Btn);
    public const string VerifyOtp_Page_Title = nameof(VerifyOtp_Page_Title);
}
