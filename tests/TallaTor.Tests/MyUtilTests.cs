/*
 * Tests MyUtil's math helpers. Acos clamps inputs that land just outside -1..1, and Point, Rect
 * and Size use NaN as an invalid marker. A Point or Rect is invalid when either coordinate is NaN,
 * but a Size is invalid only when both sides are.
 */
using System;
using System.Windows;
using TallaTor.MathUtil;
using Xunit;

namespace TallaTor.Tests
{
    public class MyUtilTests
    {
        [Fact]
        public void AcosClampsRoundingErrorsOutsideMinusOneToOne()
        {
            // Math.Acos returns NaN for 1.0000001; clamping the input to 1 gives 0 instead, and
            // clamping -1.0000001 to -1 gives π.
            Assert.Equal(0.0, MyUtil.Acos(1.0000001));
            Assert.Equal(Math.PI, MyUtil.Acos(-1.0000001));
            Assert.Equal(Math.Acos(0.5), MyUtil.Acos(0.5));
            // NaN is not clamped, so it still comes back as NaN.
            Assert.True(double.IsNaN(MyUtil.Acos(double.NaN)));
        }

        [Fact]
        public void PointAndRectAreInvalidWhenAnyPartIsNaN()
        {
            Point pt = new Point(1, 2);
            Assert.False(MyUtil.IsPointInvalid(pt));
            MyUtil.SetPointToInvalid(ref pt);
            Assert.True(MyUtil.IsPointInvalid(pt));
            Assert.True(MyUtil.IsPointInvalid(new Point(double.NaN, 2)));
            Assert.True(MyUtil.IsPointInvalid(new Point(1, double.NaN)));

            Assert.False(MyUtil.IsRectInvalid(new Rect(1, 2, 3, 4)));
            Assert.True(MyUtil.IsRectInvalid(new Rect(double.NaN, 2, 3, 4)));
            Assert.True(MyUtil.IsRectInvalid(new Rect(1, double.NaN, 3, 4)));
        }

        [Fact]
        public void SizeIsInvalidOnlyWhenBothSidesAreNaN()
        {
            Size size = new Size(1, 2);
            Assert.False(MyUtil.IsSizeInvalid(size));
            MyUtil.SetSizeToInvalid(ref size);
            Assert.True(MyUtil.IsSizeInvalid(size));
            // Setting Height to 5 leaves only Width as NaN, which does not count as invalid.
            Size halfInvalid = new Size(double.NaN, double.NaN);
            halfInvalid.Height = 5;
            Assert.False(MyUtil.IsSizeInvalid(halfInvalid));
        }
    }
}
