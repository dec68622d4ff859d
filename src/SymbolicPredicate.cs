/*
 * Extends the named Predicate with a list of symbol strings and adds copying, value equality,
 * hashing and text output. Equals checks the name through the base class and then compares the
 * symbols in order through ==, while the hash XORs each symbol's hash onto the name hash.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ixvera.IFace.Chconfigi {
    /// <summary>
    ///  Configuration interface symbolic predicate structure.
    /// </summary>
    public class SymbolicPredicate : Predicate
    {
        /// <summary>
        /// Starts empty instead of null; SymbolicPredicateMarshaller expects it to be non-null when
        /// encoding.
        /// </summary>
        public List<string> IncludedValues { get; set; } = new List<string>();
    
        public SymbolicPredicate()
        {
        }
    
        public SymbolicPredicate(SymbolicPredicate orig) : base(orig)
        {
            // A null source list leaves the copy with its default empty list instead of null.
            if (orig.IncludedValues != null)
            {
                IncludedValues = new List<string>(orig.IncludedValues.Count);
                foreach (string i in orig.IncludedValues) {
                    // Strings are immutable, so copying the references gives an independent list.
                    IncludedValues.Add(i);
                }
            }
        }
    
        /// <summary>
        /// Hashes the symbols themselves, so equal predicates hash alike whatever list holds them.
        /// </summary>
        public override int GetHashCode()
        {
            int result = base.GetHashCode();
            if (IncludedValues != null) {
                foreach (string i in IncludedValues) {
                    // XOR makes order irrelevant and cancels duplicates: ["a", "a"] hashes the
                    // same as an empty list, which leaves just the name hash.
                    result ^= i?.GetHashCode() ?? 0;
                }
            }
            return result;
        }
    
        public override bool Equals(object obj) 
        {
            // The == operator below ignores Name, so base.Equals supplies the name check.
            return (obj is SymbolicPredicate) && base.Equals(obj) && this == (SymbolicPredicate) obj;
        }
        
        public static bool operator ==(SymbolicPredicate lhs, SymbolicPredicate rhs)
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
            result &= (lhs.IncludedValues == null && rhs.IncludedValues == null) || (lhs.IncludedValues != null && rhs.IncludedValues != null);
            if (result && (lhs.IncludedValues != null))
            {
                result &= lhs.IncludedValues.Count == rhs.IncludedValues.Count;
                for (int i = 0; result && i < lhs.IncludedValues.Count; ++i)
                {
                    // Symbols are compared in order by ordinal string equality, so ["a", "b"] and
                    // ["b", "a"] are unequal.
                    result &= lhs.IncludedValues[i] == rhs.IncludedValues[i];
                }
            }
            return result;
        }
        
        public static bool operator !=(SymbolicPredicate lhs, SymbolicPredicate rhs)
        {
            return !(lhs == rhs);
        }
    
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SymbolicPredicate");
            sb.Append(base.ToString());
            // Because the base text is appended directly, the output looks like
            // "SymbolicPredicatePredicate; name=n; included_values=[a, b]".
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
