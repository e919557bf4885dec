/*
 * Reads the app's local SQLite database of categories, measures, measure items, references and
 * static texts, and maps each row to a model object. Text columns are chosen by App.Lang: the
 * plain column for "EN", the "_fr" column otherwise. Each query method builds its SQL as a string,
 * opens a fresh connection, reads the rows and closes the connection in a finally block. Any
 * exception inside the try is swallowed, so the caller gets an empty list, null or false instead.
 * The methods that take a fullPath work on a database file at that path: they check it, cascade
 * deactivation and locking, alter the schema and read its revision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Text;
using System.Threading.Tasks;
using Mono.Data.Sqlite;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using RadiologyMeasurements.Droid.Helpers;
using RadiologyMeasurements.Models;
using Xamarin.Essentials;

namespace RadiologyMeasurements.Service
{
    public class CloudDataStore
    {
        HttpClient client;
        /// <summary>
        /// Returns a new, unopened connection to "xray.sqlite" at the path from FileAccessHelper;
        /// each caller opens it and closes it in its own finally block.
        /// </summary>
        SqliteConnection GetConnection()
        {
			var fileName = "xray.sqlite";
			string docsPath = FileAccessHelper.GetLocalFilePath(fileName);
			var db = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + docsPath);
			return db;
		}

		/// <summary>
		/// Throws before any connection is created when the file is missing; callers call this
		/// outside their try, so that exception reaches their caller.
		/// </summary>
		SqliteConnection GetConnection(string fullPath)
		{
			var exists = System.IO.File.Exists(fullPath);
			if (!exists)
			{
				throw new Exception("File does not exist (devuser)");
			}
			var db = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + fullPath);
			return db;
		}


		/// <summary>
		/// Looks up a row of longtext by label and returns its localized data column; with no
		/// matching row, or on any error, it returns null.
		/// </summary>
		public async Task<string> LoadStaticPage(string key)
		{
			var db = GetConnection();
			try
			{
				db.Open();
				using var command = db.CreateCommand();

				var strCommand = " SELECT * \n";
				strCommand += " FROM longtext \n";
				strCommand += " WHERE label = @key ";

				command.Parameters.Add(new SqliteParameter("@key", key));
				command.CommandText = strCommand;
				var reader = command.ExecuteReader();
				// The return inside the loop means only the first matching row is used.
				while (reader.Read())
				{
					var data = this.GetString(reader, this.GetLocalizedColumnName("data"));
					return data;
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				await db.CloseAsync();
			}

			return null;
		}


		/// <summary>
		/// Uses the join table, whose measure_references column holds the measure id and
		/// reference_measures the reference id, to return every linked reference.
		/// </summary>
		public async Task<List<Reference>> LoadMeasureReferences(long measureId)
		{
			var result = new List<Reference>();

			var db = GetConnection();
			try
			{
				db.Open();
				using var command = db.CreateCommand();

				var strCommand = " SELECT ref.* \n";
				strCommand += " FROM measure_references__reference_measures mrrm \n";
				strCommand += " INNER JOIN reference ref ON ref.id = mrrm.reference_measures \n";
				strCommand += " WHERE measure_references = @measureId ";

				command.Parameters.Add(new SqliteParameter("@measureId", measureId));
				command.CommandText = strCommand;
				var reader = command.ExecuteReader();
				while (reader.Read())
				{
					var item = ReadReference(reader);
					result.Add(item);
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				await db.CloseAsync();
			}

			return result;
		}
        
		/// <summary>
		/// Returns the references linked to any of the given categories, narrowed by the
		/// man/woman/child flags.
		/// </summary>
		public async Task<List<Reference>> LoadReferences(long[] categories, bool man, bool woman, bool child)
		{
			var result = new List<Reference>();

			var db = GetConnection();
			try
			{
				db.Open();
				using var command = db.CreateCommand();

				// The ids are longs, so the joined text holds only numbers; for example {3, 7}
				// becomes "3, 7" inside IN (...).
				var categoriesCatenation = string.Join(", ", categories);

				var strCommand = " SELECT ref.* \n";
				strCommand += " FROM category_references__reference_categories crrc \n";
				strCommand += " INNER JOIN category cat ON cat.id = crrc.category_references \n";
				strCommand += " INNER JOIN reference ref ON ref.id = crrc.reference_categories \n";
				strCommand += " WHERE category_references in (" + categoriesCatenation + ") ";
				strCommand += BuildManWomanChildCriteria(man, woman, child);

				command.CommandText = strCommand;
				var reader = command.ExecuteReader();
				while (reader.Read())
				{
					var item = ReadReference(reader);
					result.Add(item);
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				await db.CloseAsync();
			}

			return result;
		}
		/// <summary>
		/// Each true flag appends its own AND clause, so the flags narrow the result rather than
		/// widen it. For example, man and child with prefixe "measure." give " AND measure.is_man =
		/// 1  AND measure.is_children = 1 "; all false gives an empty string. The prefixe lets a
		/// joined query say which table's columns to test.
		/// </summary>
		private string BuildManWomanChildCriteria(bool man, bool woman, bool child, string prefixe = "")
		{
			var strCommand = "";
			if (man)
				strCommand += " AND " + prefixe + "is_man = 1 ";
			if (woman)
				strCommand += " AND " + prefixe + "is_woman = 1 ";
			if (child)
				strCommand += " AND " + prefixe + "is_children = 1 ";

            
			return strCommand;
		}

		/// <summary>
		/// Removes every occurrence of the backend's "/uploaded/" and "/images/" URL prefixes. For
		/// example, App.BackendUrl + "/images/knee.png" becomes "knee.png"; a value without either
		/// prefix comes back unchanged.
		/// </summary>
		private string SanitizeImageFilename(string image)
		{
			return image.Replace(App.BackendUrl + "/uploaded/", "").Replace(App.BackendUrl + "/images/", "");
		}

		/// <summary>
		/// Lists the pictures of active categories with their md5. DISTINCT is applied before
		/// sanitizing, and rows are not de-duplicated afterwards.
		/// </summary>
		public async Task<List<IImage>> GetCategoryImages()
		{
			var result = new List<IImage>();

			var db = GetConnection();
			try
			{
				db.Open();
				using var command = db.CreateCommand();

				var strCommand = " SELECT distinct picture AS image, md5 FROM category WHERE picture IS NOT NULL AND active=1  ";
                command.CommandText = strCommand;
				var reader = command.ExecuteReader();
				while (reader.Read())
				{
					var image = GetString(reader, "image");
					if (!string.IsNullOrWhiteSpace(image))
					{
						image = SanitizeImageFilename(image);

						var md5 = GetString(reader, "md5");

						result.Add(new Image{Filename = image, MD5 = md5 });
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				await db.CloseAsync();
			}

			return result;
		}
		/// <summary>
		/// Collects every image that the active content references, as cleaned filename plus MD5:
		/// category pictures and both the English and French IMAGE measure items.
		/// </summary>
		public async Task<List<IImage>> GetAllImages()
		{
			var result = new List<IImage>();

			var db = GetConnection();
			try
			{
				db.Open();
				using var command = db.CreateCommand();

				// The outer DISTINCT and the UNION remove duplicate raw rows.
				// AddToListIfNotAlreadyPresent then removes pairs that only match once the URLs
				// are cleaned.
				var strCommand = " SELECT distinct image, MD5 FROM ";
				strCommand += " ( SELECT picture AS image, MD5 FROM category WHERE picture IS NOT NULL AND active=1 ";
				strCommand += " UNION ";
				strCommand += "     SELECT data AS image, measureitem.MD5 FROM measureitem ";
				strCommand += "     INNER JOIN measure ON measure.id=measureitem.measure ";
				strCommand += "     INNER JOIN category ON category.id=measure.category ";
				strCommand += "     WHERE  measureitem.type = 'IMAGE' AND measure.active AND category.active = 1 ";
                strCommand += " UNION ";
                strCommand += "     SELECT data_fr AS image, measureitem.MD5_FR FROM measureitem ";
                strCommand += "     INNER JOIN measure ON measure.id=measureitem.measure ";
                strCommand += "     INNER JOIN category ON category.id=measure.category ";
                strCommand += "     WHERE  measureitem.type = 'IMAGE' AND measure.active AND category.active = 1 ";
                strCommand += " ) ";
				command.CommandText = strCommand;
				var reader = command.ExecuteReader();
				while (reader.Read())
				{
					var image = GetString(reader, "image");
					if (!string.IsNullOrWhiteSpace(image))
					{
						image = SanitizeImageFilename(image);

						// A UNION takes its column names from the first SELECT, so the French
						// branch's MD5_FR values are also read here as "MD5".
						var md5 = GetString(reader, "MD5");

						AddToListIfNotAlreadyPresent(result, image, md5);
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				await db.CloseAsync();
			}

			return result;
		}

		/// <summary>
		/// Skips entries with a blank name or md5 and entries whose cleaned name and md5 are
		/// already in the list. It cleans the name itself, so callers may pass either raw URLs or
		/// cleaned names.
		/// </summary>
		public void AddToListIfNotAlreadyPresent(List<IImage> images, string image, string md5)
		{
			if (string.IsNullOrWhiteSpace(image) || string.IsNullOrWhiteSpace(md5))
				return;

			var imageCleanedUp = SanitizeImageFilename(image);

			// Do not add the image if it is already present in the list
			var alreadyExist = images.Any(x => x.Filename == imageCleanedUp && x.MD5 == md5);
			if (alreadyExist)
				return;

			images.Add(new Image() { Filename = imageCleanedUp, MD5 = md5});
		}

		public CloudDataStore()
       {
            client = new HttpClient();
        }

        /// <summary>
        /// Returns the active category with that id, or null when it is missing, inactive or the
        /// query fails.
        /// </summary>
        public async Task<Category> GetCategory(long categoryId)
        {
            var items = new List<Category>();

			var db = GetConnection();
			try
			{
				db.Open();

				using var command = db.CreateCommand();
				var strCommand = " SELECT * ";
				strCommand += " FROM category ";
                strCommand += " WHERE id = @id AND active=1 ";
				
                command.CommandText = strCommand;

				command.Parameters.Add(new SqliteParameter("@id", categoryId));

				var reader = command.ExecuteReader();
				while (reader.Read())
				{
					var item = ReadCategory(reader);
					items.Add(item);
				}

				db.Close();
			}
			catch (Exception)
			{
			}
			finally
			{
				await db.CloseAsync();
			}

            // id is the key, so at most one row is expected; FirstOrDefault gives null when the
            // list is empty.
            return items.FirstOrDefault();
		}

		/// <summary>
		/// Returns the measures directly under a category, or the root measures when categoryParent
		/// is null. They are ordered by rank and keep only those whose Enable flag is set.
		/// </summary>
		public async Task<IEnumerable<Measure>> GetMeasuresAsync(long? categoryParent, bool man, bool woman, bool child)
		{
			var items = new List<Measure>();

			var db = GetConnection();
			try
			{
				db.Open();

				using var command = db.CreateCommand();
                var strCommand = " SELECT * ";
				strCommand += " FROM measure ";
				strCommand += " WHERE ";
				// SQL "= NULL" never matches, so the root case needs IS NULL instead of a
				// parameter.
				if (categoryParent.HasValue)
				{
					strCommand += " category = @parent ";
					var param = new SqliteParameter("@parent", categoryParent.Value);
					command.Parameters.Add(param);
				}
				else
				{
					strCommand += " category IS NULL ";
				}

				if (man)
					strCommand += " AND is_man = 1 ";
				if (woman)
					strCommand += " AND is_woman = 1 ";
				if (child)
					strCommand += " AND is_children = 1 ";


				strCommand += " ORDER BY rank ";
				command.CommandText = strCommand;

				var reader = command.ExecuteReader();
				while (reader.Read())
				{
					var item = ReadMeasure(reader);
					// Filtered here in code because Enable comes from the language-specific column
					// that ReadMeasure reads.
					var isMeasureAvailable = IsMeasureAvailableForCurrentLanguage(item);
					if (isMeasureAvailable)
						items.Add(item);
				}

				db.Close();
			}
			catch (Exception)
			{
			}
			finally
			{
				await db.CloseAsync();
			}

			return items;
		}

		/// <summary>
		/// Returns the measure with that id whatever its enable state, or null when none is found
		/// or the query fails.
		/// </summary>
		public async Task<Measure> GetMeasuresByIdAsync(long measureId)
		{
			var db = GetConnection();
			try
			{
				db.Open();

				using var command = db.CreateCommand();
				var strCommand = " SELECT * ";
				strCommand += " FROM measure ";
				strCommand += " WHERE ";
				strCommand += " id = @id";
				command.Parameters.Add(new SqliteParameter("@id", measureId));

				command.CommandText = strCommand;

				var reader = command.ExecuteReader();
				while (reader.Read())
				{
					var item = ReadMeasure(reader);
					return item;
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				await db.CloseAsync();
			}

			return null;

		}


		/// <summary>
		/// True exactly when Enable is set; ReadMeasure fills Enable from "enable" or "enable_fr"
		/// depending on App.Lang.
		/// </summary>
		bool IsMeasureAvailableForCurrentLanguage(Measure m)
		{
            if(m.Enable)
				return true;
			return false;
        }

		/// <summary>
		/// Returns the items of one measure ordered by rank; with measureId null it returns every
		/// item in the table.
		/// </summary>
		public async Task<List<MeasureItem>> GetMeasureItemsAsync(long? measureId, bool man, bool woman, bool child)
		{
			var items = new List<MeasureItem>();

			var db = GetConnection();
			try
			{
				db.Open();

				using var command = db.CreateCommand();
				var strCommand = " SELECT * ";
				strCommand += " FROM measureitem ";
				// "1=1" lets every optional condition start with AND.
				strCommand += " WHERE 1=1 ";
				if (measureId.HasValue)
				{
					strCommand += " AND measure = @measureId ";
					var param = new SqliteParameter("@measureId", measureId.Value);
					command.Parameters.Add(param);
				}
				strCommand += " ORDER BY rank ";
				command.CommandText = strCommand;

				var reader = command.ExecuteReader();
				while (reader.Read())
				{
					var item = ReadMeasureItem(reader);
					items.Add(item);
				}

				db.Close();
			}
			catch (Exception)
			{
			}
			finally
			{
				await db.CloseAsync();
			}

			return items;
		}

		

		/// <summary>
		/// Returns active child categories of a parent, or root categories when categoryParent is
		/// null, ordered by rank and narrowed by the flags.
		/// </summary>
		public async Task<IEnumerable<Category>> GetItemsAsync(long? categoryParent, bool man, bool woman, bool child)
		{
			var items = new List<Category>();

			var db = GetConnection();
			try
			{
				db.Open();

				using var command = db.CreateCommand();
				var strCommand = " SELECT * ";
				strCommand += " FROM category ";
				strCommand += " WHERE 1=1 AND active=1 ";
				
				if (categoryParent.HasValue)
				{
					strCommand += " AND parent = @parent ";
					var param = new SqliteParameter("@parent", categoryParent.Value);
					command.Parameters.Add(param);
				}
				else
				{
					strCommand += " AND parent IS NULL ";
				}

				if (man)
					strCommand += " AND is_man = 1 ";
				if (woman)
					strCommand += " AND is_woman = 1 ";
				if (child)
					strCommand += " AND is_children = 1 ";


				strCommand += " ORDER BY rank ";
				command.CommandText = strCommand;

				var reader = command.ExecuteReader();
				while (reader.Read())
				{
					var item = ReadCategory(reader);
					items.Add(item);
				}

                db.Close();
			}
			catch (Exception)
			{
			}
			finally
			{
				await db.CloseAsync();
			}

			return items;
        }

        /// <summary>
        /// Name is cast directly, so a NULL name throws and stops the caller's read loop;
        /// Description goes through GetString, so NULL becomes null.
        /// </summary>
        private Reference ReadReference(System.Data.Common.DbDataReader reader)
        {
            var item = new Reference();
            item.ReferenceId = (long)reader["id"];
            item.Name = (string)reader[GetLocalizedColumnName("name")];
            item.Description = GetString(reader, GetLocalizedColumnName("description"));

            return item;
        }

        /// <summary>
        /// Any language other than exactly "EN" uses the French column. For example, "name" becomes
        /// "name_fr" when App.Lang is "FR" and stays "name" when it is "EN".
        /// </summary>
        private string GetLocalizedColumnName(string columnName)
        {
			var lang = App.Lang;
			var suffixe = lang == "EN" ? "" : "_fr";

            return columnName + suffixe;
		}

        /// <summary>
        /// Name follows the current language, while NameEn and NameFr always hold both versions.
        /// Locked is read from is_payed.
        /// </summary>
        private Category ReadCategory(System.Data.Common.DbDataReader reader)
		{
			var item = new Category();
			item.CategoryId = (long)reader["id"];
			item.Name = GetString(reader, GetLocalizedColumnName("name"));
			item.NameEn = GetString(reader, "name");
			item.NameFr = GetString(reader, "name_fr");
			// A category with a NULL picture has no image.
			item.Image = GetString(reader, "picture");
			item.Description = GetString(reader, GetLocalizedColumnName("description"));
			item.Locked = GetBool(reader, "is_payed");
			item.Man = GetBool(reader, "is_man");
			item.Woman = GetBool(reader, "is_woman");
			item.Child = GetBool(reader, "is_children");
			item.Card = GetBool(reader, "is_card");
			item.Parent = GetNLong(reader, "parent");

			return item;
		}

		/// <summary>
		/// The reader must carry the measure columns, including enable and enable_fr. The search
		/// query selects measure.* for this reason.
		/// </summary>
		private Measure ReadMeasure(System.Data.Common.DbDataReader reader)
		{
			var item = new Measure();
			item.MeasureId = (long)reader["id"];
			item.Name = (string)reader[GetLocalizedColumnName("name")];
			item.NameEn = GetString(reader, "name");
			item.NameFr = GetString(reader, "name_fr");
			item.Description = GetString(reader, GetLocalizedColumnName("description"));
			item.Man = GetBool(reader, "is_man");
			item.Woman = GetBool(reader, "is_woman");
			item.Child = GetBool(reader, "is_children");
			item.Enable = GetBool(reader, GetLocalizedColumnName("enable"));
			// Measures are always marked as leaves, unlike categories.
			item.Leaf = true;
			// A measure with no category, as GetMeasuresAsync selects for the root, has no parent.
			item.Parent = GetNLong(reader, "category");

			return item;
		}

		private MeasureItem ReadMeasureItem(System.Data.Common.DbDataReader reader)
		{
			var item = new MeasureItem();
			item.Id = GetLong(reader, "id");
			item.MeasureId = GetLong(reader, "measure");
			var typeString = GetString(reader, "type");
			// A type code missing from typesByCode, or a NULL one, throws here. The caller's catch
			// then ends the loop, and the items read so far are returned.
			var itemType = typesByCode[typeString];
            var fieldName = GetLocalizedColumnName("data");
            item.Data = GetString(reader, fieldName);
			item.Rank = GetLong(reader, "rank");
			item.MD5 = GetString(reader, GetLocalizedColumnName("md5"));

            item.Type = itemType;

			return item;
		}

		/// <summary>
		/// Maps the type codes stored in measureitem.type to ItemType; the keys are case-sensitive.
		/// </summary>
		static Dictionary<string, ItemType> typesByCode = new Dictionary<string, ItemType>()
		{
			{ "TEXTE", ItemType.Texte },
			{ "IMAGE", ItemType.Image },
			{ "VERBATIM", ItemType.Verbatim },
			{ "TITRE", ItemType.Titre },
		};

		/// <summary>
		/// Turns SQL NULL into null; any other non-string value throws on the cast.
		/// </summary>
		private string GetString(System.Data.Common.DbDataReader reader, string key)
		{
			if (reader[key] == DBNull.Value)
				return null;

			return (string)reader[key];
		}

		/// <summary>
		/// Turns SQL NULL into null, so a missing parent or category gives a null Parent.
		/// </summary>
		private long? GetNLong(System.Data.Common.DbDataReader reader, string key)
		{
			if (reader[key] == DBNull.Value)
				return null;

			return (long)reader[key];
		}

		/// <summary>
		/// Only the integer 1 counts as true; a NULL column throws on the cast.
		/// </summary>
		private bool GetBool(System.Data.Common.DbDataReader reader, string key)
		{
			return ((long)reader[key]) == 1;
		}

		private long GetLong(System.Data.Common.DbDataReader reader, string key)
		{
			return ((long)reader[key]);
		}

		public async Task<Category> GetItemAsync(string id)
		{
			if (id != null)
			{
				var json = await client.GetStringAsync($"api/item/{id}");


            }

			return null;
        }


		/// <summary>
		/// Treats the file as valid only if it has at least one active category. A failed query,
		/// such as a missing category table, gives false.
		/// </summary>
		public async Task<bool> CheckSqliteValid(string fullPath)
		{
			var db = GetConnection(fullPath);

			try
			{
				db.Open();

				using var command = db.CreateCommand();
				var strCommand = " SELECT COUNT(*) ";
				strCommand += " FROM category  WHERE active=1 ";

				command.CommandText = strCommand;
				var count = (long)command.ExecuteScalar();

                return count > 0;
			}
			catch (Exception)
			{
			}
			finally
			{
				await db.CloseAsync();
			}

			return false;
		}

		/// <summary>
		/// Cascades deactivation down the category tree at fullPath and returns true once nothing
		/// changes.
		/// </summary>
		public async Task<bool> DeactivateDeleted(string fullPath)
		{
			var db = GetConnection(fullPath);

			try
			{
				db.Open();

				int nbLines;

				// Each pass deactivates only direct children of inactive parents. For example,
				// with an inactive root A, its child B and B's child C, pass 1 sets B, pass 2 sets
				// C and pass 3 changes 0 rows, ending the loop.
				do
				{
					using var command = db.CreateCommand();
					var strCommand = " ";
					strCommand += " UPDATE category ";
					strCommand += "     SET active = 0 ";
					strCommand += " WHERE active = 1 AND id IN ";
					strCommand += "       ( ";
					strCommand += "           SELECT c.id FROM category c ";
					strCommand += "           INNER JOIN category parent ON parent.id = c.parent ";
					strCommand += "           WHERE parent.active = 0 ";
					strCommand += "       ) ";

					command.CommandText = strCommand;
					nbLines = command.ExecuteNonQuery();
				} while (nbLines > 0);

				return true;
			}
			catch (Exception)
			{
			}
			finally
			{
				await db.CloseAsync();
			}

			return false;
		}

		/// <summary>
		/// Marks every descendant of a paid category as paid, one tree level per pass, until a pass
		/// changes no rows.
		/// </summary>
		public async Task<bool> Lock(string fullPath)
		{
			var db = GetConnection(fullPath);

			try
			{
				db.Open();

				int nbLines;

				do
				{
					using var command = db.CreateCommand();
					var strCommand = " ";
					strCommand += " UPDATE category ";
					strCommand += "     SET is_payed = 1 ";
					strCommand += " WHERE is_payed = 0 AND id IN ";
					strCommand += "       ( ";
					strCommand += "           SELECT c.id FROM category c ";
					strCommand += "           INNER JOIN category parent ON parent.id = c.parent ";
					strCommand += "           WHERE parent.is_payed = 1 ";
					strCommand += "       ) ";

					command.CommandText = strCommand;
					nbLines = command.ExecuteNonQuery();
				} while (nbLines > 0);

				return true;
			}
			catch (Exception)
			{
			}
			finally
			{
				await db.CloseAsync();
			}

			return false;
		}


		/// <summary>
		/// Adds active (default 1) and is_payed (default 0) columns to measure, both in one
		/// command. If this fails, for example because a column already exists, it returns false.
		/// </summary>
		public async Task<bool> AlterTable(string fullPath)
		{
			var db = GetConnection(fullPath);

			try
			{
				db.Open();

				int nbLines;

				using var command = db.CreateCommand();
				var strCommand = " ";
				strCommand += " ALTER TABLE measure ADD COLUMN `active` integer DEFAULT 1; ";
				strCommand += " ALTER TABLE measure ADD COLUMN `is_payed` integer DEFAULT 0; ";

				command.CommandText = strCommand;
				nbLines = command.ExecuteNonQuery();

                return true;
			}
			catch (Exception)
			{
			}
			finally
			{
				await db.CloseAsync();
			}

			return false;
		}


		/// <summary>
		/// Returns the highest revision in the version table, or null on error.
		/// </summary>
		public async Task<long?> GetVersionRevision(string fullPath)
		{
			var db = GetConnection(fullPath);

			try
			{
				db.Open();

				using var command = db.CreateCommand();
				var strCommand = " ";
				strCommand += " SELECT max(revision) as revision FROM version ";

				command.CommandText = strCommand;
				var result = command.ExecuteScalar();

                // On an empty table max() gives NULL, so this cast throws, and the catch makes the
                // method return null.
                var rev = (long)result;
                return rev;
			}
			catch (Exception)
			{
			}
			finally
			{
				await db.CloseAsync();
			}

			return null;
		}


		/// <summary>
		/// search must not be null, because Split runs outside any try. Matching categories come
		/// first in the result, then matching measures.
		/// </summary>
		public async Task<List<Category>> Search(string search, bool man, bool woman, bool child, bool showLocked)
		{

			// Runs of spaces give no empty tokens; for example "knee  angle" gives ["knee",
			// "angle"], and a blank search gives no tokens at all.
			var tokens = search.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            var result = new List<Category>();

			var categories = await SearchCategory(tokens, man, woman, child, showLocked);
			var measures = await SearchMeasure(tokens, man, woman, child, showLocked);

			result.AddRange(categories);
			result.AddRange(measures);

			return result;

		}

		/// <summary>
		/// Each token adds an AND LIKE condition, so a category must contain every token in its
		/// lowercased localized tags. With no tokens, every active category that passes the other
		/// filters is returned.
		/// </summary>
		public async Task<List<Category>> SearchCategory(string[] tokens, bool man, bool woman, bool child, bool showLocked)
		{

			var result = new List<Category>();

			var db = GetConnection();
			try
			{
				db.Open();

				using var command = db.CreateCommand();
				var strCommand = " SELECT * FROM category ";
				strCommand += " WHERE 1=1 AND active=1 ";
				if (!showLocked)
				{
					strCommand += "     AND is_payed = 0 ";
				}
				var tokenIndex = 0;
				// Numbered parameters keep tokens out of the SQL text; "knee" and "angle" become
				// @token0 = "%knee%" and @token1 = "%angle%".
				foreach (var token in tokens)
				{
					var paramName = "@token" + tokenIndex++;
					strCommand += " AND LOWER(" + GetLocalizedColumnName("tags") + ") like " + paramName + " ";
					command.Parameters.Add(new SqliteParameter(paramName, "%" + token + "%"));
				}

				strCommand += BuildManWomanChildCriteria(man, woman, child);

				command.CommandText = strCommand;

				var reader = command.ExecuteReader();
				while (reader.Read())
				{
					var item = ReadCategory(reader);
					result.Add(item);
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				await db.CloseAsync();
			}

			return result;

		}


		/// <summary>
		/// Searches measure tags the same way as categories, and also keeps only enabled measures.
		/// When showLocked is false, measures whose category is paid are dropped.
		/// </summary>
		public async Task<List<Category>> SearchMeasure(string[] tokens, bool man, bool woman, bool child, bool showLocked)
		{

			var result = new List<Category>();

			var db = GetConnection();
			try
			{
				db.Open();

				using var command = db.CreateCommand();
				var strCommand = " SELECT measure.* FROM measure ";
				// The inner join leaves out measures with no category, and it lets the locked
				// filter test the parent category's is_payed.
				strCommand += " INNER JOIN category c ON c.id = measure.category ";
				strCommand += " WHERE 1=1 AND measure.active=1 ";
				if (!showLocked)
				{
					strCommand += "     AND c.is_payed = 0 ";
				}
				var tokenIndex = 0;
				foreach (var token in tokens)
				{
					var paramName = "@token" + tokenIndex++;
					strCommand += " AND LOWER(measure." + GetLocalizedColumnName("tags") + ") like " + paramName + " ";
					command.Parameters.Add(new SqliteParameter(paramName, "%" + token + "%"));
				}

				strCommand += BuildManWomanChildCriteria(man, woman, child, "measure.");

				command.CommandText = strCommand;

				var reader = command.ExecuteReader();
				while (reader.Read())
				{
					var item = ReadMeasure(reader);
					var isMeasureAvailable = IsMeasureAvailableForCurrentLanguage(item);
					if (isMeasureAvailable)
						result.Add(item);
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				await db.CloseAsync();
			}

			return result;

		}

    }
}
