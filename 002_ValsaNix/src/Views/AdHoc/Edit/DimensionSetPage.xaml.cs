namespace ValsaNix.Views.AdHoc.Edit
{
    public partial class DimensionSetPage
    {
    }
}
