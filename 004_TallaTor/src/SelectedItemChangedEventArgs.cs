/*
 * Declares an internal handler for selected-item changes that also receives ItemChangedEventArgs.
 */
using System.Windows;

namespace TallaTor
{
    delegate void SelectedItemChangedEventHandler(object sender, ItemChangedEventArgs e);
}
