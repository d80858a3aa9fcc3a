/*
 * Defines attribute classes that attach command metadata to members: a version number, one or more
 * command IDs, the command event a member handles, and toolbar display settings. Each class stores
 * its constructor argument in a private field and exposes it through a read-only property, so
 * reflection code can read the value after fetching the attribute. The two display attributes read
 * an argument cast from -1 as "not given" and put a default in its place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace TallaTor
{
    /// <summary>
    /// Has no AttributeUsage, so it takes the language defaults: it can go on any target, and a
    /// member can carry it only once.
    /// </summary>
    public class FlexVersion : DescriptionAttribute
    {
        //版本
        private ulong m_nVersion;
        public FlexVersion(ulong nVersion)
        {
            m_nVersion = nVersion;
        }
        public ulong Version
        {
            get
            {
                return m_nVersion;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Method |
                    AttributeTargets.Property |
                    AttributeTargets.Field |
                    AttributeTargets.Event |
                    AttributeTargets.Interface |
                    AttributeTargets.Delegate)]
    public class CommandIDAttribute : DescriptionAttribute
    {
        /// <summary>
        /// Holds every ID passed to either constructor, in argument order, and keeps duplicates.
        /// </summary>
        List<long> m_lsID = new List<long>();
        public CommandIDAttribute(long nID)
        {
            m_lsID.Add(nID);
        }
        /// <summary>
        /// Handles uses such as [CommandID(1, 2, 3)]; a call with a single long goes to the other
        /// constructor instead, and a call with no arguments leaves IDs empty.
        /// </summary>
        public CommandIDAttribute(params long[] lsID)
        {
            foreach (var id in lsID)
            {
                m_lsID.Add(id);
            }
        }
        /// <summary>
        /// Returns the stored list itself, so any change a caller makes to it is seen by every
        /// later reader of this attribute instance.
        /// </summary>
        public List<long> IDs
        {
            get
            {
                return m_lsID;
            }
        }
    }

    /// <summary>
    /// Marks a command method as the handler of one command event; TallaTorUtil.GetCommandMethodInfo
    /// looks for it on events other than Execute and CanExecute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method |
                    AttributeTargets.Property |
                    AttributeTargets.Field |
                    AttributeTargets.Event |
                    AttributeTargets.Interface |
                    AttributeTargets.Delegate)]
    public class CommandEventAttribute : DescriptionAttribute
    {
        COMMAND_EVENT m_nType = COMMAND_EVENT.UNKNOWN;
        public CommandEventAttribute(COMMAND_EVENT nType)
        {
            m_nType = nType;
        }
        public COMMAND_EVENT Type
        {
            get
            {
                return m_nType;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Method |
                    AttributeTargets.Property |
                    AttributeTargets.Field |
                    AttributeTargets.Event |
                    AttributeTargets.Interface |
                    AttributeTargets.Delegate)]
    public class CommandAppearanceAttribute : DescriptionAttribute
    {
        ToolBarItemDisplayStyle m_nAppearance = (ToolBarItemDisplayStyle)(-1);
        public CommandAppearanceAttribute(ToolBarItemDisplayStyle nAppearance)
        {
            // The -1 field initializer is always overwritten here; for example,
            // (ToolBarItemDisplayStyle)(-1) gives Appearance == Text, while any other value is
            // stored unchanged.
            if (nAppearance == (ToolBarItemDisplayStyle)(-1))
                m_nAppearance = ToolBarItemDisplayStyle.Text;
            else
                m_nAppearance = nAppearance;
        }
        public ToolBarItemDisplayStyle Appearance
        {
            get
            {
                return m_nAppearance;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Method |
                    AttributeTargets.Property |
                    AttributeTargets.Field |
                    AttributeTargets.Event |
                    AttributeTargets.Interface |
                    AttributeTargets.Delegate)]
    public class CommandImageAndTextRelationAttribute : DescriptionAttribute
    {
        TextImageRelation m_nRelation = (TextImageRelation)(-1);
        public CommandImageAndTextRelationAttribute(TextImageRelation nRelation)
        {
            // Works the same way as the appearance attribute: an argument of -1 becomes
            // ImageAboveText, and any other value, including one outside the enum's named members,
            // is kept as given.
            if (nRelation == (TextImageRelation)(-1))
                m_nRelation = TextImageRelation.ImageAboveText;
            else
                m_nRelation = nRelation;
        }
        public TextImageRelation Relation
        {
            get
            {
                return m_nRelation;
            }
        }
    }
}
