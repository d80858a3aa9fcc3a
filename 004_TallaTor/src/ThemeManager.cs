/*
 * Declares an empty string-keyed map of resource dictionaries; the constructor does nothing
 * further.
 */
using System;

using System.Collections.Generic;



using System.Windows;



namespace TallaTor
{
    class ThemeManager
    {

        private Dictionary<String, ResourceDictionary> m_ThemesDictionary = new Dictionary<String, ResourceDictionary>();
        public ThemeManager()
        {

        }

    }
}
