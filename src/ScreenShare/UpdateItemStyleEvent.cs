/*
 * Callback type that reports an item position as an int.
 */
namespace lansaTor.ScreenShare
{
    public delegate void UpdateItemStyleEvent(int itemPosition);
}
