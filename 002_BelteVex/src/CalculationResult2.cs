/*
 * Holds result values in a string-keyed dictionary of objects that callers fill and read directly,
 * casting each value back themselves.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SeltaDex
{
    public class CalculationResult2
    {
        public Dictionary<String, Object> Values
        {
            get { return results; }
        }

        private readonly Dictionary<String, Object> results = new Dictionary<String, Object>();
    }
}
