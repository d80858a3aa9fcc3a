/*
 * Declares an internal handler whose arguments are ValueChangedEventArgs with an object type
 * argument.
 */
namespace TallaTor
{
    delegate void OwnershipButtonChangedEventHandler(object sender, ValueChangedEventArgs<object> e);
}
