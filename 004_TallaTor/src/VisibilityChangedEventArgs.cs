/*
 * Declares a public visibility-change handler that takes VisibilityChangedEventArgs, unlike the
 * internal handlers elsewhere.
 */
using System.Windows;

namespace TallaTor
{
    public delegate void VisibilityChangedEventHandler(object sender, VisibilityChangedEventArgs e);
}
