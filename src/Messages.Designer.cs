namespace C3dSurfaceLispExtension_v6 {
    using System;
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Messages() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, используемый этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("C3dSurfaceLispExtension_v6.Messages", typeof(Messages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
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
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &apos;Base Tin entity is invalid!&apos;.
        /// </summary>
        internal static string BadBaseTinEntity {
            get {
                return ResourceManager.GetString("BadBaseTinEntity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &apos;One of border curves is invalid!&apos;.
        /// </summary>
        internal static string BadBorderCurveEntity {
            get {
                return ResourceManager.GetString("BadBorderCurveEntity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &apos;Compared Tin is invalid!&apos;.
        /// </summary>
        internal static string BadCompareTinEntity {
            get {
                return ResourceManager.GetString("BadCompareTinEntity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &apos;Entity is invalid!&apos;.
        /// </summary>
        internal static string BadEntityTemplate {
            get {
                return ResourceManager.GetString("BadEntityTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &apos;Type of {0} must be List but Type = {1}&apos;.
        /// </summary>
        internal static string BadListTemplate {
            get {
                return ResourceManager.GetString("BadListTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &apos;Type of {0} must be number but Type = {1}&apos;.
        /// </summary>
        internal static string BadNumberTemplate {
            get {
                return ResourceManager.GetString("BadNumberTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &apos;Type of {0} must be string but Type = {1}&apos;.
        /// </summary>
        internal static string BadStringTemplate {
            get {
                return ResourceManager.GetString("BadStringTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &apos;Tin volume surface is invalid!&apos;.
        /// </summary>
        internal static string BadTinVolumeSurface {
            get {
                return ResourceManager.GetString("BadTinVolumeSurface", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &apos;One of border curves is invalid!&apos;.
        /// </summary>
        internal static string BorderCurveNotClosed {
            get {
                return ResourceManager.GetString("BorderCurveNotClosed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &apos;Not enough argument(s).&apos;.
        /// </summary>
        internal static string FewArguments {
            get {
                return ResourceManager.GetString("FewArguments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &apos;Too many arguments.&apos;.
        /// </summary>
        internal static string ManyArguments {
            get {
                return ResourceManager.GetString("ManyArguments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &apos;Wrong arguments for function.&apos;.
        /// </summary>
        internal static string UnknownArgsError {
            get {
                return ResourceManager.GetString("UnknownArgsError", resourceCulture);
            }
        }
    }
}
