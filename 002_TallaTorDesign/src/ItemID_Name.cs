/*
 * Holds an item type ID together with its name as two public fields, both assigned by the
 * constructor and writable afterwards.
 */
using System.Windows;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Model;
using TallaTor.SystemManager;
using Microsoft.Windows.Design.Metadata;
using System.Windows.Controls;
using Microsoft.Windows.Design.Services;
using System.Windows.Media.Effects;

namespace TallaTor.Design
{
    public class ItemID_Name 
    {
        public ITEM_TYPE_ID m_ID;
        public string m_csName;

        public ItemID_Name(ITEM_TYPE_ID nID, string csName)
        { 
            m_ID = nID; 
            m_csName = csName;
        }
    }
}
