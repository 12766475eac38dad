namespace PCAudioMixer.Properties
{
    /// <summary>
    /// The images of Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("PCAudioMixer.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap musicIcon
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("musicIcon"); }
        }

        internal static global::System.Drawing.Bitmap musicIcon1
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("musicIcon1"); }
        }

        internal static global::System.Drawing.Bitmap Play
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Play"); }
        }

        internal static global::System.Drawing.Bitmap Stop
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Stop"); }
        }
    }
}
