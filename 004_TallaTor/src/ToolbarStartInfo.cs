using System.Windows;

namespace TallaTor
{
    // internal helper structure for toolbar start info..
    internal class ToolbarStartInfo
    {
        // toolbar owner (may be container itself)
        private DependencyObject m_Container;

        // container has been layouted yet?
        private bool m_bContainerFirstLayoutDone;

        // start band..
        private int? m_nBand = null;

        // band index of the start band..
        private int? m_nBandIndex = null;

        #region constructor..
        // Constructor
        public ToolbarStartInfo ()
        {
        }
        #endregion

        #region public properties
        /// <summary>
        /// gets / sets container dependency object
        /// </summary>
        public DependencyObject Container
        {
            // Plain accessor with no check; the value may be the container itself or the object
            // that owns the toolbar.
            get
            {
                return m_Container;
            }

            set
            {
                m_Container = value;
            }
        }

        /// <summary>
        /// start band number
        /// </summary>
        public int? Band
        {
            // Null means no start band has been set yet, and nothing here sets a default; 0 is a
            // real band number.
            get
            {
                return m_nBand;
            }

            set
            {
                m_nBand = value;
            }
        }

        /// <summary>
        /// band index number
        /// </summary>
        public int? BandIndex
        {
            // Kept apart from Band and also null until assigned, so a caller can set one and leave
            // the other unset.
            get
            {
                return m_nBandIndex;
            }

            set
            {
                m_nBandIndex = value;
            }
        }

        /// <summary>
        /// gets / sets have container been layouted yet
        /// </summary>
        public bool ContainerFirstLayoutDone
        {
            get
            {
                return m_bContainerFirstLayoutDone;
            }

            // Only stores the flag; nothing in this class sets it back to false once it has been
            // set true.
            set
            {
                m_bContainerFirstLayoutDone = value;
            }
        }
        #endregion
    }
}
