namespace TorlaTo.Properties
{
    using System.Drawing;
    using System.Resources;

    /// <summary>
    /// 强类型资源类
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("TorlaTo.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static Bitmap gray
        {
            get { return (Bitmap)ResourceManager.GetObject("gray"); }
        }
    }
}
