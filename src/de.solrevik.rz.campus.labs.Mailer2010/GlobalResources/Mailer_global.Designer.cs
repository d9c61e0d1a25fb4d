namespace de.solrevik.rz.campus.labs.Mailer2010.GlobalResources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Mailer_global {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Mailer_global() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("de.solrevik.rz.campus.labs.Mailer2010.GlobalResources.Mailer_global", typeof(Mailer_global).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string MailPriority {
            get {
                return ResourceManager.GetString("MailPriority", resourceCulture);
            }
        }
        
        internal static string MailPriority_High {
            get {
                return ResourceManager.GetString("MailPriority_High", resourceCulture);
            }
        }
        
        internal static string MailPriority_Low {
            get {
                return ResourceManager.GetString("MailPriority_Low", resourceCulture);
            }
        }
        
        internal static string MailPriority_Normal {
            get {
                return ResourceManager.GetString("MailPriority_Normal", resourceCulture);
            }
        }
    }
}
