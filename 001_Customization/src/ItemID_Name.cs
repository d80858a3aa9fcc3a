/*
 * Holds a numeric ID and a name together in two public fields, both filled by its constructor.
 */
using System.Security.Cryptography;
using TallaTor;
using Customization.Models;
using Customization.Models.General;

namespace Customization
{
    // helper class
    internal class ItemID_Name
    {
        public long m_ID; public string m_csName;
        public ItemID_Name(long nID, string csName) { m_ID = nID; m_csName = csName; }
    }
}
