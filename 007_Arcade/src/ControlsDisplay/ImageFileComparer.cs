using System;
using System.Collections.Generic;

namespace Arcade.ControlsDisplay
{
    /// <summary>
    /// Treats two file names as equal when the text from their last dash onward matches, e.g.
    /// "a-xbox.png" and "b-xbox.png".
    /// </summary>
    public class ImageFileComparer : IEqualityComparer<string>
    {
        public bool Equals(string a, string b)
        {
            // Throws when there is no dash, since LastIndexOf gives -1; null input also throws.
            string bComp = a.Substring(a.LastIndexOf("-"));
            string fileOnly = b.Substring(b.LastIndexOf("-"));

            return bComp == fileOnly;
        }

        public int GetHashCode(string display)
        {
            // Hashes the same suffix Equals compares, so equal names hash alike.
            return display.Substring(display.LastIndexOf("-")).GetHashCode();
        }

    }
}
