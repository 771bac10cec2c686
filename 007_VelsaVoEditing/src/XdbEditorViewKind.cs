/*
 * The views that the database editor can show.
 */
namespace VelsaVoEditing
{
    /// <summary>Изгледите на редактора на базата (XDB).</summary>
    public enum XdbEditorViewKind
    {
        Cmp,
        Work,
        Material,
        Mechanization,
        Service
    }
}
