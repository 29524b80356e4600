/*
 * Orders strings case-insensitively by lowercasing both, treating null as empty, under
 * current-culture comparison.
 */
using System;
using System.Collections.Generic;

namespace ProMISe
{
    public class LowerStringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return string.Compare((x??string.Empty).ToLower(), (y??string.Empty).ToLower());
        }
    }
}
