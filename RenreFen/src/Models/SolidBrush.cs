/*
 * Defines an internal class whose only member is an empty constructor.
 */
namespace RenreFen.Models
{
    class SolidBrush
    {
        public SolidBrush()
        {

        }
    }
}
