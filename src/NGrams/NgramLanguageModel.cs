namespace Bravofen.WordPrediction.NGrams {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Bravofen.WordPrediction.Framework;
	using Bravofen.WordPrediction.DataSource;
	using SQLite.Net;
	using System.Linq.Expressions;
	using System.Numerics;
	using System.IO;

	/// <summary>
	/// This class is a wrapper class that provides methods for populating 
	/// and accessing an n-gram language model.
	/// </summary>
	/// <remarks>
	/// <para>
	/// A language model stores multiple n-grams of different cardinalities 
	/// (see <see cref="NGram"/>) seperately. <see cref="NGramLanguageModel"/> 
	/// uses an <see cref="IRepository{NGram}"/> that allows getting, setting and 
	/// updating n-grams, for each relevant cardinality. Access to those 
	/// repositories is also provided by this class.
	/// </para>
	/// <para>
	/// The repositories' type is <see cref="NGram"/>.
	/// </para>
	/// <para>
	/// If <see cref="TrainingMode"/> is <c>true</c> modifications of the
	/// underlying repositories do not update the stored counts; these are
	/// recalculated when training mode is left.
	/// </para>
	/// </remarks>
	public class NGramLanguageModel : ILanguageModel<NGram> {

		/// <summary>
		/// SQLite's special path that keeps the database in memory rather than in a file.
		/// </summary>
		public const string InMemoryDictionaryPath = ":memory:";

		private string _dictionaryPath;
		private IDictionary<int, IRepository<NGram>> _ngramRepositories;
		private IRepository<NGramCounts> _ngramCounts;
		private bool _trainingMode;

		public string DictionaryPath {
			get { return _dictionaryPath; }
		}

		public IDictionary<int, IRepository<NGram>> NGramRepositories {
			get { return _ngramRepositories; }
		}

		public int MaxCardinality {
			// Keys are fixed to 1, 2 and 3 in the constructor, so this is always 3.
			get { return _ngramRepositories.Keys.Max(); }
		} 

		public IRepository<NGram> Unigrams {
			get { return this._ngramRepositories[1]; }
		}

		public IRepository<NGram> Bigrams {
			get { return this._ngramRepositories[2]; }
		}

		public IRepository<NGram> Trigrams {
			get { return this._ngramRepositories[3]; }
		}

		/// <summary>
		/// If <c>TrainingMode</c> is <c>true</c>, modifications of the
		/// underlying repositories do not update the stored counts.
		/// </summary>
		/// <remarks>
		/// <para>
		/// When leaving training mode, the counts are
		/// reevaluated. This is done via 
		/// <see cref="RecalculateCounts"/>
		/// </para>
		/// </remarks>
		/// <value><c>true</c> if training mode is active; otherwise, <c>false</c>.</value>
		internal bool TrainingMode {
			get { return _trainingMode; }
			// Leaving training mode rebuilds counts from the tables, because counts are not
			// updated while the mode is on.
			set {
				if (_trainingMode && !value)
					RecalculateCounts();
				_trainingMode = value;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NGramLanguageModel"/>
		/// class, and opens the dictionary in 
		/// <paramref name="dictionaryPath"/> or creates a new one if no in 
		/// exists at <paramref name="dictionaryPath"/>.
		/// </summary>
		/// <param name="dictionaryPath">
		/// The file path to the dictionary database file.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <c>dictionaryPath</c> is null.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// <c>dictionaryPath</c> is pointing to an existing file that is not a
		/// valid dictionary database.
		/// </exception>
		public NGramLanguageModel(string dictionaryPath) {
			if (dictionaryPath == null) {
				throw new ArgumentNullException("dictionaryPath");
			}
			this._dictionaryPath = dictionaryPath;
			this._ngramRepositories = new Dictionary<int, IRepository<NGram>>();
			try {
				// All repositories share one database file; each subtype maps to its own table,
				// and the lambda converts n-grams into that subtype, rejecting wrong
				// cardinalities.
				this._ngramRepositories[1] = new Repository<NGram>(
					new DataSourceEntityAdapter<NGram, Unigram>(new SQLiteDatabase<Unigram>(_dictionaryPath), (x => new Unigram(x)))
				);
				this._ngramRepositories[2] = new Repository<NGram>(
					new DataSourceEntityAdapter<NGram, Bigram>(new SQLiteDatabase<Bigram>(_dictionaryPath), (x => new Bigram(x)))
				);
				this._ngramRepositories[3] = new Repository<NGram>(
					new DataSourceEntityAdapter<NGram, Trigram>(new SQLiteDatabase<Trigram>(_dictionaryPath), (x => new Trigram(x)))
				);
				this._ngramCounts = new Repository<NGramCounts>(new SQLiteDatabase<NGramCounts>(_dictionaryPath));

				// Populate the NGramCounts database initially!
				if (_ngramCounts.Get(null).Count() == 0) {
					RecalculateCounts();
				}
			}
			catch (SQLiteException sqle) {
				// SQLite failures on open are reported as an argument error about the path.
				throw new ArgumentException(string.Format("The language model cannot be opened or created in '{0}'. {1}", _dictionaryPath, sqle.Message), sqle);
			}
			// Handlers are attached only after counts exist, so UpdateCounts always finds a row to
			// adjust.
			Unigrams.RepositoryModified += Unigrams_RepositoryModified;
			Bigrams.RepositoryModified += Bigrams_RepositoryModified;
			Trigrams.RepositoryModified += Trigrams_RepositoryModified;
		}

		/// <summary>
		/// Create a backup of the current model in a new file located at 
		/// <paramref name="path"/>.
		/// </summary>
		/// <param name="path"></param>
		public void CreateBackup(string path) {
			FileInfo existingFile = new FileInfo(path);
			// Refuses to overwrite, because opening an existing file would merge into its data.
			if (existingFile.Exists)
				throw new IOException("The destination file already exists.");

			// To work in training mode, we populate a different model
			// irreversibly
			NGramLanguageModel destination = new NGramLanguageModel(path);
			// Training mode skips per-insert count updates; the counts are rebuilt once when it is
			// turned off.
			destination.TrainingMode = true;
			try {
				foreach (int cardinality in _ngramRepositories.Keys) {
					destination.NGramRepositories[cardinality].Insert(_ngramRepositories[cardinality].Get(null).ToArray());
				}
			}
			finally {
				// Make sure to withdraw file system access
				destination.TrainingMode = false;
				destination = null;
			}

			// Forces release of the destination's connections so the backup file is no longer held
			// open.
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}


		/// <summary>
		/// Creates a new n-gram object.
		/// </summary>
		/// <param name="context">
		/// The context of the n-gram. This can also be a sequence of sentences; 
		/// it is recommended though that only one sentence is passed.
		/// </param>
		/// <returns>
		/// An object of concrete runtime type <see cref="NGram"/>. 
		/// </returns>
		/// <remarks>
		/// The method does ignore parts or the complete <paramref name="context"/>
		/// based on the following criteria:
		/// <list type="bullet">
		///  <item>
		///   <description>digits</description>
		///  </item>
		/// </list>
		/// </remarks>
		public NGram CreateEntity(string context) {
			// Digits, apostrophes and hyphens split words, punctuation marks sentence ends; tokens
			// come back reversed and are flipped so the newest word is last.
			string[] tokens = Tokenizer.ReverseTokenize(context, PredictionContext.DefaultWordSeparators.ToCharArray(), PredictionContext.DefaultSentenceSeparators.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Reverse().ToArray();

			return new NGram(tokens);
		}

		/// <summary>
		/// Gets the number of occurrences of the specified 
		/// <see cref="NGram"/>
		/// </summary>
		/// <param name="ngram">
		/// An object of type <see cref="NGram"/>.
		/// </param>
		/// <returns>The object's number of occurrences.</returns>
		/// <exception cref="ArgumentNullException">
		/// <c>ngram</c> is null.
		/// </exception>
		public long GetFrequency(NGram ngram) {
			if (ngram == null) {
				throw new ArgumentNullException("ngram");
			}
			return ngram.FrequencyOfOccurrence;
		}

		/// <summary>
		/// Gets the actual n-gram in the database if contained, or a new 
		/// <see cref="NGram"/> with the parts of <paramref name="referenceNGram"/>
		/// if the specific <see cref="NGram"/> was not found.
		/// </summary>
		/// <param name="referenceNGram">
		/// An object of type <see cref="NGram"/>.
		/// </param>
		/// <returns>The matching <see cref="NGram"/>.</returns>
		/// <exception cref="ArgumentNullException">
		/// <c>referenceNGram</c> is null.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// <c>referenceNGram</c> is of a cardinality for which the language 
		/// model does not contain appropriate data, i.e. of a cardinality larger 
		/// than <see cref="NGramLanguageModel.MaxCardinality"/>.
		/// </exception>
		public NGram GetEntity(NGram referenceNGram) {
			if (referenceNGram == null) {
				throw new ArgumentNullException("referenceNGram");
			}
			try {
				// A missing cardinality key throws KeyNotFoundException, turned into
				// ArgumentException below.
				IList<NGram> ngrams = _ngramRepositories[referenceNGram.GetCardinality()].Get(
					x => x.Prefix == referenceNGram.Prefix
						 && x.Word == referenceNGram.Word).ToList();
				if (ngrams.Count > 1) {
					throw new InvalidOperationException("The language model contains more than one entry with the same string representation. This indicates an inconsistency in the language model.");
				} else if (ngrams.Count == 0) {
					// An unseen n-gram is returned as a fresh object with frequency zero and no
					// Id, not stored.
					return new NGram(referenceNGram.GetNGramParts());
				} else {
					return ngrams[0];
				}
			}
			catch (KeyNotFoundException) {
				throw new ArgumentException("The language model does not contain n-grams of the given cardinality.", "referenceNGram");
			}
		}

		/// <summary>
		/// Gets the <see cref="NGram"/> of the specified <see cref="NGram"/>'s
		/// base cardinality.
		/// Note that the <see cref="NGram"/> with a cardinality reduced by one
		/// always is the <c>Prefix</c>. That is the reason why this method is
		/// called "Base".
		/// </summary>
		/// <param name="ngram">
		/// An object of type <see cref="NGram"/>s.
		/// </param>
		/// <returns>The base <see cref="NGram"/>.</returns>
		/// <exception cref="ArgumentNullException">
		/// <c>ngram</c> is null.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// <c>referenceNGram</c> is of a cardinality for which the language 
		/// model does not contain appropriate data, i.e. of a cardinality larger 
		/// than <see cref="NGramLanguageModel.MaxCardinality"/>.
		/// </exception>
		public NGram GetBaseEntity(NGram ngram) {
			if (ngram == null) {
				throw new ArgumentNullException("ngram");
			}

			// The prefix becomes the base: "the|quick" with Word "fox" gives the bigram "the
			// quick". A unigram's empty prefix gives cardinality zero, which GetEntity rejects.
			NGram baseEntity = new NGram(ngram.Prefix, NGram.Separator);
			return GetEntity(baseEntity);
		}

		/// <summary>
		/// Gets the object's number of occurrences of the specified 
		/// <see cref="NGram"/>'s base cardinality based on the current
		/// context, i.e. it's a call to <see cref="GetFrequency(NGram)"/> on 
		/// the result of <see cref="GetBaseEntity(NGram)"/>.
		/// </summary>
		/// <remarks>When passing a <see cref="NGram"/> of cardinality one 
		/// the value is the total number of word occurrences known by the
		/// language model.
		/// </remarks>
		/// <exception cref="ArgumentNullException">
		/// <c>ngram</c> is null.
		/// </exception>
		public long GetBaseEntityFrequency(NGram ngram) {
			if (ngram == null) {
				throw new ArgumentNullException("ngram");
			}
			int cardinality = ngram.GetCardinality();

			try {
				if (cardinality == 1) {
					// The unigram base is the total number of word occurrences, e.g. 1000 when the
					// unigram frequencies sum to 1000.
					return _ngramCounts.Get((x => x.Cardinality == 1)).Single().AccumulatedNGramsCount;
				} else {
					NGram baseNgram = GetBaseEntity(ngram);
					return baseNgram.FrequencyOfOccurrence;
				}
			} catch (ArgumentException) {
				// The base cannot be resolved
				return 0;
			}
		}

		/// <summary>
		/// Gets the <see cref="NGram"/>s in the database that have a 
		/// matching prefix and whose word is starting with a specified 
		/// character sequence.
		/// </summary>
		/// <remarks>
		/// This can for example be the return <see cref="NGram"/>s 
		/// for a prefix of <c>"Here"</c> and a filter of <c>"i"</c>.
		/// </remarks>
		/// <param name="referenceNGram">
		/// The n-gram whose prefix is matched.
		/// </param>
		/// <param name="filter">
		/// Specifies the beginning characters of <see cref="NGram.Word"/>. May
		/// be <c>null</c> or an empty string.
		/// </param>
		/// <param name="sortOrder">
		/// A value of the enumeration denoting whether the returned indices
		/// should be ordered or not and if so, how.
		/// </param>
		/// <returns>The list of <see cref="NGram"/> in the database.</returns>
		/// <exception cref="ArgumentNullException">
		/// <c>referenceNGram</c> is <c>null</c>.
		/// </exception>
		public IEnumerable<NGram> GetEntitiesWithSameBase(NGram referenceNGram, string filter = null, SortOrder sortOrder = SortOrder.None) {
			if (referenceNGram == null) {
				throw new ArgumentNullException("referenceEntity");
			}
			int cardinality = referenceNGram.GetCardinality();
			if (!_ngramRepositories.ContainsKey(cardinality)) {
				throw new ArgumentException("The language model does not contain n-grams of the given cardinality.", "referenceNGram");
			}
			// A null filter becomes empty so StartsWith matches every word.
			filter = filter ?? string.Empty;
			return
				_ngramRepositories[cardinality].Get(x =>
					x.Prefix == referenceNGram.Prefix 
					&& x.Word.StartsWith(filter), y => y.FrequencyOfOccurrence, sortOrder);
		}

		/// <summary>
		/// Gets the number of entities in the database with the specified 
		/// <see cref="NGram.FrequencyOfOccurrence"/>.
		/// </summary>
		/// <remarks>When <paramref name="frequency"/> is zero the number of 
		/// unseen n-grams is calculated based on the following equation:
		/// V<sup>n</sup> - k where
		/// n denotes the n-gram cardinality, 
		/// V the number of unique unigrams in the language model, and
		/// k the number of unique n-grams in the language model.
		/// </remarks>
		/// <exception cref="ArgumentNullException">
		/// <c>referenceNGram</c> is null.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// <c>referenceNGram</c> is of a cardinality for which the language 
		/// model does not contain appropriate data, i.e. of a cardinality larger 
		/// than <see cref="NGramLanguageModel.MaxCardinality"/>.
		/// </exception>
		public long GetNumberOfEntitiesWithSameFrequency(long frequency, NGram referenceNGram) {
			if (referenceNGram == null) {
				throw new ArgumentNullException("referenceNGram");
			}
			int cardinality = referenceNGram.GetCardinality();
			if (!_ngramRepositories.ContainsKey(cardinality)) {
				throw new ArgumentException("The language model does not contain n-grams of the given cardinality.", "referenceNGram");
			}
			if (frequency == 0) {
				// Number of possible n-grams that have not been seen
				BigInteger numPossibleNgrams = BigInteger.Pow(_ngramCounts.Get(x => x.Cardinality == 1).Single().UniqueNGramsCount, cardinality);
				BigInteger numUniqueNgramsInCorpus = _ngramCounts.Get(x => x.Cardinality == cardinality).Single().UniqueNGramsCount;
				// The cast to long throws if the difference exceeds long's range.
				return (long)(numPossibleNgrams - numUniqueNgramsInCorpus);
			}
			// Counts over the whole table of this cardinality, not only n-grams sharing the
			// reference's prefix.
			return _ngramRepositories[cardinality].Get(x => x.FrequencyOfOccurrence == frequency).LongCount();
		}

		/// <summary>
		/// Gets the given n-gram's cardinality, i.e. the number of n-gram parts
		/// the n-gram consists of.
		/// </summary>
		/// <example>The 4-gram "the|quick|brown|fox" has cardinality 4.</example>
		/// <param name="ngram">An object of the type <see cref="NGram"/>.</param>
		/// <returns>The specified n-gram's cardinality.</returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="ngram"/> is <c>null</c>.
		/// </exception>
		public int GetCardinality(NGram ngram) {
			if (ngram == null) {
				throw new ArgumentNullException("ngram");
			}
			return ngram.GetCardinality();
		}

		/// <summary>
		/// Returns an <see cref="NGram"/> that has the same 
		/// <see cref="NGram.Word"/> string as the given 
		/// <see cref="NGram"/> but a cardinality of one less.
		/// </summary>
		/// <param name="ngram">An object of the type <see cref="NGram"/>.</param>
		/// <returns>
		/// An object of the type <see cref="NGram"/>, which has the same
		/// <see cref="NGram.Word"/> string as the given <see cref="NGram"/>.
		/// </returns>
		/// <exception cref="ArgumentException">
		/// <paramref name="ngram"/> is a unigram.
		/// </exception>
		public NGram GetReducedCardinalityEntity(NGram ngram) {
			if (ngram == null) {
				throw new ArgumentNullException("ngram");
			}
			try {
				// Dropping the first word keeps Word: "the|quick|fox" becomes "quick|fox". An
				// empty n-gram makes TrimPrefix reject an offset of 1.
				NGram trimmedPrefix = NGram.TrimPrefix(ngram, 1);
				return GetEntity(trimmedPrefix);
			}
			catch (ArgumentOutOfRangeException) {
				// The n-gram has no words that could be trimmed.
				throw new ArgumentException("Cardinality cannot be reduced for the specified n-gram.");
			}
		}

		/// <summary>
		/// Adjust all cached indicies to reflect a change in the underlying
		/// repositories.
		/// </summary>
		/// <param name="cardinality">
		/// The cardinality of the repository which data modification related.
		/// </param>
		/// <param name="modificationType">
		/// The type of the data modification.
		/// </param>
		/// <param name="modifiedEntities">
		/// The <see cref="NGram"/>s involved in the modification.
		/// Note that it's not necessarily including the <see cref="NGram"/>
		/// contained or added to the database, but just those 
		/// sepcified by the repositories user.
		/// </param>
		private void UpdateCounts(int cardinality, RepositoryModification modificationType, IEnumerable<NGram> modifiedEntities) {
			// In training mode counts are left stale and rebuilt on leaving the mode.
			if (!_trainingMode) {
				// Get count for the respective cardinality
				NGramCounts counts = _ngramCounts.Get(x => x.Cardinality == cardinality).Single();

				// Adjust the counts
				switch(modificationType) {
					case RepositoryModification.Insertion:
						// Counts every supplied entity as new; these are the entities passed by
						// the caller, not those actually stored.
						counts.UniqueNGramsCount += modifiedEntities.LongCount();
						counts.AccumulatedNGramsCount += modifiedEntities.Sum(x => x.FrequencyOfOccurrence);
						break;
					case RepositoryModification.Deletion:
						counts.UniqueNGramsCount -= modifiedEntities.LongCount();
						counts.AccumulatedNGramsCount -= modifiedEntities.Sum(x => x.FrequencyOfOccurrence);
						break;
					case RepositoryModification.Update:
						// Updates change only frequencies, so the unique count is unchanged; only
						// the unigram total is kept, by summing the whole table.
						if (cardinality == 1) {
							counts.AccumulatedNGramsCount = _ngramRepositories[cardinality].Get(null).Sum(x => x.FrequencyOfOccurrence);
						}
						break;
					case RepositoryModification.Clear:
						counts.UniqueNGramsCount = 0;
						counts.AccumulatedNGramsCount = 0;
						break;
				}

				// Store
				_ngramCounts.Update(counts);
			}
		}

		private void RecalculateCounts() {
			// Removes existing rows first so each cardinality ends up with exactly one row.
			_ngramCounts.ClearAll();
			foreach (int cardinality in this._ngramRepositories.Keys) {
				NGramCounts counts = new NGramCounts();
				counts.Cardinality = cardinality;
				counts.UniqueNGramsCount = _ngramRepositories[cardinality].Get(null).LongCount();
				if (cardinality == 1) {
					counts.AccumulatedNGramsCount = _ngramRepositories[cardinality].Get(null).Sum(x => x.FrequencyOfOccurrence);
				}
				_ngramCounts.Insert(counts);
			}
		}

		/// <summary>
		/// Each handler passes a fixed cardinality that matches the key its repository was
		/// registered under.
		/// </summary>
		private void Unigrams_RepositoryModified(object sender, RepositoryModifiedEventArgs<NGram> e) {
			UpdateCounts(1, e.ModificationType, e.ModifiedEntities);
		}

		private void Bigrams_RepositoryModified(object sender, RepositoryModifiedEventArgs<NGram> e) {
			UpdateCounts(2, e.ModificationType, e.ModifiedEntities);
		}

		private void Trigrams_RepositoryModified(object sender, RepositoryModifiedEventArgs<NGram> e) {
			UpdateCounts(3, e.ModificationType, e.ModifiedEntities);
		}

	}
}
