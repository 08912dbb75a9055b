namespace SollaRix.Properties {
    using System.Drawing;
    
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal class Resources {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;
        internal Resources() {
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new System.Resources.ResourceManager("SollaRix.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        internal static Bitmap cancel {
            get {
                return (Bitmap)ResourceManager.GetObject("cancel", resourceCulture);
            }
        }
        internal static Bitmap cancelLarge {
            get {
                return (Bitmap)ResourceManager.GetObject("cancelLarge", resourceCulture);
            }
        }
        internal static Bitmap cancelSmall {
            get {
                return (Bitmap)ResourceManager.GetObject("cancelSmall", resourceCulture);
            }
        }
        internal static Bitmap cleaLarge {
            get {
                return (Bitmap)ResourceManager.GetObject("cleaLarge", resourceCulture);
            }
        }
        internal static Bitmap clear {
            get {
                return (Bitmap)ResourceManager.GetObject("clear", resourceCulture);
            }
        }
        internal static Bitmap clearSmall {
            get {
                return (Bitmap)ResourceManager.GetObject("clearSmall", resourceCulture);
            }
        }
        internal static Bitmap done {
            get {
                return (Bitmap)ResourceManager.GetObject("done", resourceCulture);
            }
        }
        internal static Bitmap doneLarge {
            get {
                return (Bitmap)ResourceManager.GetObject("doneLarge", resourceCulture);
            }
        }
        internal static Bitmap doneSmall {
            get {
                return (Bitmap)ResourceManager.GetObject("doneSmall", resourceCulture);
            }
        }
        internal static Bitmap Information {
            get {
                return (Bitmap)ResourceManager.GetObject("Information", resourceCulture);
            }
        }
        internal static Bitmap leftarrow {
            get {
                return (Bitmap)ResourceManager.GetObject("leftarrow", resourceCulture);
            }
        }
        internal static Bitmap leftarrowLarge {
            get {
                return (Bitmap)ResourceManager.GetObject("leftarrowLarge", resourceCulture);
            }
        }
        internal static Bitmap leftarrowSmall {
            get {
                return (Bitmap)ResourceManager.GetObject("leftarrowSmall", resourceCulture);
            }
        }
        internal static Bitmap rightarrow {
            get {
                return (Bitmap)ResourceManager.GetObject("rightarrow", resourceCulture);
            }
        }
        internal static Bitmap rightarrowLarge {
            get {
                return (Bitmap)ResourceManager.GetObject("rightarrowLarge", resourceCulture);
            }
        }
        internal static Bitmap rightarrowSmall {
            get {
                return (Bitmap)ResourceManager.GetObject("rightarrowSmall", resourceCulture);
            }
        }
        internal static Bitmap scrolldown {
            get {
                return (Bitmap)ResourceManager.GetObject("scrolldown", resourceCulture);
            }
        }
        internal static Bitmap scrollup {
            get {
                return (Bitmap)ResourceManager.GetObject("scrollup", resourceCulture);
            }
        }
    }
}
