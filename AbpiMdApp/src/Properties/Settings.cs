namespace AbpiMdApp.Properties
{
    /// <summary>
    /// The program's settings, read from its .config file (applicationSettings section); the
    /// defaults below apply where the file gives none.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// App-cast XML of program updates.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5081/update.xml")]
        public string mrecords_update_server
        {
            get { return ((string)(this["mrecords_update_server"])); }
        }

        /// <summary>
        /// Base address of the mRECORDS service.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5080/")]
        public string mrecords_base_address
        {
            get { return ((string)(this["mrecords_base_address"])); }
        }

        /// <summary>
        /// Feed of the device's firmware versions.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5081/update_abpi_firmware.xml")]
        public string firmware_update_server
        {
            get { return ((string)(this["firmware_update_server"])); }
        }

        /// <summary>
        /// Address echo that answers the caller's external IP address.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5080/ip")]
        public string ip_address_server
        {
            get { return ((string)(this["ip_address_server"])); }
        }

        /// <summary>
        /// True connects the emulated ABPI MD device instead of the serial one.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseEmulatedDevice
        {
            get { return ((bool)(this["UseEmulatedDevice"])); }
        }
    }
}
