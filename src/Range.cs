/*
 * Holds an integer interval as two Int32 bounds with value equality. Two ranges are equal when
 * both bounds match, and the hash XORs the bounds so equal ranges hash alike.
 */
using System;
using System.Text;
			

namespace Ixvera.IFace.Chconfigi
{
    public class Range
    {
        public Int32 LowerBound { get; set; }
        public Int32 UpperBound { get; set; }

        public Range() { }

        public Range(Range orig)
        {
            LowerBound = orig.LowerBound;
            UpperBound = orig.UpperBound;
        }

        public override int GetHashCode()
        {
            // Swapped bounds give the same hash; for example, 1,2 and 2,1 both give 3. Equality
            // still tells them apart.
            return 0
                ^ LowerBound.GetHashCode()
                ^ UpperBound.GetHashCode()
                 ;
        }

        public override bool Equals(object obj)
        {
            return obj is Range && this == (Range)obj;
        }

        public static bool operator ==(Range lhs, Range rhs)
        {
            // Casting to object compares references and avoids calling this operator recursively.
            // Two nulls are equal; one null against a non-null is not.
            if ((object) lhs == (object) rhs)
                return true;

            if ((object) lhs == null || (object) rhs == null)
                return false;

            return (lhs.LowerBound == rhs.LowerBound)
                && (lhs.UpperBound == rhs.UpperBound);
        }

        public static bool operator !=(Range lhs, Range rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// For example, bounds 1 and 5 give "Range; lower_bound=1; upper_bound=5".
        /// </summary>
        public override String ToString()
        {
            var ret = new StringBuilder();

            ret.Append("Range");

            ret.Append("; lower_bound=");
            ret.Append(this.LowerBound.ToString());

            ret.Append("; upper_bound=");
            ret.Append(this.UpperBound.ToString());

            return ret.ToString();
        }

    }
}
