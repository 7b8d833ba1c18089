/*
 * Stores documents in a SQLite file with one Documents table, keeping keywords as comma-separated
 * text and chunks and embeddings as JSON text. A document is written with its chunk embeddings
 * through a title-keyed upsert, and read back as chunk/embedding pairs, plain chunks, or
 * title/summary lists. Each static method opens and closes its own connection. CreateDatabase and
 * AddOrReplaceDocument take a directory and a name and append ".db". The reading and deleting
 * methods instead take the full file path and expect the Documents table to exist already.
 */
using System.IO;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Text.Json;
using System.Linq;
using System.Data;
using AI.OpenAI;

namespace ai_assistants.GPTDocuments
{
    public class GPTDatabase
    {
        private readonly string _connectionString;
        /// <summary>
        /// The connection string is built from dbPath and dbName plus ".db".
        /// </summary>
        public GPTDatabase(string dbPath, string dbName)
        {
            _connectionString = "Data Source=" + Path.Combine(dbPath, dbName) + ".db";
        }

        /// <summary>
        /// SQLiteConnection.CreateFile replaces any existing file with an empty one, which would
        /// discard stored documents; AddOrReplaceDocument calls this only when the file is missing.
        /// </summary>
        public static void CreateDatabase(string directory, string databaseName)
        {
            string fullPath = Path.Combine(directory, databaseName + ".db");
            SQLiteConnection.CreateFile(fullPath);
            using (var conn = new SQLiteConnection($"Data Source={fullPath};Version=3;")) 
            {
                conn.Open();
                // The UNIQUE constraint on Title is what the ON CONFLICT(Title) clause in
                // AddOrReplaceDocument depends on.
                string createTableQuery = @"
        CREATE TABLE IF NOT EXISTS Documents (
            GPTDocumentId INTEGER PRIMARY KEY,
            Title TEXT NOT NULL UNIQUE,
            Summary TEXT,
            Keywords TEXT,  -- Stored as comma-separated values
            Chunks TEXT,    -- Stored as JSON array of strings
            Embeddings TEXT -- Stored as JSON array of array of floats
        );";
                using (SQLiteCommand createCmd = new SQLiteCommand(createTableQuery, conn))
                {
                    _ = createCmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }

        /// <summary>
        /// The document is keyed by Title: a new title inserts a row, and an existing title
        /// overwrites that row's summary, keywords, chunks and embeddings.
        /// </summary>
        public static void AddOrReplaceDocument(string dbPath, string dbName, GPTDocument document, string apiKey)
        {
            
            string fullPath = Path.Combine(dbPath, dbName + ".db");
            if (File.Exists(fullPath) == false)
            {
                CreateDatabase(dbPath, dbName);
            }
            using (var conn = new SQLiteConnection($"Data Source={fullPath};Version=3;"))
            {
                conn.Open();
                // The embeddings for all chunks are computed by the OpenAI helper before the
                // write, and the returned string is stored unchanged. Readers later parse it as a
                // list of double lists indexed in step with Chunks.
                string embeddings = OpenAIHelper.CalculateDocumentEmbeddings(document.Chunks, apiKey);
                string chunks = JsonSerializer.Serialize(document.Chunks);
                // On a title conflict the existing row keeps its GPTDocumentId, and the other
                // columns are replaced by the new values through the excluded pseudo-row.
                string upsertDocumentQuery = @"
        INSERT INTO Documents (Title, Summary, Keywords, Chunks, Embeddings)
        VALUES (@Title, @Summary, @Keywords, @Chunks, @Embeddings)
        ON CONFLICT(Title) DO UPDATE SET
            Summary = excluded.Summary,
            Keywords = excluded.Keywords,
            Chunks = excluded.Chunks,
            Embeddings = excluded.Embeddings;";
                using (SQLiteCommand cmd = new SQLiteCommand(upsertDocumentQuery, conn))
                {
                    _ = cmd.Parameters.AddWithValue("@Title", document.Title);
                    _ = cmd.Parameters.AddWithValue("@Summary", document.Summary);
                    // Keywords are stored joined by commas, keeping the case they were given in;
                    // for example ["Wall","roof"] becomes "Wall,roof".
                    _ = cmd.Parameters.AddWithValue("@Keywords", string.Join(",", document.Keywords));
                    _ = cmd.Parameters.AddWithValue("@Chunks", chunks);
                    _ = cmd.Parameters.AddWithValue("@Embeddings", embeddings);
                    _ = cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Returns chunk/embedding pairs from documents whose Keywords text contains every
        /// requested keyword. A null or blank keyword string returns every chunk instead.
        /// </summary>
        public static List<(string chunk, List<double> embedding)> GetChunksByKeywords(string dbPath, string keywordCsv)
        {
            if (string.IsNullOrWhiteSpace(keywordCsv))
            {
                return GetAllChunksAndEmbeddings(dbPath);
            }

            List<(string chunk, List<double> embedding)> result = new List<(string chunk, List<double> embedding)>();

            // Entries are split on commas, trimmed and lowercased, and empty entries are dropped;
            // for example " Wall, roof ,," yields ["wall","roof"].
            List<string> keywords = keywordCsv.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)
                                           .Select(k => k.Trim().ToLower()).ToList();
            // Text of commas alone gives no keyword, and like a blank list returns every chunk.
            if (keywords.Count == 0)
            {
                return GetAllChunksAndEmbeddings(dbPath);
            }

            string dbConnection = $"Data Source={dbPath};Version=3;";
            using (var conn = new SQLiteConnection(dbConnection))
            {
                conn.Open();

                // Keywords are bound as named parameters @Keyword0, @Keyword1, and so on, rather
                // than pasted into the SQL text.
                string[] keywordParams = new string[keywords.Count];
                for (int i = 0; i < keywords.Count; i++)
                {
                    keywordParams[i] = $"@Keyword{i}";
                }
                // Each keyword becomes a substring test joined with AND. With two keywords the
                // clause is "Keywords LIKE '%' || @Keyword0 || '%' AND Keywords LIKE '%' ||
                // @Keyword1 || '%'". So "wall" also matches "drywall", and SQLite's LIKE ignores
                // ASCII case, so stored "Wall" still matches.
                string query = @"
SELECT Chunks, Embeddings FROM Documents 
WHERE (" + string.Join(" AND ", keywords.Select((k, i) => "Keywords LIKE '%' || " + keywordParams[i] + " || '%'")) + ");\r\n";
                using (SQLiteCommand cmd = new SQLiteCommand(query, conn))
                {
                    for (int i = 0; i < keywords.Count; i++)
                    {
                        _ = cmd.Parameters.AddWithValue(keywordParams[i], keywords[i]);
                    }

                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string chunksJson = reader["Chunks"].ToString();
                            List<string> chunks = JsonSerializer.Deserialize<List<string>>(chunksJson);
                            string embeddingsJson = reader["Embeddings"].ToString();
                            List<List<double>> embeddings = JsonSerializer.Deserialize<List<List<double>>>(embeddingsJson);
                            // A row is skipped if either JSON column parses to null. Otherwise the
                            // i-th chunk is paired with the i-th embedding, so each row needs at
                            // least as many embeddings as chunks.
                            if (chunks != null && embeddings != null)
                            {
                                for (int i = 0; i < chunks.Count; i++)
                                {
                                    result.Add((chunks[i], embeddings[i]));
                                }
                            }
                        }   
                    }
                }
                conn.Close();
            }

            return result;
        }

        /// <summary>
        /// Reads the same chunk/embedding pairs as the keyword path but with no WHERE clause, so
        /// every document contributes all of its chunks.
        /// </summary>
        private static List<(string chunk, List<double> embedding)> GetAllChunksAndEmbeddings(string dbPath)
        {
            List<(string chunk, List<double> embedding)> result = new List<(string chunk, List<double> embedding)>();

            var dbConnection = $"Data Source={dbPath};Version=3;";
            using (var conn = new SQLiteConnection(dbConnection))
            {
                conn.Open();

                string query = "SELECT Chunks, Embeddings FROM Documents";
                using (SQLiteCommand cmd = new SQLiteCommand(query, conn))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string chunksJson = reader["Chunks"].ToString();
                        List<string> chunks = JsonSerializer.Deserialize<List<string>>(chunksJson);
                        string embeddingsJson = reader["Embeddings"].ToString();
                        List<List<double>> embeddings = JsonSerializer.Deserialize<List<List<double>>>(embeddingsJson);
                        if (chunks != null && embeddings != null)
                        {
                            for (int i = 0; i < chunks.Count; i++)
                            {
                                result.Add((chunks[i], embeddings[i]));
                            }
                        }
                    }
                }

                conn.Close();
            }

            return result;
        }

