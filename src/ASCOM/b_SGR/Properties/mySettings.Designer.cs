namespace ASCOM.b_SGR.Properties
{

	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.8.0.0")]
	internal sealed partial class mySettings : global::System.Configuration.ApplicationSettingsBase
	{
		
		private static mySettings defaultInstance = ((mySettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new mySettings())));
		public static mySettings Default
		{
			get
			{
				return defaultInstance;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("False")]
		public bool No_Inquiring {
			get {
				return ((bool)(this["No_Inquiring"]));
			}
			set {
				this["No_Inquiring"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("0")]
		public int P0 {
			get {
				return ((int)(this["P0"]));
			}
			set {
				this["P0"] = value;
			}
		}
	}
}
