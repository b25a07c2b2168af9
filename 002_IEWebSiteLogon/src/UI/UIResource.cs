using System;
using System.Reflection;
using System.IO;

namespace IEWebSiteLogon.UI
{
    /// <summary>
    /// Loads images embedded in an assembly as byte arrays for the HTML bar and dialogs. Every
    /// property reads the resource again on each access, because nothing is cached.
    /// </summary>
    public class UIResource
    {
        public Assembly TheAssembly { get; set; }

        /// <summary>
        /// Defaults to the assembly that contains this class, which is where the images are
        /// embedded.
        /// </summary>
        public UIResource() : this(Assembly.GetExecutingAssembly()) {
        }

        public UIResource(Assembly asm)
        {
            TheAssembly = asm;
        }

        /// <summary>
        /// Builds a data URI so image bytes can go straight into an img src or a CSS url without a
        /// file or a request. For bytes {1, 2, 3} the result is "data:image/png;base64,AQID".
        /// </summary>
        public static string FromDataToSrc(byte[] buffer)
        {
            return @"data:image/png;base64," + Convert.ToBase64String(buffer);
        }

        public byte[] BarBG
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.bar_bg.png", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] Btn1
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.btn_1.png", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] Btn1Hover
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.btn_1_hover.png", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] Btn2
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.btn_2.png", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] Btn2Hover
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.btn_2_hover.png", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] Check
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.check.png", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] Help
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.help.png", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] HelpHover
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.help_hover.png", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] SelectBG
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.select_bg.png", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] SelectBGRtl
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.select_bg_rtl.png", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] Logo
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.logo.png", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] Logo125
        {
            get {
                string name = string.Format("{0}.Resources.Images.logo_125.png", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] Pause
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.pause.png", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] Trangle
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.trangle.png", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] Hands
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.hands.png", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] Discovery
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.discovery.gif", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] DiscoveryBG
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.discovery_bg.jpg", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] DiscoveryBtn//discovery_btn.png
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.discovery_btn.png", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] DiscoveryBtnHover
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.discovery_btn_hover.png", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] Enrollment
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.enrollment.gif", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] DiscoCompNobioVIP
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.DiscoCompNobioVIP.bmp", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        public byte[] Error
        {
            get
            {
                string name = string.Format("{0}.Resources.Images.error.png", TheAssembly.GetName().Name);
                return GetResourceData(name);
            }
        }

        /// <summary>
        /// Throws NullReferenceException when no resource of that name is embedded, so a wrong name
        /// fails at first access instead of giving an empty image.
        /// </summary>
        private byte[] GetResourceData(string name)
        {
            byte[] retValue = null;
            using (Stream resStream = TheAssembly.GetManifestResourceStream(name))
            {
                if (resStream == null)
                {
                    throw new NullReferenceException("Resource stream should not be null.");
                }
                // The buffer is sized from the stream length, one byte per resource byte.
                retValue = new byte[resStream.Length];
                resStream.Read(retValue, 0, retValue.Length);
            }
            return retValue;
        }
    }
}
