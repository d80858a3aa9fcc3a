using System.Collections.Generic;
using Xunit;

namespace TallaTor.Tests
{
    // The other sorters of ListSorter.cs compare WPF elements and cannot run under Mono.
    public class ListSorterTests
    {
        [Fact]
        public void AddPageInfosSortBySmallestInsertIndexFirst()
        {
            List<AddPageInfo> pages = new List<AddPageInfo>();
            foreach (int index in new[] { 3, 0, 2, 1 })
            {
                pages.Add(new AddPageInfo { m_nInsertIndex = index });
            }

            pages.Sort(new AddPageInfoListSorter());

            Assert.Equal(new[] { 0, 1, 2, 3 }, pages.ConvertAll(page => page.m_nInsertIndex));
        }
    }
}
