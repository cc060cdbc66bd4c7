namespace Belreto.Lantavo.SEHAManager.Mediators.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resource() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Belreto.Lantavo.SEHAManager.Mediators.Properties.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to You must be connected to the actuator to log in..
        /// </summary>
        internal static string ErrMustBeConnectToPerformLogin {
            get {
                return ResourceManager.GetString("ErrMustBeConnectToPerformLogin", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The actuator is offline..
        /// </summary>
        internal static string ErrActuatorOffline {
            get {
                return ResourceManager.GetString("ErrActuatorOffline", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No user is logged in..
        /// </summary>
        internal static string ErrUserNotLoggedIn {
            get {
                return ResourceManager.GetString("ErrUserNotLoggedIn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Connected at {0} ({1}).
        /// </summary>
        internal static string MsgConnectedAt {
            get {
                return ResourceManager.GetString("MsgConnectedAt", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Disconnected.
        /// </summary>
        internal static string MsgDisconnected {
            get {
                return ResourceManager.GetString("MsgDisconnected", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Serial RS-232.
        /// </summary>
        internal static string lblChannelSerial232 {
            get {
                return ResourceManager.GetString("lblChannelSerial232", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Serial RS-485.
        /// </summary>
        internal static string lblChannelSerial485 {
            get {
                return ResourceManager.GetString("lblChannelSerial485", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bluetooth.
        /// </summary>
        internal static string lblChannelBluetooth {
            get {
                return ResourceManager.GetString("lblChannelBluetooth", resourceCulture);
            }
        }
    }
}
