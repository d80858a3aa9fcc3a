/*
 * Holds a serializable numeric ID and an optional task button type, starting at -1 and UNKNOWN,
 * and orders instances by that ID alone so collections of these settings can be sorted.
 */
using System;

namespace TallaTor.ToolCustomizationSettings
{
    [Serializable]
    public class TaskButtonCustomizationSettings : IComparable<TaskButtonCustomizationSettings>
    {
        long m_nID = -1;
        TaskButtonType? m_ButtonType = TaskButtonType.UNKNOWN;

        public long ID { get => m_nID; set => m_nID = value; }

        public TaskButtonType? ButtonType { get => m_ButtonType; set => m_ButtonType = value; }

        #region constructor..
        // Constructor
        public TaskButtonCustomizationSettings()
        {
        }
        #endregion

        #region IComparable implementation
        /// <summary>
        /// Compares IDs ascending; the button type plays no part, so two entries with equal IDs
        /// compare as 0.
        /// </summary>
        public int CompareTo(TaskButtonCustomizationSettings settings)
        {
            return m_nID.CompareTo(settings.ID);
        }
        #endregion
    }
}
