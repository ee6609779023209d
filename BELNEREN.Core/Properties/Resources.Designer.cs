namespace BELNEREN.Core.Properties
{
    /// <summary>
    /// The images and icons of each edition (blank placeholders), read from the embedded
    /// BELNEREN.Core.Properties.Resources.resources that Mono's resgen builds from Resources.resx.
    /// </summary>
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BELNEREN.Core.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static global::System.Drawing.Icon bar => (global::System.Drawing.Icon)ResourceManager.GetObject("bar", resourceCulture);

        public static global::System.Drawing.Icon belneren => (global::System.Drawing.Icon)ResourceManager.GetObject("belneren", resourceCulture);

        public static global::System.Drawing.Bitmap barBG => (global::System.Drawing.Bitmap)ResourceManager.GetObject("barBG", resourceCulture);

        public static global::System.Drawing.Bitmap belnerenBG => (global::System.Drawing.Bitmap)ResourceManager.GetObject("belnerenBG", resourceCulture);

        public static global::System.Drawing.Bitmap barLogo => (global::System.Drawing.Bitmap)ResourceManager.GetObject("barLogo", resourceCulture);

        public static global::System.Drawing.Bitmap belnerenLogo => (global::System.Drawing.Bitmap)ResourceManager.GetObject("belnerenLogo", resourceCulture);

        public static global::System.Drawing.Bitmap barSplash => (global::System.Drawing.Bitmap)ResourceManager.GetObject("barSplash", resourceCulture);

        public static global::System.Drawing.Bitmap belnerenSplash => (global::System.Drawing.Bitmap)ResourceManager.GetObject("belnerenSplash", resourceCulture);
    }
}
