/*
 * Wraps an n-gram in the Unigram, Bigram or Trigram subtype that matches its part count. The
 * string-based overloads first build a plain NGram and then go through the same dispatch.
 */
namespace Bravofen.WordPrediction.NGrams {
	using System;
	internal class NGramFactory {
		public static NGram Create(bool throwIfNoSpecializedSubtypeExists, params string[] ngramPart) {
			NGram result = new NGram(ngramPart);
			
			return Create(throwIfNoSpecializedSubtypeExists, result);
		}

		public static NGram Create(bool throwIfNoSpecializedSubtypeExists, string ngram, char separator) {
			NGram result = new NGram(ngram, separator);

			return Create(throwIfNoSpecializedSubtypeExists, result);
		}

		public static NGram Create(bool throwIfNoSpecializedSubtypeExists, NGram ngram) {
			return CreateNGramSubtype(ngram, throwIfNoSpecializedSubtypeExists);
		}

		private static NGram CreateNGramSubtype(NGram ngram, bool throwIfNoSpecializedSubtypeExists) {
			switch (ngram.GetCardinality()) {
				case 1: return new Unigram(ngram);
				case 2: return new Bigram(ngram);
				case 3: return new Trigram(ngram);
				// For other cardinalities, such as 4, the flag decides between an
				// ArgumentException and returning the plain NGram unchanged.
				default:
					if (throwIfNoSpecializedSubtypeExists) throw new ArgumentException("No specialized n-gram subtype exists for the n-gram's cardinality.");
					return ngram;
			}
		}
	}
}
