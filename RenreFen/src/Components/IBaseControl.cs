namespace RenreFen.Components
{
    /// <summary>
    /// A control that reads its own commands on a background worker and shows the results.
    /// </summary>
    public interface IBaseControl
    {
    }
}
