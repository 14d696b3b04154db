/*
 * Two door swing cases, with SwingTop as the default zero value.
 */
namespace TalriTor.DoorOrientation
{
    public enum DoorCreated
    {
        SwingTop,
        SwingDown
    }
}
