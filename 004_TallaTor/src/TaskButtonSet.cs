/*
 * Keeps track of which of the four quadrants of a two-by-two cell are still free, and turns a
 * button type into the offset where that button fits inside the cell. All state is the single list
 * of free quadrants: Reset fills it, while Remove, Clear and GetAvailablePositon with bRemovePos
 * set take entries out of it. A set built with the default constructor starts empty, so every
 * query reports no room until Reset is called. Positions are offsets in the cell's own
 * coordinates, one quadrant step apart, where a step is SmallTaskButtonWidth plus TaskButtonGap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TallaTor
{
    class TaskButtonSet
    {
        /// <summary>
        /// Each value names one quadrant; a small button fills one, a medium button fills two side
        /// by side or stacked, and a large button fills all four.
        /// </summary>
        public enum TaskButtonPositionInsideSet { TOPLEFT = 0, TOPRIGHT, BOTTOMLEFT, BOTTOMRIGHT };
        /// <summary>
        /// Holds the quadrants still free; it is empty until Reset or the copy constructor fills
        /// it.
        /// </summary>
        private FlexCollection<TaskButtonSet.TaskButtonPositionInsideSet> m_lsPositionsAvailable = new FlexCollection<TaskButtonPositionInsideSet>();

        /// <summary>
        /// Ctor
        /// </summary>
        internal TaskButtonSet() { }

        /// <summary>
        /// Copy Ctor 
        /// </summary>
        /// <param name="copy"></param>
        internal TaskButtonSet(TaskButtonSet copy) {
            // Takes the other set's remaining free quadrants into this set's own collection, so
            // the copy starts in the same state.
            m_lsPositionsAvailable.AddRange(copy.Positions);
        }

        /// <summary>
        /// Resets the available positions
        /// </summary>
        internal void Reset() {
            // Clearing first means a repeated Reset leaves exactly four distinct entries and no
            // duplicates.
            m_lsPositionsAvailable.Clear();
            m_lsPositionsAvailable.Add(TaskButtonPositionInsideSet.TOPLEFT);
            m_lsPositionsAvailable.Add(TaskButtonPositionInsideSet.TOPRIGHT);
            m_lsPositionsAvailable.Add(TaskButtonPositionInsideSet.BOTTOMLEFT);
            m_lsPositionsAvailable.Add(TaskButtonPositionInsideSet.BOTTOMRIGHT);
        }

        /// <summary>
        /// Removes everything in the set
        /// </summary>
        internal void Clear() {
            m_lsPositionsAvailable.Clear();
        }

        /// <summary>
        /// Access the positions
        /// </summary>
        protected FlexCollection<TaskButtonPositionInsideSet> Positions {
            // Protected, so outside code reads availability through PositionsAvailable and
            // IsPositionAvailable and changes it only through the internal methods.
            get { return m_lsPositionsAvailable; } }

        /// <summary>
        /// How many positions are available
        /// </summary>
        internal int PositionsAvailable {
            get { return m_lsPositionsAvailable.Count(); } }

        /// <summary>
        /// Removes a position
        /// </summary>
        /// <param name="nPosition"></param>
        internal void Remove(TaskButtonPositionInsideSet nPosition) {
            // Removing a quadrant that is already taken is a no-op.
            if (!m_lsPositionsAvailable.Contains(nPosition)) {
                return;
            }

            m_lsPositionsAvailable.Remove(nPosition);
        }
        
        /// <summary>
        /// Checks if a position is available
        /// </summary>
        /// <param name="nPosition"></param>
        /// <returns></returns>
        internal bool IsPositionAvailable(TaskButtonPositionInsideSet nPosition) {
            return m_lsPositionsAvailable.Contains(nPosition);
        }

        /// <summary>
        /// Gets a positon that is available depending on the type
        /// </summary>
        /// <param name="nButtonType"></param>
        /// <param name="bRemovePos">If true the position is removed from this set</param>
        /// <returns></returns>
        internal Point GetAvailablePositon(TaskButtonType nButtonType, bool bRemovePos) {
            // NaN in both coordinates is the "no room" result; callers can test it with
            // double.IsNaN.
            Point ptPos = new Point(double.NaN, double.NaN);

            // An empty set has no room for any type, so the switch is skipped.
            if (m_lsPositionsAvailable.Count() == 0) {
                return ptPos;
            }

            // A button type with no case here leaves the result at NaN. When bRemovePos is false
            // the set is unchanged, so a caller can probe for a fit before committing to it.
            switch (nButtonType) {
                case TaskButtonType.SMALL: {
                    // Quadrants are tried in reading order, so a small button takes the first free
                    // one: top-left, then top-right, then bottom-left, then bottom-right.
                    if (m_lsPositionsAvailable.Contains(TaskButtonPositionInsideSet.TOPLEFT)) {
                        ptPos = new Point(0.0, 0.0);
                        if (bRemovePos) {
                            m_lsPositionsAvailable.Remove(TaskButtonPositionInsideSet.TOPLEFT);
                        }
                    } else if (m_lsPositionsAvailable.Contains(TaskButtonPositionInsideSet.TOPRIGHT)) {
                        // With a width of 50 and a gap of 5, the step is 55, so top-right is at
                        // (55, 0), bottom-left at (0, 55) and bottom-right at (55, 55).
                        ptPos = new Point(SystemManager.FlexParameters.SmallTaskButtonWidth + SystemManager.FlexParameters.TaskButtonGap, 0.0);
                        if (bRemovePos) {
                            m_lsPositionsAvailable.Remove(TaskButtonPositionInsideSet.TOPRIGHT);
                        }
                    } else if (m_lsPositionsAvailable.Contains(TaskButtonPositionInsideSet.BOTTOMLEFT)) {
                        // The vertical step also uses SmallTaskButtonWidth, so the cell is laid
                        // out as a square grid.
                        ptPos = new Point(0.0, SystemManager.FlexParameters.SmallTaskButtonWidth + SystemManager.FlexParameters.TaskButtonGap);
                        if (bRemovePos) {
                            m_lsPositionsAvailable.Remove(TaskButtonPositionInsideSet.BOTTOMLEFT);
                        }
                    } else if (m_lsPositionsAvailable.Contains(TaskButtonPositionInsideSet.BOTTOMRIGHT)) {
                        ptPos = new Point(SystemManager.FlexParameters.SmallTaskButtonWidth + SystemManager.FlexParameters.TaskButtonGap, SystemManager.FlexParameters.SmallTaskButtonWidth + SystemManager.FlexParameters.TaskButtonGap);
                        if (bRemovePos) {
                            m_lsPositionsAvailable.Remove(TaskButtonPositionInsideSet.BOTTOMRIGHT);
                        }
                    }
                }

                break;
                case TaskButtonType.LARGE: {
                    // After Reset the list holds four distinct quadrants, so a count of four means
                    // the whole cell is free, which is the only case where a large button fits.
                    if (m_lsPositionsAvailable.Count() == 4) {
                        ptPos = new Point(0.0, 0.0);
                        if (bRemovePos) {
                            m_lsPositionsAvailable.Clear();
                        }
                    }
                }
                break;
                // The top row is tried before the bottom row. If each row has only one free
                // quadrant, the button does not fit and the result stays NaN.
                case TaskButtonType.HORIZONTAL_MEDIUM: {

                    //if at least the top row is clear
                    if (m_lsPositionsAvailable.Contains(TaskButtonPositionInsideSet.TOPLEFT) && m_lsPositionsAvailable.Contains(TaskButtonPositionInsideSet.TOPRIGHT)) {
                        ptPos = new Point(0.0, 0.0);
                        if (bRemovePos) {
                            m_lsPositionsAvailable.Remove(TaskButtonPositionInsideSet.TOPLEFT);
                            m_lsPositionsAvailable.Remove(TaskButtonPositionInsideSet.TOPRIGHT);
                        }
                    }
                    //if at least the bottom row is clear
                    else if (m_lsPositionsAvailable.Contains(TaskButtonPositionInsideSet.BOTTOMLEFT) && m_lsPositionsAvailable.Contains(TaskButtonPositionInsideSet.BOTTOMRIGHT)) {
                        // The bottom row starts one step down, for example at (0, 55) with a step
                        // of 55.
                        ptPos = new Point(0.0, SystemManager.FlexParameters.SmallTaskButtonWidth + SystemManager.FlexParameters.TaskButtonGap);
                        if (bRemovePos) {
                            m_lsPositionsAvailable.Remove(TaskButtonPositionInsideSet.BOTTOMLEFT);
                            m_lsPositionsAvailable.Remove(TaskButtonPositionInsideSet.BOTTOMRIGHT);
                        }
                    }
                }
                break;
                // The left column is tried before the right one. Both quadrants of a column must
                // be free, or the result stays NaN.
                case TaskButtonType.VERTICAL_MEDIUM: {
                    //if at least the left column is clear
                    if (m_lsPositionsAvailable.Contains(TaskButtonPositionInsideSet.TOPLEFT) && m_lsPositionsAvailable.Contains(TaskButtonPositionInsideSet.BOTTOMLEFT)) {
                        ptPos = new Point(0.0, 0.0);
                        if (bRemovePos) {
                            m_lsPositionsAvailable.Remove(TaskButtonPositionInsideSet.TOPLEFT);
                            m_lsPositionsAvailable.Remove(TaskButtonPositionInsideSet.BOTTOMLEFT);
                        }
                    }
                    //if at least the right column is clear
                    else if (m_lsPositionsAvailable.Contains(TaskButtonPositionInsideSet.TOPRIGHT) && m_lsPositionsAvailable.Contains(TaskButtonPositionInsideSet.BOTTOMRIGHT)) {
                        // The right column starts one step across, for example at (55, 0) with a
                        // step of 55.
                        ptPos = new Point(SystemManager.FlexParameters.SmallTaskButtonWidth + SystemManager.FlexParameters.TaskButtonGap, 0.0);
                        if (bRemovePos) {
                            m_lsPositionsAvailable.Remove(TaskButtonPositionInsideSet.TOPRIGHT);
                            m_lsPositionsAvailable.Remove(TaskButtonPositionInsideSet.BOTTOMRIGHT);
                        }
                    }
                }
                break;
            }

            return ptPos;
        }
    }
}
