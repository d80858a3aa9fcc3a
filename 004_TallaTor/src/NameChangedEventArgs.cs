/*
 * Declares an internal handler for name changes that receives ItemChangedEventArgs.
 */
using System.Windows;

namespace TallaTor
{
    delegate void NameChangedEventHandler(object sender, ItemChangedEventArgs e);
}
