using BioLayerAdapter;
using IEWebSiteLogon.UI;
using IEWebSiteLogon.Util;
using Microsoft.Win32;
using SHDocVw;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using SyraRia.Util;

namespace IEWebSiteLogon.UserAction
{
    /// <summary>
    /// Result of an OTP request. OTPResult is false when no code was obtained. OTP2 stays empty
    /// when only one code was asked for.
    /// </summary>
    public class OTPEventArgs : EventArgs
    {
        public string OTP1
        {
            get; set;
        }

        public string OTP2
        {
            get; set;
        }

        public bool OTPResult
        {
            get; set;
        }

        public OTPEventArgs(bool otpResult, string otp1, string otp2)
        {
            OTP1 = otp1;
            OTP2 = otp2;
            OTPResult = otpResult;
        }
    }

    /// <summary>
    /// Base for actions driven by biometric layer callbacks. Each instance is tied to the worker
    /// thread whose id is in ThreadId, which is how callbacks reach it.
    /// </summary>
    public abstract class ActionBase
    {
        protected object UILock = new object();

        protected ActionBase(InternetExplorer ie)
        {
            // Every action registers itself in a shared list. It stays there until an End event or
            // RemoveAction takes it out. Actions are made and callbacks come on several threads, so
            // the list is locked.
            lock (AllInstance)
            {
                AllInstance.Add(this);
            }
            this.IEAdapter = new IEAdapter(ie);
        }


        private static List<ActionBase> allInstance = new List<ActionBase>();

        public static List<ActionBase> AllInstance
        {
            get
            {
                if (allInstance == null)
                {
                    allInstance = new List<ActionBase>();
                }
                return ActionBase.allInstance;
            }
        }

        public IEAdapter IEAdapter { get; protected set; }

        public virtual Int32 ThreadId { get; set; }

        public virtual IntPtr PtrId { get; private set; }

        protected virtual bool IsPassword { get; private set; }

        public virtual bool IsBiometric { get; private set; }

        public virtual bool IsReadyToShowUI
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        public virtual void ShowUI()
        {
        }

        public virtual void Start()
        {
        }

        public virtual void Stop()
        {
        }

        protected virtual void CB_Set_FeedBack(UIFeedbackType type)
        {
        }

        /// <summary>
        /// Callbacks carry no reference to the action, so the action is found by the calling
        /// thread's managed id. A callback on any other thread finds nothing and is dropped.
        /// </summary>
        private static ActionBase CurrentAction
        {
            get
            {
                Int32 currentID = Thread.CurrentThread.ManagedThreadId;
                lock (AllInstance)
                {
                    foreach (var item in AllInstance)
                    {
                        if (currentID == item.ThreadId)
                            return item;
                    }
                }
                return null;
            }
        }

        public static void RemoveAction(ActionBase action)
        {
            try
            {
                // Errors are ignored here.
                lock (allInstance)
                {
                    allInstance.Remove(action);
                }
            }
            catch (Exception)
            {
            }
        }

        internal static void BioLayer_EventCallback(Object sender,
               IntPtr ptrID,
               UIEventType EventType,
               CallbackEventArgs e)
        {
            var action = CurrentAction;
            if (action == null)
            {
                IEWLOForm.Trace("BioLayer_EventCallback->CurrentAction not found.");
                return;
            }

            switch (EventType)
            {
                case UIEventType.Init:
                    {
                        // Kept so that Cancel can later target this session.
                        action.PtrId = ptrID;
                        break;
                    }
                case UIEventType.ShowUI:
                    {
                        // The flag is set first because ShowUI returns without drawing until it is
                        // true.
                        action.IsReadyToShowUI = true;
                        action.ShowUI();
                        break;
                    }
                case UIEventType.End:
                    {
                        // After removal, later callbacks on this thread no longer reach the
                        // action.
                        RemoveAction(action);
                        break;
                    }
                case UIEventType.SetU:
                    {
                        switch (e.OptionType)
                        {
                            case UIOptionType.IsPassword:
                                {
                                    if (e.DataType == ContextType.E_MODE_BOOL)
                                    {
                                        action.IsPassword = e.Data_bool;
                                    }
                                }
                                break;
                            case UIOptionType.IsBiometric:
                                {
                                    if (e.DataType == ContextType.E_MODE_BOOL)
                                    {
                                        action.IsBiometric = e.Data_bool;
                                    }
                                }
                                break;
                            case UIOptionType.AppendAccountName:
                                {
                                    if (e.DataType != ContextType.E_MODE_STRING)
                                        break;
                                    
                                    var loginAction = action as LoginAction;
                                    if (loginAction != null)
                                    {
                                        LoginAccountInfo accountInfo = new LoginAccountInfo();
                                        accountInfo.userName = e.Data_string;
                                        accountInfo.isUsePassword = false;

                                        loginAction.Accounts.Add(accountInfo);
                                    }
                                    break;
                                }
                            case UIOptionType.AccountUserPassword:
                                {
                                    if (e.DataType != ContextType.E_MODE_BOOL)
                                        break;

                                    var loginAction = action as LoginAction;
                                    if (loginAction != null)
                                    {
                                        // Applies to the most recently appended account, so an
                                        // AppendAccountName must come first. With no accounts the
                                        // index is -1, and the list throws
                                        // ArgumentOutOfRangeException to the caller.
                                        loginAction.Accounts[loginAction.Accounts.Count - 1].isUsePassword = e.Data_bool;
                                    }
                                    break;
                                }
                            case UIOptionType.FeedbackDataForWeb:
                                {
                                    if (e.DataType == ContextType.E_MODE_IF)
                                    {
                                        // The feedback code arrives as a signed integer and is
                                        // cast directly to the enum.
                                        UIFeedbackType type = (UIFeedbackType)e.Data_sint32;
                                        action.CB_Set_FeedBack(type);
                                    }
                                    break;
                                }
                        }
                        break;
                    }
            }
        }
    }
}
