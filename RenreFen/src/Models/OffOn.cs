namespace RenreFen.Models
{
    /// <summary>
    /// The two values of the on/off settings of CaseNPModel, which are stored as int.
    /// </summary>
    public static class OffOn
    {
        public const int Off = 0;
        public const int On = 1;
    }
}
