namespace Album_FTP_Uploader.Properties
{
    /// <summary>
    /// The images of Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new System.Resources.ResourceManager("Album_FTP_Uploader.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap UploaderMainForm
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("UploaderMainForm"); }
        }

        internal static System.Drawing.Bitmap Order_Form
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Order_Form"); }
        }
    }
}
