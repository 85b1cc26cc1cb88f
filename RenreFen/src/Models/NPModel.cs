namespace RenreFen.Models
{
    /// <summary>
    /// Common fields shared by the chassis and module models.
    /// </summary>
    public class NPModel
    {
        public int ID { get; set; }                // Common_ID 的 ID Slot        
        public string PartNumber { get; set; }     // Common_ID 的 PartNumber
        public string ProductName { get; set; }    // Common_ID 的 ProductName        
        public string Description { get; set; }    // Common_ID 的 Description    
        /// <summary>
        /// Starts at 0, so no slot counts as covered until it is set.
        /// </summary>
        public int CoveredSlot { get; set; } = 0;   // 模块覆盖槽位数

        public NPModel() { }
    }
}
