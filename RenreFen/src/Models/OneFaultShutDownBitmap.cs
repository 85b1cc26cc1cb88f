/*
 * Pairs a name, settable only through the constructor, with a selection flag that can change
 * later.
 */
namespace RenreFen.Models
{
    public class OneFaultShutDownBitmap
    {
        public OneFaultShutDownBitmap(string name, bool select)
        {
            Name = name;
            Select = select;
        }

        public bool Select { get; set; }

        public string Name { get; }


    }
}
