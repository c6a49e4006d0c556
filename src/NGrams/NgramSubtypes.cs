namespace Bravofen.WordPrediction.NGrams {

	/// <summary>
	/// <see cref="Unigram"/> objects denote unigrams. Unigrams are just single 
	/// words without any context and can be used for calculating the most 
	/// frequent words in a text they have not the same use as 
	/// <see cref="Bigram"/> and <see cref="Trigram"/> objects.
	/// </summary>
	internal class Unigram : NGram {

		public Unigram()
			: base() {
		}

		/// <summary>
		/// Copying happens before the check, so an ill-sized n-gram throws after the base fields
		/// are set.
		/// </summary>
		public Unigram(NGram ngram)
			: base(ngram) {
			if (ngram.GetCardinality() != 1) {
				throw new System.ArgumentException("Specified n-gram is not a unigram.");
			}
		}
	}

	/// <summary>
	/// <see cref="Bigram"/> objects denote 2-grams. Bigrams are a special form 
	/// of <see cref="NGram"/>s because the <see cref="NGram.Prefix"/> contains 
	/// one word and no separator character. 
	/// </summary>
	internal class Bigram : NGram {

		public Bigram()
			: base() {
		}

		/// <summary>
		/// The cardinality rule keeps each table limited to n-grams of one size.
		/// </summary>
		public Bigram(NGram ngram)
			: base(ngram) {
			if (ngram.GetCardinality() != 2) {
				throw new System.ArgumentException("Specified n-gram is not a bigram.");
			}
		}
	}

	/// <summary>
	/// <see cref="Trigram"/> objects denote 3-grams. Trigrams are a special form 
	/// of <see cref="NGram"/>s because the <see cref="NGram.Prefix"/> contains 
	/// two words separated by the <see cref="NGram.Separator"/> character.
	/// </summary>
	internal class Trigram : NGram {

		public Trigram()
			: base() {
		}

		/// <summary>
		/// Like the other subtypes, it needs exactly three parts or it throws.
		/// </summary>
		public Trigram(NGram ngram)
			: base(ngram) {
			if (ngram.GetCardinality() != 3) {
				throw new System.ArgumentException("Specified n-gram is not a trigram.");
			}
		}
	}
}
