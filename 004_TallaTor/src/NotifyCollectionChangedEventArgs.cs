using System.Collections.Specialized;


namespace TallaTor
{
    /// <summary>
    /// This has the same name as the framework delegate; inside TallaTor this one is used, but it
    /// takes the same framework arguments.
    /// </summary>
    public delegate void NotifyCollectionChangedEventHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e);
}
