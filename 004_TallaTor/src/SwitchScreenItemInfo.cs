/*
 * Holds a bounding rectangle, an optional clip geometry and a clip-to-bounds flag for one item as
 * plain get/set state with no checks or change notice; a new instance has a zero-size Rect at the
 * origin, a null clip and clipping off.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TallaTor
{
    internal class SwitchScreenItemInfo
    {
        private Rect m_rectBounds;
        private bool m_bClipToBounds = false;
        private Geometry m_Clip = null;

        public SwitchScreenItemInfo()
        {
        }

        internal bool ClipToBounds
        {
            get
            {
                return m_bClipToBounds;
            }
            set
            {
                m_bClipToBounds = value;
            }
        }

        internal Geometry Clip
        {
            get
            {
                return m_Clip;
            }
            set
            {
                m_Clip = value;
            }
        }

        internal Rect Bounds
        {
            get
            {
                return m_rectBounds;
            }
            set
            {
                m_rectBounds = value;
            }
        }
    }
}
