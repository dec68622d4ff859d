/*
 * Checks value rules without any connection: equality and hashing of Range and the predicate
 * kinds, deep copies, and how the list marshallers and the predicate dispatcher treat bad input.
 * The decoding calls pass null for both connection-side arguments.
 */
using System.Collections.Generic;
using System.IO;

using Xunit;

namespace Ixvera.IFace.Chconfigi.Tests
{
    public class RuleTests
    {
        static Range MakeRange(int lower, int upper)
        {
            return new Range { LowerBound = lower, UpperBound = upper };
        }

        /// <summary>
        /// Writes each value as a four-byte int with BinaryWriter, then rewinds so that reads start
        /// at the first value; Ints(7, 42) gives eight bytes.
        /// </summary>
        static BinaryReader Ints(params int[] values)
        {
            var bytes = new MemoryStream();
            var writer = new BinaryWriter(bytes);
            foreach (var value in values)
                writer.Write(value);
            bytes.Position = 0;
            return new BinaryReader(bytes);
        }

        [Fact]
        public void RangesCompareBothBounds()
        {
            // Equality goes by the bounds, not by identity: two separate 1..2 ranges are equal,
            // 1..2 and 2..1 are not, and null works on either side of ==.
            Assert.True(MakeRange(1, 2) == MakeRange(1, 2));
            Assert.True(MakeRange(1, 2).Equals(MakeRange(1, 2)));
            Assert.True(MakeRange(1, 2) != MakeRange(2, 1));
            Assert.False(MakeRange(1, 2) == null);
            Assert.True((Range)null == null);
        }

        [Fact]
        public void PredicatesCompareNameAndValuesInOrder()
        {
            Assert.True(new Predicate { Name = "a" }.Equals(new Predicate { Name = "a" }));
            Assert.False(new Predicate { Name = "a" }.Equals(new Predicate { Name = "b" }));

            var numeric = new NumericPredicate { Name = "n", IncludedValues = new List<Range> { MakeRange(1, 2), MakeRange(3, 4) } };
            Assert.True(numeric.Equals(new NumericPredicate { Name = "n", IncludedValues = new List<Range> { MakeRange(1, 2), MakeRange(3, 4) } }));
            // Order counts: the same two ranges listed the other way round are not equal.
            Assert.False(numeric.Equals(new NumericPredicate { Name = "n", IncludedValues = new List<Range> { MakeRange(3, 4), MakeRange(1, 2) } }));
            Assert.False(numeric.Equals(new NumericPredicate { Name = "m", IncludedValues = numeric.IncludedValues }));
            // A null value list equals only another null list.
            Assert.False(numeric.Equals(new NumericPredicate { Name = "n", IncludedValues = null }));
            Assert.True(new NumericPredicate { IncludedValues = null }.Equals(new NumericPredicate { IncludedValues = null }));
            // The HashSet finds the copy only if its hash code matches the original's, so the hash
            // has to follow the same value rules as Equals.
            Assert.Contains(new NumericPredicate(numeric), new HashSet<NumericPredicate> { numeric });

            var symbolic = new SymbolicPredicate { Name = "s", IncludedValues = new List<string> { "a", "b" } };
            Assert.True(symbolic.Equals(new SymbolicPredicate { Name = "s", IncludedValues = new List<string> { "a", "b" } }));
            Assert.False(symbolic.Equals(new SymbolicPredicate { Name = "s", IncludedValues = new List<string> { "b", "a" } }));
            Assert.False(symbolic.Equals(new SymbolicPredicate { Name = "s", IncludedValues = null }));
            Assert.True(new SymbolicPredicate { IncludedValues = null }.Equals(new SymbolicPredicate { IncludedValues = null }));
            Assert.Contains(new SymbolicPredicate(symbolic), new HashSet<SymbolicPredicate> { symbolic });
        }

        [Fact]
        public void CopyConstructorsCopyDeeply()
        {
            var numeric = new NumericPredicate { Name = "n", IncludedValues = new List<Range> { MakeRange(1, 2) } };
            var numericCopy = new NumericPredicate(numeric);
            // Changing a range in the copy leaves the original's bound at 2, so the copy holds new
            // Range objects, not just a new list.
            numericCopy.IncludedValues[0].UpperBound = 9;
            Assert.Equal(2, numeric.IncludedValues[0].UpperBound);

            var symbolic = new SymbolicPredicate { Name = "s", IncludedValues = new List<string> { "a" } };
            var symbolicCopy = new SymbolicPredicate(symbolic);
            Assert.True(symbolic.Equals(symbolicCopy));
            symbolicCopy.IncludedValues.Add("b");
            Assert.Single(symbolic.IncludedValues);
        }

        [Fact]
        public void ListMarshallersRefuseANegativeCount()
        {
            // A count of -1 at the head is refused with InvalidDataException, and the test expects
            // this check to come before the two null arguments are used.
            Assert.Throws<InvalidDataException>(() => RangeListMarshaller.Decode(Ints(-1), null, null));
            Assert.Throws<InvalidDataException>(() => SymbolListMarshaller.Decode(Ints(-1), null, null));
            Assert.Throws<InvalidDataException>(() => PredicateListMarshaller.Decode(Ints(-1), null, null));
        }

        [Fact]
        public void UnknownPredicateTagGivesNullAndReadsOnlyTheTag()
        {
            // 7 serves as an unknown tag: decoding gives null and reads only that four-byte tag,
            // which leaves 42 as the next int.
            var data = Ints(7, 42);

            Assert.Null(PredicateDispatcher.Decode(data, null, null));
            Assert.Equal(42, data.ReadInt32());
        }
    }
}
