using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;

namespace IEWebSiteLogon
{
    /// <summary>
    /// Reads otp.json, the list of sites with one-time password pages, from the folder of
    /// config.json.
    /// </summary>
    class OTPJsonMgr
    {
        OTPRootObject _rootObject = null;
        bool _isWhiteListLoaded = false;

        /// <summary>
        /// Like ConfigMgr.LoadConfigWhiteList, the load is attempted only once.
        /// </summary>
        public bool LoadOTPWhiteList()
        {
            // Later calls return the first outcome without reading the file again, so changes on
            // disk are not picked up.
            if (_isWhiteListLoaded)
                return _rootObject != null;

            // Set before any reading, so a first load that fails or throws is never retried.
            _isWhiteListLoaded = true;

            string config_path = ConfigMgr.GetConfigWhiteListPath();
            if (string.IsNullOrEmpty(config_path))
                return false;

            // Everything up to and including the last backslash is kept: a\b\config.json gives
            // a\b\otp.json. With no backslash, the result is the bare otp.json.
            string json_path = config_path.Substring(0, config_path.LastIndexOf('\\') + 1) + "otp.json";
            if (File.Exists(json_path))
            {
                string jsonString = new Regex(@"\/\*[\w\W\r\n]*?\*\/").Replace(File.ReadAllText(json_path), "");
                if (!string.IsNullOrEmpty(jsonString))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(OTPRootObject));
                    using (MemoryStream msIn = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
                    {
                        // Malformed JSON throws out of this method, after the flag is already set.
                        _rootObject = ser.ReadObject(msIn) as OTPRootObject;
                    }
                    return _rootObject != null;
                }
            }

            return false;
        }

        /// <summary>
        /// The first site whose Domain occurs in the URL's host, or null.
        /// </summary>
        public VIPObject GetVIPObjectByURL(string url)
        {
            if (_rootObject == null || _rootObject.VIPRelyingPartyList == null
                || _rootObject.VIPRelyingPartyList.VIPRelyingParty == null)
                return null;

            // A relative or malformed URL throws here.
            Uri uri = new Uri(url);
            foreach (VIPObject vipObj in _rootObject.VIPRelyingPartyList.VIPRelyingParty)
            {
                // This is a case-sensitive substring test on the host, so a Domain also matches
                // longer hosts containing it. List order decides between several matches.
                if (!string.IsNullOrEmpty(vipObj.Domain) && uri.Host.IndexOf(vipObj.Domain) > -1)
                    return vipObj;
            }

            return null;
        }
    }
}
