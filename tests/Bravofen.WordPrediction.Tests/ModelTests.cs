/*
 * Tests the n-gram model's storage, training, queries and backups against the hand-counted corpus
 * of Corpus, so most expected numbers are its counts: 7 unique words, 12 occurrences, 5 stored
 * bigrams and 3 stored trigrams. Unseen counts are checked as the number of words raised to the
 * n-gram size, less the stored n-grams of that size, so they move whenever a word or n-gram is
 * added or removed. xUnit makes a new instance per test, and each instance gets its own temporary
 * folder, which Dispose deletes with everything in it.
 */
namespace Bravofen.WordPrediction.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using Bravofen.WordPrediction.Framework;
    using Bravofen.WordPrediction.NGrams;
    using Bravofen.WordPrediction.Predictors;
    using Xunit;

    public sealed class ModelTests : IDisposable
    {
        private readonly DirectoryInfo _folder = Directory.CreateTempSubdirectory();

        public void Dispose()
        {
            _folder.Delete(true);
        }

        private string Temp(string name)
        {
            return Path.Combine(_folder.FullName, name);
        }

        [Fact]
        public void OpenOrCreate_ReopenedFileKeepsNGramsAndCounts()
        {
            string path = Temp("model.db");
            Corpus.Train(path: path);

            NGramLanguageModel reopened = new NGramLanguageModel(path);
            Assert.Equal(3, Corpus.Frequency(reopened, "cat"));
            Assert.Equal(2, Corpus.Frequency(reopened, "the", "cat"));
            Assert.Equal(1, Corpus.Frequency(reopened, "a", "cat", "sat"));
            Assert.Equal(12, Corpus.Total(reopened));
            // 7 unique words give 7 × 7 = 49 possible bigrams; 5 are stored, so 44 are unseen.
            Assert.Equal(49 - 5, Corpus.UnseenBigrams(reopened));

            NGramLanguageModel memory = new NGramLanguageModel(NGramLanguageModel.InMemoryDictionaryPath);
            Assert.Empty(memory.Unigrams.Get());
            Assert.Equal(0, Corpus.Total(memory));
        }

        [Fact]
        public void PopulateFromText_CountsNGramsPerSentenceInLowerCase()
        {
            NGramLanguageModel model = Corpus.Train();

            Assert.Equal(7, model.Unigrams.Get().Count());
            Assert.Equal(3, Corpus.Frequency(model, "the"));
            Assert.Equal(3, Corpus.Frequency(model, "cat"));
            Assert.Equal(2, Corpus.Frequency(model, "cat", "sat"));
            Assert.Equal(1, Corpus.Frequency(model, "the", "car"));
            // The full stop ends a sentence, so no n-gram spans "sat. The" and sat|the stays at 0.
            Assert.Equal(0, Corpus.Frequency(model, "sat", "the"));
            Assert.Equal(new[] { "a|cat|sat", "the|cat|ran", "the|cat|sat" }, model.Trigrams.Get().Select(x => x.ToString()).OrderBy(x => x));
            Assert.Equal(12, Corpus.Total(model));
        }

        [Fact]
        public void PopulateFromText_SlidesItsWindowWithinEachSentence()
        {
            NGramLanguageModel model = Corpus.Train("a b c d. e f. g g g g");

            // "a b c d" fits two trigrams and "e f" is too short for one. "g g g g" yields g|g|g
            // at two positions and g|g at three. The total is 4 + 2 + 4 = 10 words.
            Assert.Equal(new[] { "a|b|c", "b|c|d", "g|g|g" }, model.Trigrams.Get().Select(x => x.ToString()).OrderBy(x => x));
            Assert.Equal(2, Corpus.Frequency(model, "g", "g", "g"));
            Assert.Equal(3, Corpus.Frequency(model, "g", "g"));
            Assert.Equal(1, Corpus.Frequency(model, "e", "f"));
            Assert.Equal(0, Corpus.Frequency(model, "d", "e"));
            Assert.Equal(10, Corpus.Total(model));
        }

        [Fact]
        public void PopulateFromText_KeepsCaseOrOverwritesWhenAsked()
        {
            NGramLanguageModel model = new NGramLanguageModel(NGramLanguageModel.InMemoryDictionaryPath);
            NGramLanguageModelBuilder builder = Corpus.Builder(model, lowerCase: false);
            builder.PopulateFromText(Corpus.Text);
            // With lower-casing off, "The" and "the" stay separate, so only the capitalised bigram
            // is counted.
            Assert.Equal(2, Corpus.Frequency(model, "The", "cat"));
            Assert.Equal(0, Corpus.Frequency(model, "the", "cat"));

            builder.PopulateFromText(Corpus.Text);
            // A second run adds to the stored counts: 2 + 2 = 4 for The|cat, and 12 + 12 = 24
            // words.
            Assert.Equal(4, Corpus.Frequency(model, "The", "cat"));
            Assert.Equal(24, Corpus.Total(model));

            builder.OverwriteOnPopulate = true;
            builder.PopulateFromText("The dog");
            Assert.Equal(0, Corpus.Frequency(model, "The", "cat"));
            Assert.Equal(1, Corpus.Frequency(model, "The", "dog"));
            // OverwriteOnPopulate discards everything stored before, so only "The dog" remains: 2
            // words, 2 × 2 = 4 possible bigrams with 1 stored, and no trigram.
            Assert.Empty(model.Trigrams.Get());
            Assert.Equal(2, Corpus.Total(model));
            Assert.Equal(4 - 1, Corpus.UnseenBigrams(model));
        }

        [Fact]
        public void PopulateFromText_ReportsProgressUpToOneAndStopsWhenCancelled()
        {
            NGramLanguageModel model = new NGramLanguageModel(NGramLanguageModel.InMemoryDictionaryPath);
            ConcurrentBag<double> reported = new ConcurrentBag<double>();
            Corpus.Builder(model).PopulateFromText(Corpus.Text, new Progress<double>(reported.Add));
            // Progress<T> raises its callback on the thread pool when no synchronization context
            // is captured, so reports arrive asynchronously; hence the thread-safe bag and the
            // wait of up to 5 seconds for the final 1.
            Assert.True(SpinWait.SpinUntil(() => reported.Contains(1), 5000));
            Assert.All(reported, x => Assert.InRange(x, 0, 1));

            NGramLanguageModel cancelled = new NGramLanguageModel(NGramLanguageModel.InMemoryDictionaryPath);
            // A token that is already cancelled stops the run before anything is stored, so the
            // model stays empty.
            Assert.ThrowsAny<OperationCanceledException>(() => Corpus.Builder(cancelled).PopulateFromText(Corpus.Text, null, new CancellationToken(true)));
            Assert.Empty(cancelled.Unigrams.Get());
            Assert.Equal(0, Corpus.Total(cancelled));
        }

        [Fact]
        public void PopulateFromFile_CountsAllFilesReadWithTheFileEncoding()
        {
            File.WriteAllText(Temp("one.txt"), "Café au lait. The cat", Encoding.Latin1);
            File.WriteAllText(Temp("two.txt"), "The cat sat", Encoding.Latin1);
            File.SetAttributes(Temp("two.txt"), FileAttributes.ReadOnly);
            NGramLanguageModel model = new NGramLanguageModel(NGramLanguageModel.InMemoryDictionaryPath);
            NGramLanguageModelBuilder builder = Corpus.Builder(model);
            builder.FileEncoding = Encoding.Latin1;

            // "Café" decodes right only because FileEncoding matches the Latin-1 files, and the
            // read-only file is still read.
            builder.PopulateFromFile(new[] { Temp("one.txt"), Temp("two.txt") });

            Assert.Equal(1, Corpus.Frequency(model, "café", "au", "lait"));
            Assert.Equal(2, Corpus.Frequency(model, "the", "cat"));
            // 3 words from "café au lait", 2 from "the cat" and 3 from "the cat sat" make 8;
            // the|cat is counted once in each file.
            Assert.Equal(8, Corpus.Total(model));
        }

        [Fact]
        public void IncrementOccurrence_CountsTheNGramAndItsTails()
        {
            NGramLanguageModel model = Corpus.Train();
            NGramLanguageModelBuilder builder = Corpus.Builder(model);

            // Incrementing the|cat|sat also increments its tails cat|sat and sat, but not its
            // prefix the|cat, and the total grows by one word: 12 + 1 = 13.
            builder.IncrementOccurrence(new NGram("the", "cat", "sat"));
            Assert.Equal(2, Corpus.Frequency(model, "the", "cat", "sat"));
            Assert.Equal(3, Corpus.Frequency(model, "cat", "sat"));
            Assert.Equal(3, Corpus.Frequency(model, "sat"));
            Assert.Equal(2, Corpus.Frequency(model, "the", "cat"));
            Assert.Equal(13, Corpus.Total(model));

            // a|dog adds the new word dog without counting a again, giving 14 words. V becomes 8,
            // so 64 possible bigrams less 6 stored leaves 58 unseen.
            builder.IncrementOccurrence(new NGram("a", "dog"));
            Assert.Equal(1, Corpus.Frequency(model, "a", "dog"));
            Assert.Equal(1, Corpus.Frequency(model, "dog"));
            Assert.Equal(14, Corpus.Total(model));
            Assert.Equal(64 - 6, Corpus.UnseenBigrams(model));
        }

        [Fact]
        public void Queries_GiveStoredNGramsAndUnseenCounts()
        {
            NGramLanguageModel model = Corpus.Train();

            NGram bigram = model.GetEntity(new NGram("cat", "sat"));
            Assert.True(bigram.Id > 0);
            Assert.Equal(2, model.GetFrequency(bigram));
            Assert.Equal(0, model.GetFrequency(model.GetEntity(new NGram("cat", "dog"))));
            Assert.Equal("cat", model.GetBaseEntity(bigram).ToString());
            // The base of cat|sat is its prefix cat, with frequency 3; for dog|sat the base dog is
            // unseen and gives 0.
            Assert.Equal(3, model.GetBaseEntityFrequency(bigram));
            Assert.Equal(0, model.GetBaseEntityFrequency(new NGram("dog", "sat")));
            // Reducing drops the first word. CreateEntity splits the typed text at spaces, keeps
            // its case and keeps the unfinished last word s.
            Assert.Equal("cat|sat", model.GetReducedCardinalityEntity(new NGram("the", "cat", "sat")).ToString());
            Assert.Equal(3, model.GetCardinality(new NGram("the", "cat", "sat")));
            Assert.Equal(new[] { "The", "cat", "s" }, model.CreateEntity("The cat s").GetNGramParts());

            // Only the prefix of the base n-gram selects entries, so cat|any yields the words seen
            // after cat. A null or an empty filter lets every word through.
            Assert.Equal(new[] { "sat", "ran" }, model.GetEntitiesWithSameBase(new NGram("cat", "any"), null, SortOrder.Descending).Select(x => x.Word));
            Assert.Equal(new[] { "ran", "sat" }, model.GetEntitiesWithSameBase(new NGram("cat", "any"), string.Empty, SortOrder.Ascending).Select(x => x.Word));
            // The filter keeps words that start with it. "Cat" matches nothing because the stored
            // words are lower case and the match respects case.
            Assert.Equal(new[] { "car", "cat" }, model.GetEntitiesWithSameBase(new NGram("the", "any"), "ca", SortOrder.Ascending).Select(x => x.Word));
            Assert.Equal(new[] { "cattle" }, model.GetEntitiesWithSameBase(new NGram("any"), "catt").Select(x => x.Word));
            Assert.Empty(model.GetEntitiesWithSameBase(new NGram("any"), "Cat"));

            // cat|ran, a|cat and the|car each occur once. For trigrams, 7³ = 343 possible less 3
            // stored leaves 340; a, b and c only give the size, since none of them is in the
            // corpus.
            Assert.Equal(3, model.GetNumberOfEntitiesWithSameFrequency(1, new NGram("any", "any")));
            Assert.Equal(343 - 3, model.GetNumberOfEntitiesWithSameFrequency(0, new NGram("a", "b", "c")));
        }

        [Fact]
        public void Repositories_KeepCountsInStepWithEdits()
        {
            NGramLanguageModel model = Corpus.Train();

            NGram dog = new NGram("dog") { FrequencyOfOccurrence = 4 };
            // A new word with frequency 4 raises the total to 12 + 4 = 16 and V to 8, so unseen
            // bigrams become 64 − 5.
            model.Unigrams.Insert(dog);
            Assert.True(dog.Id > 0);
            Assert.Equal(16, Corpus.Total(model));
            Assert.Equal(64 - 5, Corpus.UnseenBigrams(model));

            NGram stored = model.Unigrams.Get(dog.Id);
            Assert.Equal("dog", stored.Word);
            stored.FrequencyOfOccurrence = 1;
            // Updating to 1 lowers the total by the difference: 16 − 3 = 13.
            model.Unigrams.Update(stored);
            Assert.Equal(1, Corpus.Frequency(model, "dog"));
            Assert.Equal(13, Corpus.Total(model));

            // Deleting dog takes its count and the extra word away again, giving 12 words and 49 −
            // 5 unseen bigrams, and Get by its id returns null.
            model.Unigrams.Delete(stored);
            Assert.Null(model.Unigrams.Get(dog.Id));
            Assert.Equal(12, Corpus.Total(model));
            Assert.Equal(49 - 5, Corpus.UnseenBigrams(model));

            model.Bigrams.ClearAll();
            Assert.Empty(model.Bigrams.Get());
            Assert.Equal(49, Corpus.UnseenBigrams(model));
        }

        [Fact]
        public void CreateBackup_WritesAModelWithTheSameNGrams()
        {
            Corpus.Train().CreateBackup(Temp("backup.db"));

            NGramLanguageModel backup = new NGramLanguageModel(Temp("backup.db"));
            Assert.Equal(2, Corpus.Frequency(backup, "the", "cat"));
            Assert.Equal(1, Corpus.Frequency(backup, "the", "cat", "ran"));
            Assert.Equal(12, Corpus.Total(backup));
            Assert.Equal(49 - 5, Corpus.UnseenBigrams(backup));
        }

        [Fact]
        public void RepositoryCreateBackup_CopiesTheDatabaseWithSQLiteBackup()
        {
            // A backup made through one repository opens as a whole model whose unigram counts and
            // total match the trained ones.
            Corpus.Train().Unigrams.CreateBackup(Temp("unigrams.db"));

            NGramLanguageModel backup = new NGramLanguageModel(Temp("unigrams.db"));
            Assert.Equal(7, backup.Unigrams.Get().Count());
            Assert.Equal(3, Corpus.Frequency(backup, "cat"));
            Assert.Equal(12, Corpus.Total(backup));
        }

        [Fact]
        public void NGram_SplitsItsPartsIntoPrefixAndWord()
        {
            // The empty part is dropped, so this is a trigram whose Prefix joins all but the last
            // part with '|'.
            NGram ngram = new NGram("the", string.Empty, "quick", "fox");
            Assert.Equal("the|quick", ngram.Prefix);
            Assert.Equal("fox", ngram.Word);
            Assert.Equal(new[] { "the", "quick", "fox" }, ngram.GetNGramParts());
            Assert.Equal("quick|fox", NGram.TrimPrefix(ngram, 1).ToString());
            // Trimming all 3 parts leaves an empty n-gram; trimming 4 is out of range.
            Assert.Equal(0, NGram.TrimPrefix(ngram, 3).GetCardinality());
            Assert.Throws<ArgumentOutOfRangeException>(() => NGram.TrimPrefix(ngram, 4));
            // Parsing drops the empty part between the two separators, while a single part that
            // contains the separator is refused.
            Assert.Equal(new[] { "a", "b" }, new NGram("a||b", '|').GetNGramParts());
            Assert.Throws<ArgumentException>(() => new NGram("a|b"));
        }

        [Fact]
        public void HarmlessMistakes_GiveTheDocumentedErrors()
        {
            File.WriteAllText(Temp("text.db"), "This file is no database, only some text that is long enough to fill a header.");
            Assert.Throws<ArgumentException>(() => new NGramLanguageModel(Temp("text.db")));

            NGramLanguageModel model = Corpus.Train();
            NGramLanguageModelBuilder builder = Corpus.Builder(model);
            Assert.Throws<ArgumentException>(() => builder.PopulateFromText(" \r\n\t "));
            Assert.Throws<ArgumentException>(() => builder.PopulateFromFile(new string[0]));
            Assert.Throws<FileNotFoundException>(() => builder.PopulateFromFile(new[] { Temp("missing.txt") }));
            // Four words exceed the trigram size for lookups and queries alike. An empty n-gram
            // cannot be reduced, and a bigram does not fit the unigram repository.
            Assert.Throws<ArgumentException>(() => model.GetEntity(new NGram("a", "b", "c", "d")));
            Assert.Throws<ArgumentException>(() => model.GetEntitiesWithSameBase(new NGram("a", "b", "c", "d")));
            Assert.Throws<ArgumentException>(() => model.GetReducedCardinalityEntity(new NGram()));
            Assert.Throws<ArgumentException>(() => model.Unigrams.Insert(new NGram("a", "b")));
            // None of the refused calls changed the stored counts.
            Assert.Equal(12, Corpus.Total(model));

            // Backing up onto text.db, which exists but is not a database, fails with IOException
            // for the model and for a single repository alike; a missing folder is not created.
            Assert.Throws<IOException>(() => model.CreateBackup(Temp("text.db")));
            Assert.Throws<IOException>(() => model.Unigrams.CreateBackup(Temp("text.db")));
            Assert.Throws<DirectoryNotFoundException>(() => model.Unigrams.CreateBackup(Temp("missing/unigrams.db")));

            // Good-Turing refuses a frequency that no stored bigram has.
            Assert.Throws<ArgumentException>(() => new KatzBackoffProbabilityModel(model).GetDiscountedFrequency(new NGram("the", "cat") { FrequencyOfOccurrence = 4 }));
        }
    }
}
