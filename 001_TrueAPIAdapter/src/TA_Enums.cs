namespace TrueAPIAdapter
{
    /// <summary>
    /// Zero is success; the others are the kinds the native release calls return.
    /// </summary>
    public enum TA_ErrorKinds
    {
        /// <summary>
        /// Keep these equal to NativeAPI.TA_ErrorKinds, since Check converts between the two by
        /// number.
        /// </summary>
        TA_Success = 0,
        TA_Err_InvalidHandle = 1,
        TA_Err_HandleReleased = 2
    }

    /// <summary>
    /// The property enums have no explicit values, so they number from zero in declaration order.
    /// Inserting or moving a member renumbers every member after it.
    /// </summary>
    public enum TA_Card_Property
    {
        TA_Card_Prop_Kind,
        TA_Card_Prop_Created,
        TA_Card_Prop_Modified,
        TA_Card_Prompt_Allowed,
        TA_Card_Display_DontShow,
        TA_Card_Macro_Activated
    }

    public enum TA_App_Property
    {
    }

    public enum TA_Macro_Property
    {
    }

    public enum TA_Shortcut_Property
    {
        TA_Shortcut_Prop_Index,
        TA_Shortcut_Prop_Ratio,
        TA_Shortcut_Prop_Frequency
    }

    public enum TA_Identity_Property
    {
        TA_Id_Subscription,
        TA_Id_Discovery_Allowed,
        TA_Id_VIP_Discovery_Allowed,
        TA_Id_User_Enrolled
    }

    public enum TA_API_Context_Property
    {
        TA_API_HasSensor,
        TA_API_AllowWindowsPassword,
        TA_API_PbaEnabled,
        TA_API_SsoEnabled,
        TA_API_LastError,
        TA_API_Authenticated,
        TA_API_ParentWindowHandle,
        TA_API_UserEnrollmentCount,
        TA_API_PbaType,
        TA_API_OTP_Type,
        TA_API_EventMask,
        TA_API_VerifyTimeoutSecs,
        TA_API_BiometricAttemptLimit,
        TA_API_PasswordAttemptLimit,
        TA_API_SkinIndex,
        TA_API_Version
    }

    /// <summary>
    /// Card kinds start at 1, so a zero kind matches no member.
    /// </summary>
    public enum TA_Card_Kind
    {
        TA_Card_Kind_Web = 1,
        TA_Card_Kind_App = 2,
        TA_Card_Kind_Windows = 3
    }

    /// <summary>
    /// Read from a property as a four-byte int.
    /// </summary>
    public enum TA_API_Version_Number
    {
        TA_API_Version_1 = 1,
        TA_API_Version_2 = 2,
        TA_API_Version_3 = 3
    }
}
