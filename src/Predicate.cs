/*
 * Defines the base predicate, identified only by a name, with copying, value equality, hashing and
 * text output that the symbolic and numeric predicates build on.
 */
using System;
using System.Text;

namespace Ixvera.IFace.Chconfigi {
    /// <summary>
    ///  Configuration interface predicate structure.
    /// </summary>
    public class Predicate
    {
        /// <summary>
        /// Defaults to an empty string instead of null, though null can still be assigned.
        /// </summary>
        public string Name { get; set; } = "";
    
        public Predicate()
        {
        }
    
        public Predicate(Predicate orig)
        {
            Name = orig.Name;
        }
    
        public override int GetHashCode()
        {
            // A null name hashes to 0; otherwise the result is just the string's hash.
            int result = 0;
            if (Name != null) {
                result ^= Name.GetHashCode();
            }
            return result;
        }
    
        public override bool Equals(object obj) 
        {
            return (obj is Predicate) && this == (Predicate) obj;
        }
        
        public static bool operator ==(Predicate lhs, Predicate rhs)
        {
            bool result = true;
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }
    
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
            {
                return false;
            }
            // String == compares contents ordinally, so names that differ only in case are
            // unequal.
            result &= lhs.Name == rhs.Name;
            return result;
        }
        
        public static bool operator !=(Predicate lhs, Predicate rhs)
        {
            return !(lhs == rhs);
        }
    
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Predicate");
            if (Name != null)
            {
                sb.Append("; name=");
                sb.Append(Name);
            }
            else
            {
                // A null name prints as 'none', while an empty name prints nothing after 'name='.
                sb.Append("; name='none'");
            }
            return sb.ToString();
        }
    }
}
