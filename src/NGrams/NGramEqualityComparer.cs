namespace Bravofen.WordPrediction.NGrams {
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// This class compares <see cref="NGram"/> objects by the value of their 
	/// combined <see cref="NGram.Word"/> and <see cref="NGram.Prefix"/> 
	/// properties.
	/// </summary>
	/// <remarks>The comparison is performed with the specified <see cref="StringComparer"/>.</remarks>
	internal class NGramEqualityComparer : IEqualityComparer<NGram> {
		private StringComparer _comparer;

		public NGramEqualityComparer(StringComparer comparer) {
			this._comparer = comparer;
		}

		/// <summary>
		/// Compares on Prefix and Word only; Id and frequency are ignored.
		/// </summary>
		public bool Equals(NGram x, NGram y) {
			if (object.ReferenceEquals(x, y)) {
				return true;
			}
			if (x == null || y == null) {
				return false;
			}

			return (this._comparer.Equals(x.Prefix, y.Prefix) 
				&& this._comparer.Equals(x.Word, y.Word));
		}

		public int GetHashCode(NGram obj) {
			if (obj == null) {
				return 0;
			}
			// XOR of the two hashes means swapping Prefix and Word values yields the same hash;
			// Equals still tells them apart.
			return this._comparer.GetHashCode(obj.Prefix)
				   ^ this._comparer.GetHashCode(obj.Word);
		}
	}
}
