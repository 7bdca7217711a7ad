#pragma warning disable 1591

namespace fennevia.AFM.Utilities.My {
    
    
    [global::Microsoft.VisualBasic.HideModuleNameAttribute()]
    [global::Microsoft.VisualBasic.CompilerServices.StandardModuleAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class MySettingsProperty {

        [global::System.ComponentModel.Design.HelpKeywordAttribute("My.Settings")]
        internal static global::fennevia.AFM.Utilities.My.MySettings Settings {
            get {
                return global::fennevia.AFM.Utilities.My.MySettings.Default;
            }
        }
    }
}

#pragma warning restore 1591
