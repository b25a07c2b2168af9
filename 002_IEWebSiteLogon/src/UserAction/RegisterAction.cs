/*
 * Shows a register bar in the IE window and reports the user's choice through the Register event
 * together with the stored profile. The save button, when a profile exists, stores it as the
 * site's only profile and raises Register with true. Close, never-for-this-site and Stop raise it
 * with false; the never button also suppresses authentication for the current page URL. Help opens
 * the local help page in IE, and Dispose runs Stop.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SHDocVw;
using BioLayerAdapter;
using IEWebSiteLogon.UI;
using IEWebSiteLogon.Util;
using System.IO;
using SyraRia.Util;

namespace IEWebSiteLogon.UserAction
{
    /// <summary>
    /// RegisterAction
    /// </summary>
    public class RegisterAction : ActionBase, IDisposable
    {
        /// <summary>
        /// Replaced by a new bar each time ShowUI runs; it stays null until then.
        /// </summary>
        private RegisterHtmlBar Registerbar;
        private WEBProfile Profile { get; set; }
        

        /// <summary>
        /// 注册事件处理
        /// </summary>
        public event EventHandler<RegisterEventArgs> Register;

        /// <summary>
        /// 引发注册事件
        /// </summary>
        /// <param name="e">相关参数!</param>
        protected virtual void OnRegister(RegisterEventArgs e)
        {
            if (Register != null)
                Register(this, e);
        }


        /// <summary>
        /// 显示用户互为
        /// </summary>
        public override void ShowUI()
        {
            lock (UILock)
            {
                // Each call builds a fresh bar and wires its handlers, replacing the earlier
                // reference, so only the newest bar is hidden by Stop and the handlers.
                Registerbar = new RegisterHtmlBar(IEAdapter.IE);
                if (!Registerbar.IsShown)
                {
                    IEWLOForm.Trace("Show Register html bar.");
                    Registerbar.Show();
                    Registerbar.Saved += new EventHandler<HtmlButtonRegisterEventArgs>(Registerbar_Saved);
                    Registerbar.Nevered += new EventHandler<HtmlUIEventArgs>(Registerbar_Nevered);
                    Registerbar.Closed += new EventHandler<HtmlUIEventArgs>(Registerbar_Closed);
                    Registerbar.Help += new EventHandler<HtmlUIEventArgs>(Registerbar_Help);
                }
            }
        }

        /// <summary>
        /// 启动注册
        /// </summary>
        public override void Start()
        {
        }

        /// <summary>
        /// 中断注册
        /// </summary>
        public override void Stop()
        {
            // The bar exists only once ShowUI has run.
            if (Registerbar != null)
                Registerbar.Hide();
            //If call to Hide() does not throw an error meaning it was successful, then cancel action.
            this.OnRegister(new RegisterEventArgs(false, Profile));
            // Stop always reports failure, even when the bar was never shown, and the action is
            // removed only after Register handlers have run.
            RemoveAction(this);
        }


        /// <summary>
        /// 注册对象构造函数
        /// </summary>
        /// <param name="ie">IE浏览器</param>
        /// <param name="Profile">具体账户</param>
        public RegisterAction(InternetExplorer ie, WEBProfile Profile)
            : base(ie)
        {
            this.Profile = Profile;
        }

        void Registerbar_Closed(object sender, HtmlUIEventArgs e)
        {
            try
            {
                IEWLOForm.Trace("Close button Clicked.");
                // Register fires before Hide, so handlers see the bar still up; an exception from
                // IE is swallowed and skips the Hide.
                OnRegister(new RegisterEventArgs(false, Profile));
                Registerbar.Hide();
            }
            catch (Exception)
            {
                //if IE crash
            }
        }

        void Registerbar_Nevered(object sender, HtmlUIEventArgs e)
        {
            try
            {
                IEWLOForm.Trace("Never for this site button Clicked.");
                // Suppression is keyed on the URL of the page now loaded in IE.
                BioAdapter.SetAuthenticationSuppressed(IEAdapter.Doc2.url);
                OnRegister(new RegisterEventArgs(false, Profile));
                Registerbar.Hide();
            }
            catch (Exception)
            {
                //if IE crash
            }
        }

        void Registerbar_Saved(object sender, HtmlButtonRegisterEventArgs e)
        {
            try
            {
                IEWLOForm.Trace("Remember password button Clicked.");
                if (Profile != null)
                {

                    // The list holds only this profile and is stored for the site's full address;
                    // Register is raised with true only if these calls succeed, and an exception
                    // skips both it and Hide.
                    List<WEBProfile> profiles = new List<WEBProfile>();
                    profiles.Add(Profile);
                    BioAdapter.SetProfileList(Profile.FullAddr, profiles);
                    BioAdapter.AlwaysRemberWLOPassword = e.AlwaysRemember;
                    IEWLOForm.Trace(Profile.FullAddr);
                    // The password is masked in the trace; only the account name is logged.
                    IEWLOForm.Trace("UserName: " + Profile.Account + "   Password: ******");
                    OnRegister(new RegisterEventArgs(true, Profile));
                }
                Registerbar.Hide();
 
            }
            catch (Exception ex)
            {
                //if IE crash, or the profile could not be saved
                IEWLOForm.Trace("Save exception: " + ex.Message);
            }
        }

        void Registerbar_Help(object sender, HtmlUIEventArgs e)
        {
            // With no help path the click does nothing; when the path is set but the file is
            // missing, a warning is logged and nothing opens.
            string helpPath = WLOHelp.GetHelpPath();
            if (string.IsNullOrEmpty(helpPath))
                return;
            if (!File.Exists(helpPath))
            {
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Warn, String.Format("[Path:{0}] help file path cannot be found!", helpPath));
                return;
            }
            object urlStr = helpPath;
            object flagsObj = 2048; // 0x800
            // The unused optional Navigate2 arguments are passed as Type.Missing so COM treats
            // them as omitted.
            object emptyStr = System.Type.Missing;
            object emptyObj = System.Type.Missing;
            object emptyObj2 = System.Type.Missing;
            IEAdapter.IE.Navigate2(ref urlStr, ref flagsObj, ref emptyStr, ref emptyObj, ref emptyObj2);
        }

        /// <summary>
        /// Disposing raises Register with false and removes the action, the same as Stop.
        /// </summary>
        public void Dispose() { Stop(); }
    }
}
