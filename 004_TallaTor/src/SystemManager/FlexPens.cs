/*
 * Supplies shared WPF pens for drawing tab borders in selected, highlighted and regular states.
 * Each getter creates a black default pen on first read and caches it in a static field, so
 * callers share one instance until a setter replaces it.
 */
using System.Windows.Media;

namespace TallaTor.SystemManager
{
    static class FlexPens
    {
        static Pen m_TabBorderPenSelected;
        public static Pen TabBorderSelected
        {
            get
            {
                // Setting the property to null makes the next read rebuild this default.
                if (m_TabBorderPenSelected == null)
                {
                    // Three units wide, so selected tabs stand out from the one-unit borders
                    // below.
                    m_TabBorderPenSelected = new Pen(Brushes.Black, 3);
                }
                return m_TabBorderPenSelected;
            }
            set { m_TabBorderPenSelected = value; }
        }

        static Pen m_TabBorderPenHighlighted;
        public static Pen TabBorderHighlighted
        {
            get
            {
                if (m_TabBorderPenHighlighted == null)
                {
                    m_TabBorderPenHighlighted = new Pen(Brushes.Black, 1);
                }
                return m_TabBorderPenHighlighted;
            }
            set { m_TabBorderPenHighlighted = value; }
        }


        static Pen m_TabBorderPenRegular;
        public static Pen TabBorderRegular
        {
            get
            {
                if (m_TabBorderPenRegular == null)
                {
                    m_TabBorderPenRegular = new Pen(Brushes.Black, 1);
                }
                return m_TabBorderPenRegular;
            }
            set { m_TabBorderPenRegular = value; }
        }
    }
}
