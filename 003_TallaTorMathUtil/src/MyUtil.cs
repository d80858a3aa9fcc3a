  /*
   * Marks WPF points and sizes invalid by filling them with NaN, tests points, sizes and rects for
   * NaN, and clamps the Acos input.
   */
  using System;
  using System.Windows;

  namespace TallaTor.MathUtil
  {
      public class MyUtil
      {

          public static double Acos(double dAngle)
          {
              // Values past ±1, such as 1.0000001 from rounding, clamp to the bound and give 0 or
              // π instead of NaN; a NaN argument fails this test and still yields NaN.
              if (Math.Abs(dAngle) > 1)
              {
                  return Math.Acos(dAngle > 0 ? 1 : -1);
              }
              return Math.Acos(dAngle);
          }

          public static void SetPointToInvalid(ref Point pt)
          {
              pt = new Point(Double.NaN, Double.NaN);
          }

          public static void SetSizeToInvalid(ref Size szSize)
          {
              szSize = new Size(Double.NaN, Double.NaN);
          }

          public static bool IsPointInvalid(Point pt)
          {
              return (Double.IsNaN(pt.X) || Double.IsNaN(pt.Y));
          }

          public static bool IsSizeInvalid(Size szSize)
          {
              // Both dimensions must be NaN, so a size with only one NaN dimension counts as
              // valid.
              return (Double.IsNaN(szSize.Width) && Double.IsNaN(szSize.Height));

          }

          public static bool IsRectInvalid(Rect rect)
          {
              return (Double.IsNaN(rect.Width) || Double.IsNaN(rect.Height)
                  || Double.IsNaN(rect.X) || Double.IsNaN(rect.Y));
          }
      }
  }
