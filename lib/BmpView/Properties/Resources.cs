/*
 * Gives typed, read-only access to bitmaps and byte arrays stored in the assembly's embedded
 * resources. One ResourceManager is created on first use and shared by every property. Each
 * property looks up its entry by a fixed name, passes the shared culture setting, and casts the
 * object it gets back. Setting Culture therefore changes the lookups made by all properties after
 * that.
 */
namespace BmpView.Properties {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        /// <summary>
        /// Stays null until ResourceManager is first read, and is then reused for every later
        /// lookup.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null until Culture is set; ResourceManager treats a null culture as the current UI
        /// culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    // The base name must match the embedded resources in this assembly, or the
                    // first GetObject call throws MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BmpView.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            // The new value applies to every later lookup made by any property here.
            set {
                resourceCulture = value;
            }
        }
        
        internal static System.Drawing.Bitmap brightminus {
            get {
                // GetObject returns null for a name that is not present, so the cast yields null.
                // An entry of another type makes the cast throw InvalidCastException.
                object obj = ResourceManager.GetObject("brightminus", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap brightplus {
            get {
                object obj = ResourceManager.GetObject("brightplus", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Brush {
            get {
                object obj = ResourceManager.GetObject("Brush", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        /// Unlike the image entries, Hand and HandDown are cast to raw byte arrays, so callers must
        /// interpret the bytes themselves.
        /// </summary>
        internal static byte[] Hand {
            get {
                 object obj = ResourceManager.GetObject("Hand", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] HandDown {
            get {
                 object obj = ResourceManager.GetObject("HandDown", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static System.Drawing.Bitmap lapaadobe {
            get {
                object obj = ResourceManager.GetObject("lapaadobe", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Region {
            get {
                object obj = ResourceManager.GetObject("Region", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Stop {
            get {
                object obj = ResourceManager.GetObject("Stop", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap zoomin {
            get {
                object obj = ResourceManager.GetObject("zoomin", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap zoomout {
            get {
                object obj = ResourceManager.GetObject("zoomout", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Like every property here, this repeats the lookup on each read; only the manager itself
        /// is cached.
        /// </summary>
        internal static System.Drawing.Bitmap zoomwindow {
            get {
                object obj = ResourceManager.GetObject("zoomwindow", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
