/*
 * Finds the username field, password field, form and submit control on an IE page, and also
 * provides lookups and submission for forms. ParseHTML collects the page and, depth-first, the
 * documents of its IFRAMEs. For each document it first tries the site-specific field locations
 * from the white list held by the shared ConfigMgr (SW_ParseHTML with SW_GetElement). If those
 * fail, it falls back to a generic scan of every form (ExtractForm). Results come back through ref
 * parameters, which may already be overwritten when a method returns false. The remaining public
 * methods are independent lookups on a given document or form.
 */
using System;
using System.Collections.Generic;
using mshtml;

using SHDocVw;
using SyraRia.Util;

namespace IEWebSiteLogon
{
    public static class PageRW
    {
        /// <summary>
        /// Shared by every call; SW_ParseHTML asks it to load the white list again each time it
        /// runs.
        /// </summary>
        private static ConfigMgr _configMgr = new ConfigMgr();
        /// <summary>
        /// Parse HTML to get username and password
        /// </summary>
        /// <param name="transType"></param>
        /// <param name="doc2"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="form"></param>
        /// <returns></returns>
        public static bool ParseHTML(TransactionType transType, IHTMLDocument2 doc2,
            ref IHTMLInputElement username, ref IHTMLInputElement password, ref IHTMLFormElement form, ref IHTMLElement submitButton)
        {
            try
            {
                // The top document is added first, so a match there wins over matches in its
                // frames.
                List<IHTMLDocument2> docList = new List<IHTMLDocument2>();
                GetDocuments(doc2, ref docList);

                // Each document runs the white-list rule, then the common rule, and the first
                // success ends the whole search. SW_ParseHTML always receives the top page's URL,
                // even when checking a frame's document.
                foreach (var doc in docList)
                {
                    // White-list
                    //Step 1: Search whether the site is in the database, if true, then check (by its data)
                    //Step 2: Check whether the site is valid by applying rule on the page
                    //Step 3: Check Unknown page or iFrame
                    if (SW_ParseHTML(doc2.url, doc, ref username, ref password, ref submitButton))
                    {
                        return true;
                    }

                    //Common Rule
                    foreach (IHTMLFormElement testForm in doc.forms)
                    {
                        // In logon mode, ExtractForm rejects a form where a second editable text
                        // or email field appears once a username is chosen. In other modes, the
                        // last such field before the password becomes the username.
                        bool bCheckText = transType == TransactionType.TransactionType_Logon;
                        if (ExtractForm(testForm, bCheckText, ref username, ref password, ref submitButton))
                        {
                            // form is set only on this common-rule path; a white-list match leaves
                            // the caller's form unchanged.
                            form = testForm;
                            return true;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // A failure in one document ends the whole scan, so frames later in the list are
                // not tried.
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "ParseHTML Exception: " + e.Message);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Get all includes iFrame (include itself)
        /// </summary>
        /// <param name="doc2"></param>
        /// <param name="docList"></param>
        private static void GetDocuments(IHTMLDocument2 doc2, ref List<IHTMLDocument2> docList)
        {
            if (doc2 != null)
                docList.Add(doc2);

            // Each frame's document is added, then its own frames, before the next sibling frame
            // is visited.
            var doc3 = doc2 as IHTMLDocument3;
            foreach (IHTMLElement element in doc3.getElementsByTagName("IFRAME"))
            {
                // Any failure while reaching a frame's document is swallowed, for example when the
                // element does not expose IWebBrowser2 and ie is null. That frame and its
                // subframes are then skipped.
                try
                {
                    var ie = element as IWebBrowser2;
                    var doc = ie.Document as IHTMLDocument2;
                    GetDocuments(doc, ref docList);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Parse a form to get username and password
        /// </summary>
        private static bool ExtractForm(IHTMLFormElement form, bool checkOnlyText,
            ref IHTMLInputElement username, ref IHTMLInputElement password, ref IHTMLElement submitButton)
        {
            try
            {
                // Clearing the outputs first keeps fields found in a previously tested form from
                // leaking into this one.
                username = null;
                password = null;
                submitButton = null;

                var elements = form as mshtml.IHTMLElement2;

                // Inputs are visited in document order, so which text field counts as the username
                // depends on where it sits relative to the password field.
                foreach (IHTMLInputElement element in elements.getElementsByTagName("INPUT"))
                {
                    var inputtype = element.type.ToLower();
                    if (inputtype == "password")
                    {
                        // A second password field rejects the whole form.
                        if (password != null)
                            return false;
                        password = element;
                    }
                    else if ((inputtype == "text" || inputtype == "email") && ! element.readOnly)
                    {
                        // Example in logon mode: [text, text, password] returns false at the
                        // second text. Without logon mode, the second text replaces the first. A
                        // text field after the password is skipped if no username was found yet.
                        // In logon mode, it still rejects the form when a username was already
                        // found.
                        if ((checkOnlyText) && username != null)
                            return false;
                        if (password == null)
                            username = element;
                        else
                            continue;
                    }
                    else if (inputtype == "submit" || inputtype == "image")
                    {
                        // The last submit or image input seen is kept. The scan ends early only if
                        // both fields are already known, which also skips the BUTTON pass.
                        submitButton = element as IHTMLElement;
                        if (username != null && password != null)
                        {
                            return true;
                        }
                    }
                }

                // The first BUTTON of type submit wins and stops this loop. Before that, any
                // button whose text is "login" in any letter case is taken. Either can replace a
                // submit input found above.
                foreach (IHTMLButtonElement element in elements.getElementsByTagName("BUTTON"))
                {
                    var inputtype = element.type.ToLower();
                    if (inputtype == "submit")
                    {
                        submitButton = element as IHTMLElement;
                        break;
                    }
                    // if no submit then search for a 'login' button
                    var button = element as IHTMLElement;
                    // A button without text, such as an icon button, has no innerText.
                    if (button.innerText != null && button.innerText.ToLower() == "login")
                    {
                        submitButton = button;
                    }
                }

                // Both fields are required but a submit control is not, so true may come with
                // submitButton null.
                if (password != null && username != null)
                    return true;
            }
            catch (Exception e)
            {
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "ExtractForm Exception: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// This rule depends User's data
        /// </summary>
        /// <param name="tabUrl"></param>
        /// <param name="doc2"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="submitButton"></param>
        /// <returns></returns>
        private static bool SW_ParseHTML(string tabUrl, IHTMLDocument2 doc2,
            ref IHTMLInputElement username, ref IHTMLInputElement password, ref IHTMLElement submitButton)
        {
            try
            {
                if (doc2 == null)
                    return false;

                // A failed load skips the white-list rule and lets the common rule run, rather
                // than raising an error.
                if (!_configMgr.LoadConfigWhiteList())
                    return false;

                List<WebsiteObject> websiteObjList = _configMgr.GetWebsiteObjectByURL(tabUrl);
                if (websiteObjList == null || websiteObjList.Count < 1)
                    return false;

                // Entries for the URL are tried in order, and the first whose required fields are
                // all found wins. A null Username or Password means that field is not required,
                // and its ref value is left as it was, possibly from an earlier entry or from the
                // caller.
                foreach (var websiteObj in websiteObjList)
                {
                    if (websiteObj.Username != null)
                        username = SW_GetElement(doc2, websiteObj.Username) as IHTMLInputElement;

                    if (websiteObj.Password != null)
                        password = SW_GetElement(doc2, websiteObj.Password) as IHTMLInputElement;

                    // Unlike username and password, a submit control is required for every entry.
                    submitButton = SW_GetElement(doc2, websiteObj.Submit);

                    if ((websiteObj.Username == null || username != null) &&
                        (websiteObj.Password == null || password != null) &&
                        (submitButton != null))
                        return true;                    
                }                
            }
            catch (Exception)
            {
                // Exceptions here are dropped without logging, unlike in ParseHTML and
                // ExtractForm.
                return false;
            }
            return false;
        }

        /// <summary>
        /// Finds one element using the lookup kind in fieldObj.Type; an unknown kind returns null.
        /// For Name, Tag and Class, Index is zero-based among the matches, and an Index past the
        /// last match returns null.
        /// </summary>
        private static IHTMLElement SW_GetElement(IHTMLDocument2 doc2, FieldObject fieldObj)
        {
            var doc3 = doc2 as IHTMLDocument3;
            if (doc3 == null)
                return null;

            IHTMLElement element = null;
            switch (fieldObj.Type)
            {
                case "ID":
                    {
                        element = doc3.getElementById(fieldObj.Content.Value);
                        break;
                    }
                case "Name":
                    {
                        // Example: Value "user" with Index 1 returns the second element named user
                        // in document order.
                        var elements = doc3.getElementsByName(fieldObj.Content.Value);
                        int index = 0;
                        foreach (IHTMLElement ele in elements)
                        {
                            if (index == fieldObj.Content.Index)
                            {
                                element = ele;
                                break;
                            }
                            index++;
                        }
                        break;
                    }
                case "Tag":
                    {
                        var elements = doc3.getElementsByTagName(fieldObj.Content.Value);
                        int index = 0;
                        foreach (IHTMLElement ele in elements)
                        {
                            if (index == fieldObj.Content.Index)
                            {
                                element = ele;
                                break;
                            }
                            index++;
                        }    
                        break;                                          
                    }
                case "Class":
                    {
                        // The whole className string must match exactly, so an element with
                        // classes "btn login" does not match Value "login". index counts only the
                        // matching elements across doc2.all.
                        int index = 0;
                        foreach(IHTMLElement ele in doc2.all)
                        {
                            string className = ele.className;
                            if (fieldObj.Content.Value == className)
                            {
                                if (fieldObj.Content.Index == index)
                                {
                                    return ele;
                                }
                                index++;
                            }
                        }
                        break;
                    }
            }
            return element;
        }

        /// <summary>
        /// Get an element by an element's name that exists inside an HTML Form
        /// </summary>
        /// <param name="formElement"></param>
        /// <param name="elementName"></param>
        /// <returns></returns>
        public static IHTMLInputElement GetElementByName(IHTMLFormElement formElement, string elementName)
        {
            // The tag name check ignores case but the name check does not; the first matching
            // INPUT wins.
            foreach (IHTMLElement element in (IHTMLElementCollection)formElement.elements)
            {
                string tName = element.getAttribute("name", 0) as string;
                if (element.tagName.ToUpper() == "INPUT" && elementName == tName)
                    return element as IHTMLInputElement;
            }
            return null;
        }

        /// <summary>
        /// Get an IHTMLFormElement by it's name
        /// </summary>
        /// <param name="document"></param>
        /// <param name="formName"></param>
        /// <returns></returns>
        public static IHTMLFormElement GetFormByName(IHTMLDocument2 document, string formName)
        {
            // Returns the first form whose name equals formName, or null if none does.
            foreach (IHTMLElement element in document.forms)
            {
                var form = element as IHTMLFormElement;
                if (form != null && form.name == formName)
                    return form;
            }
            return null;
        }

        /// <summary>
        /// Check whether this page is a sign-in page
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static bool IsPasswordExists(IHTMLDocument2 document)
        {
            // True as soon as one form has exactly one password input and exactly one text input.
            // Email inputs are not counted, so a form with an email field and a password alone
            // gives false.
            foreach (IHTMLElement2 webForm in document.forms)
            {
                // find password field
                int countOfPassword = 0;
                int countOfText = 0;
                foreach (IHTMLInputElement input in webForm.getElementsByTagName("INPUT"))
                {
                    if (input.type.ToLower() == "password")
                        countOfPassword++;
                    else if (input.type.ToLower() == "text")
                        countOfText++;
                }
                if (countOfPassword == 1 && countOfText == 1) // Must have 1 password, 1 username
                {
                    return true;
                }
            }
            return false;
        }

        public static bool SubmitForm(IHTMLFormElement formElement)
        {
            // A null form gives false. Any other form gives true, whether a control was clicked or
            // submit() was used.
            if (formElement == null)
                return false;

            // submit form
            foreach (IHTMLElement element in (IHTMLElementCollection)formElement.elements)
            {
                // The type attribute must read exactly "submit" or "image", and tagName is
                // compared in upper case only.
                string elementType = element.getAttribute("type", 0) as string;
                if (element.tagName == "INPUT")
                {
                    if (elementType == "submit" || elementType == "image")
                    {
                        // The first qualifying control is clicked, which fires its click handlers.
                        // formElement.submit() below is used only when no such control exists.
                        element.click();
                        return true;
                    }
                }
                else if (element.tagName == "BUTTON" && elementType == "submit")
                {
                    element.click();
                    return true;
                }
            }

            formElement.submit();
            return true;
        }
    }
}
