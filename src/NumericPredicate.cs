/*
 * Extends the named Predicate with a list of numeric ranges and adds copying, value equality,
 * hashing and a text form. Equals checks the name through the base class and then compares the
 * ranges in order, while the hash XORs each range's hash onto the name hash.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ixvera.IFace.Chconfigi {
    /// <summary>
    ///  Configuration interface numeric predicate structure.
    /// </summary>
    public class NumericPredicate : Predicate
    {
        /// <summary>
        /// Starts as an empty list, not null. NumericPredicateMarshaller expects it to be non-null
        /// when encoding.
        /// </summary>
        public List<Range> IncludedValues { get; set; } = new List<Range>();
    
        public NumericPredicate()
        {
        }
    
        public NumericPredicate(NumericPredicate orig) : base(orig)
        {
            // If the source list is null, the copy keeps its own empty default list instead of
            // becoming null.
            if (orig.IncludedValues != null)
            {
                IncludedValues = new List<Range>(orig.IncludedValues.Count);
                foreach (Range i in orig.IncludedValues) {
                    // Each range is rebuilt through its copy constructor instead of being shared
                    // by reference.
                    IncludedValues.Add(new Range(i));
                }
            }
        }
    
        /// <summary>
        /// Hashes the ranges themselves, so equal predicates hash alike whatever list holds them.
        /// </summary>
        public override int GetHashCode()
        {
            int result = base.GetHashCode();
            if (IncludedValues != null) {
                foreach (Range i in IncludedValues) {
                    // Because of XOR, pairs cancel out: a list that holds the same range twice
                    // hashes the same as an empty list, and the order of the ranges never changes
                    // the result.
                    result ^= i?.GetHashCode() ?? 0;
                }
            }
            return result;
        }
    
        public override bool Equals(object obj) 
        {
            // The name is compared by base.Equals, because the == operator below looks only at the
            // range lists.
            return (obj is NumericPredicate) && base.Equals(obj) && this == (NumericPredicate) obj;
        }
        
        public static bool operator ==(NumericPredicate lhs, NumericPredicate rhs)
        {
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }
    
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
            {
                return false;
            }
            bool result = true;
            // The lists must be both null or both present; if one is null and the other is not,
            // the predicates are unequal.
            result &= (lhs.IncludedValues == null && rhs.IncludedValues == null) || (lhs.IncludedValues != null && rhs.IncludedValues != null);
            if (result && (lhs.IncludedValues != null))
            {
                result &= lhs.IncludedValues.Count == rhs.IncludedValues.Count;
                for (int i = 0; result && i < lhs.IncludedValues.Count; ++i)
                {
                    // Ranges are compared pairwise in order, so [r1, r2] and [r2, r1] are unequal
                    // even though they hash alike.
                    result &= lhs.IncludedValues[i] == rhs.IncludedValues[i];
                }
            }
            return result;
        }
        
        public static bool operator !=(NumericPredicate lhs, NumericPredicate rhs)
        {
            return !(lhs == rhs);
        }
    
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("NumericPredicate");
            sb.Append(base.ToString());
            if (IncludedValues != null)
            {
                sb.Append("; included_values=");
                sb.Append("[" + string.Join(", ", IncludedValues) + "]");
            }
            else
            {
                sb.Append("; included_values='none'");
            }
            return sb.ToString();
        }
    }
}
