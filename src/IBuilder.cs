/*
 * Declares a builder contract for numeric and symbolic attributes, symbol availability and
 * predicate-based contradictions tagged with a ContradictionType, plus a parameterless Commit.
 */
using System;
using System.Collections.Generic;

namespace Ixvera.IFace.Chconfigi {
    public interface IBuilder {
        void CreateNumericAttribute(string name, Range values);
        void CreateSymbolicAttribute(string name, List<string> values);
        void SetSymbolAvailability(string name, List<string> values, bool availability);
        void AddContradiction(List<Predicate> predicates, ContradictionType type, string label, string description);
        void Commit();
    }
}
