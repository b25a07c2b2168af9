/*
 * Data-contract types for a relying-party configuration document. The root holds a versioned list
 * of entries, one per domain and organization. Each entry gives its login pages (URL list,
 * password form, OTP form and failure URLs) and its credential registration and deactivation
 * pages. Forms and inputs are named by both Name and ID. The DataMember names are the serialized
 * keys, so a renamed key breaks the mapping even when the C# property keeps its name.
 */
namespace IEWebSiteLogon
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class OTPRootObject
    {
        /// <summary>
        /// The root holds only this one wrapped object, so the list sits two levels below the root.
        /// </summary>
        [DataMember(Name = "VIPRelyingPartyList")]
        public VIPRootObject VIPRelyingPartyList { get; set; }
    }

    [DataContract]
    public class VIPRootObject
    {
        [DataMember(Name = "Version")]
        public string Version { get; set; }

        [DataMember(Name = "LastUpdateTime")]
        public string LastUpdateTime { get; set; }

        /// <summary>
        /// When the key is absent the list is left null rather than empty.
        /// </summary>
        [DataMember(Name = "VIPRelyingParty")]
        public List<VIPObject> VIPRelyingParty { get; set; }
    }

    [DataContract]
    public class VIPObject
    {
        [DataMember(Name = "Domain")]
        public string Domain { get; set; }

        [DataMember(Name = "Organization")]
        public string Organization { get; set; }

        [DataMember(Name = "LoginPages")]
        public VIPLoginObject LoginPages { get; set; }

        [DataMember(Name = "VIPCredentialRegistrationPage")]
        public VIPActivateObject VIPCredentialRegistrationPage { get; set; }

        [DataMember(Name = "VIPCredentialDeactivationPage")]
        public VIPActivateObject VIPCredentialDeactivationPage { get; set; }
    }

    [DataContract]
    public class VIPLoginObject
    {
        /// <summary>
        /// A list of wrapper objects, each holding one URL string, not plain strings.
        /// </summary>
        [DataMember(Name = "URLs")]
        public List<URLObject> URLs { get; set; }

        [DataMember(Name = "PasswordForm")]
        public LoginFormObject PasswordForm { get; set; }

        [DataMember(Name = "OTPFormURL")]
        public string OTPFormURL { get; set; }

        [DataMember(Name = "OTPForm")]
        public VIPLoginFormObject OTPForm { get; set; }

        [DataMember(Name = "OTPFailURL")]
        public string OTPFailURL { get; set; }
    }
    [DataContract]
    public class URLObject
    {
        [DataMember(Name = "URL")]
        public string URL { get; set; }
    }

    /// <summary>
    /// Identifies a form input by name and by id; either may be null.
    /// </summary>
    [DataContract]
    public class InputObject
    {
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "ID")]
        public string ID { get; set; }
    }

    [DataContract]
    public class LoginFormObject
    {
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "ID")]
        public string ID { get; set; }

        [DataMember(Name = "PasswordInput")]
        public InputObject PasswordInput { get; set; }

        /// <summary>
        /// Kept as a string, not a bool, so its value is read as given in the data.
        /// </summary>
        [DataMember(Name = "OTPAppendToPassword")]
        public string OTPAppendToPassword { get; set; }
    }

    [DataContract]
    public class VIPLoginFormObject
    {
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "ID")]
        public string ID { get; set; }

        [DataMember(Name = "OTPInput")]
        public InputObject OTPInput { get; set; }
    }

    [DataContract]
    public class VIPActivateObject
    {
        [DataMember(Name = "URL")]
        public string URL { get; set; }

        /// <summary>
        /// Int32 defaults to 0 when the key is absent.
        /// </summary>
        [DataMember(Name = "NumberOfOTPRequired")]
        public Int32 NumberOfOTPRequired { get; set; }

        [DataMember(Name = "Form")]
        public VIPActivateFormObject Form { get; set; }

        [DataMember(Name = "OTPFailURL")]
        public string OTPFailURL { get; set; }
    }

    [DataContract]
    public class VIPActivateFormObject
    {
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "ID")]
        public string ID { get; set; }

        /// <summary>
        /// The field for the credential ID, filled alongside the OTP inputs below.
        /// </summary>
        [DataMember(Name = "CredentialIDFormInput")]
        public InputObject CredentialIDFormInput { get; set; }

        [DataMember(Name = "OTPInput")]
        public InputObject OTPInput { get; set; }

        /// <summary>
        /// Second OTP field, for pages whose NumberOfOTPRequired asks for two codes.
        /// </summary>
        [DataMember(Name = "SecondOTPInput")]
        public InputObject SecondOTPInput { get; set; }
    }
}
