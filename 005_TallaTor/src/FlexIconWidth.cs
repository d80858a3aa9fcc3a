/*
 * Fixed widths per control kind as public constants: combo box, progress bar and text box use 60,
 * the three button kinds 25, and the labels 35.
 */
namespace TallaTor
{
    public class FlexIconWidth
    {
        public const int m_nComboBox = 60;
        public const int m_nDropDownButton = 25;
        public const int m_nSplitButton = 25;
        public const int m_nButton = 25;
        public const int m_nProgressBar = 60;
        public const int m_nLabel = 35;
        public const int m_nStatusLabel = 35;
        public const int m_nTextBox = 60;
    }
}
