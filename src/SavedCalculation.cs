/*
 * Holds one saved payoff calculation's inputs, mostly as unparsed text, and formats them into a
 * one-line label for a list.
 */
using System;

namespace WelnoRio
{
    public class SavedCalculation
    {
        public string Borrower { get; set; }
        public string Account { get; set; }
        public string Principal { get; set; }
        public string Rate { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string Adjustments { get; set; }
        public string Basis { get; set; }
        public bool IncludeStart { get; set; }
        public bool IncludeEnd { get; set; }
        public string Notes { get; set; }
        public DateTime SavedAt { get; set; }

        public override string ToString()
        {
            // A null, empty or whitespace Borrower falls back to "Saved Calculation". Principal is
            // text, so "$" goes before it as is: "500" shows as "$500".
            string name = string.IsNullOrWhiteSpace(Borrower) ? "Saved Calculation" : Borrower;
            return name + "   " + StartDate + " to " + EndDate + "   $" + Principal;
        }
    }
}
