/*
 * Declares an internal handler whose ValueChangedEventArgs arguments carry a bool type argument.
 */
using System.Windows;

namespace TallaTor
{
    delegate void ShowSurfaceSliderChangedEventHandler(object sender, ValueChangedEventArgs<bool> e);
}
