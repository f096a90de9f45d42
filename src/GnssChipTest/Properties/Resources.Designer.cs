namespace GnssChipTest.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GnssChipTest.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string ConnectInstructions {
            get {
                return ResourceManager.GetString("ConnectInstructions", resourceCulture);
            }
        }
        
        public static string FieldActuality {
            get {
                return ResourceManager.GetString("FieldActuality", resourceCulture);
            }
        }
        
        public static string FieldAltitude {
            get {
                return ResourceManager.GetString("FieldAltitude", resourceCulture);
            }
        }
        
        public static string FieldChip {
            get {
                return ResourceManager.GetString("FieldChip", resourceCulture);
            }
        }
        
        public static string FieldChipVersion {
            get {
                return ResourceManager.GetString("FieldChipVersion", resourceCulture);
            }
        }
        
        public static string FieldCoordFormat {
            get {
                return ResourceManager.GetString("FieldCoordFormat", resourceCulture);
            }
        }
        
        public static string FieldCourse {
            get {
                return ResourceManager.GetString("FieldCourse", resourceCulture);
            }
        }
        
        public static string FieldIdentifierWatermark {
            get {
                return ResourceManager.GetString("FieldIdentifierWatermark", resourceCulture);
            }
        }
        
        public static string FieldLatitude {
            get {
                return ResourceManager.GetString("FieldLatitude", resourceCulture);
            }
        }
        
        public static string FieldLongitude {
            get {
                return ResourceManager.GetString("FieldLongitude", resourceCulture);
            }
        }
        
        public static string FieldNo {
            get {
                return ResourceManager.GetString("FieldNo", resourceCulture);
            }
        }
        
        public static string FieldProtocol {
            get {
                return ResourceManager.GetString("FieldProtocol", resourceCulture);
            }
        }
        
        public static string FieldSatellites {
            get {
                return ResourceManager.GetString("FieldSatellites", resourceCulture);
            }
        }
        
        public static string FieldSpeed {
            get {
                return ResourceManager.GetString("FieldSpeed", resourceCulture);
            }
        }
        
        public static string FieldSystem {
            get {
                return ResourceManager.GetString("FieldSystem", resourceCulture);
            }
        }
        
        public static string FieldTime {
            get {
                return ResourceManager.GetString("FieldTime", resourceCulture);
            }
        }
        
        public static string FieldType {
            get {
                return ResourceManager.GetString("FieldType", resourceCulture);
            }
        }
        
        public static string FieldVersion {
            get {
                return ResourceManager.GetString("FieldVersion", resourceCulture);
            }
        }
        
        public static string FieldYes {
            get {
                return ResourceManager.GetString("FieldYes", resourceCulture);
            }
        }
        
        public static string FormatDetecting {
            get {
                return ResourceManager.GetString("FormatDetecting", resourceCulture);
            }
        }
        
        public static string FormatPropsUnset {
            get {
                return ResourceManager.GetString("FormatPropsUnset", resourceCulture);
            }
        }
        
        public static string FormatSettingsSaveError {
            get {
                return ResourceManager.GetString("FormatSettingsSaveError", resourceCulture);
            }
        }
        
        public static string FormatValidationBetween {
            get {
                return ResourceManager.GetString("FormatValidationBetween", resourceCulture);
            }
        }
        
        public static string FormatValidationEmpty {
            get {
                return ResourceManager.GetString("FormatValidationEmpty", resourceCulture);
            }
        }
        
        public static string FormatValidationIncorrectChars {
            get {
                return ResourceManager.GetString("FormatValidationIncorrectChars", resourceCulture);
            }
        }
        
        public static string FormatValidationInvalid {
            get {
                return ResourceManager.GetString("FormatValidationInvalid", resourceCulture);
            }
        }
        
        public static string FormatValidationOneOf {
            get {
                return ResourceManager.GetString("FormatValidationOneOf", resourceCulture);
            }
        }
        
        public static string GroupGnss {
            get {
                return ResourceManager.GetString("GroupGnss", resourceCulture);
            }
        }
        
        public static string GroupInterface {
            get {
                return ResourceManager.GetString("GroupInterface", resourceCulture);
            }
        }
        
        public static string GroupTerminal {
            get {
                return ResourceManager.GetString("GroupTerminal", resourceCulture);
            }
        }
        
        public static string GroupUnit {
            get {
                return ResourceManager.GetString("GroupUnit", resourceCulture);
            }
        }
        
        public static string MainTitle {
            get {
                return ResourceManager.GetString("MainTitle", resourceCulture);
            }
        }
        
        public static string TitleDetecting {
            get {
                return ResourceManager.GetString("TitleDetecting", resourceCulture);
            }
        }
        
        public static string TitleDisplay {
            get {
                return ResourceManager.GetString("TitleDisplay", resourceCulture);
            }
        }
        
        public static string TitleNotConnected {
            get {
                return ResourceManager.GetString("TitleNotConnected", resourceCulture);
            }
        }
        
        public static string TitleSetup {
            get {
                return ResourceManager.GetString("TitleSetup", resourceCulture);
            }
        }
    }
}
