namespace I3CHub.ModelView
{
    /// <summary>
    /// DataContext of the I3C panel; its fields are read from the controls directly.
    /// </summary>
    class I3CModelView : ViewModelBase
    {
    }
}
