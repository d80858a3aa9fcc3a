/*
 * Declares an internal relation-change handler taking ItemChangedEventArgs, like the name-change
 * handler.
 */
using System.Windows;

namespace TallaTor
{
    delegate void RelationChangedEventHandler(object sender, ItemChangedEventArgs e);
}