        /// <summary>
        /// Returns only chunk text from all documents, flattened into one list in row order.
        /// </summary>
        public static List<string> GetAllChunks(string dbPath)
        {
            List<string> result = new List<string>();

            var dbConnection = $"Data Source={dbPath};Version=3;";
            using (var conn = new SQLiteConnection(dbConnection))
            {
                conn.Open();

                string query = "SELECT Chunks FROM Documents";
                using (SQLiteCommand cmd = new SQLiteCommand(query, conn))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A NULL column reads as DBNull, whose ToString gives an empty string, so
                        // such rows are skipped before JSON parsing.
                        string chunksJson = reader["Chunks"]?.ToString();
                        if (string.IsNullOrEmpty(chunksJson))
                            continue;

                        var chunks = JsonSerializer.Deserialize<List<string>>(chunksJson);

                        if (chunks != null)
                            result.AddRange(chunks);
                    }
                }

                conn.Close();
            }

            return result;
        }

        /// <summary>
        /// Matches the title exactly and reports the outcome as a message string rather than
        /// throwing. Zero affected rows means no document had that title.
        /// </summary>
        public static string DeleteDocument(string dbPath, string documentTitle)
        {
            var dbConnection = $"Data Source={dbPath};Version=3;";
            using (var conn = new SQLiteConnection(dbConnection))
            {
                conn.Open();

                using (var cmd = new SQLiteCommand("DELETE FROM Documents WHERE Title = @Title", conn))
                {
                    _ = cmd.Parameters.AddWithValue("@Title", documentTitle);
                    // ExecuteNonQuery returns the number of deleted rows. Because Title is UNIQUE,
                    // this is at most one.
                    int affectedRows = cmd.ExecuteNonQuery();
                    if (affectedRows > 0) return "Document deleted successfully.";
                    return "No document found with the specified title.";
                    
                }
            }
        }

        /// <summary>
        /// Returns two parallel lists in which index i of titles and index i of summaries come from
        /// the same row.
        /// </summary>
        public static (List<string> titles, List<string> summaries) GetTitlesAndSummaries(string dbPath)
        {
            var dbConnection = $"Data Source={dbPath};Version=3;";
            List<string> titles = new List<string>();
            List<string> summaries = new List<string>();

            using (var conn = new SQLiteConnection(dbConnection))
            {
                conn.Open();
                string selectTitlesAndSummariesQuery = "SELECT Title, Summary FROM Documents";

                using (var cmd = new SQLiteCommand(selectTitlesAndSummariesQuery, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        titles.Add(reader["Title"].ToString());
                        // A NULL Summary becomes an empty string, so the two lists always stay the
                        // same length.
                        summaries.Add(reader["Summary"].ToString());
                    }
                }
                conn.Close();
            }

            return (titles, summaries);
        }
    }
}
