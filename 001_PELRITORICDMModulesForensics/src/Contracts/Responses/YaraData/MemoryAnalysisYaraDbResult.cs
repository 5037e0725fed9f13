/*
 * Name and description pair whose equality ignores case under the current culture. Both Equals
 * overloads, the operators and GetHashCode use the same rule, so instances can serve as HashSet or
 * dictionary keys. For example, {Name "Foo", Description "x"} equals {Name "FOO", Description
 * "X"}. Both properties are settable, so changing either one after an instance is added to a hash
 * set changes its hash.
 */
using System;

namespace PELRITOR.ICDM.Modules.Forensics.Contracts.Responses.YaraData
{
    public class MemoryAnalysisYaraDbResult : IEquatable<MemoryAnalysisYaraDbResult>
    {
        public string Name { get; set; }

        public string Description { get; set; }


        public bool Equals(MemoryAnalysisYaraDbResult other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return string.Equals(Name, other.Name, StringComparison.CurrentCultureIgnoreCase) && string.Equals(Description, other.Description, StringComparison.CurrentCultureIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // An exact runtime type check, so a derived-type instance never equals a base instance
            // through this overload.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((MemoryAnalysisYaraDbResult)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null field hashes as 0. The name hash is multiplied by 397 before the XOR, so
                // swapping Name and Description usually changes the result, and unchecked lets the
                // multiplication wrap on overflow.
                return ((Name != null ? StringComparer.CurrentCultureIgnoreCase.GetHashCode(Name) : 0)*397) ^ (Description != null ? StringComparer.CurrentCultureIgnoreCase.GetHashCode(Description) : 0);
            }
        }

        public static bool operator ==(MemoryAnalysisYaraDbResult left, MemoryAnalysisYaraDbResult right)
        {
            // Static object.Equals handles a null on either side before calling the virtual
            // Equals, so two nulls compare equal and a null never reaches the overloads above.
            return Equals(left, right);
        }

        public static bool operator !=(MemoryAnalysisYaraDbResult left, MemoryAnalysisYaraDbResult right)
        {
            return !Equals(left, right);
        }
    }
}
