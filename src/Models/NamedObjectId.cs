using Autodesk.AutoCAD.DatabaseServices;

namespace C3dSurfaceLispExtension_v6.Models
{
    /// <summary>
    /// Объект с именем и идентификатором
    /// </summary>
    public struct NamedObjectId
    {
        /// <summary>
        /// имя
        /// </summary>
        public string Name;
        /// <summary>
        /// id
        /// </summary>
        public ObjectId Id;

        /// <summary>
        /// true - Имя заполнено и id - действительный
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(Name) && Id.IsValid;
    }
}
