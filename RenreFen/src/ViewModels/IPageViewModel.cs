namespace RenreFen.ViewModels
{
    /// <summary>
    /// Marks the view models that stand behind a page of the main window.
    /// </summary>
    public interface IPageViewModel
    {
    }
}
