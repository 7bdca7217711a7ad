//------------------------------------------------------------------------------
// The toolbar images (blank placeholders): the PNG files beside this one, embedded in the plug-in as they are
// (fennevia.AFM.Plugin.Properties.<name>.png), so that they load with the .NET Framework alone wherever the host loads the plug-in from.
//------------------------------------------------------------------------------

namespace fennevia.AFM.Plugin.Properties
{
    internal class Resources
    {
        internal static global::System.Drawing.Bitmap book_24
        {
            get { return new global::System.Drawing.Bitmap(typeof(Resources), "book_24.png"); }
        }

        internal static global::System.Drawing.Bitmap calculator_24
        {
            get { return new global::System.Drawing.Bitmap(typeof(Resources), "calculator_24.png"); }
        }

        internal static global::System.Drawing.Bitmap script_24
        {
            get { return new global::System.Drawing.Bitmap(typeof(Resources), "script_24.png"); }
        }

        internal static global::System.Drawing.Bitmap sign_dollar_24
        {
            get { return new global::System.Drawing.Bitmap(typeof(Resources), "sign_dollar_24.png"); }
        }
    }
}
