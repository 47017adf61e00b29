namespace GalleFen.Tool
{
    public enum ViewerModel
    {
        /// <summary>
        /// Implicitly 0, so it is any unset field's default value.
        /// </summary>
        kViewer,
        /// <summary>
        /// Implicitly 1; reordering members changes the numbers stored or compared.
        /// </summary>
        kCreateAnnot
    }
}
