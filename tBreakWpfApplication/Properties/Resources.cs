/*
 * Exposes the embedded resource TMPDATA as bytes, opening the manifest stream on every access and
 * copying it into a fresh array sized to the stream's length.
 */
using System;
using System.IO;

namespace tBreakWpfApplication.Properties
{
    /// <summary>
    /// The app's embedded resources.
    /// </summary>
    internal class Resources
    {
        internal static Byte[] TMPDATA
        {
            get
            {
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("tBreakWpfApplication.Properties.TMPDATA"))
                {
                    Byte[] data = new Byte[stream.Length];
                    stream.Read(data, 0, data.Length);
                    return data;
                }
            }
        }
    }
}
