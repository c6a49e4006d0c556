namespace Bravofen.WordPrediction.NGrams {
	using SQLite.Net.Attributes;
	using Bravofen.WordPrediction.Framework;
	
	/// <summary>
	/// An object of this class stores the counts that are necessary for 
	/// statistical evaluation of the <see cref="NGramLanguageModel"/>.
	/// </summary>
	internal class NGramCounts : IEntity {

		/// <summary>
		/// One row per cardinality; readers call Single() on it, so duplicate rows for a
		/// cardinality make those calls throw.
		/// </summary>
		[PrimaryKey, AutoIncrement, NotNull]
		public int Id { get; set; }

		[Indexed]
		public int Cardinality {  get; set; }

		/// <summary>
		/// Number of distinct rows in the n-gram table of this cardinality.
		/// </summary>
		public long UniqueNGramsCount { get; set; }

		/// <summary>
		/// Sum of frequencies; it is only recalculated for unigrams and stays zero for higher
		/// cardinalities.
		/// </summary>
		public long AccumulatedNGramsCount { get; set; }

		public NGramCounts() { /* Needed for deserialization. */ }

		public NGramCounts(int cardinality, long uniqueNGramsCount, long accumulatedNGramsCount) {
			this.Cardinality = cardinality;
			this.UniqueNGramsCount = uniqueNGramsCount;
			this.AccumulatedNGramsCount = accumulatedNGramsCount;
		}
	}
}
